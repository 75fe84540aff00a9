// Stand-in for the GeometryGym IFC library (GeometryGym.Ifc): geometry, topology, profiles and presentation.
// Each entity takes its database from the db argument or from an entity argument.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GeometryGym.Ifc
{
    public interface IfcGeometricSetSelect { DatabaseIfc Database { get; } }
    public interface IfcBooleanOperand { DatabaseIfc Database { get; } }
    public interface IfcShell { DatabaseIfc Database { get; } }

    public abstract class IfcRepresentationItem : BaseClassIfc
    {
        protected IfcRepresentationItem(DatabaseIfc db) : base(db) { }
    }

    public abstract class IfcGeometricRepresentationItem : IfcRepresentationItem
    {
        protected IfcGeometricRepresentationItem(DatabaseIfc db) : base(db) { }
    }

    public class IfcCartesianPoint : IfcGeometricRepresentationItem
    {
        public IfcCartesianPoint(DatabaseIfc db, double x, double y, double z) : base(db) { Attr = new object[] { new[] { x, y, z } }; }
        public IfcCartesianPoint(DatabaseIfc db, double x, double y) : base(db) { Attr = new object[] { new[] { x, y } }; }
    }

    public class IfcDirection : IfcGeometricRepresentationItem
    {
        public IfcDirection(DatabaseIfc db, double x, double y, double z) : base(db) { Attr = new object[] { new[] { x, y, z } }; }
        public IfcDirection(DatabaseIfc db, double x, double y) : base(db) { Attr = new object[] { new[] { x, y } }; }
    }

    public class IfcVector : IfcGeometricRepresentationItem
    {
        public IfcVector(IfcDirection orientation, double magnitude) : base(orientation.Database) { Attr = new object[] { orientation, magnitude }; }
    }

    public class IfcAxis1Placement : IfcGeometricRepresentationItem
    {
        public IfcAxis1Placement(IfcDirection axis) : base(axis.Database) { Attr = new object[] { Database.World.Location, axis }; }
    }

    public class IfcAxis2Placement2D : IfcGeometricRepresentationItem
    {
        readonly IfcCartesianPoint _location;
        public IfcAxis2Placement2D(IfcCartesianPoint location) : base(location.Database) { _location = location; }
        public IfcDirection RefDirection { get; set; }
        internal override void Args(List<object> a) { a.Add(_location); a.Add(RefDirection); }
    }

    public class IfcAxis2Placement3D : IfcGeometricRepresentationItem
    {
        public IfcAxis2Placement3D(IfcCartesianPoint placement) : base(placement.Database) { Location = placement; }
        public IfcAxis2Placement3D(IfcCartesianPoint location, IfcDirection axis, IfcDirection refDirection) : this(location) { Axis = axis; RefDirection = refDirection; }
        public IfcCartesianPoint Location { get; set; }
        public IfcDirection Axis { get; set; }
        public IfcDirection RefDirection { get; set; }
        internal override void Args(List<object> a) { a.Add(Location); a.Add(Axis); a.Add(RefDirection); }
    }

    public class IfcPlanarExtent : IfcGeometricRepresentationItem
    {
        public IfcPlanarExtent(DatabaseIfc db, double sizeInX, double sizeInY) : base(db) { Attr = new object[] { sizeInX, sizeInY }; }
    }

    public class IfcTextLiteral : IfcGeometricRepresentationItem
    {
        public IfcTextLiteral(string literal, IfcAxis2Placement3D placement, IfcTextPath path) : base(placement.Database) { Attr = new object[] { literal, placement, path }; }
    }

    public class IfcTextLiteralWithExtent : IfcTextLiteral
    {
        // IfcBoxAlignment.CENTRE is the label 'center'.
        public IfcTextLiteralWithExtent(string literal, IfcAxis2Placement3D placement, IfcTextPath path, IfcPlanarExtent extent, IfcBoxAlignment alignment)
            : base(literal, placement, path) { Attr = new object[] { literal, placement, path, extent, "center" }; }
    }

    public abstract class IfcCartesianPointList : IfcGeometricRepresentationItem
    {
        protected IfcCartesianPointList(DatabaseIfc db, IEnumerable<double[]> coordinates) : base(db) { Attr = new object[] { coordinates.ToList() }; }
    }

    public class IfcCartesianPointList2D : IfcCartesianPointList
    {
        public IfcCartesianPointList2D(DatabaseIfc db, List<Tuple<double, double>> coordinates) : base(db, coordinates.Select(t => new[] { t.Item1, t.Item2 })) { }
    }

    public class IfcCartesianPointList3D : IfcCartesianPointList
    {
        public IfcCartesianPointList3D(DatabaseIfc db, List<Tuple<double, double, double>> coordinates) : base(db, coordinates.Select(t => new[] { t.Item1, t.Item2, t.Item3 })) { }
    }

    public abstract class IfcCurve : IfcGeometricRepresentationItem, IfcGeometricSetSelect
    {
        protected IfcCurve(DatabaseIfc db) : base(db) { }
    }

    public class IfcLine : IfcCurve
    {
        public IfcLine(IfcCartesianPoint pnt, IfcVector dir) : base(pnt.Database) { Attr = new object[] { pnt, dir }; }
    }

    public class IfcPolyline : IfcCurve
    {
        public IfcPolyline(List<IfcCartesianPoint> points) : base(points[0].Database) { Attr = new object[] { points.ToList() }; }
        public IfcPolyline(DatabaseIfc db, List<Tuple<double, double, double>> points) : base(db) { Attr = new object[] { points.Select(t => new IfcCartesianPoint(db, t.Item1, t.Item2, t.Item3)).ToList() }; }
        public IfcPolyline(IfcCartesianPoint start, IfcCartesianPoint end) : this(new List<IfcCartesianPoint> { start, end }) { }
    }

    public abstract class IfcConic : IfcCurve
    {
        protected IfcConic(IfcAxis2Placement3D position, params double[] sizes) : base(position.Database) { Position = position; Attr = sizes.Cast<object>().ToArray(); }
        public IfcAxis2Placement3D Position { get; set; }
        internal override void Args(List<object> a) { a.Add(Position); base.Args(a); }
    }

    public class IfcCircle : IfcConic
    {
        public IfcCircle(IfcAxis2Placement3D position, double radius) : base(position, radius) { }
    }

    public class IfcEllipse : IfcConic
    {
        public IfcEllipse(IfcAxis2Placement3D position, double semiAxis1, double semiAxis2) : base(position, semiAxis1, semiAxis2) { }
    }

    /// <summary>
    /// This stub holds only a Cartesian point, and IfcTrimmedCurve writes that point as each trim.
    /// IFC also lets a trim be given as a parameter value, which this stub cannot hold.
    /// </summary>
    public class IfcTrimmingSelect
    {
        internal readonly IfcCartesianPoint Point;
        public IfcTrimmingSelect(IfcCartesianPoint point) { Point = point; }
    }

    public class IfcTrimmedCurve : IfcCurve
    {
        public IfcTrimmedCurve(IfcCurve basisCurve, IfcTrimmingSelect trim1, IfcTrimmingSelect trim2, bool senseAgreement, IfcTrimmingPreference preference) : base(basisCurve.Database)
        {
            SenseAgreement = senseAgreement;
            Attr = new object[] { basisCurve, new[] { trim1.Point }, new[] { trim2.Point }, senseAgreement, preference };
        }

        public bool SenseAgreement { get; }
    }

    public class IfcBSplineCurveWithKnots : IfcCurve
    {
        public IfcBSplineCurveWithKnots(int degree, List<IfcCartesianPoint> controlPoints, List<int> multiplicities, IEnumerable<double> knots, IfcKnotType knotSpec) : base(controlPoints[0].Database)
        {
            Attr = new object[] { degree, controlPoints.ToList(), new Raw(".UNSPECIFIED."), new Raw(".U."), new Raw(".U."), multiplicities.ToList(), knots.ToList(), knotSpec };
        }
    }

    public class IfcIndexedPolyCurve : IfcCurve
    {
        public IfcIndexedPolyCurve(IfcCartesianPointList2D points) : base(points.Database) { Attr = new object[] { points, null, null }; }
    }

    public class IfcGeometricSet : IfcGeometricRepresentationItem
    {
        public IfcGeometricSet(IEnumerable<IfcGeometricSetSelect> elements) : base(elements.First().Database) { Attr = new object[] { elements.ToList() }; }
    }

    public class IfcGeometricCurveSet : IfcGeometricSet
    {
        public IfcGeometricCurveSet(IEnumerable<IfcGeometricSetSelect> elements) : base(elements) { }
    }

    public abstract class IfcSolidModel : IfcGeometricRepresentationItem, IfcBooleanOperand
    {
        protected IfcSolidModel(DatabaseIfc db) : base(db) { }
    }

    /// <summary>
    /// Here this is empty, abstract and outside the solid model hierarchy, so no advanced B-rep can
    /// be built. In IFC4, IfcAdvancedBrep is a concrete solid bounded by a closed shell of advanced
    /// faces.
    /// </summary>
    public abstract class IfcAdvancedBrep { }

    public class IfcRevolvedAreaSolid : IfcSolidModel
    {
        public IfcRevolvedAreaSolid(IfcProfileDef sweptArea, IfcAxis2Placement3D position, IfcAxis1Placement axis, double angle) : base(sweptArea.Database) { Attr = new object[] { sweptArea, position, axis, angle }; }
    }

    public class IfcExtrudedAreaSolid : IfcSolidModel
    {
        public IfcExtrudedAreaSolid(IfcProfileDef sweptArea, IfcAxis2Placement3D position, IfcDirection direction, double depth) : base(sweptArea.Database) { Attr = new object[] { sweptArea, position, direction, depth }; }
    }

    public class IfcSweptDiskSolid : IfcSolidModel
    {
        public IfcSweptDiskSolid(IfcCurve directrix, double radius) : base(directrix.Database) { Attr = new object[] { directrix, radius, null, null, null }; }
    }

    public class IfcFacetedBrep : IfcSolidModel
    {
        public IfcFacetedBrep(IfcClosedShell outer) : base(outer.Database) { Attr = new object[] { outer }; }
    }

    public class IfcBooleanResult : IfcGeometricRepresentationItem, IfcBooleanOperand
    {
        public IfcBooleanResult(IfcBooleanOperator op, IfcBooleanOperand first, IfcBooleanOperand second) : base(first.Database) { Attr = new object[] { op, first, second }; }
    }

    public class IfcShellBasedSurfaceModel : IfcGeometricRepresentationItem
    {
        public IfcShellBasedSurfaceModel(IfcShell shell) : base(shell.Database) { Attr = new object[] { new[] { shell } }; }
    }

    public abstract class IfcTessellatedFaceSet : IfcGeometricRepresentationItem
    {
        protected IfcTessellatedFaceSet(IfcCartesianPointList3D coordinates) : base(coordinates.Database) { }
        public bool Closed { get; set; }
    }

    public class IfcTriangulatedFaceSet : IfcTessellatedFaceSet
    {
        public IfcTriangulatedFaceSet(IfcCartesianPointList3D coordinates, List<Tuple<int, int, int>> coordIndex) : base(coordinates)
        {
            Attr = new object[] { coordinates, null, null, coordIndex.Select(t => new[] { t.Item1, t.Item2, t.Item3 }).ToList(), null };
        }

        internal override void Args(List<object> a) { base.Args(a); a[1] = Closed; }
    }

    public class IfcPolygonalFaceSet : IfcTessellatedFaceSet
    {
        public IfcPolygonalFaceSet(IfcCartesianPointList3D coordinates, List<IfcIndexedPolygonalFace> faces) : base(coordinates) { Attr = new object[] { coordinates, null, faces.ToList(), null }; }
        internal override void Args(List<object> a) { base.Args(a); a[1] = Closed; }
    }

    public class IfcIndexedPolygonalFace : IfcRepresentationItem
    {
        public IfcIndexedPolygonalFace(DatabaseIfc db, List<int> coordIndex) : base(db) { Attr = new object[] { coordIndex.ToList() }; }
    }

    public abstract class IfcTopologicalRepresentationItem : IfcRepresentationItem
    {
        protected IfcTopologicalRepresentationItem(DatabaseIfc db) : base(db) { }
    }

    public class IfcVertexPoint : IfcTopologicalRepresentationItem
    {
        public IfcVertexPoint(IfcCartesianPoint point) : base(point.Database) { Attr = new object[] { point }; }
    }

    public abstract class IfcLoop : IfcTopologicalRepresentationItem
    {
        protected IfcLoop(DatabaseIfc db) : base(db) { }
    }

    public class IfcPolyLoop : IfcLoop
    {
        public IfcPolyLoop(List<IfcCartesianPoint> polygon) : base(polygon[0].Database) { Attr = new object[] { polygon.ToList() }; }
    }

    public class IfcFaceBound : IfcTopologicalRepresentationItem
    {
        public IfcFaceBound(IfcLoop bound, bool orientation) : base(bound.Database) { Attr = new object[] { bound, orientation }; }
    }

    public class IfcFaceOuterBound : IfcFaceBound
    {
        public IfcFaceOuterBound(IfcLoop bound, bool orientation) : base(bound, orientation) { }
    }

    public class IfcFace : IfcTopologicalRepresentationItem
    {
        public IfcFace(IfcFaceOuterBound bound) : this(new List<IfcFaceBound> { bound }) { }
        public IfcFace(List<IfcFaceBound> bounds) : base(bounds[0].Database) { Attr = new object[] { bounds.ToList() }; }
    }

    /// <summary>
    /// Here this is empty and abstract, with no bounds or surface, so it cannot be built or put
    /// into a shell. In IFC4, IfcAdvancedFace is a concrete face that lies on a surface and is
    /// bounded by edges.
    /// </summary>
    public abstract class IfcAdvancedFace { }

    public class IfcClosedShell : IfcTopologicalRepresentationItem, IfcShell
    {
        public IfcClosedShell(List<IfcFace> faces) : base(faces[0].Database) { Attr = new object[] { faces.ToList() }; }
    }

    public abstract class IfcProfileDef : BaseClassIfc
    {
        readonly string _name;
        protected IfcProfileDef(DatabaseIfc db, string name) : base(db) { _name = name; }
        public IfcProfileTypeEnum ProfileType { get; set; } = IfcProfileTypeEnum.AREA;
        internal override void Args(List<object> a) { a.Add(ProfileType); a.Add(_name); base.Args(a); }
    }

    public class IfcArbitraryClosedProfileDef : IfcProfileDef
    {
        public IfcArbitraryClosedProfileDef(string name, IfcCurve outerCurve) : base(outerCurve.Database, name) { Attr = new object[] { outerCurve }; }
    }

    public class IfcCircleProfileDef : IfcProfileDef
    {
        readonly double _radius;
        public IfcCircleProfileDef(DatabaseIfc db, string name, double radius) : base(db, name) { _radius = radius; }
        public IfcAxis2Placement2D Position { get; set; }
        internal override void Args(List<object> a) { base.Args(a); a.Add(Position); a.Add(_radius); }
    }

    public class IfcColourRgb : BaseClassIfc
    {
        public IfcColourRgb(DatabaseIfc db, double red, double green, double blue) : base(db) { Attr = new object[] { null, red, green, blue }; }
    }

    public class IfcSurfaceStyleRendering : BaseClassIfc
    {
        readonly IfcColourRgb _colour;
        public IfcSurfaceStyleRendering(IfcColourRgb surfaceColour) : base(surfaceColour.Database) { _colour = surfaceColour; }
        public double? Transparency { get; set; }
        internal override void Args(List<object> a) { a.Add(_colour); a.Add(Transparency); a.AddRange(new object[6]); a.Add(new Raw(".NOTDEFINED.")); }
    }

    public abstract class IfcPresentationStyle : BaseClassIfc
    {
        protected IfcPresentationStyle(DatabaseIfc db) : base(db) { }
    }

    public class IfcSurfaceStyle : IfcPresentationStyle
    {
        public IfcSurfaceStyle(IfcSurfaceStyleRendering rendering) : base(rendering.Database) { Attr = new object[] { null, new Raw(".BOTH."), new[] { rendering } }; }
    }

    public class IfcCurveStyle : IfcPresentationStyle
    {
        public IfcCurveStyle(DatabaseIfc db) : base(db) { }
        public IfcColourRgb CurveColour { get; set; }
        internal override void Args(List<object> a) { a.AddRange(new object[] { null, null, null, CurveColour, null }); }
    }

    public class IfcTextStyleFontModel : BaseClassIfc
    {
        readonly string _name;
        readonly List<string> _family;
        readonly IfcSizeSelect _size;
        public IfcTextStyleFontModel(DatabaseIfc db, string name, List<string> family, IfcSizeSelect size) : base(db) { _name = name; _family = family.ToList(); _size = size; }
        public string FontStyle { get; set; }
        public string FontWeight { get; set; }
        internal override void Args(List<object> a) { a.AddRange(new object[] { _name, _family, FontStyle, null, FontWeight, _size }); }
    }

    public class IfcTextStyle : IfcPresentationStyle
    {
        public IfcTextStyle(IfcTextStyleFontModel font) : base(font.Database) { Attr = new object[] { null, null, null, font, null }; }
    }

    public class IfcStyledItem : IfcRepresentationItem
    {
        public IfcStyledItem(IfcRepresentationItem item, IfcPresentationStyle style) : base(item.Database) { Attr = new object[] { item, new[] { style }, null }; }
    }
}
