/*
 * Reads a drawing's database to list the external files it depends on, and looks up project
 * drawings and files by id, guid, name or path. Both xref collectors open an OpenCloseTransaction
 * and walk the block table for attached or overlaid DWG xrefs, as well as the image, underlay,
 * Navisworks and point cloud sources, returning their findings as tuples.
 * SelectExternalReferencedFiles uses the database of an already open document, or reads the DWG
 * standalone, before calling the non-DWG collector. The lookup methods build items from rows of
 * the project database's drawings table through GetProjectItemsByType, and they report failures
 * through FireErrorOccurred instead of throwing. IsDrawingOutOfSync compares the save timestamp
 * cached for a drawing with the one stored in the DWG itself.
 */
#pragma warning disable CA1416 // This validation warns the API is only supported on Windows
#pragma warning disable CA1422 // This validation warns the API is not supported on some versions/platforms of Windows

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.Common;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.ProcessPower.ProjectManager;

public abstract partial class Project : XmlDocument
{
    /// <summary>
    /// Returns one tuple per reference found: the path, whether it is an attachment (true for
    /// everything but overlay xrefs), whether it is an orphan with no referencing entity, and the
    /// handle value of the defining object. Each source and each entry sits in its own empty catch,
    /// so a failing entry is skipped and the rest of the scan goes on; the list can be empty but is
    /// never null.
    /// </summary>
    protected List<Tuple<string, bool, bool, long>> CollectXrefsForDatabase(Database db)
    {
        var list = new List<Tuple<string, bool, bool, long>>();
        using (var openCloseTransaction = new OpenCloseTransaction())
        {
            // Block table scan
            try
            {
                foreach (ObjectId objId in openCloseTransaction.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable)
                {
                    try
                    {
                        var btr = openCloseTransaction.GetObject(objId, OpenMode.ForRead) as BlockTableRecord;
                        // Anonymous blocks and layout blocks are never xrefs, so they are dropped
                        // before the xref tests.
                        if (btr.IsAnonymous || btr.IsLayout)
                        {
                            continue;
                        }

                        if (!btr.IsFromExternalReference && !btr.IsFromOverlayReference)
                        {
                            continue;
                        }

                        // Unloaded xrefs are left out, so the list holds only references that are
                        // currently resolved in the drawing.
                        if (btr.IsUnloaded)
                        {
                            continue;
                        }

                        var orphan = false;
                        try
                        {
                            // Asks for direct references only and leaves out erased ones; a null
                            // or empty result marks the xref as an orphan. If the query throws,
                            // orphan stays false.
                            var bref = btr.GetBlockReferenceIds(true, false);
                            if (bref == null || bref.Count == 0)
                            {
                                orphan = true;
                            }
                        }
                        catch
                        {
                        }

                        // The second item is the negation of the overlay flag, so an attached xref
                        // gives true and an overlay gives false.
                        list.Add(new Tuple<string, bool, bool, long>(btr.PathName, !btr.IsFromOverlayReference, orphan,
                            btr.Handle.Value));
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }

            // Raster Image References - use RasterImageDef dictionary
            try
            {
                // GetImageDictionary gives a null id when the drawing has no image dictionary, and
                // then the image step is skipped.
                var imgDictId = RasterImageDef.GetImageDictionary(db);
                if (!imgDictId.IsNull)
                {
                    var imgDict = openCloseTransaction.GetObject(imgDictId, OpenMode.ForRead) as DBDictionary;
                    if (imgDict != null)
                    {
                        foreach (var entry in imgDict)
                        {
                            try
                            {
                                var imgDef = openCloseTransaction.GetObject(entry.Value, OpenMode.ForRead) as RasterImageDef;
                                // Embedded images have no external file, and unloaded ones are
                                // skipped to match the xref rule above.
                                if (imgDef != null && !imgDef.IsEmbedded && imgDef.IsLoaded)
                                {
                                    var orphan = false;
                                    try
                                    {
                                        // Check if any raster image entities reference this definition
                                        if (imgDef.GetEntityCount(out var isLocked) == 0)
                                            orphan = true;
                                    }
                                    catch
                                    {
                                    }

                                    list.Add(new Tuple<string, bool, bool, long>(
                                        imgDef.ActiveFileName, true, orphan, imgDef.Handle.Value));
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // Underlay References (DWF/PDF/DGN) - UnderlayDefinition dictionaries
            try
            {
                var namedDict = openCloseTransaction.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead) as DBDictionary;
                // The three underlay types keep their definitions in separate named-object
                // dictionaries whose keys come from GetDictionaryKey, so each key is checked with
                // Contains before its dictionary is opened.
                var dictKeys = new List<string>
                {
                    UnderlayDefinition.GetDictionaryKey(typeof(DwfDefinition)),
                    UnderlayDefinition.GetDictionaryKey(typeof(PdfDefinition)),
                    UnderlayDefinition.GetDictionaryKey(typeof(DgnDefinition))
                };
                foreach (var key in dictKeys)
                {
                    if (namedDict.Contains(key))
                    {
                        try
                        {
                            foreach (var entry in openCloseTransaction.GetObject(namedDict.GetAt(key), OpenMode.ForRead) as DBDictionary)
                            {
                                try
                                {
                                    var underlayDef = openCloseTransaction.GetObject(entry.Value, OpenMode.ForRead) as UnderlayDefinition;
                                    if (underlayDef != null && underlayDef.Loaded)
                                    {
                                        // No orphan check is made for underlays, so they are
                                        // reported with orphan false.
                                        var orphan = false;
                                        list.Add(new Tuple<string, bool, bool, long>(
                                            underlayDef.ActiveFileName, true, orphan, underlayDef.Handle.Value));
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }

            // Navisworks Models
            try
            {
                // The Navisworks and point cloud dictionaries are found through helper calls; a
                // null id means the drawing has none and the step adds nothing.
                var nwDictId = PnPCommonDbx.PnPCommonUtilsDbxMgd.GetNavisworksDictionaryId(db);
                if (!nwDictId.IsNull)
                {
                    var nwDict = openCloseTransaction.GetObject(nwDictId, OpenMode.ForRead) as DBDictionary;
                    if (nwDict != null)
                    {
                        foreach (var nwEntry in nwDict)
                        {
                            try
                            {
                                // An entry is listed only when the helper returns a non-empty file
                                // name; its handle comes from the entry's ObjectId and orphan is
                                // false.
                                var nwFileName = PnPCommonDbx.PnPCommonUtilsDbxMgd.GetNavisworksFileName(nwEntry.Value);
                                if (!string.IsNullOrEmpty(nwFileName))
                                    list.Add(new Tuple<string, bool, bool, long>(
                                        nwFileName, true, false, nwEntry.Value.Handle.Value));
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // Point Cloud References
            try
            {
                var pcDictId = PnPCommonDbx.PnPCommonUtilsDbxMgd.GetPointCloudDictionaryId(db);
                if (!pcDictId.IsNull)
                {
                    var pcDict = openCloseTransaction.GetObject(pcDictId, OpenMode.ForRead) as DBDictionary;
                    if (pcDict != null)
                    {
                        foreach (var pcEntry in pcDict)
                        {
                            try
                            {
                                var pcFileName = PnPCommonDbx.PnPCommonUtilsDbxMgd.GetPointCloudFileName(pcEntry.Value);
                                if (!string.IsNullOrEmpty(pcFileName))
                                    list.Add(new Tuple<string, bool, bool, long>(
                                        pcFileName, true, false, pcEntry.Value.Handle.Value));
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // Every object opened here is opened ForRead; committing ends the transaction and
            // closes them.
            openCloseTransaction.Commit();
        }

        return list;
    }

    /// <summary>
    ///     Scans a DWG file for externally referenced files.
    ///     When the drawing is not open, the database is read standalone
    ///     without involving the DocumentManager.
    /// </summary>
    public virtual List<Tuple<string, string>> SelectExternalReferencedFiles(PnPProjectFile pfile)
    {
        // This empty list is the result of every early exit: an item that is not a drawing, a file
        // the existence check does not confirm, a path not ending in .dwg, or any failure.
        var result = new List<Tuple<string, string>>();

        if (pfile is not PnPProjectDrawing)
            return result;

        var dwgPath = GetLocalResolvedFilePath(pfile);

        if (!FileExistsChecker.FileExists(dwgPath, 3000))
            return result;

        // Lowercasing first makes the ordinal suffix test case-insensitive, so "A.DWG" passes.
        if (!dwgPath.ToLower().EndsWith(".dwg", StringComparison.Ordinal))
            return result;

        try
        {
            var dm = Application.DocumentManager;

            // Check if this file is already open as a document (avoids locking issues)
            var found = false;
            // A document whose Name equals the path, ignoring case, has its database used
            // directly, so the file is not read a second time while AutoCAD holds it open; the
            // loop stops at the first match.
            foreach (Document doc in dm)
            {
                if (string.Compare(doc.Name, dwgPath, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Use the existing open database - no locking issue
                    var existingDb = doc.Database;
                    result = CollectNonDwgXrefsForDatabase(dwgPath, existingDb);
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                // Create a standalone database and read the file - no document manager involvement
                Database db = null;
                try
                {
                    // The database is created with no default drawing and no document, then filled
                    // by ReadDwgFile with read sharing and code page conversion allowed. It is
                    // disposed after the scan, or in the catch on failure, where the result stays
                    // empty.
                    db = new Database(false, true);
                    db.ReadDwgFile(dwgPath, FileShare.Read, true, null);
                    result = CollectNonDwgXrefsForDatabase(dwgPath, db);
                    db.Dispose();
                }
                catch (Exception)
                {
                    // Silently fail
                    if (db != null)
                        db.Dispose();
                }
            }
        }
        catch
        {
        }

        return result;
    }

    /// <summary>
    ///     Collects xref entries from the given database.
    ///     Includes: Underlays (DWF/PDF/DGN), Raster Images, NW Models, Point Clouds,
    ///     and DWG xrefs that are not found in any project part.
    /// </summary>
    protected List<Tuple<string, string>> CollectNonDwgXrefsForDatabase(string ownerPath, Database db)
    {
        // Each tuple pairs a path with the tag "XREF". There are no per-entry catches, so any
        // exception leaves the method to its caller; in SelectExternalReferencedFiles this yields
        // the empty list.
        var list = new List<Tuple<string, string>>();

        using (var openCloseTransaction = new OpenCloseTransaction())
        {
            // ---- Underlay references (DWF / PDF / DGN) via dictionaries ----
            var dbnod = (DBDictionary)openCloseTransaction.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);

            // DWF Underlays
            var key = UnderlayDefinition.GetDictionaryKey(typeof(DwfDefinition));
            // GetAt on a missing key would fail, so Contains is checked before each underlay
            // dictionary is opened.
            if (dbnod.Contains(key))
                foreach (DBDictionaryEntry entry in (DBDictionary)openCloseTransaction.GetObject(dbnod.GetAt(key),
                             OpenMode.ForRead))
                {
                    // The hard cast throws if an entry is not a DwfDefinition. Loaded and unloaded
                    // underlays are both listed here, unlike in CollectXrefsForDatabase.
                    var udef = (DwfDefinition)openCloseTransaction.GetObject(entry.Value, OpenMode.ForRead);
                    list.Add(new Tuple<string, string>(udef.ActiveFileName, "XREF"));
                }

            // PDF Underlays
            key = UnderlayDefinition.GetDictionaryKey(typeof(PdfDefinition));
            if (dbnod.Contains(key))
                foreach (DBDictionaryEntry entry in (DBDictionary)openCloseTransaction.GetObject(dbnod.GetAt(key),
                             OpenMode.ForRead))
                {
                    var udef = (PdfDefinition)openCloseTransaction.GetObject(entry.Value, OpenMode.ForRead);
                    list.Add(new Tuple<string, string>(udef.ActiveFileName, "XREF"));
                }

            // DGN Underlays
            key = UnderlayDefinition.GetDictionaryKey(typeof(DgnDefinition));
            if (dbnod.Contains(key))
                foreach (DBDictionaryEntry entry in (DBDictionary)openCloseTransaction.GetObject(dbnod.GetAt(key),
                             OpenMode.ForRead))
                {
                    var udef = (DgnDefinition)openCloseTransaction.GetObject(entry.Value, OpenMode.ForRead);
                    list.Add(new Tuple<string, string>(udef.ActiveFileName, "XREF"));
                }

            // ---- Raster image references ----
            var imgDictId = RasterImageDef.GetImageDictionary(db);
            if (!imgDictId.IsNull)
            {
                var imgDef = (DBDictionary)openCloseTransaction.GetObject(imgDictId, OpenMode.ForRead);
                foreach (DBDictionaryEntry entry in imgDef)
                {
                    var refPath = (RasterImageDef)openCloseTransaction.GetObject(entry.Value, OpenMode.ForRead);
                    // Embedded images have no file of their own and are skipped; unlike the other
                    // collector, unloaded images are still listed.
                    if (refPath != null && !refPath.IsEmbedded)
                        list.Add(new Tuple<string, string>(refPath.ActiveFileName, "XREF"));
                }
            }

            // ---- Navisworks Models ----
            var nwFiles = PnPCommonDbx.PnPCommonUtilsDbxMgd.CollectRefrencedNWModels(db);
            // The Navisworks and point cloud helpers return collections of paths; a null result
            // adds nothing.
            if (nwFiles != null)
                foreach (string nwPath in nwFiles)
                {
                    list.Add(new Tuple<string, string>(nwPath, "XREF"));
                }

            // ---- Point Cloud References ----
            var pcFiles = PnPCommonDbx.PnPCommonUtilsDbxMgd.CollectRefrencedPointCloudModels(db);
            if (pcFiles != null)
                foreach (string pcPath in pcFiles)
                    list.Add(new Tuple<string, string>(pcPath, "XREF"));

            // ---- DWG xrefs not found in any project part ----
            using (var blockTable = openCloseTransaction.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable)
            {
                foreach (var btrId in blockTable)
                {
                    using (var btr = (BlockTableRecord)openCloseTransaction.GetObject(btrId, OpenMode.ForRead))
                    {
                        if (btr.IsAnonymous || btr.IsLayout)
                            continue;
                        if (!btr.IsFromExternalReference && !btr.IsFromOverlayReference)
                            continue;
                        if (btr.IsUnloaded)
                            continue;

                        var xrefFound = false;
                        string xrefPath = null;
                        PnPProjectFile xrefParent = null;

                        // Each project part of the owning plant project is tried in turn: the xref
                        // path is resolved relative to the owner drawing and looked up among that
                        // part's drawings, and the first part that holds it ends the search.
                        foreach (Project pp in OwnerPlantProject.ProjectParts)
                        {
                            xrefPath = pp.GetXrefLocalResolvedPath(ownerPath, btr.PathName);
                            xrefParent = pp.GetDwgByLocalResolvedPath(xrefPath);
                            if (xrefParent != null)
                            {
                                xrefFound = true;
                                break;
                            }
                        }

                        // Only xrefs that no part holds are listed, with the path resolved by the
                        // last part tried; if there are no parts, the listed path is null.
                        if (!xrefFound)
                            list.Add(new Tuple<string, string>(xrefPath, "XREF"));
                    }

                }
            }


            openCloseTransaction.Commit();
        }

        return list;
    }

    /// <summary>
    ///     Registers an event which is fired when a drawing file is added or removed.
    /// </summary>
    public static event AddOrRemoveDrawingEventHandler AddOrRemoveDrawingEvent
    {
        // Handlers are stored in the static field s_AddOrRemoveDwgEvent, so every Project instance
        // shares the same subscriptions.
        add => s_AddOrRemoveDwgEvent += value;
        remove => s_AddOrRemoveDwgEvent -= value;
    }

    /// <summary>
    /// Any string the Guid constructor rejects, null included, gives false; the exception is caught
    /// and not passed on.
    /// </summary>
    private bool IsGuid(string text)
    {
        var isGuid = true;
        try
        {
            _ = new Guid(text);
        }
        catch
        {
            isGuid = false;
        }

        return isGuid;
    }

    /// <summary>
    /// A guid string is mapped to a drawing id through DataLinksManager and resolved by id; any
    /// other non-empty string is matched as a path by GetDwgFileByName. Null or empty input, and
    /// failures, give null.
    /// </summary>
    public PnPProjectDrawing GetDwgFile(string guid)
    {
        if (string.IsNullOrEmpty(guid))
        {
            return null;
        }

        try
        {
            // Project guid, for drawing information
            if (IsGuid(guid))
            {
                return GetDwgFile(DataLinksManager.GetDrawingId(guid));
            }

            // Otherwise treat the value as a file name

            return GetDwgFileByName(guid);
        }
        catch (Exception e)
        {
            var eventArgs = new ProjectErrorOccurredEventArgs(this, e.Message, e);
            FireErrorOccurred(eventArgs);
        }

        return null;
    }

    public PnPProjectDrawing GetDwgFileByName(string sFile)
    {
        try
        {
            foreach (var pnpDwg in GetPnPDrawingFiles())
            {
                // A drawing matches when any of its four path forms (local resolved, absolute,
                // universal or relative) equals the input, ignoring case; the first match in table
                // order is returned.
                if (string.Compare(GetLocalResolvedFilePath(pnpDwg), sFile, StringComparison.OrdinalIgnoreCase) == 0 ||
                    string.Compare(pnpDwg.AbsoluteFileName, sFile, StringComparison.OrdinalIgnoreCase) == 0 ||
                    string.Compare(pnpDwg.UniversalFileName, sFile, StringComparison.OrdinalIgnoreCase) == 0 ||
                    string.Compare(pnpDwg.RelativeFileName, sFile, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return pnpDwg;
                }
            }
        }
        catch (Exception e)
        {
            var eventArgs = new ProjectErrorOccurredEventArgs(this, e.Message, e);
            FireErrorOccurred(eventArgs);
        }

        return null;
    }

    public PnPProjectFile GetDwgByLocalResolvedPath(string localPath)
    {
        try
        {
            // A MiscProject keeps its files under the misc item type, so it searches those instead
            // of drawing items; items that are not PnPProjectFile are skipped.
            foreach (var pnpDwg in GetProjectItemsByType(this is MiscProject ? PnPProjectItem.MISCTYPE : PnPProjectItem.DWGTYPE))
            {
                var projFile = pnpDwg as PnPProjectFile;
                if (projFile != null &&
                    string.Compare(GetLocalResolvedFilePath(projFile), localPath, StringComparison.OrdinalIgnoreCase) ==
                    0)
                {
                    return projFile;
                }
            }
        }
        catch (Exception e)
        {
            var eventArgs = new ProjectErrorOccurredEventArgs(this, e.Message, e);
            FireErrorOccurred(eventArgs);
        }

        return null;
    }


    public PnPProjectDrawing GetDwgByName(string dwgname)
    {
        try
        {
            foreach (var pnpDwg in GetPnPDrawingFiles())
            {
                // Only the file name without extension is compared, so "Unit1" matches a drawing
                // named "Unit1.dwg" in any folder, and the first such drawing wins.
                if (string.Compare(Path.GetFileNameWithoutExtension(pnpDwg.Name), dwgname,
                        StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return pnpDwg;
                }
            }
        }
        catch (Exception e)
        {
            var eventArgs = new ProjectErrorOccurredEventArgs(this, e.Message, e);
            FireErrorOccurred(eventArgs);
        }

        return null;
    }


    public PnPProjectFile GetChildFileByName(int ifolder, string name)
    {
        try
        {
            PnPProjectFolder iproj = null;
            // A folder id of zero or below means the project root; a positive id that names no
            // folder gives null instead of falling back to the root.
            if (ifolder > 0)
            {
                iproj = GetFolder(ifolder);
                if (iproj == null)
                {
                    return null;
                }
            }

            return GetChildFileByName(iproj, name);
        }
        catch (Exception e)
        {
            var eventArgs = new ProjectErrorOccurredEventArgs(this, e.Message, e);
            FireErrorOccurred(eventArgs);
        }

        return null;
    }

    public PnPProjectFile GetChildFileByName(string fguid, string name)
    {
        try
        {
            PnPProjectFolder iproj = null;
            // A null or empty folder guid means the project root; a guid that names no folder
            // gives null.
            if (!string.IsNullOrEmpty(fguid))
            {
                iproj = GetFolder(fguid);
                if (iproj == null)
                {
                    return null;
                }
            }

            return GetChildFileByName(iproj, name);
        }
        catch (Exception e)
        {
            var eventArgs = new ProjectErrorOccurredEventArgs(this, e.Message, e);
            FireErrorOccurred(eventArgs);
        }

        return null;
    }

    public PnPProjectFile GetChildFileByName(PnPProjectFolder folder, string name)
    {
        try
        {
            List<PnPProjectItem> chlist = null;
            if (folder != null)
            {
                chlist = folder.Children;
            }
            else
            {
                chlist = ProjectItems;
            }

            // Only the direct children of the folder, or the root items, are searched, not nested
            // folders; the comparison uses the file name part of each item's Name, ignoring case.
            foreach (var childItem in chlist)
            {
                var projfile = childItem as PnPProjectFile;
                if (projfile != null && string.Compare(Path.GetFileName(projfile.Name), name,
                        StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return projfile;
                }
            }
        }
        catch (Exception e)
        {
            var eventArgs = new ProjectErrorOccurredEventArgs(this, e.Message, e);
            FireErrorOccurred(eventArgs);
        }

        return null;
    }


    public PnPProjectDrawing GetDwgFile(int dwgid)
    {
        // Gives null when the id names no item, or names an item that is not a drawing.
        return GetProjectItem(dwgid) as PnPProjectDrawing;
    }

    /// <summary>
    /// Items that are not PnPProjectDrawing are dropped, so the list holds drawings only; on error,
    /// the drawings gathered so far are returned.
    /// </summary>
    public virtual List<PnPProjectDrawing> GetPnPDrawingFiles()
    {
        var lastdrawings = new List<PnPProjectDrawing>();
        try
        {
            foreach (var pitem in GetProjectItemsByType(PnPProjectItem.DWGTYPE))
            {
                var pdwg = pitem as PnPProjectDrawing;
                if (pdwg != null)
                {
                    lastdrawings.Add(pdwg);
                }
            }
        }
        catch (Exception e)
        {
            var eventArgs = new ProjectErrorOccurredEventArgs(this, e.Message, e);
            FireErrorOccurred(eventArgs);
        }

        return lastdrawings;
    }

    public List<PnPProjectItem> GetProjectItemsByType(string type)
    {
        var items = new List<PnPProjectItem>();
        try
        {
            var pnpDrawings = DataLinksManager.GetPnPDatabase().Tables[DRAWINGSTABLE];
            string buildexpr = null;
            if (!string.IsNullOrEmpty(type))
            {
                // The column name and the value are quoted with ToSQLIdentifier and ToSQLLiteral
                // for the select expression; a null or empty type leaves the expression null, so
                // no type filter is applied.
                buildexpr = $"{PnPDatabase.ToSQLIdentifier(DWGENTRYTYPE)}={PnPDatabase.ToSQLLiteral(type)}";
            }

            var rows = pnpDrawings.Select(buildexpr);
            if (rows != null)
            {
                foreach (var row in rows)
                {
                    // Each row becomes an item through CreateProjectItem; rows for which it
                    // returns null are left out.
                    var pnpDwg = CreateProjectItem(row);
                    if (pnpDwg != null)
                    {
                        items.Add(pnpDwg);
                    }
                }
            }
        }
        catch (Exception e)
        {
            var eventArgs = new ProjectErrorOccurredEventArgs(this, e.Message, e);
            FireErrorOccurred(eventArgs);
        }

        return items;
    }

    /// <summary>
    /// Row ids the database cannot find, and rows CreateProjectItem rejects, are skipped, and a
    /// null array gives an empty list. Unlike the public lookups, this method does not catch
    /// exceptions.
    /// </summary>
    internal List<PnPProjectItem> RowIdsToItems(PnPRowIdArray rids)
    {
        var items = new List<PnPProjectItem>();
        var currentdb = DataLinksManager.GetPnPDatabase();
        if (rids != null)
        {
            foreach (var id in rids)
            {
                var currrow = currentdb.GetRow(id);
                if (currrow != null)
                {
                    var pnpDwg = CreateProjectItem(currrow);
                    if (pnpDwg != null)
                    {
                        items.Add(pnpDwg);
                    }
                }
            }
        }

        return items;
    }


    public string GetDwgLastWriteTime(string sDwgGuid)
    {
        try
        {
            var drawingId = DataLinksManager.GetDrawingId(sDwgGuid);
            // A drawing id of zero or below means the guid is unknown to the project, which gives
            // an empty string.
            if (drawingId <= 0)
            {
                return string.Empty;
            }

            // The cached save timestamp is read as a Guid; a missing value or one of any other
            // type gives an empty string, which IsDrawingOutOfSync treats as having no timestamp.
            var timestamp = DataLinksManager.GetDwgSaveTimestampGuidFromCache(drawingId) as Guid?;
            if (timestamp == null)
            {
                return string.Empty;
            }

            return timestamp.ToString();
        }
        catch (Exception e)
        {
            var eventArgs = new ProjectErrorOccurredEventArgs(this, e.Message, e);
            FireErrorOccurred(eventArgs);
        }

        return string.Empty;
    }

    public bool UpdateDwgLastWriteTime(string sDwgGuid, string sTimeGuid)
    {
        return false;
    }

    /// <summary>
    /// Returns true only when a project-side and a drawing-side save timestamp both exist and
    /// differ, or when a drawing matched by path has no timestamp of its own. An open database with
    /// a known drawing id is checked first. Otherwise the project's drawings are matched by path,
    /// and the DWG may be read standalone just to get its timestamp.
    /// </summary>
    public bool IsDrawingOutOfSync(string sDwgName, Database pnpDb)
    {
        try
        {
            var drawingId = -1;
            if (null != pnpDb)
            {
                drawingId = DataLinksManager.GetDrawingId(pnpDb);
                if (drawingId != -1)
                {
                    var pnpdwgByGuid = GetDwgFile(drawingId);
                    if (pnpdwgByGuid == null)
                    {
                        return false;
                    }

                    var projectPath = GetResolvedWorkspaceFilePath(pnpdwgByGuid, false);

                    // If the database is enlisted under a drawing whose workspace path differs
                    // from the given name, it is unenlisted from the project data and reported as
                    // not out of sync.
                    if (string.Compare(sDwgName, projectPath, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        if (DataLinksManager.GetDrawingId(pnpDb) > 0)
                        {
                            DataLinksManager.UnenlistDrawing(pnpDb);
                        }

                        return false;
                    }

                    var timestamp_Pro = DataLinksManager.GetDwgSaveTimestampGuidFromCache(drawingId);

                    if (timestamp_Pro == null)
                    {
                        return false;
                    }

                    var timestamp_Cad = DataLinksManager.GetDwgSaveTimestampGuidFromDrawing(pnpDb);

                    if (timestamp_Cad == null)
                    {
                        return false;
                    }

                    // Equal timestamps mean the drawing's last save matches what the project
                    // cached.
                    if ((Guid)timestamp_Pro == (Guid)timestamp_Cad)
                    {
                        return false;
                    }

                    return true;
                }
            }
        }
        catch
        {
        }

        // we would not have pnp db object for every case
        if (string.IsNullOrEmpty(sDwgName))
        {
            return false;
        }

        // first get list of all drawings for current pnp Project
        var dwgList = GetPnPDrawingFiles();

        var isDrawingOtherProject = false;
        // match name input with what we get
        foreach (var pnpDwg in dwgList)
        {
            // Both the file name and the full resolved path must match, ignoring case.
            if (string.Compare(Path.GetFileName(pnpDwg.AbsoluteFileName), Path.GetFileName(sDwgName),
                    StringComparison.OrdinalIgnoreCase) == 0 &&
                string.Compare(pnpDwg.ResolvedFilePath, sDwgName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                // found match, now get out of sync status
                var sDwgLastWriteGuid = GetDwgLastWriteTime(pnpDwg.Guid);
                Guid? projectTimestamp;
                // An empty cached timestamp means there is nothing to compare against, so the
                // drawing counts as in sync.
                if (!string.IsNullOrEmpty(sDwgLastWriteGuid))
                {
                    projectTimestamp = new Guid(sDwgLastWriteGuid);
                }
                else
                {
                    return false;
                }

                // open db just to get timestamp
                if (null == pnpDb)
                {
                    try
                    {
                        // Marks the database as opened here, so the disposals below release only
                        // this method's own database and never the caller's.
                        isDrawingOtherProject = true;

                        pnpDb = new Database(false, true);
                        pnpDb.ReadDwgFile(sDwgName, FileShare.Read, true, null);
                    }
                    catch (Exception)
                    {
                        if (pnpDb != null)
                        {
                            pnpDb.Dispose();
                            return false;
                        }
                    }
                }

                var timestamp = DataLinksManager.GetDwgSaveTimestampGuidFromDrawing(pnpDb);
                if (timestamp == null)
                {
                    if (isDrawingOtherProject)
                    {
                        pnpDb.Dispose();
                    }

                    // When the project has a timestamp but the drawing stores none, the drawing is
                    // reported as out of sync.
                    return true;
                }

                if (isDrawingOtherProject)
                {
                    pnpDb.Dispose();
                }

                return (Guid)projectTimestamp != (Guid)timestamp;
            }
        }

        return false;
    }

    public string ComposeDwgName(PnPProjectDrawing pnpDwg)
    {
        // Yields the resolved path's file name without extension; for example, a path ending in
        // Unit1.dwg gives "Unit1".
        return Path.GetFileNameWithoutExtension(pnpDwg.ResolvedFilePath);
    }
}
