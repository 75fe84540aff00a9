/*
 * Turns parts read from a CAD model into IFC entities in a GeometryGym database. Solids are built
 * from cylinder, cone, torus, sphere and tessellated-face data, and curves from NURBS, arc, circle
 * and line data. Geometry helpers wrap each result in a body representation, colour it from the
 * current part, and add it to the shared ShapeArray. Property helpers read the names and values of
 * _currentPart into property sets, which they attach to an element through
 * IfcRelDefinesByProperties. Callers must configure the generator with Set and the setters, fill
 * _db, ShapeArray and _currentPart, and only then call the geometry and property helpers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using GeometryGym.Ifc;
using Vec = GeometryGym.Ifc.IfcVector;
using Line = GeometryGym.Ifc.IfcLine;
using Point = GeometryGym.Ifc.IfcCartesianPoint;
using PolyLoop = GeometryGym.Ifc.IfcPolyLoop;
using IfcCustomProps;
using System.Linq;



namespace IFCoutCommon
{
    /// <summary>
    /// Shared base for the export classes. Every geometry and property method reads the mutable
    /// fields below, so one instance handles one part at a time.
    /// </summary>
    internal class IFCGenerator
    {
        /// <summary>
        /// When true, AddShape and AddShapeAll attach a surface style to each model whose part
        /// colour is not pure black.
        /// </summary>
        protected bool m_bShowColor;

        protected List<List<PointXYZ>> AllPoints;
        protected List<int> AllPointsIndexes;
        protected List<IfcCartesianPoint> cartpts;
        protected Dictionary<int, IfcCartesianPoint> pointsDict;
        /// <summary>
        /// Helper created by Set when the mode is not zero. It stays null in mode zero.
        /// </summary>
        IfcUtils_ADVS _IfcUtils_ADVS = null;
        /// <summary>
        /// Helper created by Set when the mode is zero. It stays null in any other mode.
        /// </summary>
        IfcUtils _IfcUtils = null;
        int _imode;
        /// <summary>
        /// Used in CreateText to build the font model name, so text styles get distinct names only
        /// if this counter changes between calls.
        /// </summary>
        protected int _iNumAdded = 0;

        //IfcUtils
        protected DatabaseIfc _db;
        /// <summary>
        /// All IFC entities below are created inside this database. It must be assigned before any
        /// geometry or property method runs.
        /// </summary>
        protected IfcProductDefinitionShape _rep;
        protected IfcBuilding _building;
        protected IfcBuildingStorey _storey;
        protected IfcRelContainedInSpatialStructure _containment;
        protected IfcProject _project;
        /// <summary>
        /// Returned as-is by GetCount.
        /// </summary>
        internal int _iCounter;
        protected bool _IsQuasi;
        int NumOfEntities;
        /// <summary>
        /// Each curve conversion in SetFacesFromNurbSurface sets this to GeometricCurveSet and
        /// leaves it that way for later shapes.
        /// </summary>
        protected ShapeRepresentationType shapeRepType = ShapeRepresentationType.SweptSolid;



        //IFCutility
        protected List<IfcShapeRepresentation> ShapeArray;
        protected bool _bCombineSolids;
        protected List<IfcSolidModel> _AllSolidsUnion;
        protected List<IfcSolidModel> _AllSolidsSubtract;
        protected IfcAdvancedBrep _PlanesAdvancedBrep;
        protected StringCollection entNames;
        protected const string CurrentVersion = "IFCout / IFCout Cloud version 2025.02.19";
        private string _sFile = "";

        protected bool _bUseCustomProps = false;
        private bool _bExportWithValueOnly = false;
        protected bool _bExportLayer = false;
        /// <summary>
        /// Grouped puts all properties in one set named after the tag. Tabbed with templates routes
        /// SetProperties to the template methods.
        /// </summary>
        private ExportedPropertyMode _ExportedPropertyMode = ExportedPropertyMode.Grouped;
        /// <summary>
        /// Set by SetProperties from the tag and read by AddAllProps to decide whether a "BLOCK
        /// NAME" value renames the element.
        /// </summary>
        private bool bSpecialPart = false;

        protected double PI = Math.PI;

        /// <summary>
        /// The part being exported. Its property names and values are paired by index, and its
        /// colour and transparency drive styling. Replace it before handling each new part.
        /// </summary>
        protected Plant3DPartData _currentPart = new Plant3DPartData();

        public string csMessage = "";
        protected string SolidModel = "SweptSolid";
        /// <summary>
        /// Number of decimal places Prec keeps.
        /// </summary>
        protected int RoundVal = 5;
        /// <summary>
        /// Incremented once for each shape that AddShape or AddShapeAll builds.
        /// </summary>
        protected int identifier = 1;
        protected BrepSimpleClone _brepSimpleClone = new BrepSimpleClone();
        protected string sFile = "";
        /// <summary>
        /// Passed to the helper created by Set. Change it before calling Set, or the helper keeps
        /// the old release.
        /// </summary>
        protected ReleaseVersion _ReleaseVersion = ReleaseVersion.IFC4X3;
        protected PointIndex _pi;

        protected IFCUnits _IFCUnits = IFCUnits.Millimetre;
        bool _bReduceFileSize = true;
        private bool isInsulation = false;

        /// <summary>
        /// Templates of property sets used in Tabbed mode. Each pairs an OriginalName tag filter
        /// with a list of PropData entries.
        /// </summary>
        private List<CustomizedProps> _customProps = new List<CustomizedProps>();

        /// <summary>
        /// Name of the single property set in SetProperties when the mode is not Grouped and this
        /// is non-empty.
        /// </summary>
        internal string _GroupTabName = "";

        internal List<Feature> _uFeatures = new List<Feature>();
        internal List<Feature> _vFeatures = new List<Feature>();

        internal int ptIndex = -1;

        internal IFCGenerator()
        {
        }

        internal void ReduceFileSize(bool bval)
        {
            _bReduceFileSize = bval;
        }

        internal int GetCount()
        {
            return _iCounter;
        }

        internal void SetFilePath(string s)
        {
            sFile = s;
        }

        /// <summary>
        /// Rounds to RoundVal (5) decimals using the default midpoint-to-even rule, so 0.1234567
        /// becomes 0.12346. Directions and placements use it to drop tiny floating-point noise.
        /// </summary>
        protected double Prec(double d)
        {
            return Math.Round(d, RoundVal);
        }

        /// <summary>
        /// Returns a new vector with each component passed through Prec. The input is left
        /// unchanged.
        /// </summary>
        protected VectorXYZ PrecV(VectorXYZ vec)
        {
            return new VectorXYZ(Prec(vec.x), Prec(vec.y), Prec(vec.z));
        }

        /// <summary>
        /// Returns a fixed count that does not depend on any state.
        /// </summary>
        protected int GetNumPoints()
        {
            return 15;
        }

        internal void SetExportWithValueOnly(bool b)
        {
            _bExportWithValueOnly = b;
        }

        internal void SetUsecustomProps(bool b)
        {
            _bUseCustomProps = b;
        }

        internal void SetExportLayer(bool b)
        {
            _bExportLayer = b;
        }

        internal void SetExportedPropertyMode(ExportedPropertyMode mode)
        {
            _ExportedPropertyMode = mode;
        }

        internal void SetGroupTabName(string sname) { _GroupTabName = sname; }

        /// <summary>
        /// Keeps the caller's list itself rather than a copy. SetProperties checks this list for
        /// null, so passing null simply turns off the template path.
        /// </summary>
        internal void SetcustomProps(List<CustomizedProps> customProps)
        {
            _customProps = customProps;
        }

        /// <summary>
        /// Stores both lists by reference for later use by derived code.
        /// </summary>
        internal void SetFeatures(List<Feature> uFeatures, List<Feature> vFeatures)
        {
            _uFeatures = uFeatures;
            _vFeatures = vFeatures;
        }

        internal void SetNumOfEntities(int num)
        {
            NumOfEntities = num;
        }

        internal void SetQuasi(bool b)
        {
            _IsQuasi = b;
        }

        /// <summary>
        /// Builds a plain text literal at origin, with refDirection as its X axis and a 15-unit
        /// font style. The representation is pushed into ShapeArray, so ShapeArray must already
        /// exist.
        /// </summary>
        protected void CreateTextLiteral(string text, IfcCartesianPoint origin, IfcDirection refDirection)
        {
            IfcAxis2Placement3D placement = new IfcAxis2Placement3D(origin);
            placement.Location = origin;

            placement.RefDirection = refDirection;
            IfcTextLiteral textLiteral = new IfcTextLiteral(text, placement, IfcTextPath.LEFT);

            List<string> fam = new List<string>();
            fam.Add("Arial Black");
            // The styled item links the style to the literal inside _db. It does not need to be
            // stored, because the database keeps the relationship.
            IfcTextStyle iftext = new IfcTextStyle(new IfcTextStyleFontModel(_db, "XX", fam, new IfcPositiveLengthMeasure(15)));
            IfcStyledItem istyle = new IfcStyledItem(textLiteral, iftext);

            IfcShapeRepresentation textRep = new IfcShapeRepresentation(textLiteral, ShapeRepresentationType.Annotation2D);
            ShapeArray.Add(textRep);
        }


        /// <summary>
        /// Creates a standalone annotation under _building instead of adding a shape to ShapeArray.
        /// Its box is height by twice the height, centred, and faces along the text normal.
        /// </summary>
        protected void CreateText(CEText txt)
        {
            string str = txt.Text;

            IfcCartesianPoint origin = new IfcCartesianPoint(_db, txt.Point.x, txt.Point.y, txt.Point.z);
            IfcDirection refDirection = new IfcDirection(_db, txt.Normal.x, txt.Normal.y, txt.Normal.z);

            IfcAxis2Placement3D placement = new IfcAxis2Placement3D(origin);
            placement.Location = origin;
            // The text normal becomes the placement's Z axis, so the text lies in the plane
            // perpendicular to Normal.
            placement.Axis = refDirection;
            Double height = txt.height;

            // Extent is height by 2×height; for a height of 2.5 the box is 2.5 by 5.0.
            IfcPlanarExtent planarXYZ = new IfcPlanarExtent(_db, height, height * 2);

            IfcTextLiteralWithExtent textExt = new IfcTextLiteralWithExtent(str, placement
                , IfcTextPath.LEFT, planarXYZ, IfcBoxAlignment.CENTRE);

            List<string> fam = new List<string> { "Arial", "sans-serif" };

            // Font size equals the text height, and the style name is built from _iNumAdded, for
            // example "3_x".
            IfcTextStyle txtStyl = new IfcTextStyle(new IfcTextStyleFontModel(_db,
                 _iNumAdded.ToString() + "_x", fam, new IfcLengthMeasure(txt.height))
            { FontWeight = "bold", FontStyle = "normal" });

            IfcStyledItem istyle = new IfcStyledItem(textExt, txtStyl);

            IfcShapeRepresentation textRep = new IfcShapeRepresentation(textExt, ShapeRepresentationType.Annotation2D);
            IfcProductDefinitionShape pSRep = new IfcProductDefinitionShape(textRep);
            IfcAnnotation annoText = new IfcAnnotation(_building, null, pSRep);
            annoText.Name = str;
            annoText.PredefinedType = IfcAnnotationTypeEnum.DIMENSION;
        }

        /// <summary>
        /// Writes every non-blank part value into one property set named after PnPClassName. Values
        /// are paired with PropNames by position, and names beyond the end of PropValues are
        /// skipped.
        /// </summary>
        protected void SetProperties(IfcElement ps)
        {
            string pname = _currentPart.PnPClassName;

            int ipartPropCount = 0;
            List<IfcProperty> pprop = new List<IfcProperty>();

            foreach (string s in _currentPart.PropNames)
            {
                if (_currentPart.PropValues.Count > ipartPropCount)
                {
                    if (_currentPart.PropValues[ipartPropCount].Trim().Length > 0)
                    {
                        string valno = _currentPart.PropValues[ipartPropCount];

                        // A value over 150 characters is cut to its first 149; a 200-character
                        // value keeps characters 0 to 148.
                        if (_currentPart.PropValues[ipartPropCount].Length > 150)
                            valno = _currentPart.PropValues[ipartPropCount].Substring(0, 149);

                        pprop.Add(new IfcPropertySingleValue(_db, s, valno));
                    }
                }
                // The index advances for every name, including skipped ones, so names and values
                // stay aligned.
                ipartPropCount++;
            }

            try
            {
                // No set is created when every value is blank, so layer and colour are only
                // written alongside at least one real property.
                if (pprop.Count > 0)
                {
                    IfcPropertySet pset = new IfcPropertySet(pname, pprop);


                    if (_bExportLayer)
                    {
                        pset.AddProperty(new IfcPropertySingleValue(_db, "LAYER", _currentPart.Find("LAYER")));
                        // Colour is written as "R,G,B" text, for example "255,0,128".
                        pset.AddProperty(new IfcPropertySingleValue(_db, "Color", _currentPart.Red.ToString() + "," + _currentPart.Green.ToString() + "," + _currentPart.Blue.ToString()));
                    }

                    IfcRelDefinesByProperties defProp = new IfcRelDefinesByProperties(ps, pset);
                }
            }
            catch { }
        }

        /// <summary>
        /// For a group whose Name equals the tag, each of its property sets gets a ClassName
        /// property holding the tag. Otherwise nothing changes.
        /// </summary>
        private void SetOneCustomizedGroup(CustomizedProps groupcustomprop, string tag)
        {
            for (int i = 0; i < groupcustomprop.groupProps.Count; i++)
            {
                IfcPropertySet gr = groupcustomprop.groupProps[i];
                if (groupcustomprop.Name.Equals(tag))
                {
                    gr.AddProperty(new IfcPropertySingleValue(_db, "ClassName", tag));
                }
            }
        }

        /// <summary>
        /// For each template entry, finds the first part property whose trimmed name matches the
        /// template's ModifiedProperty and writes it under the template's name. Later duplicates
        /// are ignored because of the break.
        /// </summary>
        private void AddCustomProps(List<PropData> _PropData, IfcPropertySet iprop)
        {
            for (int pd = 0; pd < _PropData.Count; pd++)
            {
                string modProp = _PropData[pd].ModifiedProperty;
                for (int cp = 0; cp < _currentPart.PropNames.Count; cp++)
                {
                    if (_currentPart.PropNames[cp].Trim().Equals(modProp.Trim()) && _currentPart.PropValues.Count > cp)
                    {
                        // The value is trimmed before writing, unlike in AddAllProps, which keeps
                        // surrounding spaces.
                        string val = _currentPart.PropValues[cp].Trim();
                        if (_bExportWithValueOnly)
                        {
                            // In value-only mode an empty matched property is dropped, but the
                            // break still stops the search, so a later duplicate with a value is
                            // not used.
                            if (val.Length > 0)
                            {
                                iprop.AddProperty(new IfcPropertySingleValue(_db, modProp, val));
                            }
                        }
                        else
                        {
                            iprop.AddProperty(new IfcPropertySingleValue(_db, modProp, val));
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies every part property into iprop, applying tag-specific renaming rules on the way.
        /// Name comparisons ignore case because both sides are upper-cased.
        /// </summary>
        private void AddAllProps(IfcPropertySet iprop, string tag, IfcElement ps, bool bSpecialPart)
        {
            for (int i = 0; i < _currentPart.PropNames.Count; i++)
            {
                string prop = _currentPart.PropNames[i];
                // LAYER is left out here because SetAutoCADProp writes it only when layer export
                // is on.
                if (prop.ToUpper().Equals("LAYER"))
                    continue;

                if (_currentPart.PropValues.Count > i)
                {
                    if (_bExportWithValueOnly)
                    {
                        if (_currentPart.PropValues[i].Trim().Length == 0)
                            continue;
                    }
                    string val = _currentPart.PropValues[i];
                    if (val.Length > 150)
                        val = _currentPart.PropValues[i].Substring(0, 149);

                    // Renaming happens before the PLATE skip below, so a PLATE's "NAME" can still
                    // rename the element even though "BOM: NAME" is never written.
                    if (bSpecialPart && prop.ToUpper().Equals("BLOCK NAME"))
                    {
                        ps.Name = val;
                    }

                    if (tag.ToUpper().Equals("PLATE") && prop.ToUpper().Equals("NAME"))
                    {
                        ps.Name = val;
                    }

                    // For plates, "BOM: NAME" is dropped from the set entirely.
                    if (tag.ToUpper().Equals("PLATE") && prop.ToUpper().Equals("BOM: NAME"))
                        continue;

                    if (tag.ToUpper().Equals("BEAM") && prop.ToUpper().Equals("BOM: NAME"))
                    {
                        ps.Name = val;
                    }
                    if (tag.ToUpper().Equals("BOLT") && prop.ToUpper().Equals("NAME"))
                    {
                        ps.Name = val;
                    }
                    // Underscores become spaces for WSA-prefixed names, so "WSA_PART_ID" is
                    // written as "WSA PART ID". The original case is kept.
                    if (prop.ToUpper().StartsWith("WSA_") || prop.ToUpper().StartsWith("WSA "))
                    {
                        string newProp = prop.Replace("_", " ");
                        if (prop.Contains("ID"))
                        {
                            newProp = prop.Replace("_", " ");
                        }
                        iprop.AddProperty(new IfcPropertySingleValue(_db, newProp, val));
                    }
                    else
                    {
                        iprop.AddProperty(new IfcPropertySingleValue(_db, prop, val));
                    }
                }
            }
        }



        /// <summary>
        /// Adds the shared leading properties of every set built through SetProperties or the
        /// templates. Layer and colour appear only when layer export is on, and Phase is always
        /// added.
        /// </summary>
        private void SetAutoCADProp(IfcElement ps, IfcPropertySet iprop)
        {
            if (_bExportLayer)
            {
                string sLayer = _currentPart.Find("LAYER");
                // A blank layer value is skipped, but the colour is still written.
                if (sLayer.Trim().Length > 0)
                    iprop.AddProperty(new IfcPropertySingleValue(_db, "LAYER", sLayer));

                iprop.AddProperty(new IfcPropertySingleValue(_db, "Color", _currentPart.Red.ToString() + "," + _currentPart.Green.ToString() + "," + _currentPart.Blue.ToString()));
            }
            iprop.AddProperty(new IfcPropertySingleValue(_db, "Phase", new IfcLabel("500")));
        }

        /// <summary>
        /// The getter returns the field, which is null until Set runs in a non-zero mode.
        /// </summary>
        internal IfcUtils_ADVS IfcUtils_ADVS
        {
            get
            {
                if (_IfcUtils_ADVS != null)
                {
                    return _IfcUtils_ADVS;
                }
                return null;
            }
            set
            {
                // The setter only assigns when the reference differs, so setting the same instance
                // again changes nothing.
                if (_IfcUtils_ADVS != value)
                {
                    _IfcUtils_ADVS = value;
                }
            }
        }

        internal IfcUtils IfcUtils
        {
            get
            {
                if (_IfcUtils != null)
                {
                    return _IfcUtils;
                }
                return null;
            }
            set
            {
                if (_IfcUtils != value)
                {
                    _IfcUtils = value;
                }
            }
        }




        /// <summary>
        /// Mode 0 creates an IfcUtils helper, and any other mode creates an IfcUtils_ADVS helper
        /// that also takes project, building and storey names. Only one of the two is created, and
        /// the other keeps its previous value.
        /// </summary>
        internal void Set(int imode, ReleaseVersion release, string sFile, bool bShowColor, string ProjectName, string BuildingName, string StoreyName)
        {
            _imode = imode;
            _sFile = sFile;
            this._ReleaseVersion = release;
            if (_imode == 0)
            {
                _IfcUtils = new IfcUtils(_ReleaseVersion, _sFile, bShowColor);
            }
            else
            {
                _IfcUtils_ADVS = new IfcUtils_ADVS(_ReleaseVersion, _sFile, bShowColor, ProjectName, BuildingName, StoreyName);
            }


        }

        /// <summary>
        /// Always creates a fresh point in _db from the given coordinates, so equal coordinates
        /// produce separate point entities.
        /// </summary>
        protected void GetPointFromList(ref IfcCartesianPoint cpt, PointXYZ pt0)
        {
            cpt = new IfcCartesianPoint(_db, pt0.x, pt0.y, pt0.z);
        }

        /// <summary>
        /// Turns any exception from CreateTorus into null, so callers treat failed geometry as no
        /// geometry.
        /// </summary>
        protected IfcSolidModel DoSingleTorus(IFCTorus torus)
        {
            try
            {
                return CreateTorus(torus);
            }
            catch
            {
                return null;
            }
        }

        protected IfcSolidModel DoSingleCone(IFCCone cone)
        {
            try
            {
                return CreateCone(cone);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a closed profile from the given points and revolves it one full turn (2π) about
        /// the local X axis of a placement at pt1. The placement uses zaxis as Z and xaxis as X,
        /// both rounded through Prec.
        /// </summary>
        protected IfcRevolvedAreaSolid GetRevolvedSolid(VectorXYZ xaxis, VectorXYZ zaxis, List<PointXYZ> Profile, PointXYZ pt1)
        {
            double angleFullRev = 2 * PI;
            List<IfcCartesianPoint> pts = new List<IfcCartesianPoint>();
            // Profile points are copied without rounding; only the placement location and
            // directions go through Prec.
            foreach (PointXYZ pt in Profile)
            {
                IfcCartesianPoint pp = null;
                GetPointFromList(ref pp, new PointXYZ(pt.x, pt.y, pt.z));
                pts.Add(pp);
            }

            IfcArbitraryClosedProfileDef profLoopDef;


            IfcDirection zdir = new IfcDirection(_db, Prec(zaxis.x), Prec(zaxis.y), Prec(zaxis.z));
            IfcDirection xDir = new IfcDirection(_db, Prec(xaxis.x), Prec(xaxis.y), Prec(xaxis.z));

            IfcCartesianPoint cpt = null;
            GetPointFromList(ref cpt, new PointXYZ(Prec(pt1.x), Prec(pt1.y), Prec(pt1.z)));

            IfcAxis2Placement3D pl = new IfcAxis2Placement3D(cpt, zdir, xDir);

            // The revolve axis is local X, expressed in the placement's coordinate system.
            IfcAxis1Placement revolveAxis = new IfcAxis1Placement(new IfcDirection(_db, 1, 0, 0));
            IfcPolyline pline = new IfcPolyline(pts);
            profLoopDef = new IfcArbitraryClosedProfileDef("pol2", pline);
            profLoopDef.ProfileType = IfcProfileTypeEnum.AREA;
            return new IfcRevolvedAreaSolid(profLoopDef, pl, revolveAxis, angleFullRev);
        }

        protected void ExportHalfCylinder(IFCHalfCylinder cy)
        {
        }

        protected void ExportExtenalSurface(IFCExternalSurface extsur)
        {
        }

        /// <summary>
        /// Converts each curve list of the surface into standalone 3D curve shapes added through
        /// AddShape, in this order: NURBS, then arcs, then circles, then lines.
        /// </summary>
        protected void SetFacesFromNurbSurface(IFCNurbSurface ns, ref List<IfcAdvancedFace> faces)
        {
            int iVal = 0;

            foreach (IFCNurbCurve initial in ns.nurbCurves)
            {
                int deg = initial.degree;
                List<IfcCartesianPoint> cpts = new List<IfcCartesianPoint>();
                foreach (PointXYZ pt in initial.ControlPoints)
                {
                    IfcCartesianPoint pp = null;
                    GetPointFromList(ref pp, new PointXYZ(pt.x, pt.y, pt.z));
                    cpts.Add(pp);
                }

                // Knot multiplicities are derived from the raw knot vector. Knots {0,0,0,1,1,1}
                // give the distinct set {0,1} and the multiplicities {3,3}.
                List<int> mult = new List<int>();
                HashSet<double> hsetKnot = new HashSet<double>();
                foreach (double knot in initial.uKnots)
                {
                    hsetKnot.Add(knot);
                }

                iVal = 0;
                foreach (double distinct in hsetKnot)
                {
                    foreach (double knot in initial.uKnots)
                    {
                        // Knots within 0.001 of a distinct value count toward its multiplicity, so
                        // near-equal knots are merged.
                        if (Math.Abs(distinct - knot) < 0.001)
                        {
                            iVal++;
                        }
                    }
                    mult.Add(iVal);
                    iVal = 0;
                }

                IfcCartesianPoint start = null;
                GetPointFromList(ref start, new PointXYZ(initial.StartPt.x, initial.StartPt.y, initial.StartPt.z));
                IfcCartesianPoint end = null;
                GetPointFromList(ref end, new PointXYZ(initial.EndPt.x, initial.EndPt.y, initial.EndPt.z));
                IfcVertexPoint sVert = new IfcVertexPoint(start);
                IfcVertexPoint eVert = new IfcVertexPoint(end);
                IfcKnotType ktype = IfcKnotType.QUASI_UNIFORM_KNOTS;
                // The distinct knots and their multiplicities come from enumerating the same set,
                // so they stay paired by position.
                IfcBSplineCurveWithKnots ibspline = new IfcBSplineCurveWithKnots(deg, cpts, mult, hsetKnot, ktype);
                shapeRepType = ShapeRepresentationType.GeometricCurveSet;
                AddShape(ibspline, "Curve3D");
            }


            foreach (CEArc arc in ns.arcCurves)
            {
                IfcCartesianPoint center = null;
                GetPointFromList(ref center, new PointXYZ(arc.Pt1.x, arc.Pt1.y, arc.Pt1.z));
                IfcCartesianPoint startPt = null;
                GetPointFromList(ref startPt, new PointXYZ(arc.Pt2.x, arc.Pt2.y, arc.Pt2.z));
                IfcCartesianPoint endPt = null;
                GetPointFromList(ref endPt, new PointXYZ(arc.Pt3.x, arc.Pt3.y, arc.Pt3.z));
                IfcAxis2Placement3D placement = new IfcAxis2Placement3D(center);
                placement.Axis = new IfcDirection(_db, arc.Normal.x, arc.Normal.y, arc.Normal.z);
                // The circle is centred at Pt1 with radius CalculatedRadius. Pt2 and Pt3 trim it
                // by Cartesian points.
                IfcCircle cirR = new IfcCircle(placement, arc.CalculatedRadius);
                cirR.Position = placement;
                bool bval = false;

                PointXYZ pfirst = new PointXYZ(arc.Pt2.x, arc.Pt2.y, arc.Pt2.z);
                PointXYZ psecond = new PointXYZ(arc.Pt3.x, arc.Pt3.y, arc.Pt3.z);
                IfcCartesianPoint vert = null;
                GetPointFromList(ref vert, new PointXYZ(pfirst.x, pfirst.y, pfirst.z));
                IfcCartesianPoint vert1 = null;
                GetPointFromList(ref vert1, new PointXYZ(psecond.x, psecond.y, psecond.z));

                IfcVertexPoint sVert = new IfcVertexPoint(vert);
                IfcVertexPoint eVert = new IfcVertexPoint(vert1);


                IfcTrimmingSelect trimst = new IfcTrimmingSelect(startPt);
                IfcTrimmingSelect trimend = new IfcTrimmingSelect(endPt);

                IfcTrimmedCurve trc = new IfcTrimmedCurve(cirR, trimst, trimend, bval, IfcTrimmingPreference.CARTESIAN);
                // When the library reports no sense agreement, the trimmed curve is rebuilt with
                // the opposite flag.
                if (!trc.SenseAgreement)
                {
                    trc = new IfcTrimmedCurve(cirR, trimst, trimend, !bval, IfcTrimmingPreference.CARTESIAN);
                }

                shapeRepType = ShapeRepresentationType.GeometricCurveSet;
                AddShape(trc, "Curve3D");
            }

            foreach (CECircle cir in ns.circleCurves)
            {

                PointXYZ center = new PointXYZ(cir.Center.x, cir.Center.y, cir.Center.z);

                IfcCartesianPoint cirLocation = null;
                GetPointFromList(ref cirLocation, new PointXYZ(center.x, center.y, center.z));

                IfcVertexPoint sVert = new IfcVertexPoint(cirLocation);

                IfcAxis2Placement3D placement = new IfcAxis2Placement3D(cirLocation);
                placement.Axis = new IfcDirection(_db, cir.Normal.x, cir.Normal.y, cir.Normal.z);
                // A full circle is added as-is, with no trimming.
                IfcCircle cirR = new IfcCircle(placement, cir.Radius);
                cirR.Position = placement;
                shapeRepType = ShapeRepresentationType.GeometricCurveSet;
                AddShape(cirR, "Curve3D");
            }


            foreach (CELine line in ns.lineCurves)
            {
                PointXYZ pfirst = new PointXYZ(line.StartPt.x, line.StartPt.y, line.StartPt.z);
                PointXYZ psecond = new PointXYZ(line.EndPt.x, line.EndPt.y, line.EndPt.z);
                VectorXYZ norvec = line.Perp;
                IfcCartesianPoint IfcStart = null;
                GetPointFromList(ref IfcStart, new PointXYZ(pfirst.x, pfirst.y, pfirst.z));
                // The line runs from StartPt along the Perp direction, with a magnitude equal to
                // the start-to-end distance. For ends (0,0,0) and (3,4,0) the magnitude is 5.
                IfcVector vecdirection90 = new IfcVector(new IfcDirection(_db, norvec.x, norvec.y, norvec.z), pfirst.DistanceTo(psecond));
                IfcLine ifcLine = new IfcLine(IfcStart, vecdirection90);
                shapeRepType = ShapeRepresentationType.GeometricCurveSet;
                AddShape(ifcLine, "Curve3D");
            }

        }

        /// <summary>
        /// Revolves the two-point profile pt1–pt4 around conebase. Cones with an absolute length of
        /// 1 or less return null, so a cone of length 0.8 produces no solid.
        /// </summary>
        protected IfcRevolvedAreaSolid CreateCone(IFCCone cone)
        {
            double coneLength = cone.Length;


            if (Math.Abs(coneLength) > 1)
            {
                List<PointXYZ> Profile = new List<PointXYZ>();
                Profile.Add(cone.pt1);
                Profile.Add(cone.pt4);
                // AxisOfSymmetry is passed as the placement's X direction and ReferenceAxis as its
                // Z direction.
                return GetRevolvedSolid(cone.AxisOfSymmetry, cone.ReferenceAxis, Profile, cone.conebase);
            }

            return null;
        }

        /// <summary>
        /// Treats the sample points as a closed outline and revolves it a full turn about local X
        /// at the sphere centre. With no sample points it returns null.
        /// </summary>
        protected IfcRevolvedAreaSolid CreateSphere(IFCSphere sphere)
        {
            try
            {
                List<IfcCartesianPoint> pts = new List<IfcCartesianPoint>();
                if (sphere.SamplePoints.Count == 0)
                    return null;
                foreach (PointXYZ pt in sphere.SamplePoints)
                {
                    IfcCartesianPoint pp = null;
                    GetPointFromList(ref pp, new PointXYZ(pt.x, pt.y, pt.z));
                    pts.Add(pp);
                }



                // The first sample point is appended again so the polyline ends where it starts,
                // closing the profile loop.
                IfcCartesianPoint pp1 = null;
                GetPointFromList(ref pp1, new PointXYZ(sphere.SamplePoints[0].x, sphere.SamplePoints[0].y, sphere.SamplePoints[0].z));
                pts.Add(pp1);
                IfcPolyline pline = new IfcPolyline(pts);
                IfcArbitraryClosedProfileDef profLoopDef = new IfcArbitraryClosedProfileDef("pol2", pline);
                IfcCartesianPoint pp2 = null;
                GetPointFromList(ref pp2, new PointXYZ(sphere.Center.x, sphere.Center.y, sphere.Center.z));
                // The placement has only a location, so its axes default to the global directions.
                IfcAxis2Placement3D pl = new IfcAxis2Placement3D(pp2);


                IfcAxis1Placement revolveAxis = new IfcAxis1Placement(new IfcDirection(_db, 1, 0, 0));
                return new IfcRevolvedAreaSolid(profLoopDef, pl, revolveAxis, 2 * Math.PI);
            }
            catch { return null; }

        }

        /// <summary>
        /// Returns null if CreateSphere throws. CreateSphere itself already returns null on its own
        /// exceptions.
        /// </summary>
        protected IfcSolidModel DoSingleSphere(IFCSphere sphere)
        {
            try
            {
                return CreateSphere(sphere);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A cylinder whose start and end coincide gives null, so no zero-length solid is built.
        /// </summary>
        protected IfcSolidModel CreateCylinder(IFCCylinder cy)
        {
            double dt = cy.startPt.DistanceTo(cy.endPt);
            if (dt > 0)
            {
                return GetExtrusion(cy);
            }
            return null;
        }

        /// <summary>
        /// Builds a full circle centred on Center, with Normal as its Z axis and Perp as its X
        /// direction. If curve is not a CECircle, c1 is left untouched.
        /// </summary>
        protected void SetCircle(ref IfcCircle c1, CECurve curve)
        {
            CECircle cir = curve as CECircle;
            if (cir != null)
            {
                VectorXYZ nor = new VectorXYZ(cir.Normal.x, cir.Normal.y, cir.Normal.z);
                VectorXYZ per = new VectorXYZ(cir.Perp.x, cir.Perp.y, cir.Perp.z);

                IfcCartesianPoint ifcRingCenter = null;
                GetPointFromList(ref ifcRingCenter, new PointXYZ(cir.Center.x, cir.Center.y, cir.Center.z));

                IfcAxis2Placement3D loc = new IfcAxis2Placement3D(ifcRingCenter, new IfcDirection(_db, cir.Normal.x, cir.Normal.y, cir.Normal.z),
                     new IfcDirection(_db, per.x, per.y, per.z));
                c1 = new IfcCircle(loc, cir.Radius);
            }
        }

        /// <summary>
        /// Builds a circle from Pt1 and CalculatedRadius and trims it from Pt2 to Pt3 by Cartesian
        /// points. If curve is not a CEArc, tc is left untouched.
        /// </summary>
        protected void SetArc(ref IfcTrimmedCurve tc, CECurve curve)
        {
            CEArc arc = curve as CEArc;
            if (arc != null)
            {
                IfcCartesianPoint c = null;
                GetPointFromList(ref c, new PointXYZ(arc.Pt1.x, arc.Pt1.y, arc.Pt1.z));
                IfcAxis2Placement3D placement = new IfcAxis2Placement3D(c);
                placement.Axis = new IfcDirection(_db, arc.Normal.x, arc.Normal.y, arc.Normal.z);
                IfcCircle cirR = new IfcCircle(placement, arc.CalculatedRadius);
                cirR.Position = placement;
                IfcCartesianPoint sPt = null;
                GetPointFromList(ref sPt, new PointXYZ(arc.Pt2.x, arc.Pt2.y, arc.Pt2.z));
                IfcCartesianPoint ePt = null;
                GetPointFromList(ref ePt, new PointXYZ(arc.Pt3.x, arc.Pt3.y, arc.Pt3.z));
                bool bval = false;

                IfcTrimmingSelect trimst = new IfcTrimmingSelect(sPt);
                IfcTrimmingSelect trimend = new IfcTrimmingSelect(ePt);

                tc = new IfcTrimmedCurve(cirR, trimst, trimend, bval, IfcTrimmingPreference.CARTESIAN);
                if (!tc.SenseAgreement)
                {
                    tc = new IfcTrimmedCurve(cirR, trimst, trimend, !bval, IfcTrimmingPreference.CARTESIAN);
                }


            }
        }

        /// <summary>
        /// Orients the ellipse with Normal as Z and MajorAxis as X, so MajorRadius lies along
        /// MajorAxis. If curve is not a CEEllipse, c1 is left untouched.
        /// </summary>
        protected void SetEllipse(ref IfcEllipse c1, CECurve curve)
        {
            CEEllipse ellipse = curve as CEEllipse;
            if (ellipse != null)
            {
                VectorXYZ majo = new VectorXYZ(ellipse.MajorAxis.x, ellipse.MajorAxis.y, ellipse.MajorAxis.z);
                VectorXYZ mino = new VectorXYZ(ellipse.MinorAxis.x, ellipse.MinorAxis.y, ellipse.MinorAxis.z);


                IfcCartesianPoint ifcRingCenter = null;
                GetPointFromList(ref ifcRingCenter, new PointXYZ(ellipse.Center.x, ellipse.Center.y, ellipse.Center.z));


                IfcAxis2Placement3D loc = new IfcAxis2Placement3D(ifcRingCenter, new IfcDirection(_db, ellipse.Normal.x, ellipse.Normal.y, ellipse.Normal.z),
                     new IfcDirection(_db, majo.x, majo.y, majo.z));
                c1 = new IfcEllipse(loc, ellipse.MajorRadius, ellipse.MinorRadius);
            }
        }

        /// <summary>
        /// Returns null if CreateCylinder throws.
        /// </summary>
        protected IfcSolidModel DoSingleCylinder(IFCCylinder cy)
        {
            try
            {


                return CreateCylinder(cy);

            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Sweeps a disk of the cylinder's radius along a two-point path from startPt to endPt. A
        /// radius of zero or less gives null.
        /// </summary>
        protected IfcSolidModel GetExtrusion(IFCCylinder cy)
        {
            List<System.Tuple<double, double, double>> cptList = new List<System.Tuple<double, double, double>>();
            cptList.Add(new System.Tuple<double, double, double>(cy.startPt.x, cy.startPt.y, cy.startPt.z));
            cptList.Add(new System.Tuple<double, double, double>(cy.endPt.x, cy.endPt.y, cy.endPt.z));

            if (cy.Radius > 0 && cptList.Count > 1)
            {
                IfcPolyline poly1 = new IfcPolyline(_db, cptList);
                return new IfcSweptDiskSolid(poly1, cy.Radius);
            }
            else
                return null;
        }

        /// <summary>
        /// Revolves a circle of MinorRadius, placed MajorRadius out along the profile's Y, about
        /// local X. The sweep angle is the negated torus.Angle.
        /// </summary>
        protected IfcRevolvedAreaSolid CreateTorus(IFCTorus torus)
        {
            double majorRadius = torus.MajorRadius;
            double minorRadius = torus.MinorRadius;
            PointXYZ Center = torus.Center;
            VectorXYZ refAxis = torus.ReferenceAxis;
            VectorXYZ axisOfSymetry = torus.AxisOfSymmetry;
            IfcCartesianPoint cntrpt = null;
            GetPointFromList(ref cntrpt, new PointXYZ(Center.x, Center.y, Center.z));
            // This placement and circle are created in _db but are not part of the returned solid.
            IfcAxis2Placement3D mainAxis = new IfcAxis2Placement3D(cntrpt);

            mainAxis.Axis = new IfcDirection(_db, axisOfSymetry.x, axisOfSymetry.y, axisOfSymetry.z);
            mainAxis.RefDirection = new IfcDirection(_db, refAxis.x, refAxis.y, refAxis.z);
            IfcCircle circle = new IfcCircle(mainAxis, majorRadius);
            circle.Position = mainAxis;
            double sweepAngle = 0 - torus.Angle;
            double profileRadius = majorRadius;

            // Sweeps within 1.5 to 1.58 radians are snapped to exactly π/2. A torus.Angle of
            // −1.5708 gives 1.5708, which becomes 1.5707963267948966.
            if (sweepAngle > 1.5 && sweepAngle < 1.58)
                sweepAngle = 1.5707963267948966;

            // A full torus ignores Angle and revolves 2π.
            if (torus.FullTorus)
                sweepAngle = 2 * PI;




            IfcDirection ifcDirection = new IfcDirection(_db, Prec(axisOfSymetry.x), Prec(axisOfSymetry.y), Prec(axisOfSymetry.z));
            IfcDirection ifcRefDirection = new IfcDirection(_db, Prec(refAxis.x), Prec(refAxis.y), Prec(refAxis.z));
            IfcCartesianPoint cntrpt1 = null;
            GetPointFromList(ref cntrpt1, new PointXYZ(Prec(Center.x), Prec(Center.y), Prec(Center.z)));
            // The returned solid is placed here. This placement uses the Prec-rounded centre and
            // directions instead of mainAxis.
            IfcAxis2Placement3D ifcAxis2Placement3D = new IfcAxis2Placement3D(cntrpt1, ifcRefDirection, ifcDirection);

            IfcCircleProfileDef circleProfile = new IfcCircleProfileDef(_db, "Default", minorRadius);
            // The profile circle's centre sits majorRadius along the profile's Y. Revolving about
            // X then traces a ring of that radius.
            IfcAxis2Placement2D profilePlace = new IfcAxis2Placement2D(new IfcCartesianPoint(_db, Prec(0f), Prec(profileRadius)));
            profilePlace.RefDirection = new IfcDirection(_db, 1d, 0d);
            circleProfile.Position = profilePlace;
            IfcAxis1Placement revolveAxis = new IfcAxis1Placement(new IfcDirection(_db, 1, 0, 0));
            return new IfcRevolvedAreaSolid(circleProfile, ifcAxis2Placement3D, revolveAxis, sweepAngle);
        }

        /// <summary>
        /// Reads a point already stored in cartpts. An out-of-range index, or any exception such as
        /// a null list, leaves cpt as it was.
        /// </summary>
        protected void GetPointFromList(ref IfcCartesianPoint cpt, int index)
        {
            try
            {
                if (cartpts.Count > index)
                {


                    cpt = cartpts[index];

                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Applies a surface style to model. Transparent or insulation parts use the clone's colour
        /// plus transparency, and all other parts use the part's own colour.
        /// </summary>
        private void SetColor(IfcGeometricRepresentationItem model)
        {
            if ((_currentPart.Transparency > 0 && _brepSimpleClone._IsInsulation) || (_currentPart.Transparency > 0 && _currentPart.IsTransparent))
            {
                double trans = _currentPart.Transparency;
                // Values above 1 are read as percentages, so 40 becomes 0.4. Values from 0 to 1
                // are used as given.
                if (trans > 1)
                    trans = trans / 100;
                // Colour channels from 0 to 255 are scaled to 0 to 1, so 255 becomes 1.0 and 128
                // becomes about 0.502.
                IfcSurfaceStyleRendering IfcTransRendering = new IfcSurfaceStyleRendering(new IfcColourRgb(_db, _brepSimpleClone.RED / 255d, _brepSimpleClone.GREEN / 255d, _brepSimpleClone.BLUE / 255d));
                IfcTransRendering.Transparency = trans;
                var surfaceStyle = new IfcSurfaceStyle(IfcTransRendering);
                var styledItem = new IfcStyledItem(model, surfaceStyle);
                isInsulation = true;
                // A non-transparent part that reaches this branch is insulation, so its class name
                // is changed. SetProperties(IfcElement) then names its property set "Insulation".
                if (_currentPart.IsTransparent == false)
                    _currentPart.PnPClassName = "Insulation";
            }
            else
            {


                var surfaceStyle = new IfcSurfaceStyle(
                    new IfcSurfaceStyleRendering(
                    new IfcColourRgb(_db, _currentPart.Red / 255d, _currentPart.Green / 255d, _currentPart.Blue / 255d)));
                var styledItem = new IfcStyledItem(model, surfaceStyle);
                isInsulation = false;
            }
        }

        /// <summary>
        /// Builds a two-point polyline for a CELine and styles its curve colour from the current
        /// part. If curve is not a CELine, pl is left untouched.
        /// </summary>
        protected void SetLine(ref IfcPolyline pl, CECurve curve)
        {
            CELine lin = curve as CELine;
            if (lin != null)
            {


                IfcCartesianPoint sPt = null;
                GetPointFromList(ref sPt, new PointXYZ(lin.StartPt.x, lin.StartPt.y, lin.StartPt.z));
                IfcCartesianPoint ePt = null;
                GetPointFromList(ref ePt, new PointXYZ(lin.EndPt.x, lin.EndPt.y, lin.EndPt.z));

                pl = new IfcPolyline(sPt, ePt);
                IfcColourRgb crgbn = new IfcColourRgb(_db, _currentPart.Red / 255d, _currentPart.Green / 255d, _currentPart.Blue / 255d);
                IfcCurveStyle istyled = new IfcCurveStyle(_db);
                istyled.CurveColour = crgbn;
                IfcStyledItem ifcstyle = new IfcStyledItem(pl, istyled);

            }


        }

        /// <summary>
        /// Wraps model in a "Body" representation with the given type string, optionally colours
        /// it, and appends it to ShapeArray. A null model or a null ShapeArray does nothing, and
        /// exceptions are swallowed.
        /// </summary>
        protected void AddShapeAll(IfcGeometricRepresentationItem model, string stype)
        {
            if (ShapeArray == null) return;
            if (model == null) return;

            try
            {
                // The constructor's SweptSolid type is overwritten on the next line by stype, such
                // as "Curve3D".
                IfcShapeRepresentation shape = new IfcShapeRepresentation(model, ShapeRepresentationType.SweptSolid);
                shape.RepresentationType = stype;
                shape.RepresentationIdentifier = "Body";
                identifier++;



                if (m_bShowColor)
                {
                    // Pure black (0,0,0) gets no style, so such parts are written without colour.
                    if (_currentPart.Red > 0 || _currentPart.Green > 0 || _currentPart.Blue > 0)
                        SetColor(model);
                }

                ShapeArray.Add(shape);
            }
            catch { }
        }

        /// <summary>
        /// Behaves the same as AddShapeAll. The curve conversions in this class call this one.
        /// </summary>
        protected void AddShape(IfcGeometricRepresentationItem model, string stype)
        {
            if (ShapeArray == null) return;
            if (model == null) return;

            try
            {
                IfcShapeRepresentation shape = new IfcShapeRepresentation(model, ShapeRepresentationType.SweptSolid);
                shape.RepresentationType = stype;
                shape.RepresentationIdentifier = "Body";
                identifier++;



                if (m_bShowColor)
                {
                    if (_currentPart.Red > 0 || _currentPart.Green > 0 || _currentPart.Blue > 0)
                        SetColor(model);
                }

                ShapeArray.Add(shape);
            }
            catch { }
        }

        /// <summary>
        /// Turns each point list into one planar face. Lists with fewer than 3 points are skipped,
        /// and larger polygons are kept.
        /// </summary>
        protected void DoTesselate(IFCTessellate tesel, ref List<IfcFace> faces)
        {
            for (int zz = 0; zz < tesel._AllPoints.Count; zz++)
            {
                List<PointXYZ> zpt = tesel._AllPoints[zz];
                List<IfcCartesianPoint> cptes = new List<IfcCartesianPoint>();
                for (int iv = 0; iv < zpt.Count; iv++)
                {
                    PointXYZ tpt = zpt[iv];
                    IfcCartesianPoint cpos = null;
                    // Each vertex gets a fresh point, so faces do not share point entities.
                    GetPointFromList(ref cpos, new PointXYZ(tpt.x, tpt.y, tpt.z));
                    cptes.Add(cpos);
                }
                if (zpt.Count >= 3)
                {
                    IfcFace ifcfvert = new IfcFace(new IfcFaceOuterBound(new IfcPolyLoop(cptes), true));
                    faces.Add(ifcfvert);
                }

            }
        }

        /// <summary>
        /// Keeps only point lists with exactly 3 points, so quads and larger polygons are dropped.
        /// </summary>
        protected void DoTesselateAll(IFCTessellate tesel, ref List<IfcFace> faces)
        {
            for (int zz = 0; zz < tesel._AllPoints.Count; zz++)
            {
                List<PointXYZ> zpt = tesel._AllPoints[zz];
                List<IfcCartesianPoint> cptes = new List<IfcCartesianPoint>();
                bool bProceed = true;
                for (int iv = 0; iv < zpt.Count; iv++)
                {
                    PointXYZ tpt = zpt[iv];
                    IfcCartesianPoint cpos = null;
                    GetPointFromList(ref cpos, new PointXYZ(tpt.x, tpt.y, tpt.z));
                    cptes.Add(cpos);
                }
                if (bProceed && zpt.Count == 3)
                {
                    IfcFace ifcfvert = new IfcFace(new IfcFaceOuterBound(new IfcPolyLoop(cptes), true));
                    faces.Add(ifcfvert);
                }
            }
        }

        /// <summary>
        /// Attaches a set named after the tag, holding at most layer and colour. It then adds one
        /// set per XDATA application, named after AppName.
        /// </summary>
        protected void SetPropertiesAcad(IfcElement ps, string tag)
        {
            try
            {


                IfcPropertySet pset = new IfcPropertySet(_db, tag);

                if (_bExportLayer)
                {
                    pset.AddProperty(new IfcPropertySingleValue(_db, "LAYER", _currentPart.Find("LAYER")));

                    pset.AddProperty(new IfcPropertySingleValue(_db, "Color", _currentPart.Red.ToString() + "," + _currentPart.Green.ToString() + "," + _currentPart.Blue.ToString()));
                }

                IfcRelDefinesByProperties defProp = new IfcRelDefinesByProperties(ps, pset);


                // The tag set is already attached, so it survives even when there is no XDATA.
                if (_currentPart.XDATAListCol.Count > 0)
                {

                    #region XDATA

                    foreach (XDATAList xp in _currentPart.XDATAListCol)
                    {
                        List<IfcProperty> pprop = new List<IfcProperty>();

                        string appName = xp.AppName;
                        foreach (string strProp in xp.PropValues)
                        {
                            string propVal = strProp;
                            string propName = strProp;
                            // The element name is overwritten by every XDATA string in turn, so it
                            // ends up as the last string processed.
                            ps.Name = propVal;
                            // A string of the form "name=value" splits into a name and a value;
                            // "DIA=50" gives property DIA with value 50. A string with no '=' or
                            // with several, such as "a=b=c", is used whole as both name and value.
                            string[] spl = propVal.Split('=');
                            if (xp.AppName.Equals("EXPORTPLANTO3XDATA") || spl.Length == 2)
                            {
                                if (spl.Length == 2)
                                {
                                    propVal = spl[1];
                                    propName = spl[0];

                                    ps.Name = strProp;
                                }
                            }
                            pprop.Add(new IfcPropertySingleValue(_db, propName, propVal));
                        }
                        IfcPropertySet iprop = new IfcPropertySet(appName, pprop);

                        IfcRelDefinesByProperties propXData1 = new IfcRelDefinesByProperties(ps, iprop);

                    }

                    #endregion
                }
            }
            catch { }



        }

        /// <summary>
        /// A template whose OriginalName is "ALL" applies to every tag. Otherwise the tag must match
        /// case-insensitively. Templates with no property data are skipped, so no empty sets are
        /// written.
        /// </summary>
        private void SetComponentSpecificProp(IfcElement ps, string tag)
        {
            // Each template that passes the filter gets its own new set with a random GUID. Two
            // matching templates give two sets.
            IfcPropertySet ipropNorm = null;
            foreach (CustomizedProps cpTemplate in _customProps)
            {
                if (cpTemplate._PropData.Count == 0)
                    continue;
                // The "ALL" check is case-sensitive, unlike the tag comparison in the next branch.
                if (cpTemplate.OriginalName.Equals("ALL"))
                {
                    ipropNorm = new IfcPropertySet(_db, cpTemplate.Name);
                    ipropNorm.Guid = System.Guid.NewGuid();
                    // Layer, colour and Phase are added before the template's properties, so they
                    // come first in each set.
                    SetAutoCADProp(ps, ipropNorm);
                    AddCustomProps(cpTemplate._PropData, ipropNorm);
                    IfcRelDefinesByProperties prop1 = new IfcRelDefinesByProperties(ps, ipropNorm);
                }
                else if (tag.ToUpper().Equals((cpTemplate.OriginalName.ToUpper())))
                {
                    ipropNorm = new IfcPropertySet(_db, cpTemplate.Name);
                    ipropNorm.Guid = System.Guid.NewGuid();
                    SetAutoCADProp(ps, ipropNorm);
                    AddCustomProps(cpTemplate._PropData, ipropNorm);
                    IfcRelDefinesByProperties prop1 = new IfcRelDefinesByProperties(ps, ipropNorm);
                }

            }

        }

        /// <summary>
        /// The steel variant ignores OriginalName and writes every non-empty template for every tag.
        /// </summary>
        private void SetComponentSpecificProp_Steel(IfcElement ps, string tag)
        {
            IfcPropertySet ipropNorm = null;
            foreach (CustomizedProps cpTemplate in _customProps)
            {
                if (cpTemplate._PropData.Count == 0)
                    continue;
                // The tag is not consulted, so every element gets one set per non-empty template.
                ipropNorm = new IfcPropertySet(_db, cpTemplate.Name);
                ipropNorm.Guid = System.Guid.NewGuid();
                SetAutoCADProp(ps, ipropNorm);
                AddCustomProps(cpTemplate._PropData, ipropNorm);
                IfcRelDefinesByProperties prop1 = new IfcRelDefinesByProperties(ps, ipropNorm);
            }

        }

        protected void SetProperties(IfcElement ps, string tag, bool bfromsteel = false)
        {
            // Only a SPECIALPART tag lets "BLOCK NAME" rename the element.
            if (tag.ToUpper().Equals("SPECIALPART"))
            {
                bSpecialPart = true;
            }
            else
            {
                bSpecialPart = false;
            }

            // When the part has a stored GUID, the element's GlobalId is set from it. The random
            // Guid assigned just before is replaced by that value.
            if (_currentPart.PnPGuid.Trim().Length > 0)
            {
                ps.Guid = System.Guid.NewGuid();



                ps.GlobalId = _currentPart.PnPGuid;

            }



            // Tabbed mode with at least one template writes only the template sets and returns.
            // The full property dump below is then skipped.
            if (_customProps != null && _ExportedPropertyMode == ExportedPropertyMode.Tabbed && _customProps.Count > 0)
            {
                if (!bfromsteel)
                {
                    SetComponentSpecificProp(ps, tag);

                    return;
                }
                else
                {
                    SetComponentSpecificProp_Steel(ps, tag);

                    return;
                }
            }


            try
            {
                IfcPropertySet ipropNorm;
                // Grouped mode, or an empty group name, names the set after the tag; otherwise
                // every element shares the _GroupTabName set name.
                if (_GroupTabName.Length == 0 || _ExportedPropertyMode == ExportedPropertyMode.Grouped)
                    ipropNorm = new IfcPropertySet(_db, tag);
                else
                    ipropNorm = new IfcPropertySet(_db, _GroupTabName);


                ipropNorm.Guid = System.Guid.NewGuid();
                SetAutoCADProp(ps, ipropNorm);
                // Layer, colour and Phase come first, then every part property except LAYER, with
                // the tag's renaming rules applied.
                AddAllProps(ipropNorm, tag, ps, bSpecialPart);
                
                IfcRelDefinesByProperties prop1 = new IfcRelDefinesByProperties(ps, ipropNorm);

            }
            catch
            {

            }



        }



    }
}
