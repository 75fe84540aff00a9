namespace Autodesk.ProcessPower.ProjectManager;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;

public abstract partial class Project : System.Xml.XmlDocument
{
    /// <summary>
    /// Returns a status code instead of throwing. Exceptions inside the main body go to
    /// FireErrorOccurred, and the method then returns whatever status marker was last stored in
    /// result. The mode change and the event subscription are always undone in the finally block,
    /// so early returns leave the project as it was.
    /// </summary>
    public virtual CompressAuditError Audit(bool bAutoCheckin, bool bShowProgress)
    {
        // Without a DataLinksManager there is nothing to audit, so this counts as success.
        if (DataLinksManager == null)
        {
            return CompressAuditError.eOk;
        }

        var database = DataLinksManager.GetPnPDatabase();
        var result = CompressAuditError.eOk;
        // Kept so that the finally block can restore the caller's mode after it is forced to
        // read-write below.
        var originalMode = Mode;
        var service = OwnerPlantProject.DocumentService;
        // Check-out and check-in are attempted only when a document service exists, its name
        // equals "Cloud" ignoring case, and it is signed in.
        var isCloud = service != null
            && String.Compare(service.Name, "Cloud", StringComparison.OrdinalIgnoreCase) == 0
            && service.SignedIn;
        try
        {
            // Subscribed before the first return so that the finally block can always unsubscribe,
            // even on the outstanding-changes exit.
            DataLinksManager.AuditionEventOccurred += dlmAuditionEventOccurred;
            // Unsaved changes block the audit because it backs up the database, commits its own
            // fixes and releases rows.
            if (database.HasChanges())
            {
                return CompressAuditError.eOutstandingChanges;
            }

            // result is set ahead of each risky step, so if the next statement throws, the catch
            // leaves this marker in place. A failure to switch to read-write returns
            // eCannotOpenInExclusiveMode, and any later failure returns eAuditFailed.
            result = CompressAuditError.eCannotOpenInExclusiveMode;
            Mode = PnPDatabaseMode.eReadWrite;
            result = CompressAuditError.eAuditFailed;
            _ = database.BackupDatabase();
            List<KeyValuePair<PnPCompletionStatus, object>> auditActions = [];
            // Fills auditActions through the ref argument. Each entry pairs a completion status
            // with a value that is reported below as a custom fixed-error event.
            _ = database.Audit(true, ref auditActions);
            var cancelled = false;
            // cancelled is overwritten for each action, so the check after the loop sees only the
            // result of the last event fired.
            foreach (var action in auditActions)
            {
                // For completed actions the value is turned into a display string, and null or
                // DBNull become an empty name. Other actions pass the raw value through unchanged.
                if (action.Key == PnPCompletionStatus.complete)
                {
                    PnPProjectAuditionEventArgs args = new()
                    {
                        ObjectType = PnPAuditObjectType.eCustom
                    };
                    var itemName = String.Empty;
                    if (action.Value != null && action.Value != DBNull.Value)
                    {
                        itemName = Convert.ToString(action.Value);
                    }

                    args.Name = itemName;
                    args.CustomObjectValue = itemName;
                    args.State = PnPAuditState.FixedErrors;
                    cancelled = FireAuditEvent(args);
                }
                else
                {
                    PnPProjectAuditionEventArgs args = new()
                    {
                        ObjectType = PnPAuditObjectType.eCustom,
                        CustomObjectValue = action.Value,
                        State = PnPAuditState.FixedErrors
                    };
                    cancelled = FireAuditEvent(args);
                }
            }

            if (cancelled)
            {
                return CompressAuditError.eCancelled;
            }

            var drawings = GetPnPDrawingFiles();
            // Resets the shared labels used by dlmAuditionEventOccurred before the per-drawing
            // pass starts.
            m_auditTagRegistry = String.Empty;
            m_auditDrawingName = String.Empty;
            m_auditRowCount = 0;
            // Collects the ids of drawings that came back as memory drawings. Such drawings are
            // not disposed below, and the tag pass later skips releasing their rows.
            PnPRowIdArray memoryDrawingIds = new();
            foreach (var drawing in drawings)
            {
                if (cancelled)
                {
                    break;
                }

                bool isMemoryDrawing = false;
                var filename = GetLocalResolvedFilePath(drawing);
                Database dwg = PnPProjectUtils.GetDatabase(filename, out isMemoryDrawing);
                // A drawing whose database cannot be obtained is reported as not found, and the
                // loop moves on without enlisting or auditing it.
                if (dwg == null)
                {
                    PnPProjectAuditionEventArgs args = new()
                    {
                        ObjectType = PnPAuditObjectType.eProjectDrawing,
                        Name = filename,
                        DrawingStatus = DrawingAuditStatus.eDrawingNotFound
                    };
                    cancelled = FireAuditEvent(args);
                    continue;
                }

                var enlistedForAudit = false;
                var cdwId = DataLinksManager.GetDrawingId(dwg);
                // A drawing without an id is enlisted only for this audit. enlistedForAudit marks it
                // so that it is unenlisted again after the audit. An enlist failure leaves cdwId at
                // zero or below, and the drawing is then reported as not consistent.
                if (cdwId <= 0)
                {
                    try
                    {
                        DataLinksManager.EnlistDrawing(dwg);
                        cdwId = DataLinksManager.GetDrawingId(dwg);
                        enlistedForAudit = true;
                    }
                    catch (Exception)
                    {
                    }
                    // do nothing here
                }

                var acquisitionError = 0;
                // A positive id means the drawing is known to DataLinksManager. The name and row
                // count are set first so that events raised inside AuditDrawing are attributed to
                // this drawing.
                if (cdwId > 0)
                {
                    _ = DataLinksManager.GetDrawingGuid(cdwId);
                    PnPRowIdArray clnRows = DataLinksManager.SelectAcPpRowIds(cdwId);
                    m_auditDrawingName = filename;
                    m_auditRowCount = clnRows.Count;
                    // A positive return value starts the check-out logic below. A zero or negative
                    // value leaves the drawing untouched by the document service.
                    acquisitionError = DataLinksManager.AuditDrawing(dwg);
                    if (isMemoryDrawing)
                    {
                        _ = memoryDrawingIds.AddLast(cdwId);
                    }
                }
                else
                {
                    PnPProjectAuditionEventArgs args = new()
                    {
                        ObjectType = PnPAuditObjectType.eProjectDrawing,
                        Name = filename,
                        DrawingStatus = DrawingAuditStatus.eDrawingNotConsistent
                    };
                    cancelled = FireAuditEvent(args);
                }

                // hasToCheckOut marks a check-out done by this audit. isCheckedOutByMe marks a
                // file that the current user already held. Either flag makes the file's timestamp
                // get touched after disposal.
                var hasToCheckOut = false;
                var isCheckedOutByMe = false;
                var isCdb = false;

                List<ProjectFileAssociation> formerAssociations = null;
                if (acquisitionError > 0)
                {
                    if (isCloud)
                    {
                        isCdb = service.IsUnderDocumentControl(drawing);
                        if (isCdb)
                        {
                            var df = service.GetDocFile(drawing);
                            // A file already checked out by someone else is only reported. A file
                            // checked out by the current user is used as is. A file not checked
                            // out at all is checked out here.
                            if (df != null && df.CheckedOut)
                            {
                                isCheckedOutByMe = service.CheckedOutByMe(drawing);
                                if (!isCheckedOutByMe)
                                {
                                    PnPProjectAuditionEventArgs args = new()
                                    {
                                        ObjectType = PnPAuditObjectType.eProjectDrawing,
                                        Name = filename,
                                        DrawingStatus = DrawingAuditStatus.eDrawingCheckedOutByOther
                                    };
                                    // The Cancel result of these drawing-status events is
                                    // discarded, so they never stop the audit.
                                    _ = this.FireAuditEvent(args);
                                }
                            }
                            else
                            {
                                // The same progress args object is passed to show and to hide, and
                                // the finally block hides it even when the check-out throws.
                                DownloadProgressEventArgs progArgs = new CheckoutProgressEventArgs();
                                try
                                {
                                    if (bShowProgress)
                                    {
                                        this.OwnerPlantProject.FireShowDownloadProgress(progArgs);
                                    }

                                    PnPProjectAuditionEventArgs args = new()
                                    {
                                        ObjectType = PnPAuditObjectType.eProjectDrawing,
                                        Name = filename,
                                        DrawingStatus = DrawingAuditStatus.eDrawingCheckingOut
                                    };
                                    _ = this.FireAuditEvent(args);
                                    _ = service.CheckOut(drawing, String.Empty, false, null, out _);
                                    hasToCheckOut = true;
                                    if (bAutoCheckin)
                                    {
                                        // The associations are read before check-in so they can be
                                        // passed back with the file. They are gathered only when
                                        // an automatic check-in will follow.
                                        formerAssociations = this.GetAssociations(drawing, dwg);
                                    }
                                }
                                catch
                                {
                                    PnPProjectAuditionEventArgs args = new()
                                    {
                                        ObjectType = PnPAuditObjectType.eProjectDrawing,
                                        Name = filename,
                                        DrawingStatus = DrawingAuditStatus.eDrawingCheckOutFailed
                                    };
                                    _ = this.FireAuditEvent(args);
                                }
                                finally
                                {
                                    if (bShowProgress)
                                    {
                                        this.OwnerPlantProject.FireHideDownloadProgress(progArgs);
                                    }
                                }
                            }
                        }
                    }
                }

                // Undoes the temporary enlistment made above. A failure here is ignored so the
                // remaining drawings are still audited.
                if (enlistedForAudit)
                {
                    try
                    {
                        DataLinksManager.UnenlistDrawing(dwg);
                    }
                    catch
                    {
                    }
                }

                // Memory drawings are left open, so disposal, the timestamp touch and check-in
                // apply only to databases obtained just for this audit.
                if (!isMemoryDrawing)
                {
                    dwg.Dispose();
                    if (hasToCheckOut || isCheckedOutByMe)
                    {
                        var fileAtts = FileAttributes.Normal;
                        var setWrite = false;
                        // Updates the last-write time on disk, clearing the read-only flag only if
                        // it was set. The finally block restores the original attributes only when
                        // setWrite shows they were changed.
                        try
                        {
                            fileAtts = File.GetAttributes(filename);
                            if ((fileAtts & FileAttributes.ReadOnly) != 0)
                            {
                                File.SetAttributes(filename, fileAtts & ~FileAttributes.ReadOnly);
                                setWrite = true;
                            }

                            File.SetLastWriteTime(filename, System.DateTime.UtcNow);
                        }
                        catch
                        {
                        }
                        finally
                        {
                            if (setWrite)
                            {
                                File.SetAttributes(filename, fileAtts);
                            }
                        }

                        // Only drawings checked out by this audit are checked back in, and only
                        // when the caller asked for it. A file that was already checked out by the
                        // current user stays checked out.
                        if (hasToCheckOut && bAutoCheckin)
                        {
                            DownloadProgressEventArgs progArgs = new CheckinProgressEventArgs();
                            try
                            {
                                if (bShowProgress)
                                {
                                    this.OwnerPlantProject.FireShowDownloadProgress(progArgs);
                                }

                                PnPProjectAuditionEventArgs args = new()
                                {
                                    ObjectType = PnPAuditObjectType.eProjectDrawing,
                                    Name = filename,
                                    DrawingStatus = DrawingAuditStatus.eDrawingCheckingIn
                                };
                                _ = this.FireAuditEvent(args);
                                _ = service.CheckIn(drawing, String.Empty, false, null, formerAssociations, out _);
                            }
                            catch
                            {
                                PnPProjectAuditionEventArgs args = new()
                                {
                                    ObjectType = PnPAuditObjectType.eProjectDrawing,
                                    Name = filename,
                                    DrawingStatus = DrawingAuditStatus.eDrawingCheckInFailed
                                };
                                _ = this.FireAuditEvent(args);
                            }
                            finally
                            {
                                if (bShowProgress)
                                {
                                    this.OwnerPlantProject.FireHideDownloadProgress(progArgs);
                                }
                            }
                        }
                    }
                }
            }

            if (cancelled)
            {
                return CompressAuditError.eCancelled;
            }

            // Both maps use ordinal keys, so GUID strings must match exactly, including case.
            // dbDrawings maps each drawing GUID to its row id, and drawingChilds maps a parent
            // GUID to the row ids of its children.
            Dictionary<string, int> dbDrawings = new(StringComparer.Ordinal);
            Dictionary<string, PnPRowIdArray> drawingChilds = new(StringComparer.Ordinal);
            PnPRowIdArray ridsToClean = new();
            PnPTable drawingTable = CacheDatabase.Tables[Project.DRAWINGSTABLE];
            foreach (var row in drawingTable.Select())
            {
                if (cancelled)
                {
                    break;
                }

                var missingGuid = false;
                var currentGuid = String.Empty;
                var parentDrawing = String.Empty;
                // Rows without a GUID cannot be matched to any drawing. They are removed further
                // down and are not added to either map.
                if (row.IsNull(Project.DWGGUIDPROP))
                {
                    missingGuid = true;
                }
                else
                {
                    parentDrawing = row.IsNull(Project.DWGPARENTGUIDPROP)
                        ? String.Empty
                        : Convert.ToString(row[Project.DWGPARENTGUIDPROP]);
                    currentGuid = Convert.ToString(row[Project.DWGGUIDPROP]);
                    dbDrawings[currentGuid] = row.RowId;
                    if (!String.IsNullOrEmpty(parentDrawing))
                    {
                        if (!drawingChilds.TryGetValue(parentDrawing, out PnPRowIdArray rids))
                        {
                            rids = new PnPRowIdArray();
                            drawingChilds[parentDrawing] = rids;
                        }

                        _ = rids.AddLast(row.RowId);
                    }
                }

                if (missingGuid)
                {
                    // The name shows the file name and an empty pair of brackets, because
                    // currentGuid stays empty for these rows: a row for "A.dwg" is reported as
                    // "A.dwg ()".
                    _ = this.DataLinksManager.RemoveDrawing(row.RowId);
                    var filename = String.Empty;
                    if (!row.IsNull(Project.DWGNAMECOLUMN))
                    {
                        filename = (string)row[Project.DWGNAMECOLUMN];
                    }

                    PnPProjectAuditionEventArgs args = new()
                    {
                        ObjectType = PnPAuditObjectType.eProjectDrawing,
                        Name = String.Format("{0} ({1})", filename, currentGuid),
                        DrawingStatus = DrawingAuditStatus.eDrawingNotFoundInProjectXml
                    };
                    cancelled = FireAuditEvent(args);
                }
            }

            foreach (var childs in drawingChilds)
            {
                if (cancelled)
                {
                    break;
                }

                // A parent GUID that no drawing row carries marks its children as orphans. Their
                // parent column is cleared and their row ids are queued for the commit below.
                if (!dbDrawings.ContainsKey(childs.Key))
                {
                    foreach (var row in drawingTable.Select(null, childs.Value!))
                    {
                        row[Project.DWGPARENTGUIDPROP] = String.Empty;
                        ridsToClean.AddLast(row.RowId);
                        var currentGuid = Convert.ToString(row[Project.DWGGUIDPROP]);
                        var filename = String.Empty;
                        if (!row.IsNull(Project.DWGNAMECOLUMN))
                        {
                            filename = (string)row[Project.DWGNAMECOLUMN];
                        }

                        var entryType = String.Empty;
                        try
                        {
                            if (!row.IsNull(Project.DWGENTRYTYPE))
                            {
                                entryType = (string)row[Project.DWGENTRYTYPE];
                            }
                        }
                        catch
                        {
                        }

                        PnPProjectAuditionEventArgs args = new()
                        {
                            ObjectType = PnPAuditObjectType.eProjectDrawing,
                            Name = String.Format("{0} {1} ({2})", entryType, filename, currentGuid),
                            DrawingStatus = DrawingAuditStatus.eDrawingInvalidParent
                        };
                        cancelled = FireAuditEvent(args);
                    }
                }
            }

            // Commits only the rows whose parent column was cleared, and only when there are some.
            if (ridsToClean.Count > 0)
            {
                _ = database.AcceptChanges(ridsToClean);
            }

            if (cancelled)
            {
                return CompressAuditError.eCancelled;
            }

            _ = this.DataLinksManager.AuditLinks();
            // The drawing name is cleared so that events raised during the registry audits are
            // labelled with the registry name. m_auditRowCount keeps the value set for the last
            // drawing.
            m_auditDrawingName = String.Empty;
            var tagRegistries = this.DataLinksManager.TagRegistryNames;
            var acqRegistry = String.Empty;
            // After this loop acqRegistry holds the last registry name enumerated, and only that
            // registry's columns are checked in the duplicate-tag pass below.
            foreach (var registry in tagRegistries)
            {
                m_auditTagRegistry = registry;
                acqRegistry = registry;
                _ = this.DataLinksManager.AuditTagRegistry(registry);
            }

            foreach (var drawing in drawings)
            {
                if (cancelled)
                {
                    break;
                }

                // Drawing ids are looked up again by GUID, because enlistments made for the audit
                // have been undone. Drawings without an id are skipped.
                int cdwId = DataLinksManager.GetDrawingId(drawing.Guid);
                if (cdwId <= 0)
                {
                    continue;
                }

                var isWriteable = !memoryDrawingIds.Contains(cdwId);
                PnPRowIdArray clRegistryIdsToClean = new();
                PnPRowIdArray clTagsToRelease = new();
                // Gives the table and column pairs that carry tags for the registry. Pairs whose
                // table or column is missing from the cache database are skipped.
                var wcRegistry = DataLinksManager.GetTagEnlistedColumns(acqRegistry);
                foreach (var kvp in wcRegistry)
                {
                    var tableName = kvp.Key;
                    var columnName = kvp.Value;
                    if (!this.CacheDatabase.Tables.Contains(tableName))
                    {
                        continue;
                    }

                    PnPTable table = this.CacheDatabase.Tables[tableName];
                    if (table == null)
                    {
                        continue;
                    }

                    if (!table.AllColumns.Contains(columnName))
                    {
                        continue;
                    }

                    PnPRowIdArray dwgRows = DataLinksManager.SelectAcPpRowIds(cdwId, tableName);
                    // Only this drawing's rows with a non-null tag column are checked.
                    foreach (var row in table.Select(String.Format("{0} is not null", columnName), dwgRows))
                    {
                        var rid = row.RowId;
                        // Rows of non-memory drawings are gathered so they can be released after
                        // the scan. Memory drawings keep their rows.
                        if (isWriteable)
                        {
                            _ = clTagsToRelease.AddLast(rid);
                        }

                        var val = row[columnName].ToString();
                        var candidateTag = DataLinksManager.GetCandidateTag(acqRegistry, table.Name, columnName, row.RowId, val);
                        var foundRowId = DataLinksManager.FindRowByTag(acqRegistry, candidateTag);
                        // A tag that resolves to a different row is a duplicate. The value gets a
                        // trailing question mark so it no longer matches, for example "P-101"
                        // becomes "P-101?". The row is then committed and reported as a fixed tag
                        // error.
                        if (foundRowId > 0 && foundRowId != rid)
                        {
                            row[columnName] = val + "?";
                            _ = clRegistryIdsToClean.AddLast(row.RowId);
                            PnPProjectAuditionEventArgs args = new()
                            {
                                ObjectType = PnPAuditObjectType.eTag,
                                State = PnPAuditState.FixedErrors,
                                Name = val,
                                CustomObjectValue = rid
                            };
                            cancelled = FireAuditEvent(args);
                        }
                    }
                }

                if (clRegistryIdsToClean.Count > 0)
                {
                    _ = CacheDatabase.AcceptChanges(clRegistryIdsToClean);
                }

                if (isWriteable)
                {
                    CacheDatabase.ReleaseRows(clTagsToRelease);
                }
            }

            if (cancelled)
            {
                return CompressAuditError.eCancelled;
            }

            // Reached only when nothing was cancelled. Its return value becomes the final result
            // of the audit.
            result = AuditAcquisition();
        }
        catch (Exception ex)
        {
            ProjectErrorOccurredEventArgs args = new(this, ex.Message, ex);
            this.FireErrorOccurred(args);
        }
        finally
        {
            // Runs on every exit path, including the early returns inside the try block.
            Mode = originalMode;
            DataLinksManager.AuditionEventOccurred -= dlmAuditionEventOccurred;
        }

        return result;
    }

