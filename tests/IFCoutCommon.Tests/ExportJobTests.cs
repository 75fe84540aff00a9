/*
 * Runs whole exports and checks the written files. Each test builds BrepSimpleClone parts with
 * Host.Part and Cyl, then passes them to Host.Run or Host.Save. Those methods configure an
 * IFCGenerator, generate each part, write a temporary .ifc file and read it back as an IfcFile.
 * The assertions then follow "#n" references from an element to its attributes, items, container
 * and property sets. Mode 0 drives the plant worker (IfcUtils) and mode 1 the steel worker
 * (IfcUtils_ADVS). An optional callback sets options on the worker before any part is generated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GeometryGym.Ifc;
using IfcCustomProps;
using Xunit;
using static IFCoutCommon.Tests.Host;
using static IFCoutCommon.Tests.IfcFile;

namespace IFCoutCommon.Tests
{
    public class ExportJobTests
    {
        /// <summary>
        /// Item types expected for a part with two cylinders and one tessellation: one swept disk
        /// solid per cylinder, followed by the mesh. Most rows of the first theory share this
        /// expectation.
        /// </summary>
        const string TwoDisksAndMesh = "IFCSWEPTDISKSOLID IFCSWEPTDISKSOLID IFCTRIANGULATEDFACESET";

        /// <summary>
        /// Each row gives the plant class, extended type, expected entity, predefined type
        /// (attribute index 8) and item types in order. Rows that differ from TwoDisksAndMesh
        /// expect PIPE to yield a single disk, Elbow a faceted brep and Tee a boolean result.
        /// </summary>
        [Theory]
        [InlineData("PipeRun", "PIPE", "IFCPIPESEGMENT", ".FLEXIBLESEGMENT.", "IFCSWEPTDISKSOLID")]
        [InlineData("Elbow", "", "IFCPIPEFITTING", ".BEND.", "IFCSWEPTDISKSOLID IFCSWEPTDISKSOLID IFCFACETEDBREP")]
        [InlineData("Tee", "", "IFCPIPEFITTING", ".TRANSITION.", "IFCBOOLEANRESULT IFCTRIANGULATEDFACESET")]
        [InlineData("Valve", "", "IFCVALVE", ".CHECK.", TwoDisksAndMesh)]
        [InlineData("Pump", "", "IFCPUMP", ".CIRCULATOR.", TwoDisksAndMesh)]
        [InlineData("AcPpDb3dStructureMember", "COLUMN", "IFCCOLUMN", ".COLUMN.", TwoDisksAndMesh)]
        [InlineData("AcPpDb3dStructureMember", "", "IFCBEAM", ".BEAM.", TwoDisksAndMesh)]
        [InlineData("Support", "", "IFCMEMBER", ".STRINGER.", TwoDisksAndMesh)]
        [InlineData("AcPpDb3dPipeInlineAsset", "", "IFCPIPEFITTING", ".JUNCTION.", TwoDisksAndMesh)]
        public void PlantPartBecomesItsElementInTheStorey(string cls, string extendedType, string entity, string type, string items)
        {
            // The radii are 50 then 40, so checking that the first IFCSWEPTDISKSOLID has radius 50
            // shows that cylinder order is kept.
            BrepSimpleClone part = Part(cls, extendedType).Cyl(1000, 50).Cyl(500, 40);
            // A single triangle is enough to produce the tessellated item at the end of the item
            // list.
            part._tesselates.Add(new IFCTessellate { _AllPoints = { new List<PointXYZ> { P(0, 0), P(1, 0), P(0, 1) } } });

            IfcFile f = Run(0, null, new[] { part });

            string e = f.One(entity);
            // Attribute 2 is the Name. It is expected to be "Pipe" when the extended type is PIPE,
            // and otherwise the class name. Str strips the STEP quotes.
            Assert.Equal(extendedType == "PIPE" ? "Pipe" : cls, Str(f[e][2]));
            Assert.Equal(type, f[e][8]);
            Assert.Equal(items, f.Types(f.Items(e)));
            // Attribute 1 of the disk solid is its radius.
            Assert.Equal(50, Num(f[f.Ids("IFCSWEPTDISKSOLID")[0]][1]));
            string storey = f.Container(e);
            // Host.Run passes three empty names by default, so the storey falls back to "Default
            // Storey".
            Assert.Equal("'Default Storey'", f[storey][2]);
            // With blank names, both the project and the building are named after the file name
            // without its extension.
            Assert.Equal(f.FileName, Str(f[f.One("IFCPROJECT")][2]));
            Assert.Equal(f.FileName, Str(f[f.One("IFCBUILDING")][2]));
        }

        [Fact]
        public void PlantCurvesBecomeOneCurveSetWithPolylinePiecesAndEllipseInItsPlane()
        {
            // The Widget part has no solids, only curves, so the expected element is a building
            // element proxy.
            BrepSimpleClone part = Part("Widget");
            // Each line of the polyline and each arc are expected to become a separate curve in
            // the set.
            part._curves.Add(new CEPolyline
            {
                Lines = { Line(0, 0, 10, 0), Line(10, 0, 10, 10) },
                Arcs = { new CEArc { Pt1 = P(10, 10), Pt2 = P(15, 10), Pt3 = P(10, 15), Normal = V(0, 0, 1), CalculatedRadius = 5 } }
            });
            part._curves.Add(new CEEllipse { Center = P(0, 0), MajorAxis = V(0.6, 0.8, 0), MinorAxis = V(-0.8, 0.6, 0), Normal = V(0, 0, 1), MajorRadius = 20, MinorRadius = 10 });

            IfcFile f = Run(0, null, new[] { part });

            // The proxy must have exactly one item. Its attribute 0 lists the curves.
            List<string> curves = Split(f[Assert.Single(f.Items(f.One("IFCBUILDINGELEMENTPROXY")))][0]);
            Assert.Equal("IFCPOLYLINE IFCPOLYLINE IFCTRIMMEDCURVE IFCELLIPSE", f.Types(curves));
            // The second curve's point list flattens to (10,0,0) and (10,10,0), which is the
            // second line given above.
            Assert.Equal(new double[] { 10, 0, 0, 10, 10, 0 }, Split(f[curves[1]][0]).SelectMany(p => Nums(f[p][0])));
            // The trimmed curve's basis (attribute 0) is a circle, and its attribute 1 is the
            // CalculatedRadius of 5.
            Assert.Equal(5, Num(f[f[curves[2]][0]][1]));
            // Attribute 0 of the ellipse is its placement. In the placement, attribute 1 is the
            // axis and attribute 2 the reference direction.
            List<string> ellipse = f[curves[3]], placement = f[ellipse[0]];
            Assert.Equal(new double[] { 0, 0, 1 }, Nums(f[placement[1]][0]));
            // The reference direction is expected to equal MajorAxis, so the ellipse keeps its
            // in-plane rotation.
            Assert.Equal(new double[] { 0.6, 0.8, 0 }, Nums(f[placement[2]][0]));
            // The two semi-axes follow the placement: MajorRadius 20, then MinorRadius 10.
            Assert.Equal(new double[] { 20, 10 }, ellipse.Skip(1).Select(Num));
        }

        /// <summary>
        /// Steel rows give the class, role, entity, predefined type (last attribute) and
        /// property-set name prefix, then the project, building and storey names passed to Set. An
        /// empty name means the default is expected.
        /// </summary>
        [Theory]
        [InlineData("ASTBEAM", "BEAM", "IFCBEAM", ".BEAM.", "BEAM", "P1", "B1", "S1")]
        [InlineData("ASTBEAM", "COLUMN", "IFCCOLUMN", ".COLUMN.", "COLUMN", "", "", "")]
        [InlineData("ASTPLATE", "", "IFCPLATE", "$", "PLATE", "P1", "", "S1")]
        [InlineData("ASTBOLT", "", "IFCMECHANICALFASTENER", ".BOLT.", "BOLT", "", "B1", "")]
        [InlineData("RAFTER", "", "IFCMEMBER", ".RAFTER.", "RAFTER", "", "", "")]
        public void SteelPartBecomesItsElementWithOneFaceSetPerPlaneGroup(string cls, string role, string entity, string type, string tag,
            string project, string building, string storey)
        {
            BrepSimpleClone part = Part(cls, "HEA200", role);
            // There are two plane groups, one quad each, at z 0 and z 5. Each group is expected to
            // become its own face set.
            part._Multiplanes.Add(new List<IFCFlatPlane> { Quad(0) });
            part._Multiplanes.Add(new List<IFCFlatPlane> { Quad(5) });

            IfcFile f = Run(1, null, new[] { part }, names: new[] { project, building, storey });

            string e = f.One(entity);
            Assert.Equal(type, f[e].Last());
            Assert.Equal(cls.StartsWith("AST") ? "'HEA200'" : "$", f[e][2]);
            Assert.StartsWith(tag + "[", Assert.Single(f.PropertySets()));
            List<string> sets = f.Items(e);
            // For each face set, the test takes the z of the first point in its point list. The
            // order 0 then 5 shows that the groups keep their input order.
            Assert.Equal(new double[] { 0, 5 }, sets.Select(s => Nums(Split(f[f[s][0]][0])[0])[2]));
            // Attribute 2 holds the faces. One-based indices 1 to 4 mean the quad stays a single
            // face.
            Assert.All(sets, s => Assert.Equal("(1,2,3,4)", f[Assert.Single(Split(f[s][2]))][0]));
            Assert.Equal(project == "" ? f.FileName : project, Str(f[f.One("IFCPROJECT")][2]));
            // A blank building name is expected to become "Structure 0".
            Assert.Equal(building == "" ? "Structure 0" : building, Str(f[f.One("IFCBUILDING")][2]));
            Assert.Equal(storey == "" ? "Default Storey" : storey, Str(f[f.Container(e)][2]));
        }

        /// <summary>
        /// Each row gives the mode and the expected property sets in the "Name[prop=value;...]"
        /// form, joined by "|". WSA_Line_No shows up as "WSA Line No". NOVALUE never appears. TAG=
        /// is dropped only in value-only mode. LAYER and Color appear only in layer mode.
        /// </summary>
        [Theory]
        [InlineData("grouped", "Valve[Phase=500;SIZE=50;TAG=;WSA Line No=L-1]")]
        [InlineData("tabbed", "Plant[Phase=500;SIZE=50;TAG=;WSA Line No=L-1]")]
        [InlineData("valueonly", "Valve[Phase=500;SIZE=50;WSA Line No=L-1]")]
        [InlineData("layer", "Valve[LAYER=Pipes;Color=255,128,0;Phase=500;SIZE=50;TAG=;WSA Line No=L-1]")]
        [InlineData("all", "Custom[Phase=500;SIZE=50;TAG=]")]
        [InlineData("bytag", "ValveSet[Phase=500;SIZE=50]")]
        [InlineData("xdata", "Valve[]|APP[SIZE=50;PLAIN=PLAIN]")]
        public void PropertySetsFollowTheChosenMode(string mode, string expected)
        {
            BrepSimpleClone part = Part("Valve").Cyl(100, 10);
            Plant3DPartData p = part._plnt;
            // The GUID is expected as the valve's GlobalId (attribute 0) in every mode except
            // xdata.
            p.PnPGuid = "3vHRQ8oT0Hsm00051Mm008";
            // Blue is left at its default. The layer row expects Color=255,128,0.
            p.Red = 255; p.Green = 128;
            // There are five names but only four values, so NOVALUE has no paired value.
            p.PropNames.AddRange(new[] { "SIZE", "TAG", "LAYER", "WSA_Line_No", "NOVALUE" });
            p.PropValues.AddRange(new[] { "50", "", "Pipes", "L-1" });
            // "SIZE=50" is split at '=' into name and value. "PLAIN" has no '=' and is expected as
            // PLAIN=PLAIN, and as the Name of an IFCVIRTUALELEMENT.
            if (mode == "xdata")
                p.XDATAListCol.Add(new XDATAList { AppName = "APP", PropValues = { "SIZE=50", "PLAIN" } });
            // Name becomes the set name and OriginalName the tag to match. In the bytag row,
            // "valve" is expected to match class Valve while the Pump template is unused.
            CustomizedProps Template(string name, string tag, params string[] props) =>
                new CustomizedProps { Name = name, OriginalName = tag, _PropData = props.Select(n => new PropData { ModifiedProperty = n }).ToList() };

            IfcFile f = Run(0, w =>
            {
                // Tabbed mode is needed for the tab name or templates to name the set. That is why
                // "grouped" keeps "Valve" while "tabbed" gives "Plant".
                if (mode == "tabbed" || mode == "all" || mode == "bytag")
                    w.SetExportedPropertyMode(ExportedPropertyMode.Tabbed);
                w.SetGroupTabName("Plant");
                w.SetExportWithValueOnly(mode == "valueonly");
                w.SetExportLayer(mode == "layer");
                if (mode == "all")
                    w.SetcustomProps(new List<CustomizedProps> { Template("Custom", "ALL", "SIZE", "TAG", "NOVALUE") });
                if (mode == "bytag")
                    w.SetcustomProps(new List<CustomizedProps> { Template("ValveSet", "valve", "SIZE"), Template("PumpSet", "Pump", "TAG") });
            }, new[] { part });

            Assert.Equal(expected, string.Join("|", f.PropertySets()));
            if (mode == "xdata")
                Assert.Equal("'PLAIN'", f[f.One("IFCVIRTUALELEMENT")][2]);
            else
                Assert.Equal(p.PnPGuid, Str(f[f.One("IFCVALVE")][0]));
            // The GlobalIds of all property sets and valves are collected. Any duplicate would
            // make Distinct shorter than the list.
            List<string> ids = f.Ids("IFCPROPERTYSET").Select(s => f[s][0]).Concat(f.Ids("IFCVALVE").Select(v => f[v][0])).ToList();
            Assert.Equal(ids.Count, ids.Distinct().Count());
        }

        /// <summary>
        /// Rows give the plant colour, transparency, transparent flag, insulation flag, expected
        /// RGB, expected alpha and entity. In the zero-colour row, null means no style is expected.
        /// In the last two rows, the part's own 200,100,50 is expected instead of the plant colour.
        /// </summary>
        [Theory]
        [InlineData(255, 128, 0, 0, false, false, "255,128,0", "$", "IFCVALVE")]
        [InlineData(0, 0, 0, 0, false, false, null, null, "IFCVALVE")]
        [InlineData(10, 20, 30, 60, true, false, "200,100,50", "0.6", "IFCVALVE")]
        [InlineData(10, 20, 30, 0.5, false, true, "200,100,50", "0.5", "IFCDISCRETEACCESSORY")]
        public void ColourAndTransparencyStyleTheSolid(int r, int g, int b, double transparency, bool transparent, bool insulation,
            string rgb, string alpha, string entity)
        {
            BrepSimpleClone part = Part("Valve").Cyl(100, 10);
            // RED, GREEN and BLUE on the part are a second colour source. They are expected only
            // when IsTransparent or insulation is set.
            part.RED = 200; part.GREEN = 100; part.BLUE = 50;
            part._IsInsulation = insulation;
            Plant3DPartData p = part._plnt;
            p.Red = r; p.Green = g; p.Blue = b;
            p.Transparency = transparency;
            p.IsTransparent = transparent;

            // color: true makes Set turn on colour output. Without it, no styled items are
            // expected.
            IfcFile f = Run(0, null, new[] { part }, color: true);

            string solid = Assert.Single(f.Items(f.One(entity)));
            // Only styled items whose attribute 0 is this solid count.
            List<string> styled = f.Ids("IFCSTYLEDITEM").Where(s => f[s][0] == solid).ToList();
            if (rgb == null)
            {
                Assert.Empty(styled);
                return;
            }
            // The first style of the styled item is the surface style. Its attribute 2 lists the
            // styles, and the first one is the rendering.
            string surfaceStyle = Split(f[Assert.Single(styled)][1])[0];
            List<string> rendering = f[Split(f[surfaceStyle][2])[0]];
            // Components are divided by 255. For example, 255,128,0 gives 1, about 0.502, and 0.
            // Skip(1) drops the colour's name attribute.
            Assert.Equal(rgb.Split(',').Select(v => int.Parse(v) / 255d), f[rendering[0]].Skip(1).Select(Num));
            // Attribute 1 of the rendering is transparency. "$" means unset. The transparency of
            // 60 in the third row is expected as 0.6.
            Assert.Equal(alpha, rendering[1]);
        }

        [Fact]
        public void GridLinesFromFeaturesGoOnTheStoreyOnce()
        {
            // The grid part's features become axes. The feature with IsHole is expected not to
            // become an axis.
            BrepSimpleClone grid = Part("ASTGRID");
            grid._planes.Add(Quad(0));
            grid._plnt.Features.Add(new Feature { Tag1 = "2", StartPt = P(0, 3000), EndPt = P(9000, 3000) });
            grid._plnt.Features.Add(new Feature { Tag1 = "H", IsHole = true });
            BrepSimpleClone beam = Part("ASTBEAM", "HEA200", "BEAM");
            beam._planes.Add(Quad(1));
            Feature Axis(string tag, double x, double y) => new Feature { Tag1 = tag, StartPt = P(0, 0), EndPt = P(x, y) };

            // SetFeatures adds U axis A and V axis 1 on the steel worker. The expected V order 1
            // then 2 puts these set features before the part's own.
            IfcFile f = Run(1, w => w.SetFeatures(new List<Feature> { Axis("A", 0, 9000) }, new List<Feature> { Axis("1", 9000, 0) }), new[] { grid, beam });

            string g = f.One("IFCGRID");
            Assert.Equal("'Grid Lines'", f[g][2]);
            Assert.Equal(f.One("IFCBUILDINGSTOREY"), f.Container(g));
            // Attribute 7 lists the U axes and attribute 8 the V axes. Attribute 0 of each axis is
            // its tag.
            Assert.Equal(new[] { "A" }, Split(f[g][7]).Select(a => Str(f[a][0])));
            Assert.Equal(new[] { "1", "2" }, Split(f[g][8]).Select(a => Str(f[a][0])));
            string axis2 = Split(f[g][8])[1];
            // The axis curve's attribute 0 refers to a point list whose coordinates are inline,
            // expected as 2D (0,3000) and (9000,3000).
            Assert.Equal(new double[] { 0, 3000, 9000, 3000 }, Split(f[f[f[axis2][1]][0]][0]).SelectMany(Nums));
            // Single requires the grid part to add no property set, so the only set is the beam's.
            Assert.Equal("BEAM", f.PropertySets().Single().Substring(0, 4));
        }

        [Fact]
        public void HatchBecomesReinforcingMeshOfItsLines()
        {
            // The hatch part is built directly, without class data. RED 255 is its colour.
            BrepSimpleClone hatch = new BrepSimpleClone { RED = 255 };
            hatch._curves.Add(Line(0, 0, 0, 100));
            hatch._curves.Add(Line(50, 0, 50, 100));
            // The circle is expected to be left out: only the two lines' points appear in the set.
            hatch._curves.Add(new CECircle { Radius = 5 });

            // CreateHatch is called through the options callback on the plant worker. No parts are
            // generated, so the hatch is the only product.
            IfcFile f = Run(0, w => ((IfcUtils)w).CreateHatch(hatch), new BrepSimpleClone[0], color: true);

            string mesh = f.One("IFCREINFORCINGMESH");
            Assert.Equal(f.One("IFCBUILDING"), f.Container(mesh));
            string set = Assert.Single(f.Items(mesh));
            Assert.Equal("IFCGEOMETRICSET", f.Type(set));
            List<string> lines = Split(f[set][0]);
            // The points are the line ends in input order, with z 0 added to each.
            Assert.Equal(new double[] { 0, 0, 0, 0, 100, 0, 50, 0, 0, 50, 100, 0 }, lines.SelectMany(l => Split(f[l][0]).SelectMany(p => Nums(f[p][0]))));
            // One styled item per line, in the same order. No other item is styled.
            Assert.Equal(lines, f.Ids("IFCSTYLEDITEM").Select(s => f[s][0]));
            // Every colour must be RGB 1,0,0, which is RED 255 divided by 255.
            Assert.All(f.Ids("IFCCOLOURRGB"), c => Assert.Equal(new double[] { 1, 0, 0 }, f[c].Skip(1).Select(Num)));
        }

        /// <summary>
        /// In mode 0 the text is expected only when the part has no curves. In mode 1 the text is
        /// written even with curves.
        /// </summary>
        [Theory]
        [InlineData(0, false, true)]
        [InlineData(0, true, false)]
        [InlineData(1, true, true)]
        public void TextBecomesAnnotationOnTheBuilding(int mode, bool withCurves, bool written)
        {
            BrepSimpleClone part = Part(mode == 0 ? "TEXT" : "ASTBEAM", "HEA200", "BEAM");
            // The embedded quotes are written doubled in STEP, and Str turns them back into single
            // quotes.
            part.Texts.Add(new CEText { Text = "Line 'A'", Point = P(1, 2, 3), Normal = V(0, 0, 1), height = 2.5 });
            if (withCurves)
                part._curves.Add(Line(0, 0, 1, 0));

            IfcFile f = Run(mode, null, new[] { part });

            if (!written)
            {
                Assert.Empty(f.Ids("IFCANNOTATION"));
                return;
            }
            string a = f.One("IFCANNOTATION");
            Assert.Equal("Line 'A'", Str(f[a][2]));
            // Attribute 7 of the annotation is its predefined type.
            Assert.Equal(".DIMENSION.", f[a][7]);
            Assert.Equal(f.One("IFCBUILDING"), f.Container(a));
            // Attribute 0 of the text literal is the text, attribute 1 its placement and attribute
            // 3 its extent.
            List<string> literal = f[Assert.Single(f.Items(a))];
            Assert.Equal("Line 'A'", Str(literal[0]));
            // The placement's location is Point and its axis is Normal.
            Assert.Equal(new double[] { 1, 2, 3 }, Nums(f[f[literal[1]][0]][0]));
            Assert.Equal(new double[] { 0, 0, 1 }, Nums(f[f[literal[1]][1]][0]));
            // The extent is expected to be the height 2.5 and twice the height, 5.
            Assert.Equal(new double[] { 2.5, 5 }, f[literal[3]].Select(Num));
        }

        [Theory]
        [InlineData(0, ReleaseVersion.IFC4X3, false, "IFC4X3_ADD2")]
        [InlineData(1, ReleaseVersion.IFC2x3, false, "IFC2X3")]
        [InlineData(0, ReleaseVersion.IFC4X3, true, null)]
        [InlineData(1, ReleaseVersion.IFC4X3, true, null)]
        public void SaveWritesTheFileOrReportsWhyNot(int mode, ReleaseVersion release, bool badPath, string schema)
        {
            string path = NewPath();
            // NewPath names a file that does not exist, so a folder under it cannot exist either
            // and saving must fail.
            if (badPath)
                path = Path.Combine(path, "missing", "model.ifc");
            string cls = mode == 0 ? "Valve" : "ASTPLATE";

            // The third part has no geometry. GetCount is expected to be 2 whether or not the save
            // succeeds.
            IFCGenerator w = Save(path, mode, null, new[] { Part(cls).Cyl(100, 10), Part(cls).Cyl(50, 5), Part(cls) }, out bool saved, release: release);

            Assert.Equal(!badPath, saved);
            Assert.Equal(2, w.GetCount());
            if (badPath)
            {
                // On failure, the message starts with "Could not save file" and no file is left at
                // the path.
                Assert.StartsWith("Could not save file", w.csMessage);
                Assert.False(File.Exists(path));
                return;
            }
            Assert.Equal("", w.csMessage);
            string text = File.ReadAllText(path);
            File.Delete(path);
            Assert.Contains("FILE_SCHEMA(('" + schema + "'));", text);
            // One property set per counted part; the empty third part adds none.
            Assert.Equal(2, text.Split('\n').Count(l => l.Contains("=IFCPROPERTYSET(")));
        }
    }
}
