/*
 * Converts plant-design parts into an IFC model with the GeometryGym library and writes the model
 * to one file. The constructor creates the database, a project with its length unit, a building, a
 * default storey and a containment relation on that storey. For each part, GenerateIFCModel stores
 * the part in inherited fields. DoOneEntity then turns the part's primitives, tessellations,
 * curves and texts into shape items passed to AddShape. CreateFromRepresentation wraps ShapeArray
 * into _rep and lets SetEntProp and PrimitiveEnt pick the IFC element class from the part's names.
 * CreateTheIFCFile runs last and writes everything to the path given to the constructor.
 */
using GeometryGym.Ifc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace IFCoutCommon
{

    /// <summary>
    /// Most of the state used below lives in the IFCGenerator base: _db, _building, _storey,
    /// _containment, _brepSimpleClone, ShapeArray, _rep and entNames. It persists across calls, so
    /// one instance builds one file, and each part overwrites the per-part fields before the next
    /// part is handled.
    /// </summary>
    internal class IfcUtils : IFCGenerator
    {
        /// <summary>
        /// Turns one flat plane into at most one IfcFace and appends it to faces, the list that all
        /// planes of a part share in DoOneEntity. The new modifier hides the base member with the
        /// same signature, so only calls made through an IfcUtils reference reach this version. A
        /// plane with fewer than three points, or with any vertex at the origin, adds nothing.
        /// </summary>
        protected new void ExportPlane(IFCFlatPlane pl, ref List<IfcFace> faces)
        {

            var plVert = new List<IfcCartesianPoint>();

            // Three points are the fewest that can bound a face, so a null or shorter point list
            // yields no face and no error.
            if (pl._points != null && pl._points.Count > 2)
            {
                var bSolid = true;
                foreach (var pt in pl._points)
                {
                    // A vertex within 0.0001 of the origin is treated as an unset point. The loop
                    // stops and the whole face is dropped, including vertices already collected.
                    // Example: (1,0,0), (0,0,0), (1,1,0) stops at the second point with bSolid
                    // false, so no face is added.
                    if (Math.Abs(pt.DistanceTo(new PointXYZ(0, 0, 0))) <= 0.0001)
                    {
                        bSolid = false;

                        break;
                    }

                    IfcCartesianPoint cpt = null;

                    // GetPointFromList fills cpt by reference for each vertex. Vertices are added
                    // in the plane's own order, so the loop keeps the plane's winding.
                    GetPointFromList(ref cpt, new PointXYZ(pt.x, pt.y, pt.z));
                    plVert.Add(cpt);
                }
                if (bSolid)
                {

                    // The poly loop closes implicitly from the last vertex back to the first, and
                    // the true flag keeps the bound's orientation as given.
                    var plFace = new IfcFace(
                        new IfcFaceOuterBound(new IfcPolyLoop(plVert), true));

                    faces.Add(plFace);
                }
            }

        }

        /// <summary>
        /// Prepares the empty model before any part is added. Every element created later hangs off
        /// the _building, _storey and _containment objects set here.
        /// </summary>
        internal IfcUtils(ReleaseVersion release, string _sFile, bool bShowColor)
        {
            m_bShowColor = bShowColor;
            _ReleaseVersion = release;
            _iCounter = 0;
            _db = new DatabaseIfc(true, _ReleaseVersion);
            // The database's geometric tolerance is taken from the inherited RoundVal.
            _db.Tolerance = RoundVal;
            // The project and the building are named after the output file without its folder or
            // extension; for example, a path ending in "Plant.ifc" gives "Plant".
            var sProjectName = Path.GetFileNameWithoutExtension(_sFile);
            _building = new IfcBuilding(_db, sProjectName);

            // Application name and version written into the file header come from the inherited
            // CurrentVersion and the fixed name below.
            _db.Factory.ApplicationVersion = CurrentVersion;
            _db.Factory.ApplicationFullName = "IFCoutCommon";
            _db.Factory.Organization = new IfcOrganization(_db, "Example Engineering Inc");
            // The length unit follows the inherited _IFCUnits value as it stands when the
            // constructor runs. NONE maps to metres, and any value not listed falls back to
            // millimetres, the same as the Millimetre case.
            if (_IFCUnits == IFCUnits.Millimetre)
            {
                _project = new IfcProject(_building, sProjectName, IfcUnitAssignment.Length.Millimetre);
            }
            else if (_IFCUnits == IFCUnits.Centimetre)
            {
                _project = new IfcProject(_building, sProjectName, IfcUnitAssignment.Length.Centimetre);
            }
            else if (_IFCUnits == IFCUnits.Foot)
            {
                _project = new IfcProject(_building, sProjectName, IfcUnitAssignment.Length.Foot);
            }
            else if (_IFCUnits == IFCUnits.Inch)
            {
                _project = new IfcProject(_building, sProjectName, IfcUnitAssignment.Length.Inch);
            }
            else if (_IFCUnits == IFCUnits.NONE)
            {
                _project = new IfcProject(_building, sProjectName, IfcUnitAssignment.Length.Metre);
            }
            else
            {
                _project = new IfcProject(_building, sProjectName, IfcUnitAssignment.Length.Millimetre);
            }
            // Kept for CreateTheIFCFile, which writes the finished database to this path.
            sFile = _sFile;

            // Typed plant elements from SetEntProp are placed on this one storey at elevation 0.0
            // and listed in this containment relation. Elements created by PrimitiveEnt and
            // CreateHatch use _building instead and are not added to this relation.
            _storey = new IfcBuildingStorey(_building, "Default Storey", 0.0);
            _containment = new IfcRelContainedInSpatialStructure(_storey);
        }

        /// <summary>
        /// Always builds a new IfcDirection from the vector's three components; it does not look up
        /// or reuse an existing direction.
        /// </summary>
        private void GetDirectionFromList(ref IfcDirection cpt, VectorXYZ pt)
        {
            cpt = new IfcDirection(_db, pt.x, pt.y, pt.z);
        }

        /// <summary>
        /// Builds a reinforcing-mesh element whose only geometry is the hatch's straight lines.
        /// Each CELine becomes a two-point IfcPolyline; arcs and other curve kinds in _curves are
        /// skipped. The shared ShapeArray and _rep are replaced, so any representation a caller
        /// built earlier in these fields is lost.
        /// </summary>
        internal void CreateHatch(BrepSimpleClone brepSimpleClone)
        {
            var curveList = new List<IfcGeometricSetSelect>();
            
            foreach (var cv in brepSimpleClone._curves)
            {
                if (cv is CELine)
                {
                    var line = cv as CELine;
                    if (line != null)
                    {
                        IfcCartesianPoint cpt = null;
                        GetPointFromList(ref cpt, new PointXYZ(line.StartPt.x, line.StartPt.y, line.StartPt.z));

                        IfcCartesianPoint cpt1 = null;
                        GetPointFromList(ref cpt1, new PointXYZ(line.EndPt.x, line.EndPt.y, line.EndPt.z));

                        var iCurve = new IfcPolyline(cpt, cpt1);
                        // Colour is applied only when colours are enabled and at least one channel
                        // is above zero, so pure black (0,0,0) is written without a style.
                        // Channels are scaled from 0–255 to 0–1; for example, RED 255 gives 1.0
                        // and GREEN 128 gives about 0.502.
                        if (m_bShowColor)
                        {
                            if (brepSimpleClone.RED > 0 ||
                                brepSimpleClone.GREEN > 0 ||
                                brepSimpleClone.BLUE > 0)

                            {
                                var colour = new IfcColourRgb(_db, brepSimpleClone.RED / 255.0,
                                    brepSimpleClone.GREEN / 255.0, brepSimpleClone.BLUE / 255.0);
                                var curveStyle = new IfcCurveStyle(_db);
                                curveStyle.CurveColour = colour;
                                // The styled item is not stored. Creating it with iCurve is what
                                // attaches the curve style to that polyline in the model.
                                new IfcStyledItem(iCurve, curveStyle);
                            }
                        }
                        curveList.Add(iCurve);
                    }
                }


            }
            var ifcGeometricSet = new IfcGeometricSet(curveList);

            // Marks the current shape kind as curves for later steps that read shapeRepType.
            shapeRepType = ShapeRepresentationType.Curve3D;
            // The placement is an axis at the origin, so the curve coordinates are used exactly as
            // given.
            var localPlacement =
            new IfcLocalPlacement(new IfcAxis2Placement3D(new IfcCartesianPoint(_db, 0, 0, 0)));
            // The representation is built as a geometric set; its type string is then set to
            // "Curve3D" and its identifier to "Body".
            var shapeRep = new IfcShapeRepresentation(ifcGeometricSet, ShapeRepresentationType.GeometricSet)
            {
                RepresentationType = "Curve3D",
                RepresentationIdentifier = "Body"
            };
            ShapeArray = new List<IfcShapeRepresentation> { shapeRep};


            _rep = new IfcProductDefinitionShape(ShapeArray);


            // The mesh element is hosted by _building rather than by the storey, and it uses the
            // origin placement and the _rep built above.
            var reInfMesh = new IfcReinforcingMesh(_building, localPlacement, _rep);
        }

        /// <summary>
        /// Handles parts that are plain drawing entities rather than plant objects. It creates the
        /// element and returns true, or it returns false so that SetEntProp goes on to its
        /// plant-class checks. Elements made here hang off _building, are not added to
        /// _containment, and get their properties through SetPropertiesAcad instead of
        /// SetProperties.
        /// </summary>
        private bool PrimitiveEnt(string StructuralName)
        {
            // A part carrying extended data, meaning at least one property value in its first
            // XDATA entry, becomes an IfcVirtualElement whatever its name, before any name test.
            // This reads _brepSimpleClone, so GenerateIFCModel must have set it first.
            if (_brepSimpleClone._plnt != null && _brepSimpleClone._plnt.XDATAListCol!=null )
            {
                if( _brepSimpleClone._plnt.XDATAListCol.Count > 0)
                {
                    if (    _brepSimpleClone._plnt.XDATAListCol[0].PropValues.Count > 0)
                    {
                        var virtualElement = new IfcVirtualElement(_building, null, _rep)
                        {
                            Name = StructuralName
                        };
                        SetPropertiesAcad(virtualElement, StructuralName);
                        return true;
                    }
                }
            }
            // Names are upper-cased before comparison, so "Line", "line" and "LINE" all match.
            // This group of 2D and annotation types becomes IfcVirtualElement.
            if (StructuralName.ToUpper().Equals("LINE") ||
              StructuralName.ToUpper().Equals("ARC") ||
              StructuralName.ToUpper().Equals("CIRCLE") ||
              StructuralName.ToUpper().Equals("TEXT") ||
              StructuralName.ToUpper().Equals("LWPOLYLINE") ||
              StructuralName.ToUpper().Equals("ACPPSTRUCTUREGRID") ||
              StructuralName.ToUpper().Equals("ELLIPSE") ||
              StructuralName.ToUpper().Equals("HATCH") ||
              StructuralName.ToUpper().Equals("MTEXT"))
            {
                var virtualElement = new IfcVirtualElement(_building, null, _rep)
                {
                    Name = StructuralName
                };
                SetPropertiesAcad(virtualElement, StructuralName);
                return true;

            }
            else if (StructuralName.ToUpper().Equals("3DSOLID") ||
                StructuralName.ToUpper().Equals("SURFACE") ||
                StructuralName.ToUpper().Equals("PLANESURFACE") ||
                StructuralName.ToUpper().Equals("MESH") ||
                StructuralName.ToUpper().Equals("BODY") ||
                StructuralName.ToUpper().Equals("REGION") ||
                StructuralName.ToUpper().Equals("INSERT") ||
                StructuralName.ToUpper().Equals("3DFACE"))
            {
                // The solid, surface, mesh, region, block-reference and 3D-face names listed above
                // become building element proxies, again matched in any letter case.
                var virtualElement = new IfcBuildingElementProxy(_building, null, _rep)
                {
                    Name = StructuralName
                };
                SetPropertiesAcad(virtualElement, StructuralName);
                return true;
            }
            else if (StructuralName.Equals("AcDbPolyFaceMesh"))
            {

                // Unlike the lists above, this name must match exactly, including case;
                // "acdbpolyfacemesh" falls through and returns false.
                var proxyItem = new IfcBuildingElementProxy(_building, null, _rep)
                {
                    Name = StructuralName
                };
                SetPropertiesAcad(proxyItem, StructuralName);
                return true;
            }
            // Any other name, such as "AcPpDb3dPipe", returns false with nothing created, leaving
            // the choice to SetEntProp.
            return false;
        }

        /// <summary>
        /// Creates the IFC element for the current part from the shapes DoOneEntity collected. With
        /// no shapes or no part data it returns at once and makes no element. The catch absorbs any
        /// exception, so a failing part is left out and the export continues with the next one.
        /// </summary>
        private void CreateFromRepresentation(Plant3DPartData plnt)
        {
            try
            {
                if (ShapeArray == null || plnt == null || ShapeArray.Count == 0)
                {
                    return;
                }
                // SetEntProp and PrimitiveEnt read the _rep field rather than a parameter, so it
                // must be assigned before they run. _iCounter counts parts that reached this point
                // with at least one shape.
                _rep = new IfcProductDefinitionShape(ShapeArray);
                ++_iCounter;
                var StructuralName ="";

                // StructuralName starts empty, so it is taken from the part's class name with
                // outer whitespace trimmed; for example, " Elbow " becomes "Elbow".
                if (StructuralName.Length == 0)
                {
                     StructuralName = plnt.PnPClassName.Trim();
                }

                // SetEntProp creates the element. The branches below run only when it returns
                // false.
                if (SetEntProp(StructuralName, plnt))
                {

                }
                else if (entNames != null)
                {
                    // When the name list has entries, null entries are skipped and each empty
                    // entry adds a proxy named after the class. The first non-empty name goes to
                    // SetEntProp, which ends the loop. Example: ["", "AcPpDb3dPipe"] gives one
                    // proxy and then a pipe element.
                    if (entNames.Count > 0)
                    {
                        foreach (var sname in entNames)
                        {
                            if (sname != null)
                            {
                                if (sname.Length == 0)
                                {
                                    // A class whose upper-cased name contains "POINT" is not
                                    // exported as a proxy; for example, "ControlPoint" is skipped.
                                    if (!plnt.PnPClassName.ToUpper().Contains("POINT"))
                                    {
                                        var proxyItem = new IfcBuildingElementProxy(_building, null, _rep)
                                        {
                                            Name = plnt.PnPClassName
                                        };
                                        SetProperties(proxyItem);
                                    }
                                }
                                else
                                {
                                    SetEntProp(sname, plnt);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // With an empty name list, the same proxy rule applies once to the class
                        // name.
                        if (!plnt.PnPClassName.ToUpper().Contains("POINT"))
                        {
                            var proxyItem = new IfcBuildingElementProxy(_building, null, _rep)
                            {
                                Name = plnt.PnPClassName
                            };
                            SetProperties(proxyItem);
                        }
                    }
                }
                else
                {
                    if (!plnt.PnPClassName.ToUpper().Contains("POINT"))
                    {
                        var proxyItem = new IfcBuildingElementProxy(_building, null, _rep)
                        {
                            Name = plnt.PnPClassName
                        };
                        SetProperties(proxyItem);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Writes the whole database to the path given to the constructor and reports success. On
        /// failure, csMessage holds the reason for the caller. It returns false without writing
        /// when no database exists.
        /// </summary>
        internal bool CreateTheIFCFile()
        {
            try
            {
                if (_db == null)
                {
                    return false;
                }
                // Cleared first so that a message from an earlier attempt is not read as the
                // result of this one.
                csMessage = "";
                if (_db.WriteFile(sFile))
                {
                    return true;
                }
                else
                {
                    // When WriteFile reports failure, the user sees a modal message box, and the
                    // method returns false only after it is closed. Exceptions caught below set
                    // csMessage without showing any dialog.
                    csMessage = "Could not save file. Permission id denied at distention folder.";

                    MessageBox.Show(csMessage);
                    return false;
                }
            }
            catch (Exception ex)
            {
                csMessage = ex.Message;
                return false;
            }

        }

        /// <summary>
        /// Entry point for one part; a null clone, or a clone without part data, is ignored. The
        /// order of steps matters: the shared fields are set first, DoOneEntity fills the shapes,
        /// and only then does CreateFromRepresentation turn them into an element.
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
                // entNames is read later by CreateFromRepresentation and by DoOneEntity's
                // tessellation step.
                entNames = _brepSimpleClone.entNames;
                // A fresh list, so shapes from the previous part are never attached to this one.
                ShapeArray = new List<IfcShapeRepresentation>();
                _currentPart = _brepSimpleClone._plnt;
                // DoOneEntity compares Name with "Tee", "Cross" and "Elbow", so the class name
                // must be copied here before that call.
                _brepSimpleClone.Name = brepSimpleClone._plnt.PnPClassName;

                DoOneEntity();
                try
                {
                    CreateFromRepresentation(brepSimpleClone._plnt);
                    // Counts every part that got this far, including parts for which
                    // CreateFromRepresentation returned early or absorbed a failure. It is
                    // therefore not a count of elements written.
                    ++_iNumAdded;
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
        /// Builds a single faceted B-rep for the part. Every tessellation adds its faces through
        /// DoTesselate to one shared list, and that list becomes one closed shell. DoOneEntity uses
        /// this path only for parts named "Elbow"; nothing is added when no face results.
        /// </summary>
        private void DoNormalTesselate()
        {

            if (_brepSimpleClone._tesselates.Count > 0)
            {
                var faces = new List<IfcFace>();
                foreach (var fct in _brepSimpleClone._tesselates)
                {
                    DoTesselate(fct, ref faces);
                }
                if (faces.Count > 0)
                {
                    var tessItem = new IfcFacetedBrep(new IfcClosedShell(faces));
                    AddShape(tessItem, "Brep");
                }
            }
        }

        /// <summary>
        /// Merges every tessellation of the part into one triangulated face set. All point lists of
        /// all tessellations are gathered into one list. That list goes to
        /// MeshIndexer.GenerateIndices with a 0.0001 tolerance, which returns a vertex list and
        /// faces given as index lists.
        /// </summary>
        private void DoIndexedTesselate()
        {
            var vertList = new List< List<PointXYZ>>();
            foreach (var fct in _brepSimpleClone._tesselates)
            {
                for(var i=0;i<fct._AllPoints.Count;i++)
                {
                    vertList.Add(fct._AllPoints[i]);
                }
            }
            var tessInfo= MeshIndexer.GenerateIndices(vertList, 0.0001);

            var vl = tessInfo.Vertices;
            var fl = tessInfo.Faces;

            // If either the vertex list or the face list is empty, no shape is added for the
            // tessellations.
            if (vl.Count == 0 || fl.Count == 0)
            {
                return;
            }

            // The library's point list takes plain coordinate triples. Each vertex is copied into
            // a tuple in the same order, so the face indices still point at the right vertices.
            var tupleCoord = new List< Tuple<double, double, double>>();

            foreach (var pt in vl)
            {
                tupleCoord.Add(new Tuple<double, double, double>(pt.x, pt.y, pt.z));
            }

            var tupleTriangles = new List<Tuple<int,int, int>>();
            var pl = new IfcCartesianPointList3D(_db, tupleCoord);   // 3D Coordinates


            // Only the first three indices of each face are read, so each face is written as one
            // triangle.
            foreach(var f in  fl)
            {
                tupleTriangles.Add(new Tuple<int, int, int>(f[0], f[1], f[2]));
            }
            var tess= new IfcTriangulatedFaceSet(pl, tupleTriangles);
            // The face set is marked as not closed, so it is not declared to bound a solid.
            tess.Closed = false;
            AddShape(tess, "Tessellation");
        }

        /// <summary>
        /// Gathers every shape of the current part into ShapeArray through AddShape, one geometry
        /// kind at a time. Each kind sits in its own try block, so a failure in one kind leaves the
        /// others intact. Primitives flagged bIsVoid are skipped throughout.
        /// </summary>
        private void DoOneEntity ()
        {

            try
            {
                if (_brepSimpleClone !=null && _brepSimpleClone._plnt != null)
                {
                    // Shortcut for pipes: when ExtendedType is PIPE in any case and at least one
                    // cylinder exists, only the first cylinder is exported. The method then
                    // returns, so no other geometry of the part is written. If that cylinder
                    // cannot be built, processing falls through to the general steps below.
                    if (  _brepSimpleClone._plnt.ExtendedType.Equals("PIPE", StringComparison.CurrentCultureIgnoreCase) && _brepSimpleClone._cylinders.Count > 0)
                    {
                        var cylinder = _brepSimpleClone._cylinders[0];
                        var ifcCylinder = DoSingleCylinder(cylinder);

                        if (ifcCylinder != null)
                        {
                            AddShape(ifcCylinder, SolidModel);
                            return;
                        }
                    }
                }



            }
            catch
            {

            }

            try
            {
                if (_brepSimpleClone._halfCylinders.Count > 0)
                {
                    foreach (var halfCylinder in _brepSimpleClone._halfCylinders)
                    {
                        // Each non-void half cylinder is handed to ExportHalfCylinder.
                        if (!halfCylinder.bIsVoid)
                        {
                            ExportHalfCylinder(halfCylinder);
                        }
                    }
                }
            }
            catch
            {

            }

            try
            {
                // Non-void tori, spheres and cones below each become a separate solid shape, added
                // only when their builder returns a non-null result.
                if (_brepSimpleClone._toruses.Count > 0)
                {
                    foreach (var torus in _brepSimpleClone._toruses)
                    {
                        if (!torus.bIsVoid)
                        {
                            var ifcTorus = DoSingleTorus(torus);
                            if (ifcTorus != null)
                                AddShape(ifcTorus, SolidModel);
                        }
                    }
                }
            }
            catch
            {

            }


            try
            {
                if (_brepSimpleClone._spheres.Count > 0)
                {
                    foreach (var sphere in _brepSimpleClone._spheres)
                    {
                        if (!sphere.bIsVoid)
                        {
                            var ifcSphere = DoSingleSphere(sphere);
                            if (ifcSphere != null)
                                AddShape(ifcSphere, SolidModel);
                        }
                    }
                }
            }
            catch
            {

            }
            try
            {
                if (_brepSimpleClone._cones.Count > 0)
                {
                    foreach (var cone in _brepSimpleClone._cones)
                    {
                        if (!cone.bIsVoid)
                        {
                            var ifcCone = DoSingleCone(cone);
                            if (ifcCone != null)
                                AddShape(ifcCone, SolidModel);
                        }
                    }
                }

            }
            catch 
            {
            }


            try
            {
                // External surfaces are exported here through ExportExtenalSurface. When the part
                // has no curves, they are also drawn again as grid lines further down.
                if (_brepSimpleClone._externalSurfaces.Count > 0)
                {
                    foreach (var surface in _brepSimpleClone._externalSurfaces)
                    {
                        ExportExtenalSurface(surface);
                    }
                }
            }
            catch
            {

            }

            try
            {
                if (_brepSimpleClone._cylinders.Count > 0)
                {
                    var Cylinders = new List<IfcSolidModel>();

                    foreach (var cylinder in _brepSimpleClone._cylinders)
                    {
                        if (!cylinder.bIsVoid)
                        {
                            var ifcCylinder = DoSingleCylinder(cylinder);
                            // Name holds the class name copied in GenerateIFCModel. Cylinders of a
                            // "Tee" or "Cross" part, in any case, are collected for a union; every
                            // other part adds each cylinder as its own shape.
                            if (_brepSimpleClone.Name.Equals("Tee", StringComparison.CurrentCultureIgnoreCase) ||
                               _brepSimpleClone.Name.Equals("Cross", StringComparison.CurrentCultureIgnoreCase))
                            {
                                if (ifcCylinder != null)
                                    Cylinders.Add(ifcCylinder);
                            }
                            else if (ifcCylinder != null)
                            {
                                AddShape(ifcCylinder, SolidModel);
                            }
                        }
                    }
                    // The union is chained left to right: four cylinders c0..c3 give ((c0 ∪ c1) ∪
                    // c2) ∪ c3. A single cylinder is added alone, and an empty list adds nothing.
                    if (Cylinders.Count == 1)
                    {
                        AddShape(Cylinders[0], SolidModel);
                    }
                    else if (Cylinders.Count == 2)
                    {
                        IfcBooleanResult boolResult = new IfcBooleanResult(GeometryGym.Ifc.IfcBooleanOperator.UNION,
                            Cylinders[0], Cylinders[1]);

                        AddShape(boolResult, SolidModel);
                    }
                    else if (Cylinders.Count > 2)
                    {

                        IfcBooleanResult boolResult = new IfcBooleanResult(GeometryGym.Ifc.IfcBooleanOperator.UNION,
                            Cylinders[0], Cylinders[1]);

                        for (var i = 2; i < Cylinders.Count; i++)
                        {
                            boolResult = new IfcBooleanResult(GeometryGym.Ifc.IfcBooleanOperator.UNION,
                               boolResult, Cylinders[i]);
                        }

                        AddShape(boolResult, SolidModel);
                    }
                }
            }
            catch
            {
            }

            try
            {
                if (_brepSimpleClone._nurbSurfaces.Count > 0)
                {

                    // The same face list is passed by reference for every NURBS surface, so the
                    // faces of all surfaces of the part accumulate in it.
                    var faces = new List<IfcAdvancedFace>();
                    foreach (var surface in _brepSimpleClone._nurbSurfaces)
                    {
                        SetFacesFromNurbSurface(surface, ref faces);
                    }
                }

            }
            catch 
            {

            }

            try
            {
                // Planes share one face list, and planes that yield no face, because they have too
                // few points or a vertex at the origin, are left out. All remaining faces go into
                // one closed shell of a faceted B-rep; if none remain, no shape is added.
                if (_brepSimpleClone._planes.Count > 0)
                {
                    var faces = new List<IfcFace>();
                    foreach (IFCFlatPlane pl in _brepSimpleClone._planes)
                    {
                        ExportPlane(pl, ref faces);
                    }
                    if (faces.Count > 0)
                    {
                        var tessItem = new IfcFacetedBrep(new IfcClosedShell(faces));
                        AddShape(tessItem, "Brep");
                    }
                }
            }
            catch
            {

            }
            try
            {
                // The "Elbow" test is case-sensitive, unlike the Tee and Cross test above. Every
                // other part with tessellations goes through DoIndexedTesselate.
                if (_brepSimpleClone.Name.Equals("Elbow"))
                {
                    DoNormalTesselate();
                }
                else if (_brepSimpleClone._tesselates.Count > 0)
                {
                    if (_brepSimpleClone._tesselates.Count == _brepSimpleClone.entNames.Count)
                    {
                        DoIndexedTesselate();
                    }
                    else
                        DoIndexedTesselate();
                }

            }
            catch 
            {

            }
            try
            {
                // Each curve kind maps to an IFC curve. Lines become two-point polylines, arcs
                // become trimmed curves, circles and ellipses become their IFC counterparts, and
                // polylines are split into segments. Any converter that leaves its output null
                // drops that curve.
                if (_brepSimpleClone._curves.Count > 0)
                {
                    var curveList = new List<IfcGeometricSetSelect>();
                    foreach (var cv in _brepSimpleClone._curves)
                    {
                        if (cv is CELine)
                        {
                            IfcPolyline ifcPolyLine = null;
                            SetLine(ref ifcPolyLine, cv);
                            if (ifcPolyLine != null)
                            {
                                curveList.Add(ifcPolyLine);
                            }


                        }
                        else if (cv is CEArc)
                        {
                            IfcTrimmedCurve pCurve = null;
                            SetArc(ref pCurve, cv);

                            if (pCurve != null)
                            {
                                curveList.Add(pCurve);
                            }

                        }
                        else if (cv is CECircle)
                        {
                            IfcCircle rCurve = null;
                            SetCircle(ref rCurve, cv);
                            if (rCurve != null)
                            {
                                curveList.Add(rCurve);
                            }

                        }
                        else if (cv is CEEllipse)
                        {
                            IfcEllipse pCurve = null;
                            SetEllipse(ref pCurve, cv);
                            if (pCurve != null)
                            {
                                curveList.Add(pCurve);
                            }

                        }
                        else if (cv is CEPolyline)
                        {
                            var ce = cv as CEPolyline;
                            if (ce != null)
                            {
                                var Arcs = ce.Arcs;
                                // Polyline segments are emitted as all straight pieces first and
                                // then all arcs, so their order differs from the order along the
                                // polyline.
                                foreach (var cl in ce.Lines)
                                {
                                    IfcPolyline ifcPolyLine = null;
                                    SetLine(ref ifcPolyLine, cl);
                                    if (ifcPolyLine != null)
                                    {
                                        curveList.Add(ifcPolyLine);
                                    }

                                }


                                foreach (var pArc in Arcs)
                                {
                                    IfcTrimmedCurve pCurve = null;
                                    SetArc(ref pCurve, pArc);

                                    if (pCurve != null)
                                    {
                                        curveList.Add(pCurve);
                                    }
                                }




                            }
                        }
                    }
                    // All converted curves go into one geometric set, added as a single "Curve3D"
                    // shape.
                    if (curveList.Count > 0)
                    {
                        var ifcGeometricSet = new IfcGeometricSet(curveList);

                        // Marks the current shape kind as curves for later steps that read
                        // shapeRepType.
                        shapeRepType = ShapeRepresentationType.Curve3D; 
                        AddShape(ifcGeometricSet, "Curve3D");
                    }

                    // Any part with curves returns here, even when none of them could be
                    // converted. The grid and text step below therefore runs only for parts
                    // without curves.
                    return;
                }


            }
            catch 
            {

            }

            try
            {
                if (_brepSimpleClone._externalSurfaces.Count > 0)
                {
                    var gridLines = new List< IfcPolyline>();
                    foreach (var surface in _brepSimpleClone._externalSurfaces)
                    {
                        // External surface points are taken in pairs, and each pair becomes one
                        // line. With an odd count, the last point pairs with the first. Example
                        // with five points: (0,1), then (2,3), and then i = 4 is the last index,
                        // so it pairs with 0.
                        for (int i = 0; i < surface._points.Count; i += 2)
                        {
                            var pt1 = surface._points[i];
                            var pt2 = surface._points[i < surface._points.Count - 1 ? i + 1 : 0];

                            IfcCartesianPoint cpt = null;
                            GetPointFromList(ref cpt, new PointXYZ(pt1.x, pt1.y, pt1.z));

                            IfcCartesianPoint cpt1 = null;
                            GetPointFromList(ref cpt1, new PointXYZ(pt2.x, pt2.y, pt2.z));

                            var pline = new IfcPolyline(cpt, cpt1);

                            gridLines.Add(pline);
                        }
                    }
                    // The grid lines of all surfaces go into one curve set, added under the "GRID"
                    // label.
                    var geom = new IfcGeometricCurveSet(gridLines);
                    AddShape(geom, "GRID");
                }
                else
                {
                    // Texts are written only for parts without external surfaces.
                    foreach (var text in _brepSimpleClone.Texts)
                    {
                        CreateText(text);
                    }
                }
            }
            catch 
            {

            }
        }

        internal void GenerateIFCModelAll(List<Point3D> UniquePoints)
        {
        }

        /// <summary>
        /// Chooses the IFC element class for a part from StructuralName, ExtendedType and
        /// PnPClassName once PrimitiveEnt has declined it. The element is created with _rep, placed
        /// on _storey, listed in _containment and given properties. Branches are tested in order
        /// and the first match wins, so a name matching two tests takes the earlier one. Every
        /// branch creates an element and returns true, and unmatched names become a building
        /// element proxy.
        /// </summary>
        private bool SetEntProp(string StructuralName, Plant3DPartData plnt)
        {
            if (PrimitiveEnt(StructuralName))
            {
                return true;
            }
            // The pipe branch is chosen either by the library name or by ExtendedType PIPE. Its
            // "Insulation" test is case-sensitive, unlike the one below, so "insulation" on a pipe
            // becomes a pipe segment. Example: class "Insulation" with ExtendedType "PIPE" gives
            // "Pipe Insulation".
            if (StructuralName.Equals("AcPpDb3dPipe", StringComparison.CurrentCultureIgnoreCase) ||
                plnt.ExtendedType.Equals("PIPE", StringComparison.CurrentCultureIgnoreCase))
            {
                if (plnt.PnPClassName.Equals("Insulation"))
                {
                    var element = new IfcDiscreteAccessory(_storey, null, _rep)
                    {
                        Name = "Pipe Insulation",
                        PredefinedType = GeometryGym.Ifc.IfcDiscreteAccessoryTypeEnum.INSULATOR
                    };
                    _containment.RelatedElements.Add(element);
                    SetProperties(element, "Pipe Insulation", false);
                }
                else
                {
                    var element = new IfcPipeSegment(_storey, null, _rep, null)
                    {
                        Name = "Pipe",
                        PredefinedType = GeometryGym.Ifc.IfcPipeSegmentTypeEnum.FLEXIBLESEGMENT
                    };
                    _containment.RelatedElements.Add(element);
                    SetProperties(element, "Pipe", false);
                }
                return true;
            }
            else if ( plnt.PnPClassName.Equals("Insulation", StringComparison.CurrentCultureIgnoreCase))
            {
                // Insulation on any other part is named after the host type; for example,
                // ExtendedType "ELBOW" gives "ELBOW Insulation".
                var element = new IfcDiscreteAccessory(_storey, null, _rep)
                {
                    Name = plnt.ExtendedType + " Insulation",
                    PredefinedType = GeometryGym.Ifc.IfcDiscreteAccessoryTypeEnum.INSULATOR
                };
                _containment.RelatedElements.Add(element);
                SetProperties(element, plnt.ExtendedType + " Insulation", false);
                return true;
            }
            else if (plnt.PnPClassName.Equals("Valve", StringComparison.CurrentCultureIgnoreCase) )
                
                {
                // This test comes before the inline-asset branch, so a valve class name reaches
                // this branch first and becomes an IfcValve of the CHECK type.
                var element = new IfcValve(_storey, null, _rep, null)
                {
                    Name = plnt.PnPClassName,
                    PredefinedType = GeometryGym.Ifc.IfcValveTypeEnum.CHECK
                };
                _containment.RelatedElements.Add(element);
                SetProperties(element, plnt.PnPClassName, false);
                return true;
            }
            else if (plnt.PnPClassName.Equals("Furnace", StringComparison.CurrentCultureIgnoreCase))
            {
                var element = new IfcBoiler(_storey, null, _rep, null)
                {
                    Name = plnt.PnPClassName,
                    PredefinedType = GeometryGym.Ifc.IfcBoilerTypeEnum.STEAM
                };
                _containment.RelatedElements.Add(element);
                SetProperties(element, plnt.PnPClassName, false);
                return true;
            }
            else if (StructuralName.Equals("AcPpDb3dStructureMember", StringComparison.CurrentCultureIgnoreCase)  )
            {
                // Only the exact upper-case "COLUMN" gives a column. Every other structure member,
                // including "Column", becomes a beam.
                if (plnt.ExtendedType.Equals("COLUMN"))
                {
                    var element = new IfcColumn(_storey, null, _rep)
                    {
                        Name = plnt.PnPClassName,
                        PredefinedType = IfcColumnTypeEnum.COLUMN
                    };
                    _containment.RelatedElements.Add(element);
                    SetProperties(element, "Column", false);
                }
                else
                {
                    var element = new IfcBeam(_storey, null, _rep)
                    {
                        Name = plnt.PnPClassName,
                        PredefinedType = IfcBeamTypeEnum.BEAM
                    };
                    _containment.RelatedElements.Add(element);
                    SetProperties(element, "Beam", false);
                }
                return true;
            }
            else if (StructuralName.Equals("AcPpDb3dConnector", StringComparison.CurrentCultureIgnoreCase)) 
            {
                
                    var element = new IfcPipeFitting(_storey, null, _rep, null)
                    {
                        Name = plnt.PnPClassName,
                        PredefinedType = GeometryGym.Ifc.IfcPipeFittingTypeEnum.CONNECTOR
                    };
                    _containment.RelatedElements.Add(element);
                    SetProperties(element, "Connector", false);

                return true;
            }
            else if (StructuralName.Equals("AcPpDb3dSupport", StringComparison.CurrentCultureIgnoreCase) || StructuralName.Equals("Support", StringComparison.CurrentCultureIgnoreCase))
            {
                // Both the library support name and the plain name "Support" map to a member
                // element labelled "Pipe Support".
                var element = new IfcMember(_storey, null, _rep)
                {
                    Name = plnt.PnPClassName,
                    PredefinedType = GeometryGym.Ifc.IfcMemberTypeEnum.STRINGER
                };
                _containment.RelatedElements.Add(element);
                SetProperties(element, "Pipe Support", false);
                return true;
            }
            else if (StructuralName.Equals("AcPpDb3dStructureRailing", StringComparison.CurrentCultureIgnoreCase))
            {
                var element = new IfcRailing(_storey, null, _rep)
                {
                    Name = plnt.PnPClassName,
                    PredefinedType = IfcRailingTypeEnum.HANDRAIL
                };
                _containment.RelatedElements.Add(element);
                SetProperties(element, "Structure Railing", false);
                return true;
            }
            else if (StructuralName.Equals("AcPpDb3dStructureGrating", StringComparison.CurrentCultureIgnoreCase))
            {
                var element = new IfcSlab(_storey, null, _rep)
                {
                    Name = plnt.PnPClassName,
                    PredefinedType = GeometryGym.Ifc.IfcSlabTypeEnum.FLOOR
                };
                _containment.RelatedElements.Add(element);
                SetProperties(element, "Structure Grating", false);
                return true;
            }
            else if (StructuralName.Equals("AcPpDb3dStructureStair", StringComparison.CurrentCultureIgnoreCase))
            {
                var element = new IfcStair(_storey, null, _rep)
                {
                    Name = plnt.PnPClassName,
                    PredefinedType = IfcStairTypeEnum.STRAIGHT_RUN_STAIR
                };
                _containment.RelatedElements.Add(element);
                SetProperties(element, "Structure Stair", false);
                return true;
            }
            else if (StructuralName.Equals("AcPpDb3dStructureLadder", StringComparison.CurrentCultureIgnoreCase))
            {
                // Ladders reuse the stair class with the LADDER type.
                var element = new IfcStair(_storey, null, _rep)
                {
                    Name = plnt.PnPClassName,
                    PredefinedType = IfcStairTypeEnum.LADDER
                };
                _containment.RelatedElements.Add(element);
                SetProperties(element, plnt.PnPClassName, false);
                return true;
            }
            else if (StructuralName.Equals("AcPpDb3dStructurePlate", StringComparison.CurrentCultureIgnoreCase))
            {
                var element = new IfcPlate(_storey, null, _rep)
                {
                    Name = plnt.PnPClassName,
                    PredefinedType = IfcPlateTypeEnum.WEB_PLATE
                };
                _containment.RelatedElements.Add(element);
                SetProperties(element, "Structure Plate", false);
                return true;
            }
            else if (StructuralName.Equals("AcPpDb3dStructureAnchorage", StringComparison.CurrentCultureIgnoreCase))
            {
                var element = new IfcFooting(_storey, null, _rep)
                {
                    Name = plnt.PnPClassName,
                    PredefinedType = IfcFootingTypeEnum.CAISSON_FOUNDATION
                };
                _containment.RelatedElements.Add(element);
                SetProperties(element, "Structure Anchorage", false);
                return true;
            }
            else if (StructuralName.Equals("AcPpDb3dPipeInlineAsset", StringComparison.CurrentCultureIgnoreCase))
            {
                // Inline assets become pipe fittings whose type follows the class name. "Elbow"
                // gives BEND, "Reducer" gives TRANSITION, and any name containing "Flange" (such
                // as "BlindFlange") or equal to "Tee" gives JUNCTION. "Cap" gives OBSTRUCTION,
                // while "Olet", "Plug", "Nipple" and anything unlisted give JUNCTION. These tests
                // are case-sensitive.
                var element = new IfcPipeFitting(_storey, null, _rep, null); 
                _containment.RelatedElements.Add(element);
                if (plnt.PnPClassName.Equals("Elbow"))
                {
                    element.PredefinedType = GeometryGym.Ifc.IfcPipeFittingTypeEnum.BEND;
                }
                else if (plnt.PnPClassName.Equals("Reducer"))
                {
                    element.PredefinedType = GeometryGym.Ifc.IfcPipeFittingTypeEnum.TRANSITION;
                }
                else if (plnt.PnPClassName.Contains("Flange") || plnt.PnPClassName.Equals("Tee") )
                {
                    element.PredefinedType = GeometryGym.Ifc.IfcPipeFittingTypeEnum.JUNCTION;
                }
                else if (plnt.PnPClassName.Equals("Cap"))
                {
                    element.PredefinedType = GeometryGym.Ifc.IfcPipeFittingTypeEnum.OBSTRUCTION;
                }
                else if (plnt.PnPClassName.Equals("Olet")  || plnt.PnPClassName.Equals("Plug")  || plnt.PnPClassName.Equals("Nipple"))
                {
                    element.PredefinedType = GeometryGym.Ifc.IfcPipeFittingTypeEnum.JUNCTION;
                }else if (plnt.PnPClassName.Equals("Valve", StringComparison.CurrentCultureIgnoreCase))

                {
                    var valve = new IfcValve(_storey, null, _rep, null)
                    {
                        Name = plnt.PnPClassName,
                        PredefinedType = GeometryGym.Ifc.IfcValveTypeEnum.CHECK
                    };
                    _containment.RelatedElements.Add(valve);
                    SetProperties(valve, plnt.PnPClassName, false);
                    return true;
                }
                else if (plnt.PnPClassName.Equals("ACPPCONNECTOR", StringComparison.CurrentCultureIgnoreCase))
                {
                    var connector = new IfcPipeFitting(_storey, null, _rep, null)
                        {
                            Name = plnt.PnPClassName,
                            PredefinedType = GeometryGym.Ifc.IfcPipeFittingTypeEnum.CONNECTOR
                        };
                        _containment.RelatedElements.Add(connector);
                        SetProperties(connector, "Connector", false);
                    
                    return true;
                }
                else
                {
                    element.PredefinedType = GeometryGym.Ifc.IfcPipeFittingTypeEnum.JUNCTION;
                }
                // Name and properties are set after the type is chosen, so all type branches share
                // them.
                element.Name = plnt.PnPClassName;
              SetProperties(element, plnt.PnPClassName, false);
                return true;
            }
            else if (StructuralName.Equals("AcPpDb3dEquipment", StringComparison.CurrentCultureIgnoreCase))
            {
                // Equipment subtypes are tested in order: exact names first, in any case, then
                // substrings with case-sensitive Contains. For example, "MotorEquipment" contains
                // "Equipment" and becomes a flow instrument before the "Motor" test is reached.
                if (plnt.PnPClassName.Equals("Pump", StringComparison.CurrentCultureIgnoreCase))
                {
                    var ifcEqp = new IfcPump(_storey, null, _rep, null)
                    {
                        Name = plnt.PnPClassName,
                        PredefinedType = GeometryGym.Ifc.IfcPumpTypeEnum.CIRCULATOR
                    };
                    _containment.RelatedElements.Add(ifcEqp);
                    SetProperties(ifcEqp, plnt.PnPClassName, false);

                }
                else if (plnt.PnPClassName.Equals("HeatExchanger", StringComparison.CurrentCultureIgnoreCase))
                {
                    var ifcEqp = new IfcHeatExchanger(_storey, null, _rep, null)
                    {
                        Name = plnt.PnPClassName,
                        PredefinedType = GeometryGym.Ifc.IfcHeatExchangerTypeEnum.TURNOUTHEATING
                    };
                    _containment.RelatedElements.Add(ifcEqp);
                    SetProperties(ifcEqp, plnt.PnPClassName, false);

                }
                else if (plnt.PnPClassName.Equals("Vessel", StringComparison.CurrentCultureIgnoreCase))
                {
                    var ifcEqp = new IfcHeatExchanger(_storey, null, _rep, null)
                    {
                        Name = plnt.PnPClassName,
                        PredefinedType = GeometryGym.Ifc.IfcHeatExchangerTypeEnum.SHELLANDTUBE
                    };
                    _containment.RelatedElements.Add(ifcEqp);
                    SetProperties(ifcEqp, plnt.PnPClassName, false);

                }
                else if (plnt.PnPClassName.Equals("InlineInstrument", StringComparison.CurrentCultureIgnoreCase))
                {
                    var ifcEqp = new IfcFlowInstrument(_storey, null, _rep, null)
                    {
                        Name = plnt.PnPClassName,
                        PredefinedType = GeometryGym.Ifc.IfcFlowInstrumentTypeEnum.PRESSUREGAUGE
                    };
                    _containment.RelatedElements.Add(ifcEqp);
                    SetProperties(ifcEqp, plnt.PnPClassName, false);

                }
                else if (plnt.PnPClassName.Equals("Tank", StringComparison.CurrentCultureIgnoreCase))
                {
                    var ifcEqp = new IfcTank(_storey, null, _rep, null)
                    {
                        Name = plnt.PnPClassName,
                        PredefinedType = GeometryGym.Ifc.IfcTankTypeEnum.STORAGE

                    };
                    _containment.RelatedElements.Add(ifcEqp);
                    SetProperties(ifcEqp, plnt.PnPClassName, false);

                }
                else if (plnt.PnPClassName.Contains("Equipment"))
                {
                    var ifcEqp = new IfcFlowInstrument(_storey, null, _rep, null)
                    {
                        Name = plnt.PnPClassName,
                        PredefinedType = GeometryGym.Ifc.IfcFlowInstrumentTypeEnum.USERDEFINED
                    };
                    _containment.RelatedElements.Add(ifcEqp);
                    SetProperties(ifcEqp, plnt.PnPClassName, false);

                }
                else if (plnt.PnPClassName.Contains("Motor"))
                {
                    var ifcEqp = new IfcElectricMotor(_storey, null, _rep, null)
                    {
                        Name = plnt.PnPClassName,
                        PredefinedType = GeometryGym.Ifc.IfcElectricMotorTypeEnum.USERDEFINED
                    };
                    _containment.RelatedElements.Add(ifcEqp);
                    SetProperties(ifcEqp, plnt.PnPClassName, false);

                }
                else if (plnt.PnPClassName.Contains("Compressor"))
                {
                    var ifcEqp = new IfcCompressor(_storey, null, _rep, null)
                    {
                        Name = plnt.PnPClassName,
                        PredefinedType = GeometryGym.Ifc.IfcCompressorTypeEnum.USERDEFINED
                    };
                    _containment.RelatedElements.Add(ifcEqp);
                    SetProperties(ifcEqp, plnt.PnPClassName, false);

                }
                else if (plnt.PnPClassName.Contains("Nozzle"))
                {
                    var ifcEqp = new IfcPipeFitting(_storey, null, _rep, null)
                    {
                        Name = plnt.PnPClassName,
                        PredefinedType = GeometryGym.Ifc.IfcPipeFittingTypeEnum.TRANSITION
                    };
                    _containment.RelatedElements.Add(ifcEqp);
                    SetProperties(ifcEqp, plnt.PnPClassName, false);

                }
                else
                {

                    // Equipment whose class name matches none of the tests above becomes unitary
                    // equipment of a user-defined type.
                    var element = new IfcUnitaryEquipment(_storey, null, _rep, null)
                    {
                        Name = plnt.PnPClassName,
                        PredefinedType = GeometryGym.Ifc.IfcUnitaryEquipmentTypeEnum.USERDEFINED

                    };
                    _containment.RelatedElements.Add(element);
                    SetProperties(element, plnt.PnPClassName, false);
                }


                return true;
            }
            else if (plnt.PnPClassName.ToUpper().Equals("REDUCER") ||
                plnt.PnPClassName.ToUpper().Equals("FLANGE") ||
                plnt.PnPClassName.ToUpper().Equals("P3DCONNECTOR") ||
                plnt.PnPClassName.ToUpper().Equals("CONNECTOR") ||
                plnt.PnPClassName.ToUpper().Equals("CAP"))
            {
                // The class name is compared upper-cased, so "Reducer", "reducer" and "REDUCER"
                // all give a TRANSITION fitting. These class-name tests are reached only when
                // StructuralName matched none of the library names above.
                var ifcEqp = new IfcPipeFitting(_storey, null, _rep, null)
                {
                    Name = plnt.PnPClassName,
                    PredefinedType = GeometryGym.Ifc.IfcPipeFittingTypeEnum.TRANSITION
                };
                _containment.RelatedElements.Add(ifcEqp);
                SetProperties(ifcEqp, plnt.PnPClassName, false);
                return true;
            }
            else if (plnt.PnPClassName.ToUpper().Equals("ELBOW")  ||  plnt.PnPClassName.ToUpper().Equals("OLET"))
            {
                // Elbows and olets outside the inline-asset branch are both written as BEND
                // fittings.
                var ifcEqp = new IfcPipeFitting(_storey, null, _rep, null)
                {
                    Name = plnt.PnPClassName,
                    PredefinedType = GeometryGym.Ifc.IfcPipeFittingTypeEnum.BEND
                };
                _containment.RelatedElements.Add(ifcEqp);
                SetProperties(ifcEqp, plnt.PnPClassName, false);
                return true;
            }
            else if (plnt.PnPClassName.Equals("Pump", StringComparison.CurrentCultureIgnoreCase))
            {
                var ifcEqp = new IfcPump(_storey, null, _rep, null)
                {
                    Name = plnt.PnPClassName,
                    PredefinedType = GeometryGym.Ifc.IfcPumpTypeEnum.CIRCULATOR
                };
                _containment.RelatedElements.Add(ifcEqp);
                SetProperties(ifcEqp, plnt.PnPClassName, false);
                return true;
            }
            else if (plnt.PnPClassName.Equals("BlindFlange", StringComparison.CurrentCultureIgnoreCase) ||
                plnt.PnPClassName.Equals("Tee", StringComparison.CurrentCultureIgnoreCase) ||
                plnt.PnPClassName.Equals("Cross", StringComparison.CurrentCultureIgnoreCase) ||
                plnt.PnPClassName.Equals("Coupling", StringComparison.CurrentCultureIgnoreCase) ||
                plnt.PnPClassName.Equals("BlindFlange", StringComparison.CurrentCultureIgnoreCase) ||
                plnt.PnPClassName.Equals("Flange", StringComparison.CurrentCultureIgnoreCase))
            {
                // These names are compared ignoring case in the current culture, and all of them
                // give TRANSITION fittings.
                var ifcEqp = new IfcPipeFitting(_storey, null, _rep, null)
                {
                    Name = plnt.PnPClassName,
                    PredefinedType = GeometryGym.Ifc.IfcPipeFittingTypeEnum.TRANSITION
                };
                _containment.RelatedElements.Add(ifcEqp);
                SetProperties(ifcEqp, plnt.PnPClassName, false);
                return true;
            }
            else if (plnt.PnPClassName.Equals("MiscEquipment", StringComparison.CurrentCultureIgnoreCase) ||
                plnt.PnPClassName.Equals("Equipment", StringComparison.CurrentCultureIgnoreCase))
            {
                // "MiscEquipment" and "Equipment" are written as shell-and-tube heat exchangers,
                // the same as "Vessel" below.
                var ifcEqp = new IfcHeatExchanger(_storey, null, _rep, null)
                {
                    Name = plnt.PnPClassName,
                    PredefinedType = GeometryGym.Ifc.IfcHeatExchangerTypeEnum.SHELLANDTUBE
                };
                _containment.RelatedElements.Add(ifcEqp);
                SetProperties(ifcEqp, plnt.PnPClassName, false);
                return true;
            }
            else if (plnt.PnPClassName.Equals("Tank", StringComparison.CurrentCultureIgnoreCase))
            {
                var ifcEqp = new IfcTank(_storey, null, _rep, null)
                {
                    Name = plnt.PnPClassName,
                    PredefinedType =GeometryGym.Ifc.IfcTankTypeEnum.STORAGE
                };
                _containment.RelatedElements.Add(ifcEqp);
                SetProperties(ifcEqp, plnt.PnPClassName, false);
                return true;
            }
            else if (plnt.PnPClassName.Equals("Vessel", StringComparison.CurrentCultureIgnoreCase))
            {
                var ifcEqp = new IfcHeatExchanger(_storey, null, _rep, null)
                {
                    Name = plnt.PnPClassName,
                    PredefinedType = GeometryGym.Ifc.IfcHeatExchangerTypeEnum.SHELLANDTUBE
                };
                _containment.RelatedElements.Add(ifcEqp);
                SetProperties(ifcEqp, plnt.PnPClassName, false);
                return true;
            }
            else if (plnt.PnPClassName.Equals("Instrument", StringComparison.CurrentCultureIgnoreCase))
            {
                // Generic instruments get the THERMOMETER type, while an "InlineInstrument" under
                // the equipment branch gets PRESSUREGAUGE.
                var ifcEqp = new IfcFlowInstrument(_storey, null, _rep, null)
                {
                    Name = plnt.PnPClassName,
                    PredefinedType = GeometryGym.Ifc.IfcFlowInstrumentTypeEnum.THERMOMETER
                };
                _containment.RelatedElements.Add(ifcEqp);
                SetProperties(ifcEqp, plnt.PnPClassName, false);
                return true;
            }
            else if (plnt.PnPClassName.Equals("Nozzle", StringComparison.CurrentCultureIgnoreCase))
            {
                var ifcEqp = new IfcPipeFitting(_storey, null, _rep, null)
                {
                    Name = plnt.PnPClassName,
                    PredefinedType = GeometryGym.Ifc.IfcPipeFittingTypeEnum.TRANSITION
                };
                _containment.RelatedElements.Add(ifcEqp);
                SetProperties(ifcEqp, plnt.PnPClassName, false);
                return true;
            }
            else
            {
                // Fallback: a revolved surface is named after its class. Everything else is named
                // after StructuralName, which may be an entity name from entNames rather than the
                // class name.
                if (plnt.PnPClassName.Equals("REVOLVEDSURFACE", StringComparison.CurrentCultureIgnoreCase))
                {
                    var proxyItem = new IfcBuildingElementProxy(_storey, null, _rep)
                    {
                        Name = plnt.PnPClassName
                    };
                    _containment.RelatedElements.Add(proxyItem);
                    SetProperties(proxyItem, plnt.PnPClassName, false);
                }
                else
                {
                    var proxyItem = new IfcBuildingElementProxy(_storey, null, _rep)
                    {
                        Name = StructuralName
                    };
                    _containment.RelatedElements.Add(proxyItem);
                    SetProperties(proxyItem, StructuralName, false);
                }
                return true;
            }
       
        }

    }

}