    /// <summary>
    /// Derived projects override this to audit their own data. This base version only checks that a
    /// DataLinksManager exists.
    /// </summary>
    protected virtual CompressAuditError AuditAcquisition()
    {
        return DataLinksManager == null ? CompressAuditError.eAuditFailed : CompressAuditError.eOk;
    }

    /// <summary>
    /// Returns true only when a new column was added. A null table, an empty name, a length of zero
    /// or less, or an existing column of that name all return false without changes. Each attribute
    /// pair is applied with SetColumnAttribute after the column is added.
    /// </summary>
    private static bool AddColumnToTable(PnPTable table, string colName, System.Type colType, int colLen, KeyValuePair<string, string>[] attributes)
    {
        if (table == null || String.IsNullOrEmpty(colName) || colLen <= 0)
        {
            return false;
        }

        if (table.AllColumns.Contains(colName))
        {
            return false;
        }

        PnPColumn col = new(colName, colType, colLen);
        _ = table.Columns.Add(col);
        if (attributes != null)
        {
            foreach (var attr in attributes)
            {
                _ = table.SetColumnAttribute(colName, attr.Key, attr.Value);
            }
        }

        return true;
    }

    // Adds an hidden read-only property named "ACQUISITIONCOLUMN"
    // to all tables specified in the given array of names "baseTables".
    protected CompressAuditError AuditAcquisitionModeColumn(string[] baseTables)
    {
        // A null array is not an error, so there is nothing to do and the result is success.
        if (baseTables == null)
        {
            return CompressAuditError.eOk;
        }

        if (DataLinksManager == null)
        {
            return CompressAuditError.eAuditFailed;
        }

        // Attribute pairs applied to every new column: hidden, read-only, not removable, and
        // described as a system property.
        KeyValuePair<string, string>[] extendedProps =
        {
            new("VALUE",         ""),
            new(CL_TYPE,         "PnPStringType"),
            new(PnPDatabase.DisplayNameAttribute, "ACQUISITIONCOLUMN"),
            new("ISREADONLY",    "true"),
            new("ISHIDDEN",      "true"),
            new("ISREMOVABLE",   "false"),
            new("ISNEWCREATION", "true"),
            new(PROPDESCRIPTIONATTRIBUTE, "System property which can not be removed"),
        };
        var result = CompressAuditError.eOk;
        PnPDatabase pnp = DataLinksManager.GetPnPDatabase();
        // Names that are not tables in the database are skipped without any event.
        foreach (var tabName in baseTables)
        {
            if (!pnp.Tables.Contains(tabName))
            {
                continue;
            }

            // The same args object is fired first as Processing and then again with its final
            // state: FixedErrors when the column was added, Completed when nothing needed to
            // change, or Failed.
            PnPProjectAuditionEventArgs eventArgs = new()
            {
                ObjectType = PnPAuditObjectType.eAcquisition,
                Name = tabName,
                State = PnPAuditState.Processing
            };
            _ = this.FireAuditEvent(eventArgs);
            PnPTable table = pnp.Tables[tabName];
            var check = false;
            try
            {
                // A throw marks the whole result as failed, but the loop goes on with the other
                // tables.
                check = AddColumnToTable(table, ACQUISITIONCOLUMN, typeof(string), 256, extendedProps);
            }
            catch
            {
                check = false;
                result = CompressAuditError.eAuditFailed;
                eventArgs.State = PnPAuditState.Failed;
                _ = this.FireAuditEvent(eventArgs);
                continue;
            }

            eventArgs.State = check ? PnPAuditState.FixedErrors : PnPAuditState.Completed;
            _ = this.FireAuditEvent(eventArgs);
        }

        // try commit
        try
        {
            // The schema is committed once after all tables, even when some tables failed, and a
            // failing commit also gives eAuditFailed.
            _ = pnp.AcceptSchemaChanges();
        }
        catch
        {
            result = CompressAuditError.eAuditFailed;
        }

        return result;
    }

