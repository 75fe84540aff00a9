/*
 * Stands in for a CAD host feeding the two exporters. The Part helper stamps plant data onto a
 * clone built by Cylinder or Box, and Axis makes grid lines. Each exporter comes from its own
 * IFCGenerator: Set is called first, then settings (SetExportLayer, SetFeatures), then
 * GenerateIFCModel for each part, and CreateTheIFCFile last. Its result and GetCount are printed.
 * Nothing is shared between the two runs except the helpers.
 */
using System;
using System.Collections.Generic;
using GeometryGym.Ifc;
using IFCoutCommon;

namespace IfcExportExample
{
    /// <summary>
    /// Does the CAD host's part: builds the parts the host would extract from a drawing, then runs
    /// the plant exporter (mode 0) and the steel exporter (mode 1).
    /// Usage: IfcExportExample plant.ifc steel.ifc
    /// </summary>
    internal static class Program
    {
        static int Main(string[] args)
        {
            // Both output paths are required, and a shorter command line exits with code 2.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: IfcExportExample <plant.ifc> <steel.ifc>");
                return 2;
            }

            IFCGenerator plantGen = new IFCGenerator();
            // The first argument selects the exporter, and IfcUtils is read from the generator
            // only after Set. This run passes an empty fifth argument, while the steel run passes
            // "Steel Demo".
            plantGen.Set(0, ReleaseVersion.IFC4X3, args[0], true, "", "", "");
            IfcUtils plant = plantGen.IfcUtils;
            // Called before any part is generated. Every part made by Part carries a "LAYER"
            // property with the value "0".
            plant.SetExportLayer(true);
            plant.GenerateIFCModel(Part("Pipe", "PIPE", "", 0, 128, 255, Cylinder(0, 0, 0, 2000, 0, 0, 50)));
            // The valve's extended type is empty, unlike the pipe's "PIPE".
            plant.GenerateIFCModel(Part("Valve", "", "", 255, 0, 0, Cylinder(2000, 0, 0, 2300, 0, 0, 80)));
            plant.GenerateIFCModel(Part("AcPpDb3dStructureMember", "COLUMN", "", 128, 128, 128, Cylinder(0, 1000, 0, 0, 1000, 3000, 100)));
            // Only RED is set, and _plnt stays at its defaults. The loop adds five parallel lines
            // at x = 0, 250, 500, 750 and 1000, each running from y=0 to y=1000 at z=0.
            BrepSimpleClone hatch = new BrepSimpleClone { RED = 200 };
            for (int i = 0; i <= 4; i++)
                hatch._curves.Add(new CELine { StartPt = new PointXYZ(i * 250, 0, 0), EndPt = new PointXYZ(i * 250, 1000, 0) });
            plant.CreateHatch(hatch);
            bool saved = plant.CreateTheIFCFile();
            Console.WriteLine("plant: " + (saved ? "saved " : "not saved ") + args[0] + ", " + plant.GetCount() + " elements " + plant.csMessage);

            IFCGenerator steelGen = new IFCGenerator();
            steelGen.Set(1, ReleaseVersion.IFC4X3, args[1], true, "Steel Demo", "", "");
            IfcUtils_ADVS steel = steelGen.IfcUtils_ADVS;
            // One axis in each list: "A" runs along y at x=0 from 0 to 6000, and "1" runs along x
            // at y=0 from 0 to 6000.
            steel.SetFeatures(new List<Feature> { Axis("A", 0, 0, 0, 6000) }, new List<Feature> { Axis("1", 0, 0, 6000, 0) });
            // A 200 by 200 column from z=0 to z=3000. The beam on the next line sits on top of it,
            // spanning x 0..6000 at z 3000..3300. The plate lies just below z=0 and is 20 thick.
            steel.GenerateIFCModel(Part("ASTBEAM", "HEA200", "COLUMN", 0, 0, 255, Box(0, 0, 0, 200, 200, 3000)));
            steel.GenerateIFCModel(Part("ASTBEAM", "IPE300", "BEAM", 0, 0, 255, Box(0, 0, 3000, 6000, 150, 3300)));
            steel.GenerateIFCModel(Part("ASTPLATE", "PL20", "", 0, 255, 0, Box(0, 0, -20, 400, 400, 0)));
            saved = steel.CreateTheIFCFile();
            Console.WriteLine("steel: " + (saved ? "saved " : "not saved ") + args[1] + ", " + steel.GetCount() + " elements " + steel.csMessage);
            return 0;
        }

        /// <summary>
        /// Replaces whatever _plnt the clone had. Each call draws a new random Guid, so PnPGuid
        /// differs between runs. PropNames and PropValues are filled in parallel, so Find("tag")
        /// gives cls + "-1", for example "Pipe-1". The two ASTBEAM parts therefore share the tag
        /// "ASTBEAM-1".
        /// </summary>
        static BrepSimpleClone Part(string cls, string extendedType, string role, int r, int g, int b, BrepSimpleClone clone)
        {
            clone._plnt = new Plant3DPartData { PnPClassName = cls, ExtendedType = extendedType, RoleDescription = role, Red = r, Green = g, Blue = b, PnPGuid = Guid.NewGuid().ToString() };
            clone._plnt.PropNames.AddRange(new[] { "Tag", "LAYER" });
            clone._plnt.PropValues.AddRange(new[] { cls + "-1", "0" });
            return clone;
        }

        static BrepSimpleClone Cylinder(double x0, double y0, double z0, double x1, double y1, double z1, double radius)
        {
            BrepSimpleClone clone = new BrepSimpleClone();
            clone._cylinders.Add(new IFCCylinder { startPt = new PointXYZ(x0, y0, z0), endPt = new PointXYZ(x1, y1, z1), Radius = radius });
            return clone;
        }

        /// <summary>
        /// An axis-parallel box as its six faces.
        /// </summary>
        static BrepSimpleClone Box(double x0, double y0, double z0, double x1, double y1, double z1)
        {
            BrepSimpleClone clone = new BrepSimpleClone();
            // Bit 0 of i picks x, bit 1 picks y and bit 2 picks z, with 0 meaning the low
            // coordinate. For example, i = 5 (binary 101) gives (x1, y0, z1).
            PointXYZ P(int i) => new PointXYZ((i & 1) == 0 ? x0 : x1, (i & 2) == 0 ? y0 : y1, (i & 4) == 0 ? z0 : z1);
            // The faces are z0, z1, y0, y1, x0 and x1, in that order. When x0<x1, y0<y1 and z0<z1,
            // each loop turns so that the right-hand rule points out of the box. For example,
            // 0→2→3→1 goes +y then +x, giving a normal of -z.
            foreach (int[] f in new[] { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } })
            {
                IFCFlatPlane plane = new IFCFlatPlane();
                foreach (int i in f)
                    plane._points.Add(P(i));
                clone._planes.Add(plane);
            }
            return clone;
        }

        /// <summary>
        /// Grid axes always lie at z=0.
        /// </summary>
        static Feature Axis(string tag, double x0, double y0, double x1, double y1)
        {
            return new Feature { Tag1 = tag, StartPt = new PointXYZ(x0, y0, 0), EndPt = new PointXYZ(x1, y1, 0) };
        }
    }
}
