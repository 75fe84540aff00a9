/*
 * Reads exported STEP files back and drives the exporter the way its host does. IfcFile keeps the
 * "#n" ids in file order and maps each id to its entity type and top-level argument strings. Its
 * helpers follow those references to find containers, representation items and property sets.
 * Host.Save calls Set, then the options callback on the chosen worker, then GenerateIFCModel for
 * each part, then CreateTheIFCFile. Host.Run wraps Save, requires success, parses the file and
 * deletes it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using GeometryGym.Ifc;
using Xunit;

namespace IFCoutCommon.Tests
{
    /// <summary>
    /// A written .ifc file read back: each "#n" with its entity type and top-level attributes.
    /// </summary>
    internal class IfcFile
    {
        /// <summary>
        /// Tests compare this against the default project and building names.
        /// </summary>
        internal readonly string FileName;
        /// <summary>
        /// The list keeps file order, which the dictionary does not promise. Ids, One and the
        /// property-set listing depend on that order.
        /// </summary>
        readonly List<string> _ids = new List<string>();
        readonly Dictionary<string, (string Type, List<string> Args)> _e = new Dictionary<string, (string, List<string>)>();

        internal IfcFile(string path)
        {
            FileName = Path.GetFileNameWithoutExtension(path);
            // Only lines starting with '#' are instances, so header and section lines are skipped.
            // Each instance must fit on one line.
            foreach (string line in File.ReadAllLines(path).Where(l => l.StartsWith("#")))
            {
                // Example: in "#12=IFCWALL('x',$);" eq is 3 and open is 11. The type is "IFCWALL",
                // and the argument text is "('x',$)" with the final ';' removed.
                int eq = line.IndexOf('='), open = line.IndexOf('(');
                _ids.Add(line.Substring(0, eq));
                _e[_ids.Last()] = (line.Substring(eq + 1, open - eq - 1), Split(line.Substring(open, line.Length - open - 1)));
            }
        }

        /// <summary>
        /// The indexer throws when given "$" or any text that is not an id.
        /// </summary>
        internal List<string> this[string id] => _e[id].Args;
        internal string Type(string id) => _e[id].Type;
        internal List<string> Ids(string type) => _ids.Where(i => _e[i].Type == type).ToList();
        /// <summary>
        /// The test fails unless exactly one instance of the type exists.
        /// </summary>
        internal string One(string type) => Assert.Single(Ids(type));

        /// <summary>
        /// The spatial structure whose containment relation lists the product.
        /// </summary>
        internal string Container(string product) =>
            this[Assert.Single(Ids("IFCRELCONTAINEDINSPATIALSTRUCTURE"), r => Split(this[r][4]).Contains(product))][5];

        /// <summary>
        /// The items of all shape representations of a product.
        /// </summary>
        internal List<string> Items(string product) => Split(this[this[product][6]][2]).SelectMany(r => Split(this[r][3])).ToList();

        /// <summary>
        /// Joins type names with spaces in the order given, e.g. "IFCPOLYLINE IFCTRIMMEDCURVE".
        /// </summary>
        internal string Types(IEnumerable<string> ids) => string.Join(" ", ids.Select(Type));

        /// <summary>
        /// Every related property set in file order, as "Name[prop=value;...]".
        /// </summary>
        internal List<string> PropertySets() => Ids("IFCRELDEFINESBYPROPERTIES").Select(r => this[this[r][5]]).Select(p => Str(p[2]) + "["
            + string.Join(";", Split(p[4]).Select(v => Str(this[v][0]) + "=" + Str(this[v][2].Substring(8).Trim('(', ')')))) + "]").ToList();

        /// <summary>
        /// Splits a parenthesised list at its top-level commas. Nested lists and quoted text stay
        /// whole: "(#1,(2.,3.),'a,b')" gives "#1", "(2.,3.)" and "'a,b'". A doubled quote toggles
        /// twice, so escaped quotes do not break quoting.
        /// </summary>
        internal static List<string> Split(string list)
        {
            var items = new List<string>();
            // Starting at 1 and stopping before the last character skips the outer parentheses.
            int depth = 0, start = 1;
            bool quoted = false;
            for (int i = 1; i < list.Length - 1; i++)
            {
                char c = list[i];
                if (c == '\'') quoted = !quoted;
                else if (!quoted && c == '(') depth++;
                else if (!quoted && c == ')') depth--;
                else if (!quoted && depth == 0 && c == ',')
                {
                    items.Add(list.Substring(start, i - start));
                    start = i + 1;
                }
            }
            // "()" gives an empty list rather than one empty item. Otherwise the text after the
            // last comma is the final item.
            if (list.Length > 2)
                items.Add(list.Substring(start, list.Length - 1 - start));
            return items;
        }

        /// <summary>
        /// Expects a quoted STEP string. For example, "'Line ''A'''" becomes "Line 'A'".
        /// </summary>
        internal static string Str(string a) => a.Substring(1, a.Length - 2).Replace("''", "'");
        /// <summary>
        /// Invariant culture reads STEP's dot decimals, and "10." parses as 10.
        /// </summary>
        internal static double Num(string a) => double.Parse(a, CultureInfo.InvariantCulture);
        internal static double[] Nums(string list) => Split(list).Select(Num).ToArray();
    }

    /// <summary>
    /// Does the host's part: Set, options on the worker Set made, each part, then save.
    /// </summary>
    internal static class Host
    {
        /// <summary>
        /// A new GUID per call keeps tests that run in parallel from sharing a file.
        /// </summary>
        internal static string NewPath() => Path.Combine(Path.GetTempPath(), "ifct" + Guid.NewGuid().ToString("N") + ".ifc");

        internal static IFCGenerator Save(string path, int mode, Action<IFCGenerator> options, BrepSimpleClone[] parts, out bool saved,
            bool color = false, string[] names = null, ReleaseVersion release = ReleaseVersion.IFC4X3)
        {
            names = names ?? new[] { "", "", "" };
            IFCGenerator gen = new IFCGenerator();
            // The workers are read from gen only after Set, which receives the mode, release,
            // path, colour flag and project, building and storey names.
            gen.Set(mode, release, path, color, names[0], names[1], names[2]);
            // Mode 0 uses the plant worker and any other mode the steel worker. The cast gives
            // both branches the common type IFCGenerator.
            IFCGenerator worker = mode == 0 ? (IFCGenerator)gen.IfcUtils : gen.IfcUtils_ADVS;
            // Options run before any part, so they affect every generated element.
            options?.Invoke(worker);
            foreach (BrepSimpleClone part in parts)
            {
                if (mode == 0) gen.IfcUtils.GenerateIFCModel(part);
                else gen.IfcUtils_ADVS.GenerateIFCModel(part);
            }
            saved = mode == 0 ? gen.IfcUtils.CreateTheIFCFile() : gen.IfcUtils_ADVS.CreateTheIFCFile();
            // The worker is returned instead of gen because tests read csMessage and GetCount from
            // it.
            return worker;
        }

        internal static IfcFile Run(int mode, Action<IFCGenerator> options, BrepSimpleClone[] parts,
            bool color = false, string[] names = null, ReleaseVersion release = ReleaseVersion.IFC4X3)
        {
            string path = NewPath();
            IFCGenerator worker = Save(path, mode, options, parts, out bool saved, color, names, release);
            // On failure, csMessage becomes the assertion message.
            Assert.True(saved, worker.csMessage);
            // The constructor reads the whole file first, and finally deletes the file even when
            // parsing throws.
            try { return new IfcFile(path); }
            finally { File.Delete(path); }
        }

        internal static PointXYZ P(double x, double y, double z = 0) => new PointXYZ(x, y, z);
        internal static VectorXYZ V(double x, double y, double z) => new VectorXYZ(x, y, z);
        internal static CELine Line(double x0, double y0, double x1, double y1) => new CELine { StartPt = P(x0, y0), EndPt = P(x1, y1) };
        /// <summary>
        /// A unit square at height z, with corners in order so that face indices 1 to 4 trace its
        /// outline.
        /// </summary>
        internal static IFCFlatPlane Quad(double z) => new IFCFlatPlane { _points = { P(0, 0, z), P(1, 0, z), P(1, 1, z), P(0, 1, z) } };

        internal static BrepSimpleClone Part(string cls, string extendedType = "", string role = "")
        {
            BrepSimpleClone part = new BrepSimpleClone();
            part._plnt.PnPClassName = cls;
            part._plnt.ExtendedType = extendedType;
            part._plnt.RoleDescription = role;
            return part;
        }

        internal static BrepSimpleClone Cyl(this BrepSimpleClone part, double length, double radius)
        {
            // Runs along X from the origin. Returns the part so calls can be chained.
            part._cylinders.Add(new IFCCylinder { startPt = P(0, 0), endPt = P(length, 0), Radius = radius });
            return part;
        }
    }
}