    /// <summary>
    /// Forwards DataLinksManager audit events to AuditEvents subscribers. A set drawing name takes
    /// precedence over a registry name, and when both are empty ObjectType and Name keep their
    /// defaults. The Cancel result is discarded here.
    /// </summary>
    private void dlmAuditionEventOccurred(object sender, AuditionEventArgs e)
    {
        PnPProjectAuditionEventArgs args = new()
        {
            DataLinkManagerArgs = e
        };
        if (!String.IsNullOrEmpty(m_auditDrawingName))
        {
            args.ObjectType = PnPAuditObjectType.eDrawing;
            args.Name = m_auditDrawingName;
        }
        else if (!String.IsNullOrEmpty(m_auditTagRegistry))
        {
            args.ObjectType = PnPAuditObjectType.eTagRegistry;
            args.Name = m_auditTagRegistry;
        }

        args.RowsCount = m_auditRowCount;
        _ = FireAuditEvent(args);
    }

    /// <summary>
    /// Handlers are stored in s_auditEventHandler, which FireAuditEvent invokes.
    /// </summary>
    public event PnPProjectAuditionEventHandler AuditEvents
    {
        add => s_auditEventHandler += value;
        remove => s_auditEventHandler -= value;
    }

    /// <summary>
    /// All handlers share one args object, so a Cancel set by any of them is returned to the
    /// caller. Without subscribers it returns false, so the audit never stops.
    /// </summary>
    protected bool FireAuditEvent(PnPProjectAuditionEventArgs args)
    {
        if (s_auditEventHandler != null)
        {
            s_auditEventHandler(this, args);
            return args.Cancel;
        }

        return false;
    }

