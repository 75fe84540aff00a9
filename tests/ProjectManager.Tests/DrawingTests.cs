/*
 * Exercises how a plant project part registers, describes and forgets drawing files, using real
 * files in a throwaway directory. The constructor builds and loads a fresh three-part project and
 * makes it current. Dispose closes every open document, restores the previous current project and
 * deletes the directory, so tests share no files but do share the static document manager and
 * current-project slot. Dwg, Add, Read and Hint make, register, reload and inspect drawings, and
 * Row inserts and commits cache-database rows. Watch and Audit attach an event handler for the
 * length of one call and return what it saw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataObjects.Synchronization;
using Autodesk.ProcessPower.PlantInstance;
using Autodesk.ProcessPower.Project.Common;
using Autodesk.ProcessPower.ProjectManager;
using Xunit;

/// <summary>
/// Drawings in a project (audit, autogen, drawing membership and hints, adding and removing drawings),
/// each test on a new plant project "Drawings" (parts PnId, Piping, Misc) made current.
/// </summary>
public class DrawingTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temp directory named with a fresh GUID, which Dispose
    /// deletes recursively.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "dwg" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Captured at construction, before the constructor replaces it, so Dispose can put the host's
    /// current project back.
    /// </summary>
    readonly PlantProject previous = PlantApplication.CurrentProject;
    readonly PlantProject plant;
    /// <summary>
    /// Only two of the three parts are kept as fields; Misc exists in the project but no test here
    /// touches it.
    /// </summary>
    readonly Project pnid, piping;

    public DrawingTests()
    {
        string file = Path.Combine(dir, "Project.xml");
        // CreateProject writes the project files under dir, and its returned object is dropped:
        // LoadProject opens them again, so tests work on the project as the loader builds it.
        PlantProject.CreateProject(file, "Drawings", "PnId", "Piping", "Misc");
        plant = PlantProject.LoadProject(file);
        // Several PnPProjectUtils calls act on the current project, so it must be set before any
        // test body runs.
        PlantApplication.CurrentProject = plant;
        pnid = plant.ProjectPart("PnId");
        piping = plant.ProjectPart("Piping");
    }

    public void Dispose()
    {
        // Every open document is closed without saving before the next step deletes the files they
        // came from.
        foreach (Document doc in Application.DocumentManager)
            doc.CloseAndDiscard();
        PlantApplication.CurrentProject = previous;
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// Writes a new drawing into the part's drawing directory and returns its full path. The
    /// optional build callback edits the database, for example its title or hint, before the save;
    /// CreateDirectory does nothing if the folder already exists.
    /// </summary>
    string Dwg(Project part, string name, Action<Database> build = null)
    {
        string file = Path.Combine(part.ProjectDwgDirectory, name);
        Directory.CreateDirectory(part.ProjectDwgDirectory);
        // A default drawing built in memory with no document behind it, so nothing opens in the
        // editor.
        Database db = new Database(true, true);
        build?.Invoke(db);
        db.SaveAs(file, DwgVersion.Current);
        return file;
    }

    /// <summary>
    /// Registers a file under its name without extension and discards the two ref flags;
    /// FailedAddIsRolledBack expects this to return null for a missing file.
    /// </summary>
    static PnPProjectDrawing Add(Project part, string file)
    {
        bool active = false, exists = false;
        return part.AddPnPDrawingFile(file, "", Path.GetFileNameWithoutExtension(file), ref active, ref exists);
    }

    /// <summary>
    /// A new open-close transaction is started on every call, so consecutive Hint(db) uses never
    /// share one.
    /// </summary>
    static PnPDrawingHintInfo Hint(Database db) => new PnPDrawingHintInfo(db.TransactionManager.StartOpenCloseTransaction(), db);

    /// <summary>
    /// Loads a saved drawing into a side database with no document, so tests see what reached disk
    /// whatever an open editor copy holds.
    /// </summary>
    static Database Read(string file)
    {
        Database db = new Database(false, true);
        // Shared read access, code-page conversion allowed and no password.
        db.ReadDwgFile(file, FileShare.Read, true, null);
        return db;
    }

    /// <summary>
    /// Values alternate column name then value, so ("Name", "Seq") sets column Name to Seq; they
    /// must come in pairs, since an odd count indexes past the array's end on the last pair.
    /// </summary>
    static PnPRow Row(Project part, string table, params object[] values)
    {
        PnPTable t = part.CacheDatabase.Tables[table];
        PnPRow row = t.NewRow();
        for (int i = 0; i < values.Length; i += 2)
            row[(string)values[i]] = values[i + 1];
        t.Rows.Add(row);
        // Committing the insert matters: an uncommitted row counts as an outstanding change, which
        // makes Audit return eOutstandingChanges, as AuditStopsOnCancelChangesAndErrors shows.
        part.CacheDatabase.AcceptChanges();
        return row;
    }

    /// <summary>
    /// Runs an action while listening to the static add-or-remove event and returns the events
    /// raised during it, in arrival order.
    /// </summary>
    List<AddOrRemoveDrawingEventArgs> Watch(Action action)
    {
        List<AddOrRemoveDrawingEventArgs> events = new List<AddOrRemoveDrawingEventArgs>();
        AddOrRemoveDrawingEventHandler handler = (s, e) => events.Add(e);
        // The event is static on Project, so it reports changes from every part. Removing the
        // handler in finally keeps a throwing action from leaving it subscribed for later tests.
        Project.AddOrRemoveDrawingEvent += handler;
        try
        {
            action();
        }
        finally
        {
            Project.AddOrRemoveDrawingEvent -= handler;
        }
        return events;
    }

    /// <summary>
    /// Runs a part audit and collects every event it raises; cancel, when given, decides per event
    /// whether to stop, and the handler is detached whatever happens.
    /// </summary>
    List<PnPProjectAuditionEventArgs> Audit(Project part, out Project.CompressAuditError result, Func<PnPProjectAuditionEventArgs, bool> cancel = null)
    {
        List<PnPProjectAuditionEventArgs> events = new List<PnPProjectAuditionEventArgs>();
        // With no cancel function, Cancel is explicitly set to false on every event rather than
        // left as it came.
        PnPProjectAuditionEventHandler handler = (s, e) => { events.Add(e); e.Cancel = cancel != null && cancel(e); };
        part.AuditEvents += handler;
        try
        {
            // Both audit flags are false; the returned code is what the tests compare.
            result = part.Audit(false, false);
        }
        finally
        {
            part.AuditEvents -= handler;
        }
        return events;
    }

    [Fact]
    public void AddedDrawingIsRegisteredStampedAndAnnounced()
    {
        string file = Dwg(pnid, "A.dwg");
        PnPProjectDrawing dwg = null;
        // Both flags start true, so the assert below shows that adding a new file writes false
        // into each.
        bool active = true, exists = true;
        var events = Watch(() => dwg = pnid.AddPnPDrawingFile(file, "", "A", ref active, ref exists));
        Assert.False(active || exists);
        Assert.False(pnid.IsDrawingOutOfSync(file, null));
        // The id is looked up by the fingerprint read back from disk, showing the saved file
        // carries the fingerprint the data-links manager recorded.
        Assert.Equal(dwg.Id, pnid.DataLinksManager.GetDrawingId(Read(file).FingerprintGuid));
        Assert.Equal(Path.Combine(pnid.ProjectDwgDirectoryRelative, "A.dwg"), dwg.RelativeFileName);
        Assert.Equal("PnId", PnPProjectUtils.GetProjectPartTypeFromDrawingFile(file));
        Assert.True(events.Single().Added && events[0].FileName == file);
        // Adding the same file again returns the drawing already registered, same Id, and sets
        // exists.
        Assert.Equal(dwg.Id, pnid.AddPnPDrawingFile(file, "", "A", ref active, ref exists).Id);
        Assert.True(exists);
    }

    [Fact]
    public void RemovedDrawingLeavesThePartItsRowsAndItsHint()
    {
        string file = Dwg(pnid, "A.dwg");
        string guid = Add(pnid, file).Guid;
        // The autogen table must exist before a row can be written into it.
        pnid.CreateAutoGenPropertiesTable();
        Row(pnid, Project.DWGAUTOGENTABLENAME, "PnPDrawingGuid", guid, "Name", "Seq");
        // A custom-properties table derived from PnPBase with a drawing-GUID column, so the test
        // can check that removal also clears this drawing's rows there.
        PnPTable custom = pnid.CacheDatabase.Tables.Add(new PnPTable("PnPDrawingCustomProperties", pnid.CacheDatabase.Tables["PnPBase"], false));
        custom.Columns.Add(new PnPColumn("PnPDrawingGuid", typeof(string), 255));
        Row(pnid, custom.Name, "PnPDrawingGuid", guid);
        // Backdating the project XML's write time lets the year check below show that removal
        // rewrote the file.
        File.SetLastWriteTimeUtc(pnid.ProjectXmlFile, new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc));
        bool removed = false;
        var events = Watch(() => removed = PnPProjectUtils.RemoveDrawing(file));
        Assert.True(removed);
        Assert.Null(pnid.GetDwgFile(guid));
        Assert.Empty(pnid.CacheDatabase.Tables[Project.DWGAUTOGENTABLENAME].Select());
        Assert.Empty(custom.Select());
        // Removal also takes the version out of the file's hint.
        Assert.False(PnPProjectUtils.DoesDrawingHaveVersion(file));
        Assert.False(events.Single().Added);
        Assert.True(File.GetLastWriteTimeUtc(pnid.ProjectXmlFile).Year > 2001);
        // A second removal of the same file finds nothing and returns false.
        Assert.False(PnPProjectUtils.RemoveDrawing(file));
    }

    [Fact]
    public void OpenDrawingRemovedFromThePartLosesItsHintAndIsSaved()
    {
        string file = Dwg(pnid, "A.dwg");
        PnPProjectDrawing dwg = Add(pnid, file);
        // Opening the drawing in the editor makes removal deal with an open document.
        Document doc = Application.DocumentManager.Open(file);
        Assert.True(PnPProjectUtils.RemoveDrawingFromDataLinksManager(pnid, dwg.Guid, file, dwg.Id));
        Assert.Null(Hint(doc.Database).ProjectXML);
        // The hint is cleared both in the open database and in the file on disk, so removal saves
        // the open drawing.
        Assert.Null(Hint(Read(file)).ProjectXML);
        // -1 is the item id given for a GUID the data-links manager no longer knows.
        Assert.Equal(-1, pnid.DataLinksManager.GetItemId(dwg.Guid));
    }

    [Fact]
    public void NewProjectDrawingIsMadeFromTheCommandLine()
    {
        Dwg(pnid, "P1.dwg");
        // A new empty document supplies the editor whose queued input answers the command's
        // prompts in order.
        Document cmd = Application.DocumentManager.Add(null);
        // The first answer names a drawing that exists, so the command prints the already-exists
        // message and asks again; the second answer, in upper case, names the drawing expected to
        // be created.
        cmd.Editor.QueueInput("P1");
        cmd.Editor.QueueInput("P2.DWG");
        Assert.True(PnPProjectUtils.cchNewProjectDwgRun("PnId"));
        string file = Path.Combine(pnid.ProjectDwgDirectory, "P2.dwg");
        Assert.Contains("\nDrawing already exists", cmd.Editor.Messages);
        Assert.Equal("PnId", PnPProjectUtils.GetProjectPartTypeFromDrawingFile(file));
        Assert.NotNull(pnid.GetDwgFileByName(file));
        // The command's own document is expected to stay active after the new drawing is made.
        Assert.Same(cmd, Application.DocumentManager.MdiActiveDocument);
        // With the queued input used up, a second run is expected to return false.
        Assert.False(PnPProjectUtils.cchNewProjectDwgRun("PnId"));
    }

    [Fact]
    public void FailedAddIsRolledBack()
    {
        // A fingerprint that is not a GUID makes AddDrawingToDataLinksManager fail; the file saved
        // on the next line comes from a different database and only supplies a path.
        Database db = new Database(true, true) { FingerprintGuid = "not-a-guid" };
        string file = Dwg(pnid, "Bad.dwg");
        PnPSyncConflicts conflicts = null;
        Assert.False(PnPProjectUtils.AddDrawingToDataLinksManager(pnid, db, "", file, false, ref conflicts));
        Assert.Equal(-1, pnid.DataLinksManager.GetItemId("not-a-guid"));
        // The test expects undo recording to be on for the database after the failed add is rolled
        // back.
        Assert.True(db.UndoRecording);
        // A path with no file behind it makes Add return null.
        Assert.Null(Add(pnid, Path.Combine(dir, "missing.dwg")));
    }

    [Fact]
    public void DrawingBelongsToThePartThatHoldsIt()
    {
        // The title set here is what GetDwgTitleFromProjectDataBase is expected to return once the
        // drawing is added.
        string file = Dwg(piping, "A.dwg", db => db.Title = "Pumps");
        Add(piping, file);
        Document doc = Application.DocumentManager.Open(file);
        // The drawing just opened is the active document, so the current-document checks resolve
        // it to Piping.
        Assert.Equal(DwgProject.eOk, PnPProjectUtils.DoesCurrentDwgBelongtoCurrentProject(out string part, out string other));
        Assert.Equal("Piping", part);
        Assert.Same(piping, PnPProjectUtils.GetProjectPartForCurrentDocument());
        Assert.Equal(plant.FileName, PnPProjectUtils.GetDwgProjectPath(doc));
        // Looking up title "A", the name given at add time, returns the drawing's full path.
        Assert.True(PnPProjectUtils.DoesDwgTitleExistInProject(piping, "A", out string found) && found == file);
        Assert.Equal("Pumps", PnPProjectUtils.GetDwgTitleFromProjectDataBase(piping, file));
        // Asked from Piping, the part that holds it, the drawing belongs to no other project.
        Assert.False(PnPProjectUtils.DoesDrawingBelongToOtherProject(piping, file, out other));
    }

    [Fact]
    public void MembershipOutcomesFollowPathGuidAndHint()
    {
        string file = Dwg(pnid, "A.dwg");
        string guid = Add(pnid, file).Guid;
        string copy = Path.Combine(pnid.ProjectDwgDirectory, "Copy.dwg");
        // A byte copy keeps the fingerprint GUID, so the copy matches the registered drawing by
        // GUID but not by path.
        File.Copy(file, copy);
        // Foreign's hint names another part XML and another plant XML, which gives
        // eDwgInOtherProject and reports other.xml.
        string foreign = Dwg(pnid, "Foreign.dwg", db => { Hint(db).ProjectXML = "o.xml"; Hint(db).PlantProjectXML = "other.xml"; });
        // Fresh has no hint and is not registered, which gives eDwgNotInProject.
        string fresh = Dwg(pnid, "Fresh.dwg");

        Assert.Equal(DwgProject.eOk, PnPProjectUtils.DoesProjectContainDrawing(pnid, file, guid));
        Assert.Equal(DwgProject.eDwgGUIDMatch, PnPProjectUtils.DoesProjectContainDrawing(pnid, copy, guid));
        // The same file and GUID asked of another part give no match, so membership is checked per
        // part.
        Assert.Equal(DwgProject.eDwgNoMatch, PnPProjectUtils.DoesProjectContainDrawing(piping, file, guid));
        Assert.Equal(DwgProject.eDwgGUIDMatch, PnPProjectUtils.DoesDocumentBelongToCurrentProject(Application.DocumentManager.Open(copy), out _, out _));
        Assert.Equal(DwgProject.eDwgInOtherProject, PnPProjectUtils.DoesDocumentBelongToCurrentProject(Application.DocumentManager.Open(foreign), out _, out string other));
        Assert.Equal("other.xml", other);
        Assert.Equal(DwgProject.eDwgNotInProject, PnPProjectUtils.DoesDocumentBelongToCurrentProject(Application.DocumentManager.Open(fresh), out _, out _));
        // A new document that has never been saved gives eDwgNotSaved.
        Assert.Equal(DwgProject.eDwgNotSaved, PnPProjectUtils.DoesDocumentBelongToCurrentProject(Application.DocumentManager.Add(null), out _, out _));
        // With no active document, the current-drawing check returns eNoDocument.
        Application.DocumentManager.MdiActiveDocument = null;
        Assert.Equal(DwgProject.eNoDocument, PnPProjectUtils.DoesCurrentDwgBelongtoCurrentProject(out _, out _));
    }

    [Fact]
    public void DrawingVersionIsReadFromItsHint()
    {
        // The hint is stamped with the older version before the first save, so the file starts out
        // needing migration.
        string file = Dwg(pnid, "A.dwg", db => Hint(db).Version = PnPProjectUtils.DWG_VERSION_8);
        Assert.True(PnPProjectUtils.DoesDrawingHaveVersion(file));
        Assert.True(PnPProjectUtils.IsDwgVersionRequireMigration(PnPProjectUtils.GetDwgVersion(file)));
        // Adding the drawing to the project restamps its hint with the current version.
        Add(pnid, file);
        Assert.Equal(PnPProjectUtils.DWG_VERSION_CURRENT, PnPProjectUtils.GetDwgVersion(file));
        string bare = Dwg(pnid, "B.dwg");
        Assert.False(PnPProjectUtils.DoesDrawingHaveVersion(bare));
        // With no version in the hint, GetDwgVersion reports the current version while
        // DoesDrawingHaveVersion still returns false.
        Assert.Equal(PnPProjectUtils.DWG_VERSION_CURRENT, PnPProjectUtils.GetDwgVersion(bare));
        // A missing file gives null instead of a version.
        Assert.Null(PnPProjectUtils.GetDwgVersion(Path.Combine(dir, "missing.dwg")));
    }

    [Fact]
    public void HintRoundTripsThroughClosedAndOpenDrawings()
    {
        string file = Dwg(piping, "A.dwg");
        PnPProjectDrawing dwg = Add(piping, file);
        PnPDrawingHintInfo hint = Hint(Read(file));
        // After the add, the saved hint holds the part type, the part and plant XML paths, the
        // current version and the drawing's GUID.
        Assert.Equal(new[] { "Piping", piping.ProjectXmlFile, plant.FileName, PnPProjectUtils.DWG_VERSION_CURRENT, dwg.Guid },
            new[] { hint.FileType, hint.ProjectXML, hint.PlantProjectXML, hint.Version, hint.DwgGuid });
        // Seen from PnId, a Piping drawing counts as belonging to another project, and the plant
        // XML path is what gets reported.
        Assert.True(PnPProjectUtils.DoesDrawingBelongToOtherProject(pnid, file, out string other));
        Assert.Equal(plant.FileName, other);

        Document doc = Application.DocumentManager.Open(file);
        // Clearing ProjectXML in the open copy lets each UpdatePPHint call below show whether it
        // wrote anything.
        Hint(doc.Database).ProjectXML = null;
        // PnId does not hold this drawing, so the hint stays empty.
        PnPProjectUtils.UpdatePPHint(pnid, dwg);
        Assert.Null(Hint(doc.Database).ProjectXML);
        // With the owning part the hint is rewritten and the open drawing saved, as the read from
        // disk shows.
        Assert.True(PnPProjectUtils.UpdatePPHint(piping, dwg));
        Assert.Equal(piping.ProjectXmlFile, Hint(Read(file)).ProjectXML);
        doc.CloseAndDiscard();
        // With the drawing reopened read-only, UpdatePPHint is expected to return false.
        Application.DocumentManager.Open(file, true);
        Assert.False(PnPProjectUtils.UpdatePPHint(piping, dwg));

        // The file is rewritten with a new fingerprint and no version while the read-only document
        // is still open; that document is then closed, so UpdatePPHint works on the file alone.
        Database stranger = Read(file);
        stranger.FingerprintGuid = Guid.NewGuid().ToString("B");
        Hint(stranger).Version = null;
        stranger.SaveAs(file, DwgVersion.Current);
        Application.DocumentManager.MdiActiveDocument.CloseAndDiscard();
        // For a file whose fingerprint no longer matches the registered GUID, the update is
        // expected to succeed yet write no version.
        Assert.True(PnPProjectUtils.UpdatePPHint(piping, dwg));
        Assert.False(PnPProjectUtils.DoesDrawingHaveVersion(file));
    }

    [Fact]
    public void VersionStringsAndChecksFollowTheVersionOrder()
    {
        Assert.True(PnPProjectUtils.IsDwgVersionRequireMigration(PnPProjectUtils.DWG_VERSION_8));
        Assert.False(PnPProjectUtils.IsDwgVersionRequireMigration(PnPProjectUtils.DWG_VERSION_10));
        Assert.False(PnPProjectUtils.IsDwgVersionRequireMigration(PnPProjectUtils.DWG_VERSION_CURRENT));
        // An empty version string needs no migration.
        Assert.False(PnPProjectUtils.IsDwgVersionRequireMigration(""));
        // Appending a digit to the current version gives a string expected to count as newer; null
        // is not newer.
        Assert.True(PnPProjectUtils.IsDwgVersionNewerThanCurrent(PnPProjectUtils.DWG_VERSION_CURRENT + "1"));
        Assert.False(PnPProjectUtils.IsDwgVersionNewerThanCurrent(PnPProjectUtils.DWG_VERSION_9));
        Assert.False(PnPProjectUtils.IsDwgVersionNewerThanCurrent(null));
        Assert.Equal("2017", PnPProjectUtils.GetDrawingVersionString(PnPProjectUtils.DWG_VERSION_10));
        // The plain string "10" maps to an empty string, so it differs from DWG_VERSION_10, which
        // maps to a release name.
        Assert.Equal("", PnPProjectUtils.GetDrawingVersionString("10"));
        Assert.Equal("2009", PnPProjectUtils.GetProjectNameVersionString(PnPProjectUtils.PRJ_VERSION_2));
        Assert.True(PnPProjectUtils.IsProjectVersion2009OrOlder(PnPProjectUtils.PRJ_VERSION_2));
        Assert.False(PnPProjectUtils.IsProjectVersion2009OrOlder(PnPProjectUtils.PRJ_VERSION_3));
        Assert.True(PnPProjectUtils.IsProjectVersionCurrent(PnPProjectUtils.PRJ_VERSION_11));
    }

    [Fact]
    public void AuditRepairsTheDrawingsTableAndReportsEachFinding()
    {
        string file = Dwg(pnid, "A.dwg");
        PnPProjectDrawing a = Add(pnid, file);
        string gone = Dwg(pnid, "Gone.dwg");
        Add(pnid, gone);
        // Gone stays registered but its file is deleted, which gives the drawing-not-found
        // finding.
        File.Delete(gone);
        // A data-link row for A with a made-up handle; the audit is expected to report one row for
        // A and leave the table empty.
        Row(pnid, "PnPDataLinks", "RowId", a.Id, "DwgId", a.Id, "DwgHandle", 999L);
        // A folder row with no GUID or path, which the audit reports as missing from the project
        // XML and deletes.
        int lost = Row(pnid, "PnPDrawings", "PnPType", "FOLDER", "Dwg Name", "Lost").RowId;
        // A row whose parent GUID names no folder; the audit reports an invalid parent and blanks
        // the parent GUID.
        PnPRow orphan = Row(pnid, "PnPDrawings", "PnPType", "MISC", "PnPDrawingGuid", "{1}", "PnPParentGuid", "{2}");

        var events = Audit(pnid, out Project.CompressAuditError result);
        Assert.Equal(Project.CompressAuditError.eOk, result);
        Assert.Contains(events, e => e.ObjectType == PnPAuditObjectType.eProjectDrawing && e.DrawingStatus == DrawingAuditStatus.eDrawingNotFound && e.Name == gone);
        Assert.Contains(events, e => e.ObjectType == PnPAuditObjectType.eDrawing && e.Name == file && e.RowsCount == 1 && e.DataLinkManagerArgs != null);
        Assert.Contains(events, e => e.DrawingStatus == DrawingAuditStatus.eDrawingNotFoundInProjectXml && e.Name.StartsWith("Lost"));
        Assert.Contains(events, e => e.DrawingStatus == DrawingAuditStatus.eDrawingInvalidParent && e.Name.Contains("{1}"));
        Assert.Empty(pnid.CacheDatabase.Tables["PnPDataLinks"].Select());
        Assert.Null(pnid.CacheDatabase.Tables["PnPDrawings"].Rows.Find(lost));
        Assert.Equal("", orphan["PnPParentGuid"]);
    }

    [Fact]
    public void AuditStopsOnCancelChangesAndErrors()
    {
        Add(pnid, Dwg(pnid, "Gone.dwg"));
        File.Delete(Path.Combine(pnid.ProjectDwgDirectory, "Gone.dwg"));
        // Cancelling at the first project-drawing finding ends the audit with eCancelled after
        // that single event.
        var events = Audit(pnid, out Project.CompressAuditError result, e => e.ObjectType == PnPAuditObjectType.eProjectDrawing);
        Assert.Equal(Project.CompressAuditError.eCancelled, result);
        Assert.Single(events);

        List<string> errors = new List<string>();
        pnid.ErrorOccurred += (s, e) => errors.Add(e.Message);
        // The part is made read-only so the later check can show that a failed audit puts back the
        // mode it started with.
        pnid.Mode = PnPDatabaseMode.eReadOnly;
        // A handler that throws makes the audit return eAuditFailed and pass the message once
        // through ErrorOccurred.
        Audit(pnid, out result, e => throw new InvalidOperationException("stop"));
        Assert.Equal(Project.CompressAuditError.eAuditFailed, result);
        Assert.Equal(new[] { "stop" }, errors);
        Assert.Equal(PnPDatabaseMode.eReadOnly, pnid.Mode);

        PnPTable drawings = pnid.CacheDatabase.Tables["PnPDrawings"];
        // An uncommitted row is an outstanding change, so the audit returns eOutstandingChanges
        // without raising any event.
        drawings.Rows.Add(drawings.NewRow());
        Assert.Empty(Audit(pnid, out result));
        Assert.Equal(Project.CompressAuditError.eOutstandingChanges, result);
    }

    [Fact]
    public void AutogenTableIsMadeFromTheXmlAndCleanedPerDrawing()
    {
        // An item at the project root becomes the project-wide autogen row: its key is both name
        // and display name, and its numeric attributes are parsed, lastUsedValue 7 and increment
        // 2.
        XmlElement item = (XmlElement)pnid.DocumentElement.AppendChild(pnid.CreateElement("DrawingAutogenItem"));
        item.SetAttribute("key", "Seq");
        item.SetAttribute("lastUsedValue", "7");
        item.SetAttribute("increment", "2");
        // An item under DrawingAutogen is drawing metadata instead; its non-numeric lastUsedValue
        // comes back as 0.
        XmlElement dwgItem = (XmlElement)pnid.SelectSingleNode("/Project/DrawingAutogen").AppendChild(pnid.CreateElement("DrawingAutogenItem"));
        dwgItem.SetAttribute("key", "Sheet");
        dwgItem.SetAttribute("displayName", "Sheet no");
        dwgItem.SetAttribute("lastUsedValue", "x");

        Assert.True(pnid.CreateAutoGenPropertiesTable());
        // A second call finds the table already present and returns false.
        Assert.False(pnid.CreateAutoGenPropertiesTable());
        PnPTable table = pnid.CacheDatabase.Tables[Project.DWGAUTOGENTABLENAME];
        PnPRow row = table.Select().Single();
        Assert.Equal(new object[] { Project.PROJECTDWGGUID, "Seq", "Seq", 7, 2 },
            new[] { "PnPDrawingGuid", "Name", Project.DWGAUTOGENPROPDISPCOLUMN, Project.DWGAUTOGENPROPLASTUSEDCOLUMN, Project.DWGAUTOGENPROPINCCOLUMN }.Select(c => row[c]));
        AutogenProperty sheet = pnid.GetProjectDrawingAutogenMetadata().Single();
        Assert.Equal(new object[] { "Sheet", "Sheet no", 0, 0 }, new object[] { sheet.Key, sheet.DisplayName, sheet.LastUsed, sheet.Id });

        Row(pnid, Project.DWGAUTOGENTABLENAME, "PnPDrawingGuid", "{A}", "Name", "Seq");
        Assert.Equal("Seq", pnid.RowToAutogenProperty(Row(pnid, Project.DWGAUTOGENTABLENAME, "PnPDrawingGuid", "{B}", "Name", "Seq")).DisplayName);
        // Only rows of the given drawing GUID are removed, leaving the project row and {B}.
        pnid.RemoveDrawingAutogenProperties("{A}");
        Assert.Equal(new object[] { Project.PROJECTDWGGUID, "{B}" }, table.Select().Select(r => r["PnPDrawingGuid"]));
    }

    [Fact]
    public void DrawingFilesOpenFromDiskOrEditorWithTheirReadOnlyState()
    {
        string file = Dwg(pnid, "A.dwg");
        // For a drawing not open in the editor, GetDatabase reads the file from disk and sets open
        // to false.
        Database db = PnPProjectUtils.GetDatabase(file, out bool open);
        Assert.False(open);
        Assert.Equal(Read(file).FingerprintGuid, db.FingerprintGuid);
        // A copy with an upper-case DXF extension is still read, with the same fingerprint.
        string dxf = Path.ChangeExtension(file, ".DXF");
        File.Copy(file, dxf);
        Assert.Equal(db.FingerprintGuid, PnPProjectUtils.GetDatabase(dxf, out open).FingerprintGuid);
        Assert.Null(PnPProjectUtils.GetDatabase(Path.Combine(dir, "missing.dwg"), out open));
        // A missing file is reported as read-only.
        Assert.True(PnPProjectUtils.IsDrawingReadOnly(Path.Combine(dir, "missing.dwg"), out Document doc));
        Assert.False(PnPProjectUtils.IsDrawingReadOnly(file, out doc));

        PnPProjectDrawing a = Add(pnid, file);
        string folderGuid = Guid.NewGuid().ToString("B");
        Row(pnid, "PnPDrawings", "PnPType", "FOLDER", "Dwg Name", "Area", "PnPDrawingGuid", folderGuid);
        PnPRow aRow = pnid.CacheDatabase.Tables["PnPDrawings"].Rows.Find(a.Id);
        // Parenting A to the folder lets IsFolderReadOnly find A as the folder's read-only
        // drawing.
        aRow["PnPParentGuid"] = folderGuid;
        pnid.CacheDatabase.AcceptChanges();
        // Opened read-only, the editor's own database is returned, and both file and folder report
        // read-only along with that document.
        Document opened = Application.DocumentManager.Open(file, true);
        Assert.Same(opened.Database, PnPProjectUtils.GetDatabase(file, out open));
        Assert.True(open);
        Assert.True(PnPProjectUtils.IsDrawingReadOnly(file, out doc));
        Assert.True(PnPProjectUtils.IsFolderReadOnly(pnid.GetFolder(folderGuid), out doc));
        Assert.Same(opened, doc);
    }

    [Fact]
    public void PartIsLoadedAgainOrInitialisedEmpty()
    {
        XmlDocument onDisk = new XmlDocument();
        onDisk.Load(pnid.ProjectXmlFile);
        onDisk.SelectSingleNode("/Project/ProjectName").InnerText = "Renamed";
        // The name changes only on disk, so ProjectName changes only if the reload reads the file.
        onDisk.Save(pnid.ProjectXmlFile);
        Assert.True(PnPProjectUtils.FullLoadContent(pnid));
        Assert.Equal("Renamed", pnid.ProjectName);

        pnid.DocumentElement.AppendChild(pnid.CreateElement("Extra"));
        // Initialising resets the in-memory XML, which drops the added Extra element.
        Assert.True(PnPProjectUtils.InitialiseProjectContent(pnid));
        Assert.Null(pnid.SelectSingleNode("/Project/Extra"));
        File.Delete(pnid.ProjectXmlFile);
        // With the file gone, the reload returns false.
        Assert.False(PnPProjectUtils.FullLoadContent(pnid));
    }

    [Fact]
    public void XmlHelpersReadWriteAndSerialiseElements()
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml("<a x='1' z='3'/>");
        PnPProjectUtils.SetXmlAttributeValue(doc, doc.DocumentElement, "x", 2);
        PnPProjectUtils.SetXmlAttributeValue(doc, doc.DocumentElement, "y", "b");
        // Setting z to an empty string leaves its value 3, and the absent w reads as an empty
        // string.
        PnPProjectUtils.SetXmlAttributeValue(doc, doc.DocumentElement, "z", "");
        Assert.Equal(new[] { "2", "b", "3", "" }, new[] { "x", "y", "z", "w" }.Select(n => PnPProjectUtils.GetXmlAttributeValue(doc.DocumentElement, n)));
        // A null element reads as an empty string rather than throwing.
        Assert.Equal("", PnPProjectUtils.GetXmlAttributeValue(null, "x"));

        XmlElement names = PnPProjectUtils.EnumerableObjectToXmlElement(new List<string> { "p", "q" }, "Names");
        Assert.Equal("Names", names.Name);
        Assert.False(names.HasAttributes);
        // A list written out and read back keeps its items; the element takes the given name and
        // has no attributes.
        Assert.Equal(new[] { "p", "q" }, PnPProjectUtils.XmlNodeToEnumerableObject<List<string>>(names));
        doc.LoadXml("<Names><int>x</int></Names>");
        // Content that does not parse as the list's item type gives null.
        Assert.Null(PnPProjectUtils.XmlNodeToEnumerableObject<List<int>>(doc.DocumentElement));
    }

    [Fact]
    public void FileTimesAndLockPathComeFromTheFiles()
    {
        Assert.Equal(plant.FileName + ".lock", PnPProjectUtils.GetProjectLockPath(plant));
        Assert.Throws<ArgumentNullException>(() => PnPProjectUtils.GetProjectLockPath(null));
        File.SetLastWriteTimeUtc(plant.FileName, new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc));
        DateTime set = PnPProjectUtils.SetFileWriteTimeToCurrentUtc(plant.FileName);
        // The write time read back lies within two seconds of the value the setter returned.
        Assert.InRange((PnPProjectUtils.GetFileLastWriteTimeUtc(plant.FileName) - set).Duration(), TimeSpan.Zero, TimeSpan.FromSeconds(2));
        // A path containing a null character gives DateTime(0), zero ticks, rather than an
        // exception.
        Assert.Equal(new DateTime(0), PnPProjectUtils.GetFileLastWriteTimeUtc("bad\0name"));
    }
}
