/*
 * Turns one part's geometry snapshot at a time into IFC entities in a single GeometryGym database,
 * then writes that database to a file. The constructor builds the project, building, storey and
 * containment relation. Each GenerateIFCModel call stores the part in shared fields
 * (_brepSimpleClone, _currentPart, AllPoints, a fresh ShapeArray) and runs DoOneEntity, which
 * builds grid axes and hands meshes, curves and solids to AddShape. CreateFromRepresentation then
 * wraps ShapeArray in one product shape and creates an element whose IFC class follows the part's
 * class name. CreateTheIFCFile is called last, after every part has been added.
 */
using GeometryGym.Ifc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Media3D;
using static IFCoutCommon.MeshIndexer;

namespace IFCoutCommon
{
    internal class IfcUtils_ADVS : IFCGenerator
    {
        private List<CEOpening> openings;
        private IfcBooleanResult boolean;
        private double gridfact = 1d;

        /// <summary>
        /// Sets up the database and the fixed spatial tree: project, then building, then storey at
        /// elevation 0, then the containment relation on that storey. The elements made later are
        /// created on _storey. ProjectName, BuildingName and StoreyName must not be null, because
        /// Trim is called on each of them directly.
        /// </summary>
        internal IfcUtils_ADVS(ReleaseVersion release, string _sFile,
                              bool bShowColor, string ProjectName, string BuildingName, string StoreyName)
        {
            m_bShowColor = bShowColor;
            _ReleaseVersion = release;
            _iCounter = 0;
            _db = new DatabaseIfc(true, release);
            // RoundVal and _IFCUnits come from the base class. They must already hold their values
            // here, because the tolerance and the project length unit are fixed when the database
            // and project are created.
            _db.Tolerance = RoundVal;
            string sProjectName = ProjectName;
            // A blank or whitespace-only project name falls back to the output file name without
            // its extension, so "Plant.ifc" gives "Plant".
            if (sProjectName.Trim().Length == 0)
            {
                sProjectName = Path.GetFileNameWithoutExtension(_sFile);
            }

            string sBuildingName = BuildingName;
            if (sBuildingName.Trim().Length == 0)
            {
                sBuildingName = "Structure 0";
            }
            // The building is created before the project because the IfcProject constructors below
            // take the building as their first argument.
            _building = new IfcBuilding(_db, sBuildingName);
            _db.Factory.ApplicationVersion = CurrentVersion;
            _db.Factory.ApplicationFullName = "IFCoutCommon";
            // This sets the organization that the factory records as the author of the model.
            _db.Factory.Organization = new IfcOrganization(_db, "Harbor Geometry Works");

            // Chooses the project length unit from _IFCUnits. Any value not listed here, like the
            // Millimetre case, ends up as MILLI.
            if (_IFCUnits == IFCUnits.Millimetre)
            {
                _project = new IfcProject(_building, sProjectName, IfcUnitAssignment.Length.MILLI);
            }
            else if (_IFCUnits == IFCUnits.Centimetre)
            {
                _project = new IfcProject(_building, sProjectName, IfcUnitAssignment.Length.CENTI);
            }
            else if (_IFCUnits == IFCUnits.Foot)
            {
                _project = new IfcProject(_building, sProjectName, IfcUnitAssignment.Length.FOOT);
            }
            else if (_IFCUnits == IFCUnits.Inch)
            {
                _project = new IfcProject(_building, sProjectName, IfcUnitAssignment.Length.INCH);
            }
            else if (_IFCUnits == IFCUnits.Meter)
            {
                _project = new IfcProject(_building, sProjectName, IfcUnitAssignment.Length.METRE);
            }
            else
            {
                _project = new IfcProject(_building, sProjectName, IfcUnitAssignment.Length.MILLI);
            }

            string sStoreyName = StoreyName;
            if (sStoreyName.Trim().Length == 0)
            {
                sStoreyName = "Default Storey";
            }
            // Blank storey names become "Default Storey". The storey sits at elevation 0 inside
            // the building.
            _storey = new IfcBuildingStorey(_building, sStoreyName, 0);
            _containment = new IfcRelContainedInSpatialStructure(_storey);
            // The path is kept for CreateTheIFCFile. Nothing is written to disk until that method
            // runs.
            sFile = _sFile;
        }