    /// <summary>
    /// Creates the relevant extended table to this workspace;<br/>
    /// this table will contain the metadata regarding auto generated properties.<br/>
    /// </summary>
    /// Returns true if the table was created sucessfully.
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public bool CreateAutoGenPropertiesTable()
    {
        // Adding the table requires DataLinksManager and the PnPBase table to exist. Nothing is
        // changed when the autogen table is already present.
        PnPDatabase pnp = DataLinksManager.GetPnPDatabase();
        PnPTable pnpBase = pnp.Tables[PnPDatabase.PnPBase];
        if (!pnp.Tables.Contains(Project.DWGAUTOGENTABLENAME))
        {
            PnPTable pnpAutoGen = new(Project.DWGAUTOGENTABLENAME, pnpBase, false);
            PnPColumn drawingIdColumn = new(Project.DWGGUIDPROP, typeof(string), 255);
            _ = pnpAutoGen.Columns.Add(drawingIdColumn);
            PnPColumn nameColumn = new("Name", typeof(string), 255);
            _ = pnpAutoGen.Columns.Add(nameColumn);
            PnPColumn descriptionColumn = new("Description", typeof(string),
                255);
            _ = pnpAutoGen.Columns.Add(descriptionColumn);
            PnPColumn displayNameColumn = new(Project.DWGAUTOGENPROPDISPCOLUMN, typeof(string),
                255);
            _ = pnpAutoGen.Columns.Add(displayNameColumn);
            // The two integer columns are created with a length of -1, and the string columns with
            // 255.
            PnPColumn lastUsedColumn = new(Project.DWGAUTOGENPROPLASTUSEDCOLUMN, typeof(int), -1);
            _ = pnpAutoGen.Columns.Add(lastUsedColumn);
            PnPColumn incrementColumn = new(Project.DWGAUTOGENPROPINCCOLUMN, typeof(int), -1);
            _ = pnpAutoGen.Columns.Add(incrementColumn);
            _ = pnp.Tables.Add(pnpAutoGen);
            // idx
            System.Collections.Specialized.StringCollection columns = new()
            {
                Project.DWGGUIDPROP
            };
            // Indexes the drawing GUID column, the key that SelectAutogenRows-based lookups such
            // as RemoveDrawingAutogenProperties filter on.
            PnPTableIndex idxGuids = new(Project.DWGAUTOGENPROPIDXNAME,
                Project.DWGAUTOGENTABLENAME, columns);
            _ = pnp.CreateIndex(idxGuids);
            // Runs only after the table and its index exist, so that the conveyed properties have
            // a place to go. Its result is ignored and true is returned.
            _ = ConveyAutogenPropertiesToDb();
            return true;
        }

        return false;
    }

