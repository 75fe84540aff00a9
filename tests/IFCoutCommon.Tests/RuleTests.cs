/*
 * Checks single mapping rules by exporting one small part through Host.Run and inspecting the
 * result. The rules are: class name to element type and container, the cut of long property
 * values, knot multiplicities of NURBS curves, and torus sweep angles. MeshIndexer.GenerateIndices
 * is called directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GeometryGym.Ifc;
using Xunit;
using static IFCoutCommon.Tests.Host;
using static IFCoutCommon.Tests.IfcFile;

namespace IFCoutCommon.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// Rows give the mode, class, entity, predefined type (last attribute) and, optionally, the
        /// container type and release. The container defaults to the storey. In the IFC2x3 row,
        /// ASTANCHOR is expected as .BOLT. rather than .ANCHORBOLT..
        /// </summary>
        [Theory]
        [InlineData(0, "LINE", "IFCVIRTUALELEMENT", "$", "IFCBUILDING")]
        [InlineData(0, "3DSOLID", "IFCBUILDINGELEMENTPROXY", "$", "IFCBUILDING")]
        [InlineData(0, "Insulation", "IFCDISCRETEACCESSORY", ".INSULATOR.")]
        [InlineData(0, "Furnace", "IFCBOILER", ".STEAM.")]
        [InlineData(0, "AcPpDb3dEquipment", "IFCFLOWINSTRUMENT", ".USERDEFINED.")]
        [InlineData(0, "AcPpDb3dConnector", "IFCPIPEFITTING", ".CONNECTOR.")]
        [InlineData(0, "Flange", "IFCPIPEFITTING", ".TRANSITION.")]
        [InlineData(0, "AcPpDb3dStructureLadder", "IFCSTAIR", ".LADDER.")]
        [InlineData(0, "Tank", "IFCTANK", ".STORAGE.")]
        [InlineData(0, "Widget", "IFCBUILDINGELEMENTPROXY", "$")]
        [InlineData(1, "ASTWELD", "IFCFASTENER", ".WELD.")]
        [InlineData(1, "ASTANCHOR", "IFCMECHANICALFASTENER", ".ANCHORBOLT.")]
        [InlineData(1, "ASTANCHOR", "IFCMECHANICALFASTENER", ".BOLT.", "IFCBUILDINGSTOREY", ReleaseVersion.IFC2x3)]
        [InlineData(1, "TIE BEAM", "IFCMEMBER", ".MEMBER.")]
        [InlineData(1, "STRIP FOUNDATION", "IFCFOOTING", ".FOOTING_BEAM.")]
        [InlineData(1, "CLADDING SHEET", "IFCCOVERING", ".CLADDING.")]
        [InlineData(1, "FLAT", "IFCBEAM", ".NOTDEFINED.", "IFCBUILDING")]
        [InlineData(1, "Widget", "IFCBUILDINGELEMENTPROXY", "$")]
        public void ClassNameGivesElementType(int mode, string cls, string entity, string type, string host = "IFCBUILDINGSTOREY",
            ReleaseVersion release = ReleaseVersion.IFC4X3)
        {
            IfcFile f = Run(mode, null, new[] { Part(cls).Cyl(100, 10) }, release: release);

            string e = f.One(entity);
            Assert.Equal(type, f[e].Last());
            Assert.Equal(host, f.Type(f.Container(e)));
        }

        /// <summary>
        /// 150 characters are expected whole, while 151 are expected cut to 149.
        /// </summary>
        [Theory]
        [InlineData(150, 150)]
        [InlineData(151, 149)]
        public void LongPropertyValuesAreCut(int length, int kept)
        {
            BrepSimpleClone part = Part("Valve").Cyl(100, 10);
            part._plnt.PropNames.Add("NOTE");
            part._plnt.PropValues.Add(new string('x', length));

            IfcFile f = Run(0, null, new[] { part });

            // Phase=500 comes first in every plant property set these tests check.
            Assert.Equal("Valve[Phase=500;NOTE=" + new string('x', kept) + "]", Assert.Single(f.PropertySets()));
        }

        /// <summary>
        /// Repeated knots collapse into distinct values with counts. For example, "0 0 0 0.5 1 1 1"
        /// gives multiplicities 3,1,3 and knots 0, 0.5, 1.
        /// </summary>
        [Theory]
        [InlineData("0 0 0 1 1 1", "3,3", "0 1")]
        [InlineData("0 0 0 0.5 1 1 1", "3,1,3", "0 0.5 1")]
        public void NurbsKnotsGetTheirMultiplicities(string knots, string multiplicities, string distinct)
        {
            IFCNurbCurve curve = new IFCNurbCurve { degree = 2, StartPt = P(0, 0), EndPt = P(2, 0), ControlPoints = { P(0, 0), P(1, 1), P(2, 0) } };
            curve.uKnots.AddRange(knots.Split(' ').Select(k => double.Parse(k, CultureInfo.InvariantCulture)));
            BrepSimpleClone part = Part("Widget");
            part._nurbSurfaces.Add(new IFCNurbSurface { nurbCurves = { curve } });

            IfcFile f = Run(0, null, new[] { part });

            // Attribute 0 of the spline is its degree, attribute 5 the multiplicities and
            // attribute 6 the distinct knots.
            List<string> spline = f[f.One("IFCBSPLINECURVEWITHKNOTS")];
            Assert.Equal("2", spline[0]);
            Assert.Equal("(" + multiplicities + ")", spline[5]);
            Assert.Equal(distinct.Split(' ').Select(k => double.Parse(k, CultureInfo.InvariantCulture)), Nums(spline[6]));
        }

        /// <summary>
        /// A sweep of -1.55 is expected to snap to π/2, while -1.4 stays as 1.4. With FullTorus,
        /// the sweep is 2π whatever the angle.
        /// </summary>
        [Theory]
        [InlineData(-1.55, false, Math.PI / 2)]
        [InlineData(-1.4, false, 1.4)]
        [InlineData(-1.55, true, 2 * Math.PI)]
        public void TorusSweepSnapsToQuarterTurn(double angle, bool full, double swept)
        {
            BrepSimpleClone part = Part("Widget");
            part._toruses.Add(new IFCTorus { MajorRadius = 100, MinorRadius = 10, Angle = angle, FullTorus = full, ReferenceAxis = V(1, 0, 0), AxisOfSymmetry = V(0, 0, 1) });

            IfcFile f = Run(0, null, new[] { part });

            List<string> solid = f[f.One("IFCREVOLVEDAREASOLID")];
            // Attribute 3 of the revolved solid is its angle, which is compared as a magnitude.
            Assert.Equal(swept, Num(solid[3]));
            // The profile's last attribute is expected to be the minor radius, 10.
            Assert.Equal(10, Num(f[solid[0]].Last()));
        }

        /// <summary>
        /// The second triangle's first point is 0.00005 off (1,0,0). A tolerance of 0.0001 merges
        /// it, giving 4 vertices. A tolerance of 0.00001 keeps it, giving 5.
        /// </summary>
        [Theory]
        [InlineData(0.0001, 4, "1,2,3 2,4,3 1,2,4,3")]
        [InlineData(0.00001, 5, "1,2,3 4,5,3 1,2,5,3")]
        public void MeshIndexerMergesPointsWithinTolerance(double tolerance, int vertices, string faces)
        {
            List<List<PointXYZ>> polygons = new List<List<PointXYZ>>
            {
                new List<PointXYZ> { P(0, 0), P(1, 0), P(0, 1) },
                new List<PointXYZ> { P(1, 0, 0.00005), P(1, 1), P(0, 1) },
                new List<PointXYZ> { P(0, 0), P(1, 0), P(1, 1), P(0, 1) }
            };

            // Faces hold one-based indices in first-seen order, and later polygons reuse earlier
            // vertices. The quad's (1,1) takes index 4 when the points are merged and 5 when they
            // are not.
            IndexedMesh mesh = MeshIndexer.GenerateIndices(polygons, tolerance);

            Assert.Equal(vertices, mesh.Vertices.Count);
            Assert.Equal(faces, string.Join(" ", mesh.Faces.Select(x => string.Join(",", x))));
        }
    }
}