        /// <summary>
        /// Any exception thrown while creating the point is swallowed, and cpt then keeps the value
        /// the caller passed in. At every call site in this class that value is null, so a curve
        /// built from the result can receive a null point.
        /// </summary>
        private void GetPointFromList(ref IfcCartesianPoint cpt, PointXYZ pt)
        {
            try
            {
                cpt = new IfcCartesianPoint(_db, pt.x, pt.y, pt.z);
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Unlike GetPointFromList this has no try block, so a failure passes up to the enclosing
        /// catch in DoOneEntity. That catch abandons the remaining curves.
        /// </summary>
        private void GetDirectionFromList(ref IfcDirection cpt, VectorXYZ pt)
        {
            cpt = new IfcDirection(_db, pt.x, pt.y, pt.z);
        }

        /// <summary>
        /// Builds one closed shell from a set of planar faces. A plane whose export throws is
        /// skipped, and the shell is made from the faces that succeeded. An empty list, or a list
        /// where every plane fails, still yields a shell with no faces, so shell is always assigned
        /// on return.
        /// </summary>
        private void DoOneClosedShell(List<IFCFlatPlane> planes, ref IfcClosedShell shell)
        {
            List<IfcFace> faces = new List<IfcFace>();
            foreach (IFCFlatPlane item in planes)
            {
                try
                {
                    ExportPlane(item, ref faces);
                }
                catch
                {
                    continue;
                }
            }
             shell = new IfcClosedShell(faces);
        }

        /// <summary>
        /// Does the same as DoOneClosedShell but wraps the shell in a faceted brep.
        /// </summary>
        private void DoOneShell(List<IFCFlatPlane> planes, ref IfcFacetedBrep model)
        {
            // Faces are collected the same way as in DoOneClosedShell: a plane that throws is
            // dropped and the loop moves on.
            List<IfcFace> faces = new List<IfcFace>();
            foreach (IFCFlatPlane item in planes)
            {
                try
                {
                    ExportPlane(item, ref faces);
                }
                catch
                {
                    continue;
                }
            }
            IfcClosedShell ifsShell = new IfcClosedShell(faces);
            // model is assigned even when every plane failed, so callers get a brep around a shell
            // that may have no faces.
            model = new IfcFacetedBrep(ifsShell);
        }

        /// <summary>
        /// Cuts every feature of _currentPart out of model by chaining boolean DIFFERENCE results,
        /// then adds the final result as a SolidModel shape. With three features the result is
        /// ((model − f1) − f2) − f3, and each step wraps the one before it. Any exception skips
        /// AddShape entirely, so the part loses this body instead of getting a partly cut one. If
        /// the part has no features, nothing is added, which is why DoNormalPlanes only calls this
        /// when features exist.
        /// </summary>
        private void SetOpenings(IfcFacetedBrep model)
        {
            try
            {
                if (_currentPart.Features.Count > 0)
                {
                    IfcBooleanResult boolean = null;
                    int nCuts = 0;
                    foreach (Feature item in _currentPart.Features)
                    {
                        // A hole is a circular cut modelled as a disk swept along the straight
                        // segment from StartPt to EndPt.
                        if (item.IsHole) // Circle
                        {
                            var points = new List<Tuple<double, double, double>>
                            {
                                    new Tuple<double,double, double>(item.StartPt.x, item.StartPt.y,item.StartPt.z),
                                    new Tuple<double, double, double>(item.EndPt.x, item.EndPt.y,item.EndPt.z)
                            };

                            IfcSolidModel holeSolid = null;
                            // HoleDimOrXDist is treated as a diameter and halved to get the sweep
                            // radius. A value of 20 gives a radius of 10.
                            holeSolid = new IfcSweptDiskSolid(new IfcPolyline(_db, points), item.HoleDimOrXDist * 0.5);
                            if (nCuts == 0)
                            {
                                // The first cut subtracts from the original brep. Each later cut
                                // subtracts from the previous boolean result.
                                boolean = new IfcBooleanResult(IfcBooleanOperator.DIFFERENCE, model, holeSolid);
                            }
                            else
                            {
                                boolean = new IfcBooleanResult(IfcBooleanOperator.DIFFERENCE, boolean, holeSolid);
                            }
                            nCuts++;
                        }
                        else
                        {
                            // For Opening initiate a temporary shape from the top down
                            var depth = item.HoleDepthOrYDist*5;

                            // For a non-hole opening, FeaturesPts gives the outline, Center gives
                            // the placement origin and Normal gives the extrusion direction. The
                            // extrusion depth is five times HoleDepthOrYDist, so a value of 12
                            // extrudes the cutter 60 units.
                            new IfcAxis2Placement3D(new IfcCartesianPoint(_db, 0, 0, 0)).Axis = new IfcDirection(_db, item.Normal.x, item.Normal.y, item.Normal.z);
                            List<IfcCartesianPoint> polypoints = new List<IfcCartesianPoint>();
                            foreach (var pt in item.FeaturesPts)
                            {
                                polypoints.Add(new IfcCartesianPoint(_db, pt.x, pt.y, pt.z));
                            }

                            var polyline = new IfcPolyline(polypoints);
                            // The outline polyline becomes a closed profile named "Default". The
                            // profile is then extruded from a placement at the feature centre.
                            var arbprofile = new IfcArbitraryClosedProfileDef("Default", polyline);
                            IfcAxis2Placement3D ifcOrigPnt =
                                new IfcAxis2Placement3D(new IfcCartesianPoint(_db, item.Center.x, item.Center.y, item.Center.z));

                            var extrude = new IfcExtrudedAreaSolid(arbprofile, ifcOrigPnt,
                                new IfcDirection(_db, item.Normal.x, item.Normal.y, item.Normal.z), depth);
                            if (nCuts == 0)
                            {
                                boolean = new IfcBooleanResult(IfcBooleanOperator.DIFFERENCE, model, extrude);
                            }
                            else
                            {
                                boolean = new IfcBooleanResult(IfcBooleanOperator.DIFFERENCE, boolean, extrude);
                            }
                            nCuts++;
                        }
                    }
                    if (nCuts > 0 && boolean != null)
                    {
                         // boolean now holds the last link of the chain, and that link contains
                         // every earlier cut.
                         AddShape(boolean, SolidModel);
                    }
                    else
                    {
                        AddShape(model, SolidModel);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each point list in the tessellation becomes one planar face with a single outer loop.
        /// The new faces are appended to the caller's list, so faces from several tessellations can
        /// collect into one list. Lists with fewer than three points produce no face.
        /// </summary>
        private void DoTesselate(IFCTessellate tesel, ref List<IfcFace> faces)
        {
            for (int i = 0; i < tesel._AllPoints.Count; i++)
            {
                List<PointXYZ> lstPoints = tesel._AllPoints[i];
                List<IfcCartesianPoint> cpts = new List<IfcCartesianPoint>();
                for (int j = 0; j < lstPoints.Count; j++)
                {
                    PointXYZ pt = lstPoints[j];
                    IfcCartesianPoint cpt = new IfcCartesianPoint(_db, pt.x, pt.y, pt.z);
                    cpts.Add(cpt);
                }

                if (lstPoints.Count >= 3)
                {
                    var face = new IfcFace(new IfcFaceOuterBound(new IfcPolyLoop(cpts), true));
                   faces.Add (face);
                }
            }
        }

        /// <summary>
        /// Builds brep-style geometry from three sources on the snapshot. Each group in
        /// _Multiplanes becomes its own faceted brep. _planes becomes a single brep that gets
        /// feature cuts when the current part has features. All tessellations are merged into one
        /// shell-based surface model. Each source has its own guard, so a failure in one does not
        /// stop the next.
        /// </summary>
        void DoNormalPlanes(BrepSimpleClone brepSimpleClone)
        {
            if (brepSimpleClone._Multiplanes.Count > 0)
            {
                int it = 0;
                try
                {
                    foreach (var cols in brepSimpleClone._Multiplanes)
                    {
                        try
                        {
                            // cartpts and AllPointsIndexes are base-class lists that
                            // CreateAllPoints appends to. Resetting them first means each group
                            // starts with only its own points, taken from AllPoints at the same
                            // position as the group.
                            cartpts = new List<IfcCartesianPoint>();
                            AllPointsIndexes = new List<int>();
                            CreateAllPoints(it);
                            IfcFacetedBrep model = null;
                            DoOneShell(cols, ref model);
                            // A group that throws is skipped by the inner catch. The counter below
                            // is still incremented, so later groups stay paired with the matching
                            // entry in AllPoints.
                            AddShape(model, "Brep");
                        }
                        catch (Exception)
                        {
                        }
                        it++;
                    }
                }
                catch
                {
                }
            }
            if (brepSimpleClone._planes.Count > 0)
            {
                try
                {
                    cartpts = new List<IfcCartesianPoint>();
                    AllPointsIndexes = new List<int>();
                    // The single plane set always uses the first entry of AllPoints.
                    CreateAllPoints(0);
                    IfcClosedShell shell = null;
                    DoOneClosedShell(brepSimpleClone._planes, ref shell);
                    // DoOneClosedShell always assigns shell, so in practice this check only guards
                    // against a changed helper.
                    if (shell != null)
                    {
                        IfcFacetedBrep modelshell = new IfcFacetedBrep(shell);
                        if (_currentPart.Features.Count > 0)
                        {
                            // With features present, SetOpenings adds the cut result itself.
                            // Otherwise the plain brep is added here.
                            SetOpenings(modelshell);
                        }
                        else
                        {
                            AddShape(modelshell, "Brep");
                        }
                    }
                }
                catch
                {
                }
            }
            if (brepSimpleClone._tesselates.Count > 0)
            {
                List<IfcFace> faces = new List<IfcFace>();
                // This loop reads the tessellations from the _brepSimpleClone field, which
                // GenerateIFCModel sets to the same snapshot, rather than from the parameter.
                foreach (IFCTessellate item in _brepSimpleClone._tesselates)
                {
                    DoTesselate(item, ref faces);
                }
                if (faces.Count > 0)
                {
                    // All tessellation faces go into one closed shell, wrapped as a surface model.
                    IfcShellBasedSurfaceModel ifcShellBasedSurfaceModel = new IfcShellBasedSurfaceModel(new IfcClosedShell(faces));
                    AddShape(ifcShellBasedSurfaceModel, "Brep");
                }
	        }
        }

        /// <summary>
        /// Makes a grid axis from only the X and Y of the feature's start and end points, so the Z
        /// values are dropped. A feature from (0,0,5) to (10,0,5) becomes the 2D line (0,0)–(10,0).
        /// Tag1 is used as the axis tag, and the axis is appended to the caller's list.
        /// </summary>
        void CreateOneAxis(ref List<IfcGridAxis> uAxes, Feature fe)
        {
            var points = new List<Tuple<double, double>>
                            {
                                    new Tuple<double, double>(fe.StartPt.x, fe.StartPt.y),
                                    new Tuple<double, double>(fe.EndPt.x, fe.EndPt.y)
                            };

            IfcIndexedPolyCurve polyline = new IfcIndexedPolyCurve(new IfcCartesianPointList2D(_db, points));
            var axis = new IfcGridAxis(fe.Tag1, polyline, false);
            axis.AxisTag = fe.Tag1;
            uAxes.Add(axis);
        }

        /// <summary>
        /// Runs the export steps for one part in a fixed order: grid axes, indexed meshes, curves,
        /// texts, then half cylinders, tori, spheres, cones, external surfaces, cylinders and NURBS
        /// surfaces. Every geometry item is handed to AddShape, which lets CreateFromRepresentation
        /// later build the element from ShapeArray. Each solid section has its own try, so one
        /// failing section does not stop the later ones. An exception in the grid or mesh steps
        /// skips everything after it.
        /// </summary>
        void DoOneEntity(BrepSimpleClone brepSimpleClone)
        {
            try
            {

                var uAxes = new List<IfcGridAxis>();
                // _uFeatures and _vFeatures are base-class lists gathered before this call. Each
                // entry becomes one axis.
                foreach (var fe in _uFeatures)
                {
                    CreateOneAxis(ref uAxes, fe);
                }
               
                //Create V Axis
                var vAxes = new List<IfcGridAxis>();
                foreach (var fe in _vFeatures)
                {
                    CreateOneAxis(ref vAxes, fe);
                }

                // Returning here happens after the axes are built but before the grid is created
                // and before the u/v lists are cleared. GenerateIFCModel has already rejected a
                // null _plnt, so this only matters for other callers.
                if (brepSimpleClone._plnt == null)
                {
                    return;
                }
                if (brepSimpleClone._plnt.Features != null && brepSimpleClone._plnt.Features.Count > 0)
                {
                    foreach (var fe in brepSimpleClone._plnt.Features)
                    {
                        // A part feature counts as a grid line only if it is not a hole, has no
                        // outline points and has a non-blank tag. Such features are added to the V
                        // axes, not the U axes.
                        if (!fe.IsHole && fe.FeaturesPts.Count == 0 && fe.Tag1.Trim().Length > 0)
                            CreateOneAxis(ref vAxes, fe);
                    }
                }
                if (uAxes.Count > 0 || vAxes.Count > 0)
                {
                    // The grid is placed at the world origin, created with the storey as its host
                    // and named "Grid Lines". It is created when either direction has at least one
                    // axis.
                    IfcAxis2Placement3D ifcOrigin = new IfcAxis2Placement3D(
                    placement: new IfcCartesianPoint(_db, 0, 0, 0));
                    var grid = new IfcGrid(_storey, ifcOrigin, uAxes, vAxes) { Name = "Grid Lines" };
                }

                // The u/v lists are shared across calls. Clearing them here stops this part's axes
                // from being emitted again with the next part.
                _uFeatures.Clear();
                _vFeatures.Clear();
                DoIndexedTesselate(brepSimpleClone);
                if (brepSimpleClone._curves.Count > 0)
                {
                    try
                    {
                        // All curves share one try block, so a curve that throws stops every curve
                        // after it in this part.
                        foreach (var cvitem in brepSimpleClone._curves)
                        {
                            if (cvitem is CELine)
                            {
                                var cvline = cvitem as CELine;
                                if (cvline != null)
                                {
                                    IfcCartesianPoint cpt1 = null;
                                    // If the point cannot be created, cpt1 stays null and the
                                    // polyline below is built with a null end.
                                    GetPointFromList(ref cpt1,
                                                      new PointXYZ(cvline.StartPt.x, cvline.StartPt.y, cvline.StartPt.z));
                                    IfcCartesianPoint cpt2 = null;
                                    GetPointFromList(ref cpt2,
                                                      new PointXYZ(cvline.EndPt.x, cvline.EndPt.y, cvline.EndPt.z));
                                    IfcPolyline _line = new IfcPolyline(cpt1, cpt2);
                                    AddShape(_line, "Curve3D");
                                }
                            }
                            else if (cvitem is CECircle)
                            {
                                var cvCircle = cvitem as CECircle;
                                if (cvCircle != null)
                                {
                                    IfcDirection ifcNorm = null;
                                    GetDirectionFromList(ref ifcNorm, cvCircle.Normal);
                                    IfcDirection ifcXVec = null;
                                    // The circle placement uses Center as its origin, Normal as
                                    // its Z axis and Perp as its reference X direction.
                                    GetDirectionFromList(ref ifcXVec, cvCircle.Perp);
                                    IfcCartesianPoint ifcLocation = null;
                                    GetPointFromList(ref ifcLocation, new PointXYZ(cvCircle.Center.x, cvCircle.Center.y, cvCircle.Center.z));
                                    var ifcAxis3D = new IfcAxis2Placement3D(ifcLocation, ifcNorm, ifcXVec);
                                    var _circle = new IfcCircle(ifcAxis3D, cvCircle.Radius);
                                    AddShape(_circle, "Curve3D");
                                }
                            }
                            else if (cvitem is CEEllipse)
                            {
                                var cvEllipse = cvitem as CEEllipse;
                                if (cvEllipse != null)
                                {
                                    IfcDirection ifcNorm = null;
                                    GetDirectionFromList(ref ifcNorm, cvEllipse.Normal);
                                    IfcDirection ifcXVec = null;
                                    GetDirectionFromList(ref ifcXVec, cvEllipse.Perp);
                                    IfcCartesianPoint ifcLocation = null;
                                    GetPointFromList(ref ifcLocation, new PointXYZ(cvEllipse.Center.x, cvEllipse.Center.y, cvEllipse.Center.z));
                                    var ifcAxis3D = new IfcAxis2Placement3D(ifcLocation, ifcNorm, ifcXVec);
                                    // The ellipse uses the same placement rule as the circle.
                                    // MajorRadius and MinorRadius are passed in that order as the
                                    // two semi-axes.
                                    var _Ellipse = new IfcEllipse(ifcAxis3D, cvEllipse.MajorRadius, cvEllipse.MinorRadius);
                                    AddShape(_Ellipse, "Curve3D");
                                }
                            }
                            else if (cvitem is CEPolyline)
                            {
                                var cvPolyline = cvitem as CEPolyline;
                                if (cvPolyline != null)
                                {
                                    // Each line segment of the polyline becomes its own two-point
                                    // IfcPolyline and its own Curve3D shape, so one polyline with
                                    // five segments adds five shapes.
                                    var arcs = cvPolyline.Arcs;
                                    foreach (var cvline in cvPolyline.Lines)
                                    {
                                        IfcCartesianPoint cpt1 = null;
                                        GetPointFromList(ref cpt1,
                                                          new PointXYZ(cvline.StartPt.x, cvline.StartPt.y, cvline.StartPt.z));
                                        IfcCartesianPoint cpt2 = null;
                                        GetPointFromList(ref cpt2,
                                                          new PointXYZ(cvline.EndPt.x, cvline.EndPt.y, cvline.EndPt.z));

                                        IfcPolyline _line = new IfcPolyline(cpt1, cpt2);
                                        AddShape(_line, "Curve3D");
                                    }
                                }
                            }
                            else if (cvitem is CEArc)
                            {
                                var cvArc = cvitem as CEArc;
                                if (cvArc != null)
                                {
                                    IfcCartesianPoint cpt1 = null;
                                    GetPointFromList(ref cpt1,
                                                      new PointXYZ(cvArc.Pt1.x, cvArc.Pt1.y, cvArc.Pt1.z));

                                    IfcCartesianPoint cpt2 = null;
                                    GetPointFromList(ref cpt2,
                                                      new PointXYZ(cvArc.Pt2.x, cvArc.Pt2.y, cvArc.Pt2.z));

                                    IfcCartesianPoint cpt3 = null;
                                    GetPointFromList(ref cpt3,
                                                      new PointXYZ(cvArc.Pt3.x, cvArc.Pt3.y, cvArc.Pt3.z));

                                    IfcDirection ifcNorm = null;
                                    GetDirectionFromList(ref ifcNorm, cvArc.Normal);

                                    // The supporting circle is placed at Pt1 with Normal as its
                                    // axis and no reference direction. Pt2 and Pt3 are the trim
                                    // points that cut the arc out of the circle, and
                                    // CalculatedRadius is its radius.
                                    var ifcAxis3D = new IfcAxis2Placement3D(cpt1);
                                    ifcAxis3D.Axis = ifcNorm;

                                    var _circle = new IfcCircle(ifcAxis3D, cvArc.CalculatedRadius);
                                    _circle.Position = ifcAxis3D;

                                    // The arc is trimmed by Cartesian points, first with sense
                                    // false. If the built curve reports no sense agreement, it is
                                    // rebuilt with the opposite sense.
                                    bool sense = false;
                                    IfcTrimmingSelect startPnt = new IfcTrimmingSelect(cpt2);
                                    IfcTrimmingSelect endPnt = new IfcTrimmingSelect(cpt3);
                                    var _arc = new IfcTrimmedCurve(_circle, startPnt, endPnt, sense, IfcTrimmingPreference.CARTESIAN);
                                    if (!_arc.SenseAgreement)
                                    {
                                        _arc = new IfcTrimmedCurve(_circle, startPnt, endPnt, !sense, IfcTrimmingPreference.CARTESIAN);
                                    }
                                    AddShape(_arc, "Curve3D");

                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                if (brepSimpleClone.Texts.Count > 0)
                {
                    foreach (var tx in brepSimpleClone.Texts)
                    {
                        // CreateText is a base-class method, called once per text. Whatever it
                        // produces is outside the shape handling shown here.
                        CreateText(tx);
                    }

                }
                try
                {
                    if (_brepSimpleClone._halfCylinders.Count > 0)
                    {
                        foreach (var halfcyl in _brepSimpleClone._halfCylinders)
                        {
                            // Half cylinders, tori, spheres and cones all skip items flagged as
                            // voids. Only solid items become shapes.
                            if (halfcyl.bIsVoid == false)
                                ExportHalfCylinder(halfcyl);
                        }
                    }
                }
                catch
                {
                }
                //======================================TORUSES=====================================
                try
                {
                    if (_brepSimpleClone._toruses.Count > 0)
                    {
                        foreach (var tors in _brepSimpleClone._toruses)
                        {
                            if (tors.bIsVoid == false)
                            {
                                // Each primitive builder can return null, and null results are
                                // skipped so that AddShape never receives them.
                                var solidModel3 = DoSingleTorus(tors);
                                if (solidModel3 != null)
                                {
                                    AddShape(solidModel3, SolidModel);
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
                //======================================SPHERES=====================================
                try
                {
                    if (_brepSimpleClone._spheres.Count > 0)
                    {
                        foreach (var sphere in _brepSimpleClone._spheres)
                        {
                            if (sphere.bIsVoid == false)
                            {
                                var solidModel3 = DoSingleSphere(sphere);
                                if (solidModel3 != null)
                                {
                                    AddShape(solidModel3, SolidModel);
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
                //======================================CONES=====================================
                try
                {
                    if (_brepSimpleClone._cones.Count > 0)
                    {
                        foreach (var cone in _brepSimpleClone._cones)
                        {
                            if (cone.bIsVoid == false)
                            {
                                var solidModel3 = DoSingleCone(cone);
                                if (solidModel3 != null)
                                {
                                    AddShape(solidModel3, SolidModel);
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
                //======================================External Surfaces=====================================
                try
                {
                    if (_brepSimpleClone._externalSurfaces.Count > 0)
                    {
                        foreach (var exs in _brepSimpleClone._externalSurfaces)
                        { 
                            // External surfaces have no void flag check, so every item is
                            // exported.
                            ExportExtenalSurface(exs);
                        }
                    }
                   
                }
                catch
                {
                }
                //======================================CYLINDERS=====================================
                try
                {
                    if (_brepSimpleClone._cylinders.Count > 0)
                    {
                        List<IfcSolidModel> solids = new List<IfcSolidModel>();
                    
                        foreach (var cy in _brepSimpleClone._cylinders)
                        {
                            if (cy.bIsVoid == false)
                            {
                                var solidModel3 = DoSingleCylinder(cy);

                                // For parts named "Tee" or "Cross" (case ignored), the cylinder
                                // solids are collected so they can be merged. For any other part
                                // each cylinder is added on its own.
                                if (_brepSimpleClone.Name.Equals("Tee", StringComparison.CurrentCultureIgnoreCase) || _brepSimpleClone.Name.Equals("Cross", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    if (solidModel3 != null)
                                    {
                                        solids.Add(solidModel3);
                                    }
                                }
                                else
                                {
	                                if (solidModel3 != null)
	                                {
	                                    AddShape(solidModel3, SolidModel);
	                                }
								}
                            }
                        }

                        // The collected cylinders are merged. One solid is added as is. Two solids
                        // become one UNION. For more, the union nests to the left: four solids
                        // give ((s0 ∪ s1) ∪ s2) ∪ s3, which is three boolean results.
                        if ( solids.Count == 1 )
                        {
                            AddShape(solids[0], SolidModel);
                        }
                        else
                            if (solids.Count == 2)
                            {
                                IfcBooleanResult  boolean= new IfcBooleanResult (IfcBooleanOperator.UNION, solids[0], solids[1]);
                                AddShape(boolean, SolidModel);
                            }
                            else
                                if (solids.Count > 2)
                                {
                                    IfcBooleanResult boolean = new IfcBooleanResult(IfcBooleanOperator.UNION, solids[0], solids[1]);
                                    for (int i = 2; i < solids.Count; i++)
                                    {
                                        boolean = new IfcBooleanResult(IfcBooleanOperator.UNION, boolean, solids[i]);
                                    }
                                    AddShape(boolean, SolidModel);
                                }
                    }
                }
                catch
                {
                }
                //======================================NURBS=====================================
                try
                {
                    if (_brepSimpleClone._nurbSurfaces.Count > 0)
                    {
                        List<IfcAdvancedFace> faces = new List<IfcAdvancedFace>();
                        // Each NURBS surface adds its faces to the local faces list through
                        // SetFacesFromNurbSurface.
                        foreach (var surf in _brepSimpleClone._nurbSurfaces)
                        {
                            SetFacesFromNurbSurface(surf, ref faces);
                        }
                    }
                }
                catch
                {
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Builds one face from a flat plane and appends it to faces. _points is the outer loop and
        /// each list in _innerpoints is a hole loop. Planes with fewer than three outer points add
        /// nothing. For example, four outer points and one four-point hole give a face with two
        /// bounds, built from eight Cartesian points.
        /// </summary>
        void ExportPlane(IFCFlatPlane pl, ref List<IfcFace> faces)
        {
            List<PointXYZ> lstPoints = new List<PointXYZ>();
            foreach (var item in pl._points)
            {
                lstPoints.Add(item);
            }
            List<IfcCartesianPoint> cpts = new List<IfcCartesianPoint>();
            // The copy is never null here, so the count is the only real gate.
            if (lstPoints != null && lstPoints.Count > 2)
            {
                foreach (var pnt in lstPoints)
                {
                    IfcCartesianPoint cpt = new IfcCartesianPoint(_db, pnt.x,pnt.y,pnt.z);
                    cpts.Add(cpt);
                }
                IfcFaceOuterBound bound = new IfcFaceOuterBound(new IfcPolyLoop(cpts), true);
                if (pl._points.Count > 0)
                {
                    List<IfcFaceBound> faceBounds = new List<IfcFaceBound>();
                    faceBounds.Add(bound);
                    // Add holes
                    for (int i = 0; i < pl._innerpoints.Count; i++)
                    {
                        // Every hole loop is added as a plain IfcFaceBound next to the outer
                        // bound, without a point-count check. A hole loop with fewer than three
                        // points is passed to IfcPolyLoop as it is, and an exception from it is
                        // caught by the caller, which then drops the whole plane.
                        var holepoints = pl._innerpoints[i];
                        List<PointXYZ> holeptlist = new List<PointXYZ>();
                        List<IfcCartesianPoint> holecpts = new List<IfcCartesianPoint>();
                        foreach (var  hp in holepoints)
                        {
                            holeptlist.Add(hp);
                        }
                        foreach (var hpnt in holeptlist)
                        {
                            IfcCartesianPoint cpt = new IfcCartesianPoint(_db, hpnt.x, hpnt.y, hpnt.z);
                            holecpts.Add(cpt);
                        }
                        IfcFaceBound ifcBound = new IfcFaceBound(new IfcPolyLoop(holecpts), true);
                        faceBounds.Add(ifcBound);
                    }
                    IfcFace face = new IfcFace(faceBounds);
                    faces.Add(face);
                }
                else
                {
                    IfcFace face = new IfcFace(bound);
                    faces.Add(face);
                }
            }
        }

        /// <summary>
        /// Creates a plate on the storey using the product shape in _rep. Its name comes from
        /// ExtendedType, and the element is counted in _iCounter.
        /// </summary>
        private void DoPlates()
        {
            IfcPlate ifcPlate = new IfcPlate(_storey, null, _rep);
            ifcPlate.Name = _currentPart.ExtendedType;
            ifcPlate.ObjectType = "PLATE";
            SetProperties(ifcPlate, "PLATE");
            _iCounter++;
        }

        private void AddOpening(IfcElement wall)
        {
        }

        /// <summary>
        /// Chooses between beam and column from RoleDescription, with case ignored through ToUpper.
        /// Any role other than "COLUMN", including "BEAM", produces a beam. RoleDescription must
        /// not be null.
        /// </summary>
        private void DoBeams()
        {
            if (_currentPart.RoleDescription.ToUpper().Equals("BEAM"))
            {
                IfcBeam ifcBeam = new IfcBeam(_storey, null, _rep);
                ifcBeam.Name = _currentPart.ExtendedType;
                ifcBeam.PredefinedType = IfcBeamTypeEnum.BEAM;
                SetProperties(ifcBeam, "BEAM");
                _iCounter++;
            }
            else if (_currentPart.RoleDescription.ToUpper().Equals("COLUMN"))
            {
                IfcColumn ifcColumn = new IfcColumn(_storey, null, _rep);
                ifcColumn.Name = _currentPart.ExtendedType;
                ifcColumn.PredefinedType = IfcColumnTypeEnum.COLUMN;
                SetProperties(ifcColumn, "COLUMN");
                _iCounter++;
            }
            else
            {
                IfcBeam ifcBeam = new IfcBeam(_storey, null, _rep);
                ifcBeam.Name = _currentPart.ExtendedType;
                ifcBeam.PredefinedType = IfcBeamTypeEnum.BEAM;
                SetProperties(ifcBeam, "BEAM");
                _iCounter++;
            }
        }

        /// <summary>
        /// Maps PnPClassName, upper-cased and compared to fixed strings in this order, to an IFC
        /// element class, a predefined type and the tag passed to SetProperties. The first branch
        /// that matches wins. A name that matches nothing becomes a proxy named after the class.
        /// None of these branches increments _iCounter, unlike the branches in
        /// CreateFromRepresentation.
        /// </summary>
        private void DoOthers()
        {
            if (_currentPart.PnPClassName.ToUpper().Equals("RAFTER") ||
                _currentPart.PnPClassName.ToUpper().Equals("HIP RAFTER")
                || _currentPart.PnPClassName.ToUpper().Equals("CRANKED RAFTER"))
            {

                IfcMember ifcMember = new IfcMember(_storey, null, _rep);
                AddOpening(ifcMember);
                ifcMember.PredefinedType = IfcMemberTypeEnum.RAFTER;
                SetProperties(ifcMember, "RAFTER");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("VERTICAL BRACING") ||
                _currentPart.PnPClassName.ToUpper().Equals("ROOF BRACING")
                )
            {
                IfcMember ifcMember = new IfcMember(_storey, null, _rep);
                AddOpening(ifcMember);
                ifcMember.PredefinedType = IfcMemberTypeEnum.BRACE;
                SetProperties(ifcMember, "BRACE");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("TIE BEAM"))
            {
                IfcMember ifcMember = new IfcMember(_storey, null, _rep);
                AddOpening(ifcMember);
                ifcMember.PredefinedType = IfcMemberTypeEnum.MEMBER;
                SetProperties(ifcMember, "TIE_BEAM");
            }
            else if (_currentPart.PnPClassName.ToUpper().Contains("FOUNDATION"))
            {
                // This branch matches any class name that contains "FOUNDATION", so "STRIP
                // FOUNDATION" lands here. The earlier branches are exact matches and win over it.
                IfcFooting ifcMember = new IfcFooting(_storey, null, _rep);
                ifcMember.PredefinedType = IfcFootingTypeEnum.FOOTING_BEAM;
                SetProperties(ifcMember, "CONCRETEBEAM");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("FRAME"))
            {
                IfcMember ifcMember = new IfcMember(_storey, null, _rep);
                ifcMember.PredefinedType = IfcMemberTypeEnum.NOTDEFINED;
                SetProperties(ifcMember, "FRAME");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("STEP"))
            {
                IfcMember ifcMember = new IfcMember(_storey, null, _rep);
                ifcMember.PredefinedType = IfcMemberTypeEnum.NOTDEFINED;
                SetProperties(ifcMember, "STEP");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("STRINGER"))
            {
                IfcMember ifcMember = new IfcMember(_storey, null, _rep);
                AddOpening(ifcMember);
                ifcMember.PredefinedType = IfcMemberTypeEnum.STRINGER;
                SetProperties(ifcMember, "STRINGER");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("TOP LANDING")
                )
            {
                IfcMember ifcMember = new IfcMember(_storey, null, _rep);
                AddOpening(ifcMember);
                ifcMember.PredefinedType = IfcMemberTypeEnum.PLATE;
                SetProperties(ifcMember, "LANDING");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("BOTTOM LANDING")
                )
            {
                IfcMember ifcMember = new IfcMember(_storey, null, _rep);
                AddOpening(ifcMember);
                ifcMember.PredefinedType = IfcMemberTypeEnum.PLATE;
                SetProperties(ifcMember, "LANDING");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("RAILING HANDRAIL STAIR"))
            {
                IfcRailing ifcMember = new IfcRailing(_storey, null, _rep);
                ifcMember.PredefinedType = IfcRailingTypeEnum.HANDRAIL;
                SetProperties(ifcMember, "HANDRAIL");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("RAILING POST STAIR"))
            {
                IfcRailing ifcMember = new IfcRailing(_storey, null, _rep);
                ifcMember.PredefinedType = IfcRailingTypeEnum.HANDRAIL;
                SetProperties(ifcMember, "POST");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("RAILING KNEERAIL STAIR"))
            {
                IfcRailing ifcMember = new IfcRailing(_storey, null, _rep);
                ifcMember.PredefinedType = IfcRailingTypeEnum.HANDRAIL;
                SetProperties(ifcMember, "KNEERAIL");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("RAILING KICKPROFILE STAIR"))
            {
                IfcRailing ifcMember = new IfcRailing(_storey, null, _rep);
                ifcMember.PredefinedType = IfcRailingTypeEnum.HANDRAIL;
                SetProperties(ifcMember, "KICKPROFILE");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("CURVED BEAM"))
            {
                IfcBeam ifcMember = new IfcBeam(_storey, null, _rep);
                AddOpening(ifcMember);
                ifcMember.PredefinedType = IfcBeamTypeEnum.BEAM;
                SetProperties(ifcMember, "CURVED");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("TRUSS CHORD"))
            {
                IfcMember ifcMember = new IfcMember(_storey, null, _rep);
                ifcMember.PredefinedType = IfcMemberTypeEnum.CHORD;
                SetProperties(ifcMember, "CHORD");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("TRUSS BOTTOM CHORD"))
            {
                IfcMember ifcMember = new IfcMember(_storey, null, _rep);
                ifcMember.PredefinedType = IfcMemberTypeEnum.CHORD;
                SetProperties(ifcMember, "BOTTOM_CHORD");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("TRUSS TOP CHORD"))
            {
                IfcMember ifcMember = new IfcMember(_storey, null, _rep);
                ifcMember.PredefinedType = IfcMemberTypeEnum.CHORD;
                SetProperties(ifcMember, "TOP_CHORD");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("TRUSS DIAGONAL ELEMENT"))
            {
                IfcMember ifcMember = new IfcMember(_storey, null, _rep);
                ifcMember.PredefinedType = IfcMemberTypeEnum.CHORD;
                SetProperties(ifcMember, "WEB");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("TRUSS VERTICAL ELEMENT"))
            {
                IfcMember ifcMember = new IfcMember(_storey, null, _rep);
                ifcMember.PredefinedType = IfcMemberTypeEnum.CHORD;
                SetProperties(ifcMember, "WEB");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("TURNBUCKLE BRACING"))
            {
                IfcMember ifcMember = new IfcMember(_storey, null, _rep);
                ifcMember.PredefinedType = IfcMemberTypeEnum.BRACE;
                SetProperties(ifcMember, "BRACE");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("GRATING"))
            {
                IfcSlab ifcMember = new IfcSlab(_storey, null, _rep);
                ifcMember.PredefinedType = IfcSlabTypeEnum.LANDING;
                SetProperties(ifcMember, "GRATING");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("CLADDING PROFILE"))
            {
                IfcCovering ifcMember = new IfcCovering(_storey, null, _rep);
                ifcMember.PredefinedType = IfcCoveringTypeEnum.CLADDING;
                SetProperties(ifcMember, "CLADDING");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("CLADDING SHEET"))
            {
                IfcCovering ifcMember = new IfcCovering(_storey, null, _rep);
                ifcMember.PredefinedType = IfcCoveringTypeEnum.CLADDING;
                SetProperties(ifcMember, "CLADDING");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("CLADDING FLASHING"))
            {
                IfcCovering ifcMember = new IfcCovering(_storey, null, _rep);
                ifcMember.PredefinedType = IfcCoveringTypeEnum.CLADDING;
                SetProperties(ifcMember, "CLADDING");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("ACIS OBJECTS"))
            {
                // For this class the tag passed to SetProperties is an empty string.
                IfcBuildingElementProxy ifcMember = new IfcBuildingElementProxy(_storey, null, _rep);
                ifcMember.PredefinedType = IfcBuildingElementProxyTypeEnum.ELEMENT;
                SetProperties(ifcMember, "");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("EAVES BEAM BRACKET - STOOL"))
            {
                IfcMember ifcMember = new IfcMember(_storey, null, _rep);
                ifcMember.PredefinedType = IfcMemberTypeEnum.MEMBER;
                SetProperties(ifcMember, "BRACKET");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("EAVES BEAM BRACKET – CLEAT"))
            {
                // The literal for this branch and for the next one uses an en dash. A class name
                // written with a plain hyphen does not match them and falls through to the generic
                // proxy.
                IfcMember ifcMember = new IfcMember(_storey, null, _rep);
                ifcMember.PredefinedType = IfcMemberTypeEnum.MEMBER;
                SetProperties(ifcMember, "BRACKET");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("EAVES BEAM BRACKET – ENDPLATE"))
            {
                IfcMember ifcMember = new IfcMember(_storey, null, _rep);
                ifcMember.PredefinedType = IfcMemberTypeEnum.MEMBER;
                SetProperties(ifcMember, "BRACKET");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("EAVES BEAM BRACKET - END PLATE"))
            {
                IfcMember ifcMember = new IfcMember(_storey, null, _rep);
                ifcMember.PredefinedType = IfcMemberTypeEnum.MEMBER;
                SetProperties(ifcMember, "BRACKET");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("EAVES BEAM BRACKET - CLIP"))
            {
                IfcMember ifcMember = new IfcMember(_storey, null, _rep);
                ifcMember.PredefinedType = IfcMemberTypeEnum.MEMBER;
                SetProperties(ifcMember, "BRACKET");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("RAILING POST LANDING"))
            {
                IfcRailing ifcMember = new IfcRailing(_storey, null, _rep);
                ifcMember.PredefinedType = IfcRailingTypeEnum.HANDRAIL;
                SetProperties(ifcMember, "POST");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("RAILING KICKPROFILE LANDING"))
            {
                IfcRailing ifcMember = new IfcRailing(_storey, null, _rep);
                AddOpening(ifcMember);
                ifcMember.PredefinedType = IfcRailingTypeEnum.HANDRAIL;
                SetProperties(ifcMember, "KICKPROFILE");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("HAND RAIL"))
            {
                IfcRailing ifcMember = new IfcRailing(_storey, null, _rep);
                AddOpening(ifcMember);
                ifcMember.PredefinedType = IfcRailingTypeEnum.HANDRAIL;
                SetProperties(ifcMember, "HANDRAIL");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("RAILING HANDRAIL LANDING"))
            {
                IfcRailing ifcMember = new IfcRailing(_storey, null, _rep);
                ifcMember.PredefinedType = IfcRailingTypeEnum.HANDRAIL;
                SetProperties(ifcMember, "HANDRAIL");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("COLD ROLLED C SECTION"))
            {
                IfcMember ifcMember = new IfcMember(_storey, null, _rep);
                ifcMember.PredefinedType = IfcMemberTypeEnum.MEMBER;
                SetProperties(ifcMember, "COLD_ROLLED");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("COLD ROLLED EAVES BEAM"))
            {
                IfcMember ifcMember = new IfcMember(_storey, null, _rep);
                AddOpening(ifcMember);
                ifcMember.PredefinedType = IfcMemberTypeEnum.MEMBER;
                SetProperties(ifcMember, "EAVES_BEAM");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("COLD ROLLED FLOOR BEAM"))
            {
                IfcMember ifcMember = new IfcMember(_storey, null, _rep);
                ifcMember.PredefinedType = IfcMemberTypeEnum.MEMBER;
                SetProperties(ifcMember, "JOIST");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("COLD ROLLED SIDE RAIL"))
            {
                IfcMember ifcMember = new IfcMember(_storey, null, _rep);
                AddOpening(ifcMember);
                ifcMember.PredefinedType = IfcMemberTypeEnum.MEMBER;
                SetProperties(ifcMember, "SIDE_RAIL");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("RAILING KNEERAIL LANDING"))
            {
                IfcRailing ifcMember = new IfcRailing(_storey, null, _rep);
                ifcMember.PredefinedType = IfcRailingTypeEnum.HANDRAIL;
                SetProperties(ifcMember, "KNEERAIL");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("GRATE COVER - TOP"))
            {
                IfcSlab ifcMember = new IfcSlab(_storey, null, _rep);
                ifcMember.PredefinedType = IfcSlabTypeEnum.FLOOR;
                SetProperties(ifcMember, "GRATING");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("GRATE COVER - BOTTOM"))
            {
                IfcSlab ifcMember = new IfcSlab(_storey, null, _rep);
                ifcMember.PredefinedType = IfcSlabTypeEnum.FLOOR;
                SetProperties(ifcMember, "GRATING");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("HAUNCH BEAM"))
            {
                IfcBeam ifcMember = new IfcBeam(_storey, null, _rep);
                ifcMember.PredefinedType = IfcBeamTypeEnum.BEAM;
                SetProperties(ifcMember, "NOT_DEFINED");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("PURLIN"))
            {
                IfcBeam ifcMember = new IfcBeam(_storey, null, _rep);
                ifcMember.PredefinedType = IfcBeamTypeEnum.BEAM;
                SetProperties(ifcMember, "PURLIN");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("SOLID OBJECTS"))
            {
                IfcBuildingElementProxy ifcMember = new IfcBuildingElementProxy(_storey, null, _rep);
                SetProperties(ifcMember, "ACIS");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("NUT"))
            {
                IfcBuildingElementProxy ifcMember = new IfcBuildingElementProxy(_storey, null, _rep);
                SetProperties(ifcMember, "NUT");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("PAD"))
            {
                IfcBuildingElementProxy ifcMember = new IfcBuildingElementProxy(_storey, null, _rep);
                SetProperties(ifcMember, "PAD");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("GROUP"))
            {
                IfcBuildingElementProxy ifcMember = new IfcBuildingElementProxy(_storey, null, _rep);
                SetProperties(ifcMember, "BLOCK");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("FLAT"))
            {
                // For "FLAT" the beam is created with the building, not the storey, as its first
                // argument.
                IfcBeam ifcMember = new IfcBeam(_building, null, _rep);
                ifcMember.PredefinedType = IfcBeamTypeEnum.NOTDEFINED;
                SetProperties(ifcMember, "NOT_DEFINED");
            }
            else if (_currentPart.PnPClassName.ToUpper().Equals("3DSOLID"))
            {
                IfcBuildingElementProxy ifcMember = new IfcBuildingElementProxy(_storey, null, _rep);
                ifcMember.PredefinedType = IfcBuildingElementProxyTypeEnum.ELEMENT;
                ifcMember.Name = "SOLID3D";
                SetProperties(ifcMember, "SOLID3D");
            }
            else
            {
                // Fallback case: the proxy takes the raw class name both as its Name and as the
                // property tag.
                IfcBuildingElementProxy ifcMember = new IfcBuildingElementProxy(_storey, null, _rep);
                ifcMember.Name = _currentPart.PnPClassName;

                SetProperties(ifcMember, _currentPart.PnPClassName);
            }
        }

        /// <summary>
        /// Makes one IFC element for the current part from the shapes collected in ShapeArray. A
        /// part with a null or empty ShapeArray produces no element at all. The element class
        /// follows PnPClassName. Grid parts are skipped because their grid was already created in
        /// DoOneEntity. Anything not listed here goes on to DoOthers.
        /// </summary>
        private void CreateFromRepresentation()
        {
            if (ShapeArray == null)
            {
                return;
            }

            if (ShapeArray.Count > 0)
            {
                // _rep is a field, and the element builders below and in DoBeams, DoPlates and
                // DoOthers read it to attach this shape.
                _rep = new IfcProductDefinitionShape(ShapeArray);
            }
            else
            {
                return;
            }
            if (_rep != null && !_currentPart.PnPClassName.ToUpper().Equals("ASTGRID", StringComparison.CurrentCultureIgnoreCase))
            {
                if (_currentPart.PnPClassName.ToUpper().Equals("ASTWELD", StringComparison.CurrentCultureIgnoreCase))
                {
                    IfcFastener ifcFastner = new IfcFastener(_storey, null, _rep);
                    ifcFastner.PredefinedType = IfcFastenerTypeEnum.WELD;
                    SetProperties(ifcFastner, "WELD");
                    _iCounter++;
                }
                else if (_currentPart.PnPClassName.ToUpper().Equals("ASTBEAM", StringComparison.CurrentCultureIgnoreCase))
                {
                    DoBeams();
                }
                else if (_currentPart.PnPClassName.ToUpper().Equals("ASTPLATE", StringComparison.CurrentCultureIgnoreCase))
                {
                    DoPlates();
                }
                else if (_currentPart.PnPClassName.ToUpper().Equals("ASTSLAB", StringComparison.CurrentCultureIgnoreCase))
                {
                    IfcSlab ifcSlab = new IfcSlab(_storey, null, _rep);
                    ifcSlab.Name = _currentPart.RoleDescription;
                    ifcSlab.PredefinedType = IfcSlabTypeEnum.FLOOR;
                    SetProperties(ifcSlab, "SLAB");
                    _iCounter++;
                }
                else if (_currentPart.PnPClassName.Equals("ASTSPECIALPART", StringComparison.CurrentCultureIgnoreCase))
                {
                    IfcBuildingElementProxy ifcProxy = new IfcBuildingElementProxy(_storey, null, _rep);
                    ifcProxy.Name = _currentPart.RoleDescription;
                    SetProperties(ifcProxy, "SpecialPart");
                    _iCounter++;
                }
                else if (_currentPart.PnPClassName.Equals("ASTISOLATEDFOOTING", StringComparison.CurrentCultureIgnoreCase))
                {
                    IfcFooting ifcFooting = new IfcFooting(_storey, null, _rep);
                    ifcFooting.Name = _currentPart.RoleDescription;
                    ifcFooting.PredefinedType = IfcFootingTypeEnum.PAD_FOOTING;
                    SetProperties(ifcFooting, "ISOLATEDFOOTING");
                    _iCounter++;
                }
                else if (_currentPart.PnPClassName.Equals("ASTCONCRETEBEAM", StringComparison.CurrentCultureIgnoreCase))
                {
                    IfcBeam ifcBeamConcrete = new IfcBeam(_storey, null, _rep);
                    ifcBeamConcrete.Name = _currentPart.RoleDescription;
                    ifcBeamConcrete.PredefinedType = IfcBeamTypeEnum.T_BEAM;
                    SetProperties(ifcBeamConcrete, "CONCRETEBEAM");
                    _iCounter++;
                }
                else if (_currentPart.PnPClassName.Equals("ASTBENTBEAM", StringComparison.CurrentCultureIgnoreCase))
                {
                    IfcBeam ifcBeamConcrete = new IfcBeam(_storey, null, _rep);
                    ifcBeamConcrete.Name = _currentPart.ExtendedType;
                    ifcBeamConcrete.PredefinedType = IfcBeamTypeEnum.SPANDREL;
                    SetProperties(ifcBeamConcrete, "BENTBEAM");
                    _iCounter++;
                }
                else if (_currentPart.PnPClassName.ToUpper().StartsWith("ASTBOLT"))
                {
                    // This is a prefix match, so any class name beginning with "ASTBOLT" becomes a
                    // bolt fastener.
                    IfcMechanicalFastener ifcBolt = new IfcMechanicalFastener(_storey, null, _rep);
                    ifcBolt.Name = _currentPart.ExtendedType;
                    ifcBolt.PredefinedType = IfcMechanicalFastenerTypeEnum.BOLT;
                    SetProperties(ifcBolt, "BOLT");
                    _iCounter++;
                }
                else if (_currentPart.PnPClassName.ToUpper().Equals("ASTANCHOR"))
                {
                    // Under IFC2x3 an anchor is written as a plain BOLT named from ExtendedType.
                    // Other releases use ANCHORBOLT and take the name from RoleDescription.
                    if (_ReleaseVersion == ReleaseVersion.IFC2x3)
                    {
                        IfcMechanicalFastener ifcBolt = new IfcMechanicalFastener(_storey, null, _rep);
                        ifcBolt.Name = _currentPart.ExtendedType;
                        ifcBolt.PredefinedType = IfcMechanicalFastenerTypeEnum.BOLT;
                        SetProperties(ifcBolt, "BOLT");
                    }
                    else
                    {
                        IfcMechanicalFastener ifcBolt = new IfcMechanicalFastener(_storey, null, _rep);
                        ifcBolt.Name = _currentPart.RoleDescription;
                        ifcBolt.PredefinedType = IfcMechanicalFastenerTypeEnum.ANCHORBOLT;
                        SetProperties(ifcBolt, "ANCHORBOLT");
                    }

                    _iCounter++;
                }
                else if (_currentPart.PnPClassName.Equals("ASTBLOCKREFERENCEEX"))
                {
                    // This comparison and the "TEXT" one below are case-sensitive, so only the
                    // exact upper-case names match.
                    IfcBuildingElementProxy ifcProxy = new IfcBuildingElementProxy(_storey, null, _rep);
                    ifcProxy.Name = "BLOCK REFERENCE";
                    SetProperties(ifcProxy, "BLOCK REFERENCE");
                    _iCounter++;
                }
                else if (_currentPart.PnPClassName.Equals("TEXT"))
                {
                    IfcBuildingElementProxy ifcProxy = new IfcBuildingElementProxy(_storey, null, _rep);
                    SetProperties(ifcProxy, "BLOCK REFERENCE ");
                    _iCounter++;
                }
                else
                {
                    DoOthers();
                }
            }
        }

        /// <summary>
        /// Appends one Cartesian point per entry of AllPoints[index] to cartpts and records its
        /// position in that list, so four points add positions 0, 1, 2 and 3. An index beyond the
        /// end of AllPoints adds nothing. Because the method appends, callers reset both lists
        /// first.
        /// </summary>
        private void CreateAllPoints(int index)
        {
            if (AllPoints.Count > index)
            {
                List<PointXYZ> pts1 = AllPoints[index];
                int nCount = 0;
                foreach (PointXYZ pt in pts1)
                {
                    IfcCartesianPoint cpt = new IfcCartesianPoint(_db, pt.x, pt.y, pt.z);
                    cartpts.Add(cpt);
                    AllPointsIndexes.Add(nCount);
                    nCount++;
                }
            }
        }

        /// <summary>
        /// Entry point for one part. Null snapshots and snapshots without a part are ignored. The
        /// shared fields must be set before DoOneEntity runs, because the later steps read
        /// _currentPart, AllPoints and _brepSimpleClone instead of the parameter. Every exception
        /// is swallowed, so a failed part leaves the model without that element and does not stop
        /// the caller.
        /// </summary>
        internal void GenerateIFCModel(BrepSimpleClone brepSimpleClone)
        {
            try
            {
                if (brepSimpleClone == null)
                {
                    return;
                }

                if (brepSimpleClone._plnt == null)
                {
                    return;
                }
                _brepSimpleClone = brepSimpleClone;
                entNames = _brepSimpleClone.entNames;
                // A new ShapeArray for each part keeps shapes from the previous part out of this
                // part's element.
                ShapeArray = new List<IfcShapeRepresentation>();
                _currentPart = _brepSimpleClone._plnt;
                AllPoints = _brepSimpleClone._AllPoints;

                DoOneEntity(_brepSimpleClone);
                // _iNumAdded counts snapshots that got as far as DoOneEntity, whether or not any
                // shape or element came out of them.
                _iNumAdded++;

                try
                {
                    // The element is built in its own try, so a failure here still leaves the grid
                    // and counters from DoOneEntity in place.
                    CreateFromRepresentation();
                }
                catch
                {
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Writes the database to the path given to the constructor. It returns true only when
        /// WriteFile reports success. Otherwise csMessage is set, either to a fixed message or to
        /// the text of the exception that was thrown. csMessage is cleared at the start, so it only
        /// describes this call.
        /// </summary>
        internal bool CreateTheIFCFile()
        {
            try
            {
                csMessage = "";
                if (_db == null)
                {
                    return false;
                }
                if (_db.WriteFile(sFile))
                {
                    return true;
                }
                csMessage = "Could not save file. Permission id denied at distention folder.";
                return false;
            }
            catch (Exception ecp)
            {
                csMessage = ecp.Message;
                return false;
            }
        }

        /// <summary>
        /// Converts the snapshot's planar geometry into indexed face sets. Each group in
        /// _Multiplanes becomes a polygonal face set labelled "Body", the plane list becomes one
        /// labelled "Brep", and all tessellations become one triangulated face set. GenerateIndices
        /// from MeshIndexer merges the polygons into shared vertices and face index lists.
        /// </summary>
        private void DoIndexedTesselate(BrepSimpleClone brepSimpleClone)
        {
            int itel = 0;
            if (brepSimpleClone._Multiplanes.Count > 0)
            {
                try
                {
                    foreach (List<IFCFlatPlane> cols in brepSimpleClone._Multiplanes)
                    {
                        List<List<PointXYZ>> polypts = new List<List<PointXYZ>>();
                        foreach (IFCFlatPlane pl in cols)
                        {
                            polypts.Add(pl._points);
                        }
                        // The second argument is passed to GenerateIndices together with the
                        // polygons, and these outer loops are the only input taken from each
                        // plane.
                        IndexedMesh mesh = GenerateIndices(polypts, 0.0001);
                        var results = mesh.Vertices;
                        var indexes = mesh.Faces;
                        if (results.Count == 0 || indexes.Count == 0)
                        {
                            // An empty mesh returns from the whole method, not just from this
                            // group. Later groups, the plane list and the tessellations are then
                            // skipped for this part.
                            return;
                        }
                        AddOneShape(mesh, "Body");
                        itel++;
                    }

                }
                catch (Exception ecp)
                {
                    // Exceptions are only caught here. The message is kept in a local and nothing
                    // is added for the group that failed.
                    string ssw = ecp.Message;
                }
            }
            if (brepSimpleClone._planes.Count > 0)
            {
                try
                {
                    List<List<PointXYZ>> polypts1 = new List<List<PointXYZ>>();
                    foreach (IFCFlatPlane pl1 in brepSimpleClone._planes)
                    {
                        polypts1.Add(pl1._points);
                    }
                    IndexedMesh mesh1 = GenerateIndices(polypts1, 0.0001);
                    var results1 = mesh1.Vertices;
                    var indexes1 = mesh1.Faces;
                    if (results1.Count == 0 || indexes1.Count == 0)
                    {
                        return;
                    }
                    AddOneShape(mesh1, "Brep");
                    itel++;
                }
                catch (Exception ecp)
                {
                    string ssw = ecp.Message;
                }
            }
            if (brepSimpleClone._tesselates.Count > 0)
            {
                try
                {
                    List<List<PointXYZ>> polypts = new List<List<PointXYZ>>();
                    // Every polygon from every tessellation goes into a single list, so they share
                    // one vertex pool and one face set.
                    foreach (IFCTessellate pl1 in _brepSimpleClone._tesselates)
                    {
                        for (int i = 0; i < pl1._AllPoints.Count; i++)
                        {
                            polypts.Add(pl1._AllPoints[i]);
                        }
                    }
                    IndexedMesh mesh1 = GenerateIndices(polypts, 0.0001);
                    var results1 = mesh1.Vertices;
                    var indexes1 = mesh1.Faces;
                    if (results1.Count == 0 || indexes1.Count == 0)
                    {
                        return;
                    }
                    var lstCoords = new List<Tuple<double, double, double>>();
                    foreach (PointXYZ pt in results1)
                    {
                        lstCoords.Add(new Tuple<double, double, double>(pt.x, pt.y, pt.z));
                    }
                    List<Tuple<int, int, int>> lstIndices = new List<Tuple<int, int, int>>();
                    IfcCartesianPointList3D lst = new IfcCartesianPointList3D(_db, lstCoords);
                    foreach (int[] item in indexes1)
                    {
                        // Only the first three indices of each face are kept. A face with more
                        // indices loses the rest, and one with fewer throws, and the catch then
                        // drops the whole tessellation set.
                        var faceitem = new Tuple<int, int, int>(item[0], item[1], item[2]);
                        lstIndices.Add(faceitem);
                    }
                    var faceset = new IfcTriangulatedFaceSet(lst, lstIndices);
                    // Closed is set to false, so the set does not claim to be a closed solid.
                    faceset.Closed = false;
                    AddShape(faceset, "Tessellation");
                }
                catch (Exception ecp)
                {
                    string ssw = ecp.Message;
                }
            }
        }
        //-------------------------------------------------------
        void AddOneShape(IndexedMesh result, string cstype)
        {
            // Writes an indexed mesh as an IfcPolygonalFaceSet labelled with cstype. The vertices
            // become one shared point list, and each face index array becomes one
            // IfcIndexedPolygonalFace that keeps all of its indices.
            var results = result.Vertices;
            var indexes = result.Faces;
            var lstCoords = new List<Tuple<double, double, double>>();
            foreach (PointXYZ pt in results)
            {
                lstCoords.Add(new Tuple<double, double, double>(pt.x, pt.y, pt.z));
            }
            IfcCartesianPointList3D lst = new IfcCartesianPointList3D(_db, lstCoords);
            List<IfcIndexedPolygonalFace> faces = new List<IfcIndexedPolygonalFace>();
            foreach (int[] item in indexes)
            {
                List<int> autoindx = new List<int>();
                foreach (int j in item)
                {
                    // An index greater than the vertex count abandons the whole shape before
                    // AddShape, so none of the mesh is added. With 8 vertices, index 9 stops the
                    // mesh, while 8 still passes.
                    if (j > lstCoords.Count)
                    {
                        return;
                    }
                    autoindx.Add(j);
                }
                var ind = new IfcIndexedPolygonalFace(_db, autoindx);
                faces.Add(ind);
            }
            var faceset = new IfcPolygonalFaceSet(lst, faces);
            faceset.Closed = false;
            AddShape(faceset, cstype);
        }
        //-------------------------------------------------------
        void AddOneShapeTesselate(IndexedMesh result, string cstype)
        {
            // Same conversion as the tessellation section of DoIndexedTesselate. Each face keeps
            // its first three indices as one triangle, and the set is added as an open
            // "Tessellation" shape.
            var results = result.Vertices;
            var indexes = result.Faces;
            var lstCoords = new List<Tuple<double, double, double>>();
            foreach (PointXYZ pt in results)
            {
                lstCoords.Add(new Tuple<double, double, double>(pt.x, pt.y, pt.z));
            }
            List<Tuple<int, int, int>> lstIndices = new List<Tuple<int, int, int>>();
            IfcCartesianPointList3D lst = new IfcCartesianPointList3D(_db, lstCoords);
            foreach (int[] item in indexes)
            {
                var it = new Tuple<int, int, int>(item[0], item[1], item[2]);
                lstIndices.Add(it);

            }
            var faceset = new IfcTriangulatedFaceSet(lst, lstIndices);
            faceset.Closed = false;
            AddShape(faceset, "Tessellation");
        }
    }
}