    public void RemoveDrawingAutogenProperties(string sGuid)
    {
        // A null or empty GUID is ignored without any database access.
        if (String.IsNullOrEmpty(sGuid))
        {
            return;
        }

        PnPDatabase pnp = DataLinksManager.GetPnPDatabase();
        PnPRowIdArray rowsatChange = new();
        try
        {
            // Nothing is done when no rows exist for the GUID or the selection does not give a
            // PnPRow array.
            if (SelectAutogenRows(sGuid) is not PnPRow[] rows || rows.Length == 0)
            {
                return;
            }

            foreach (PnPRow row in rows)
            {
                // Row ids are recorded before each delete so that the same set can be committed,
                // or rolled back if any step throws.
                _ = rowsatChange.AddLast(row.RowId);
                _ = row.Delete();
            }

            _ = pnp.AcceptChanges(rowsatChange, true);
        }
        catch (Exception ex)
        {
            // Rolls back whatever was deleted before the failure, then reports the exception
            // instead of rethrowing it.
            _ = pnp.RejectChanges(rowsatChange);
            ProjectErrorOccurredEventArgs args = new(this, ex.Message, ex);
            this.FireErrorOccurred(args);
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public AutogenProperty XmlNodeToAutogenProperty(System.Xml.XmlNode node)
    {
        // Attributes are read by name. An empty display name falls back to the key.
        AutogenProperty ap = new()
        {
            Key = PnPProjectUtils.GetXmlAttributeValue(node, "key"),
            Description = PnPProjectUtils.GetXmlAttributeValue(node, "description"),
            DisplayName = PnPProjectUtils.GetXmlAttributeValue(node, "displayName")
        };
        if (String.IsNullOrEmpty(ap.DisplayName))
        {
            ap.DisplayName = ap.Key;
        }

        // intVal is reused for both parses. A missing or non-numeric attribute leaves LastUsed or
        // Increment at the default from the AutogenProperty constructor.
        var intVal = 0;
        if (Int32.TryParse(PnPProjectUtils.GetXmlAttributeValue(node, "lastUsedValue"), out intVal))
        {
            ap.LastUsed = intVal;
        }

        if (Int32.TryParse(PnPProjectUtils.GetXmlAttributeValue(node, "increment"), out intVal))
        {
            ap.Increment = intVal;
        }

        // if the parent node is not DrawingAutogen it HAS to be the project's xml node
        _ = SetAutogenDisplayName(node.ParentNode.Name == "DrawingAutogen" ? Guid.NewGuid().ToString() : Project.PROJECTDWGGUID, ap);
        // SetAutogenDisplayName has already been applied, using a new random GUID for children of
        // DrawingAutogen and PROJECTDWGGUID for all other nodes.
        return ap;
    }

    /// <summary>
    /// Each column is read in its own try block, so a missing, null or differently typed value
    /// leaves only that property at its default while the rest are still filled.
    /// </summary>
    internal AutogenProperty RowToAutogenProperty(PnPRow row)
    {
        AutogenProperty ap = new()
        {
            Id = row.RowId
        };
        try
        {
            ap.Key = (string)row["Name"];
        }
        catch
        {
        }

        try
        {
            ap.Description = (string)row["Description"];
        }
        catch
        {
        }

        try
        {
            ap.DisplayName = (string)row[Project.DWGAUTOGENPROPDISPCOLUMN];
        }
        catch
        {
        }

        try
        {
            ap.LastUsed = (int)row[Project.DWGAUTOGENPROPLASTUSEDCOLUMN];
        }
        catch
        {
        }

        try
        {
            ap.Increment = (int)row[Project.DWGAUTOGENPROPINCCOLUMN];
        }
        catch
        {
        }

        // When the GUID column cannot be read as a string, the property is treated as
        // project-level and PROJECTDWGGUID is passed to SetAutogenDisplayName.
        var guid = Project.PROJECTDWGGUID;
        try
        {
            guid = (string)row[Project.DWGGUIDPROP];
        }
        catch
        {
        }

        _ = SetAutogenDisplayName(guid, ap);
        return ap;
    }

    /// <summary>
    /// Writes the five metadata columns, each in its own guarded block so one failed write does not
    /// stop the others. The GUID column is not written, and changes are not committed here.
    /// </summary>
    internal void AutogenPropertyToRow(AutogenProperty autogen, PnPRow row)
    {
        try
        {
            row["Name"] = autogen.Key;
        }
        catch
        {
        }

        try
        {
            row["Description"] = autogen.Description;
        }
        catch
        {
        }

        try
        {
            row[Project.DWGAUTOGENPROPDISPCOLUMN] = autogen.DisplayName;
        }
        catch
        {
        }

        try
        {
            row[Project.DWGAUTOGENPROPLASTUSEDCOLUMN] = autogen.LastUsed;
        }
        catch
        {
        }

        try
        {
            row[Project.DWGAUTOGENPROPINCCOLUMN] = autogen.Increment;
        }
        catch
        {
        }
    }

    public List<AutogenProperty> GetProjectDrawingAutogenMetadata()
    {
        // Called before reading so that the XML queried below is current, and the load check
        // follows it.
        assertLatestXmlState();
        List<AutogenProperty> props = new();
        // An empty list is returned when the project is not loaded or has no DrawingAutogen node.
        if (!Isloaded())
        {
            return props;
        }

        var drawingAutoGenNode = DocumentElement.SelectSingleNode("/Project/DrawingAutogen");
        if (drawingAutoGenNode == null)
        {
            return props;
        }

        // Only direct DrawingAutogenItem children are read. Each is converted in document order,
        // with a new GUID passed to SetAutogenDisplayName because its parent is DrawingAutogen.
        var autoNodes = drawingAutoGenNode.SelectNodes("DrawingAutogenItem");
        foreach (System.Xml.XmlNode autNode in autoNodes)
        {
            AutogenProperty autogen = this.XmlNodeToAutogenProperty(autNode);
            props.Add(autogen);
        }

        return props;
    }
}
