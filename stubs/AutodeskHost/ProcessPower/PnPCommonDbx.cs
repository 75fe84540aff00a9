// Stand-in for the CAD host's API: plant drawing utilities (Autodesk.ProcessPower.PnPCommonDbx): model references and tag-format fields.
// Navisworks and point-cloud references are ModelReference objects in the named-object dictionaries NavisworksDictionaryKey / PointCloudDictionaryKey.
// A tag format is literal text with fields in square brackets: [Property], [AutoGen.Key] (a drawing's auto-generated property),
// [Project.AutoGen.Key] (a project-level one).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ProcessPower.PnPCommonDbx
{
    public sealed class ModelReference : DBObject
    {
        public string FileName { get; set; }
    }

    public static class PnPCommonUtilsDbxMgd
    {
        public const string NavisworksDictionaryKey = "PNP_NWMODELS", PointCloudDictionaryKey = "PNP_POINTCLOUDS";

        public static ObjectId GetNavisworksDictionaryId(Database db) => db.Named(NavisworksDictionaryKey);

        public static ObjectId GetPointCloudDictionaryId(Database db) => db.Named(PointCloudDictionaryKey);

        public static string GetNavisworksFileName(ObjectId id) => (id.GetObject(OpenMode.ForRead) as ModelReference)?.FileName;

        public static string GetPointCloudFileName(ObjectId id) => (id.GetObject(OpenMode.ForRead) as ModelReference)?.FileName;

        public static StringCollection CollectRefrencedNWModels(Database db) => Collect(GetNavisworksDictionaryId(db));

        public static StringCollection CollectRefrencedPointCloudModels(Database db) => Collect(GetPointCloudDictionaryId(db));

        static StringCollection Collect(ObjectId dictionaryId)
        {
            var files = new StringCollection();
            if (!dictionaryId.IsNull)
                foreach (var e in (DBDictionary)dictionaryId.GetObject(OpenMode.ForRead))
                    if (e.Value.GetObject(OpenMode.ForRead) is ModelReference m && !string.IsNullOrEmpty(m.FileName))
                        files.Add(m.FileName);
            return files;
        }
    }

    public sealed class FormatField
    {
        /// <summary>The literal text, or the field's content without its brackets.</summary>
        public string msText;
        public bool mbField, mbAutogen, mbAutogenSourceIsProject;
        public string msAutogenKey;
    }

    public sealed class FormatToolsUtil
    {
        const string Drawing = "AutoGen.", Project = "Project.AutoGen.";

        public List<FormatField> Tokenize(string format)
        {
            var fields = new List<FormatField>();
            for (var i = 0; i < format.Length;)
            {
                var open = format.IndexOf('[', i);
                if (open < 0)
                    open = format.Length;
                if (open > i)
                    fields.Add(new FormatField { msText = format.Substring(i, open - i) });
                if (open == format.Length)
                    break;
                var close = format.IndexOf(']', open);
                if (close < 0)
                    throw new FormatException("Unclosed field at " + open + " in the tag format " + format);
                var text = format.Substring(open + 1, close - open - 1).Trim();
                var project = text.StartsWith(Project, StringComparison.OrdinalIgnoreCase);
                var key = project ? text.Substring(Project.Length) : text.StartsWith(Drawing, StringComparison.OrdinalIgnoreCase) ? text.Substring(Drawing.Length) : null;
                fields.Add(new FormatField { msText = text, mbField = true, mbAutogen = key != null, mbAutogenSourceIsProject = project, msAutogenKey = key });
                i = close + 1;
            }

            return fields;
        }
    }
}
