using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Autodesk.ProcessPower.DataObjects;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// The plant project the host opens. Its file (this document) names the project and lists its
    /// parts, each a project XML path relative to the file's folder:
    /// &lt;Project&gt;&lt;ProjectName&gt;..&lt;/ProjectName&gt;&lt;ProjectParts&gt;&lt;ProjectPart name="PnId"&gt;PnId\PnId.xml&lt;/ProjectPart&gt;..
    /// The localized string tables of all parts are kept in StringTable.xml next to it.
    /// </summary>
    public class PlantProject : Project
    {
        private const string StringTableFile = "StringTable.xml";

        private readonly List<Project> m_parts = new List<Project>();
        private readonly List<string> m_partNames = new List<string>();
        private AppStringTableReader m_stringTableReader;

        public event EventHandler<DownloadProgressEventArgs> ShowDownloadProgress;
        public event EventHandler<DownloadProgressEventArgs> HideDownloadProgress;

        public string FileName
        {
            get { return ProjectXmlFile; }
        }

        public new string Name
        {
            get { return ProjectName; }
        }

        public List<Project> ProjectParts
        {
            get { return m_parts; }
        }

        /// <summary>
        /// Check-in/check-out service of a project under document control; null otherwise.
        /// </summary>
        public IDocumentService DocumentService { get; set; }

        public AppStringTableReader GetStringTableReader()
        {
            return m_stringTableReader;
        }

        /// <summary>
        /// Part type name of a part ("PnId", "Piping", "Ortho", "Misc", ...); empty for a project
        /// that is not a part of this one.
        /// </summary>
        public string ProjectPartName(Project part)
        {
            int index = m_parts.IndexOf(part);
            return index < 0 ? string.Empty : m_partNames[index];
        }

        public Project ProjectPart(string partName)
        {
            int index = m_partNames.FindIndex(x => string.Equals(x, partName, StringComparison.OrdinalIgnoreCase));
            return index < 0 ? null : m_parts[index];
        }

        public void FireShowDownloadProgress(DownloadProgressEventArgs args)
        {
            ShowDownloadProgress?.Invoke(this, args);
        }

        public void FireHideDownloadProgress(DownloadProgressEventArgs args)
        {
            HideDownloadProgress?.Invoke(this, args);
        }

        /// <summary>
        /// Opens a plant project file: reads it, then creates each listed part and loads the part's
        /// project XML and data cache. Throws when the file or a part cannot be read.
        /// </summary>
        public static PlantProject LoadProject(string fileName)
        {
            PlantProject plant = new PlantProject();
            plant.LoadContentXml(fileName);
            foreach (XmlElement partElement in plant.DocumentElement.SelectNodes("ProjectParts/ProjectPart"))
            {
                Project part = plant.AddPart(partElement.GetAttribute("name"));
                part.LoadContent(Path.Combine(plant.ProjectDirectory, partElement.InnerText.Trim()));
            }
            return plant;
        }

        /// <summary>
        /// Creates a new plant project file with one new empty part per name, each in its own
        /// folder (partName\partName.xml with its data cache).
        /// </summary>
        public static PlantProject CreateProject(string fileName, string name, params string[] partNames)
        {
            PlantProject plant = new PlantProject();
            XmlElement root = plant.CreateElement("Project");
            plant.AppendChild(root);
            root.AppendChild(plant.CreateElement("ProjectName")).InnerText = name;
            root.AppendChild(plant.CreateElement("ProjectParts"));
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
            plant.Save(fileName);
            plant.LoadContentXml(fileName);
            foreach (string partName in partNames)
            {
                string partFile = Path.Combine(partName, partName + ".xml");
                XmlElement partElement = plant.CreateElement("ProjectPart");
                partElement.SetAttribute("name", partName);
                partElement.InnerText = partFile;
                plant.DocumentElement.SelectSingleNode("ProjectParts").AppendChild(partElement);
                if (!plant.AddPart(partName).InitializeNewContent(Path.Combine(plant.ProjectDirectory, partFile)))
                    throw new InvalidOperationException("Cannot create the project part " + partName);
            }
            plant.Save(fileName);
            return plant;
        }

        private void LoadContentXml(string fileName)
        {
            ReadProjectXml(fileName);
            m_stringTableReader = new AppStringTableReader(Path.Combine(ProjectDirectory, StringTableFile));
        }

        private Project AddPart(string partName)
        {
            Project part = string.Equals(partName, "Misc", StringComparison.OrdinalIgnoreCase) ? new MiscProject() : new PlantPartProject();
            part.m_OwnerPlantProject = this;
            m_parts.Add(part);
            m_partNames.Add(partName);
            return part;
        }
    }

    /// <summary>
    /// A drawing part of a plant project (PnId, Piping, Ortho, ...).
    /// </summary>
    public class PlantPartProject : Project
    {
    }

    /// <summary>
    /// The part of a plant project that holds its other files (PnPType MISC).
    /// </summary>
    public class MiscProject : Project
    {
        public override string ProjectFileItemType
        {
            get { return PnPProjectItem.MISCTYPE; }
        }
    }
}
