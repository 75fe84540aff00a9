using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace IFCoutCommon
{
    internal enum IFCUnits { Millimetre, Centimetre, Foot, Inch, NONE, Meter }

    /// <summary>
    /// The plant data of one part: class, identity, properties (PropNames and PropValues run in
    /// parallel), colour 0..255 and extended data.
    /// </summary>
    internal class Plant3DPartData
    {
        internal string PnPClassName = "", PnPGuid = "", ExtendedType = "", RoleDescription = "";
        internal List<string> PropNames = new List<string>();
        internal List<string> PropValues = new List<string>();
        internal int Red, Green, Blue;
        internal double Transparency;
        internal bool IsTransparent;
        internal List<XDATAList> XDATAListCol = new List<XDATAList>();
        internal List<Feature> Features = new List<Feature>();

        /// <summary>
        /// The value of the named property, whatever its case, or "" when there is none.
        /// </summary>
        internal string Find(string name)
        {
            int i = PropNames.FindIndex(p => p.Equals(name, StringComparison.OrdinalIgnoreCase));
            return i >= 0 && i < PropValues.Count ? PropValues[i] : "";
        }
    }

    /// <summary>
    /// Extended data of one application, entries as "NAME=VALUE".
    /// </summary>
    internal class XDATAList
    {
        internal string AppName = "";
        internal List<string> PropValues = new List<string>();
    }

    /// <summary>
    /// A hole or opening of a part, or a grid line (StartPt to EndPt, tagged Tag1).
    /// </summary>
    internal class Feature
    {
        internal bool IsHole;
        internal PointXYZ StartPt, EndPt, Center;
        internal double HoleDimOrXDist, HoleDepthOrYDist;
        internal VectorXYZ Normal;
        internal List<PointXYZ> FeaturesPts = new List<PointXYZ>();
        internal string Tag1 = "";
    }

    /// <summary>
    /// One part as the host extracts it: its plant data and its geometry.
    /// </summary>
    internal class BrepSimpleClone
    {
        internal string Name = "";
        internal Plant3DPartData _plnt = new Plant3DPartData();
        internal StringCollection entNames = new StringCollection();
        internal bool _IsInsulation;
        internal int RED, GREEN, BLUE;
        internal List<CECurve> _curves = new List<CECurve>();
        internal List<CEText> Texts = new List<CEText>();
        internal List<IFCTessellate> _tesselates = new List<IFCTessellate>();
        internal List<IFCCylinder> _cylinders = new List<IFCCylinder>();
        internal List<IFCHalfCylinder> _halfCylinders = new List<IFCHalfCylinder>();
        internal List<IFCTorus> _toruses = new List<IFCTorus>();
        internal List<IFCSphere> _spheres = new List<IFCSphere>();
        internal List<IFCCone> _cones = new List<IFCCone>();
        internal List<IFCExternalSurface> _externalSurfaces = new List<IFCExternalSurface>();
        internal List<IFCNurbSurface> _nurbSurfaces = new List<IFCNurbSurface>();
        internal List<IFCFlatPlane> _planes = new List<IFCFlatPlane>();
        internal List<List<IFCFlatPlane>> _Multiplanes = new List<List<IFCFlatPlane>>();
        internal List<List<PointXYZ>> _AllPoints = new List<List<PointXYZ>>();
    }
}
