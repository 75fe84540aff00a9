/*
 * Plain value holders for the geometry a host hands to the exporters. Points and vectors are
 * structs with public fields, and only PointXYZ has an operation, a Euclidean distance. CECurve is
 * an empty base that lets the five curve kinds share one list, such as BrepSimpleClone._curves.
 * The solid, surface and mesh classes only hold data, and nothing here checks that their fields
 * agree with one another.
 */
using System;
using System.Collections.Generic;

namespace IFCoutCommon
{
    /// <summary>
    /// Being a struct, a PointXYZ read from a list or field is a copy, so setting x on it leaves
    /// the stored point as it was.
    /// </summary>
    internal struct PointXYZ
    {
        internal double x, y, z;

        internal PointXYZ(double x, double y, double z)
        {
            this.x = x; this.y = y; this.z = z;
        }

        /// <summary>
        /// Straight-line distance with no tolerance. For example, (0,0,0) to (3,4,0) gives
        /// sqrt(9+16+0) = 5. MeshIndexer uses it to merge points that lie within its tolerance.
        /// </summary>
        internal double DistanceTo(PointXYZ p)
        {
            return Math.Sqrt((x - p.x) * (x - p.x) + (y - p.y) * (y - p.y) + (z - p.z) * (z - p.z));
        }
    }

    /// <summary>
    /// No operations are defined on it, so nothing here normalises a vector or checks its length.
    /// </summary>
    internal struct VectorXYZ
    {
        internal double x, y, z;

        internal VectorXYZ(double x, double y, double z)
        {
            this.x = x; this.y = y; this.z = z;
        }
    }

    // The five curve kinds are siblings: the exporters test them with "is" in different orders.
    internal abstract class CECurve { }

    /// <summary>
    /// Nothing in this file relates Perp to the direction from StartPt to EndPt.
    /// </summary>
    internal class CELine : CECurve
    {
        internal PointXYZ StartPt, EndPt;
        internal VectorXYZ Perp;
    }

    /// <summary>
    /// Pt1 is the centre, Pt2 and Pt3 the start and end of the arc.
    /// </summary>
    internal class CEArc : CECurve
    {
        internal PointXYZ Pt1, Pt2, Pt3;
        internal VectorXYZ Normal;
        /// <summary>
        /// Kept as given. Nothing here derives it from the distance between Pt1 and Pt2.
        /// </summary>
        internal double CalculatedRadius;
    }

    internal class CECircle : CECurve
    {
        internal PointXYZ Center;
        internal VectorXYZ Normal, Perp;
        internal double Radius;
    }

    internal class CEEllipse : CECurve
    {
        internal PointXYZ Center;
        internal VectorXYZ MajorAxis, MinorAxis, Normal, Perp;
        internal double MajorRadius, MinorRadius;
    }

    /// <summary>
    /// Lines and arcs are kept in separate lists, so the order of a line relative to an arc along
    /// the polyline is not recorded here.
    /// </summary>
    internal class CEPolyline : CECurve
    {
        internal List<CELine> Lines = new List<CELine>();
        internal List<CEArc> Arcs = new List<CEArc>();
    }

    internal class CEText
    {
        internal string Text = "";
        internal PointXYZ Point;
        internal VectorXYZ Normal;
        internal double height;
    }

    /// <summary>
    /// The axis runs from startPt to endPt, and Radius is measured across that axis. The example
    /// exporter builds a pipe as (0,0,0) to (2000,0,0) with radius 50.
    /// </summary>
    internal class IFCCylinder
    {
        internal PointXYZ startPt, endPt;
        internal double Radius;
        internal bool bIsVoid;
    }

    /// <summary>
    /// Holds only the bIsVoid flag and no geometry of its own.
    /// </summary>
    internal class IFCHalfCylinder
    {
        internal bool bIsVoid;
    }

    /// <summary>
    /// Angle is in radians.
    /// </summary>
    internal class IFCTorus
    {
        internal double MajorRadius, MinorRadius, Angle;
        internal PointXYZ Center;
        internal VectorXYZ ReferenceAxis, AxisOfSymmetry;
        internal bool FullTorus, bIsVoid;
    }

    internal class IFCCone
    {
        internal PointXYZ BaseCenter, pt1, pt4, conebase;
        internal double Length, apexLength, HalfAngle, Radius, totalLength;
        internal VectorXYZ AxisOfSymmetry, ReferenceAxis;
        internal bool bIsVoid;
    }

    internal class IFCSphere
    {
        /// <summary>
        /// A list of points kept beside Center; nothing here derives a radius from them.
        /// </summary>
        internal List<PointXYZ> SamplePoints = new List<PointXYZ>();
        internal PointXYZ Center;
        internal bool bIsVoid;
    }

    internal class IFCExternalSurface
    {
        internal List<PointXYZ> _points = new List<PointXYZ>();
    }

    internal class IFCNurbCurve
    {
        /// <summary>
        /// Describes a curve by its degree, ControlPoints and uKnots. StartPt and EndPt are stored
        /// separately rather than worked out from the control points.
        /// </summary>
        internal int degree;
        internal List<PointXYZ> ControlPoints = new List<PointXYZ>();
        internal List<double> uKnots = new List<double>();
        internal PointXYZ StartPt, EndPt;
    }

    internal class IFCNurbSurface
    {
        internal List<IFCNurbCurve> nurbCurves = new List<IFCNurbCurve>();
        internal List<CEArc> arcCurves = new List<CEArc>();
        internal List<CECircle> circleCurves = new List<CECircle>();
        internal List<CELine> lineCurves = new List<CELine>();
    }

    /// <summary>
    /// Outer loop in _points, hole loops in _innerpoints.
    /// </summary>
    internal class IFCFlatPlane
    {
        internal List<PointXYZ> _points = new List<PointXYZ>();
        internal List<List<PointXYZ>> _innerpoints = new List<List<PointXYZ>>();
    }

    internal class IFCTessellate
    {
        /// <summary>
        /// Each inner list is one polygon, the shape that MeshIndexer.GenerateIndices takes.
        /// </summary>
        internal List<List<PointXYZ>> _AllPoints = new List<List<PointXYZ>>();
    }

    /// <summary>
    /// Both classes have no members.
    /// </summary>
    internal class CEOpening { }

    internal class PointIndex { }
}
