using System;
using System.Collections.Generic;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// The differences of one project part against the same part of another project, the compare
    /// options, the flags the merges set and the merge log.
    /// </summary>
    public class ProjectDiffs
    {
        public ProjectDiffs(string partName, ProjectDiffsSet parent = null)
        {
            PartName = partName;
            Parent = parent;
            if (parent != null)
                parent.Diffs[partName] = this;
        }

        public string PartName { get; private set; }
        public ProjectDiffsSet Parent { get; private set; }
        public bool IgnoreDeleted { get; set; }

        public Dictionary<string, Conflict> TableConflicts { get; set; } = new Dictionary<string, Conflict>();
        public Dictionary<string, Conflict> RelationshipConflicts { get; set; } = new Dictionary<string, Conflict>();
        public Dictionary<string, Conflict> PiklistConflicts { get; set; } = new Dictionary<string, Conflict>();
        public Dictionary<string, Conflict> TagFormatConflicts { get; set; } = new Dictionary<string, Conflict>();
        public Dictionary<string, Conflict> ImportExportSettingConflicts { get; set; } = new Dictionary<string, Conflict>();
        public List<Conflict> AutogenConflicts { get; set; } = new List<Conflict>();
        public List<Conflict> FileFormatConflicts { get; set; } = new List<Conflict>();
        public List<Conflict> ProjectCategoryConflicts { get; set; } = new List<Conflict>();
        public List<Conflict> DrawingCategoryConflicts { get; set; } = new List<Conflict>();
        public List<Conflict> ProjectVariableConflicts { get; set; } = new List<Conflict>();

        // Set by the merges: the project XML, the PnId tag formats or the tables need saving.
        public bool XmlChanged { get; set; }
        public bool PSSChanged { get; set; }
        public int MergeErrorsCount { get; set; }

        /// <summary>
        /// Merge log, one line per entry, indented by its level.
        /// </summary>
        public List<string> Log { get; } = new List<string>();

        public void WriteToLog(string message, int level)
        {
            if (message != null)
                Log.Add(new string(' ', 2 * level) + message);
        }

        public void WriteToLog(Conflict conflict, int level)
        {
            WriteToLog(conflict.ToDisplay(false, false, false)?.Value, level);
        }

        /// <summary>
        /// Logs the conflict when the scope ends, marked when the merge left it unfixed.
        /// </summary>
        public IDisposable NewLogger(Conflict conflict, int level)
        {
            return new Logger(this, conflict, level);
        }

        private class Logger : IDisposable
        {
            private readonly ProjectDiffs m_diffs;
            private readonly Conflict m_conflict;
            private readonly int m_level;

            public Logger(ProjectDiffs diffs, Conflict conflict, int level)
            {
                m_diffs = diffs;
                m_conflict = conflict;
                m_level = level;
            }

            public void Dispose()
            {
                string text = m_conflict.ToDisplay(false, false, false)?.Value;
                if (text != null && !m_conflict.Fixed)
                    text = string.Format(LocalResources.IDS_PROJECT_MERGE_NOT_MERGED, text);
                m_diffs.WriteToLog(text, m_level);
            }
        }
    }

    /// <summary>
    /// The diffs of all parts of one plant project, keyed by part name.
    /// </summary>
    public class ProjectDiffsSet
    {
        public Dictionary<string, ProjectDiffs> Diffs { get; } = new Dictionary<string, ProjectDiffs>(StringComparer.OrdinalIgnoreCase);

        // Set by the merges: the plant project's string tables need saving.
        public bool StringTableChanged { get; set; }
    }
}
