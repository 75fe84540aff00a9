/*
 * Compares and merges project configuration from a temporary project (`tempPrj`, the source) into
 * this project (the target), covering tables, picklists, autogen properties and file name formats.
 * The Compare methods walk both sides and fill the `ProjectDiffs` collections with Add, Modify,
 * Remove or Fatal conflicts. The Merge methods later walk those same collections, skip anything
 * already `Fixed` or not `Selected`, apply the source state onto this project, mark what succeeded
 * as `Fixed` and log through `diffs`. `diffs` also carries shared outcome flags (`XmlChanged`,
 * `Parent.StringTableChanged`, `MergeErrorsCount`) for the caller. Each category's conflicts must
 * be populated before its Merge method reads them.
 */
using System;
using System.Xml;
using System.Linq;
using Autodesk.ProcessPower.Common;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataObjects.Synchronization;
using System.Collections.Generic;

namespace Autodesk.ProcessPower.ProjectManager
{
	public abstract partial class Project : XmlDocument
	{
		#region Data Merge

		/// <summary>
		/// Walks the selected, unfixed table conflicts and logs tables at level 3, columns at level
		/// 4 and attributes at levels 4 or 5. It collects each unresolved `BaseConflict` into one
		/// list and then pushes that list through a sync agent built from `tempPrj`. Display name
		/// changes for PnId or Piping parts are also written to the string table as they are met.
		/// </summary>
		public virtual void MergeTables(Project tempPrj, ProjectDiffs diffs)
		{
			// When `SomethingSelected` reports false, the method returns before the category
			// heading is written to the log.
			if (!SomethingSelected(diffs.TableConflicts.Values))
				return;

			diffs.WriteToLog(LocalResources.IDS_PROJECT_MERGE_CATEGORY_TABLES, 2);

			// The part name comparison ignores case, so "piping" also matches. For "PnId" the
			// string table type keeps its default value, and only "Piping" switches it to
			// `PnIdUserStringTable`. Any other part leaves the flag false, so no string table
			// writes happen.
			bool bIsPnIdOrPiping = false;
			AppStringTableReader.StringTableType stringTableType = new AppStringTableReader.StringTableType();
			if (string.Compare(diffs.PartName, "PnId", StringComparison.OrdinalIgnoreCase) == 0)
			{
				bIsPnIdOrPiping = true;
			}
			else if (string.Compare(diffs.PartName, "Piping", StringComparison.OrdinalIgnoreCase) == 0)
			{
				bIsPnIdOrPiping = true;

				stringTableType = AppStringTableReader.StringTableType.PnIdUserStringTable;
			}

			// This is a list of conflicts that could not be resolved by the diff.
			// We need to direct them to SyncMetadata to merge table infos.
			List<PnPSyncMetadataConflict> unresolvableConflicts = new List<PnPSyncMetadataConflict>();
			foreach (TableConflict tableConflict in diffs.TableConflicts.Values)
			{
				// resolved already, skip
				if(tableConflict.Fixed || !tableConflict.Selected) continue;

				// only add, modify and remove conflicts are merged
				if (tableConflict.Type != ConflictType.Add
					&& tableConflict.Type != ConflictType.Modify
					&& tableConflict.Type != ConflictType.Remove)
					continue;

				// on error, log it and move on
				if (tableConflict.Error != null)
				{
					// A table conflict that carries an error is logged only by its message, and
					// its attribute and column conflicts are not walked at all.
					diffs.WriteToLog(tableConflict.Error.Message, 3);
					continue;
				}

				diffs.WriteToLog(tableConflict, 3);

				// A null table-level base conflict is allowed: nothing is queued for the table
				// itself, but its attributes and columns are still processed.
				if (tableConflict.BaseConflict != null && !tableConflict.BaseConflict.Resolved)
				{
					unresolvableConflicts.Add(tableConflict.BaseConflict);
				}

				// Table attributes are not filtered by conflict type. Each one is queued only when
				// it is selected, unfixed and has a base conflict that is not yet resolved.
				foreach (AttributeConflict attrConflict in tableConflict.AttributeConflicts)
				{
					if (!attrConflict.Selected) continue; // handled already, just return
					if (attrConflict.Fixed) continue; // fixed already, just return
					
					if (attrConflict.BaseConflict == null) continue; 
					if (attrConflict.BaseConflict.Resolved) continue;
										
					diffs.WriteToLog(attrConflict, 4);

					unresolvableConflicts.Add(attrConflict.BaseConflict);

					// for PnID table display name changes, also update the string table
					if (attrConflict.Type != ConflictType.Remove
						&& string.Compare(attrConflict.Name, PnPDatabase.DisplayNameAttribute, StringComparison.OrdinalIgnoreCase) == 0
						&& bIsPnIdOrPiping)
					{
						if(bIsPnIdOrPiping)
						{
							// A table display name is stored under the table name with a null
							// column key, using the conflict's `NewValue`. The parent diff is then
							// flagged so its owner knows the string table changed.
							OwnerPlantProject.GetStringTableReader().SetLocalizedString(stringTableType,
								attrConflict.BaseConflict.TableName, null, attrConflict.NewValue);

							if (diffs.Parent != null)
								diffs.Parent.StringTableChanged = true;

						}
					}	
				}

				// Columns get the same Add/Modify/Remove filter as tables, but no `Error` check is
				// made here.
				foreach (ColumnConflict columnConflict in tableConflict.ColumnConflicts.Values)
				{
					if (!columnConflict.Selected) continue; // handled already, just return
					if (columnConflict.Fixed) continue; // fixed already, just return

					// only add, modify and remove conflicts are merged
					if (columnConflict.Type != ConflictType.Add
						&& columnConflict.Type != ConflictType.Modify
						&& columnConflict.Type != ConflictType.Remove)
						continue;

					diffs.WriteToLog(columnConflict, 4);

					if (columnConflict.BaseConflict != null && !columnConflict.BaseConflict.Resolved)
					{
						unresolvableConflicts.Add(columnConflict.BaseConflict);
					}

					// Check attribuite changes, for example some one changes the DisplayNames
					foreach (AttributeConflict attrConflict in columnConflict.AttributeConflicts)
					{
						if (!attrConflict.Selected) continue; // handled already, just return
						if (attrConflict.Fixed) continue; // fixed already, just return

						// if ColumnType merges failed we want to skip it
						if (attrConflict.BaseConflict == null) continue;

						// if ColumnType merges failed we want to skip it
						if (attrConflict.BaseConflict.Resolved) continue;

						// Column attributes log one level deeper than table attributes, so they
						// nest under their column's log line.
						diffs.WriteToLog(attrConflict, 5);

						unresolvableConflicts.Add(attrConflict.BaseConflict);

						// for PnID table display name changes, also update the string table
						if (attrConflict.Type != ConflictType.Remove
							&& string.Compare(attrConflict.Name, PnPDatabase.DisplayNameAttribute, StringComparison.OrdinalIgnoreCase) == 0
							&& bIsPnIdOrPiping)
						{
							if(bIsPnIdOrPiping)
							{
								// A column display name is keyed by both the table name and the
								// column name. This keeps it apart from the table's own entry,
								// which uses a null column.
								OwnerPlantProject.GetStringTableReader().SetLocalizedString(stringTableType,
									attrConflict.BaseConflict.TableName, attrConflict.BaseConflict.ColumnName, attrConflict.NewValue);

								if (diffs.Parent != null)
									diffs.Parent.StringTableChanged = true;
							}
						}
					}
				}
			}

			// hand the unresolved conflicts to the sync agent
			if (unresolvableConflicts.Count > 0)
			{
				// This keeps track of what tables were changed / updated
				Dictionary<string, bool> restOfTheFixedModifiedTables = new Dictionary<string, bool>();

				// The remaining unresolved ones are handled by SyncAgent
				PnPSyncAgentTable syncAgent = PrepareSync(tempPrj);
				// The dictionary only ever receives `true`, so it acts as a set of table names. A
				// table with several queued conflicts is therefore invalidated only once after
				// syncing.
				foreach (PnPSyncMetadataConflict conflict in unresolvableConflicts)
				{
					// Update the provider on the metadata conflict so that it knows what do do in the copy to client/server providers
					conflict.SourceProvider = syncAgent.ClientProvider;
					conflict.TargetProvider = syncAgent.ServerProvider;

					syncAgent.Conflicts.AddMetadataConflict(conflict);
					restOfTheFixedModifiedTables[conflict.TableName] = true;
				}

				try
				{
					// The invalidation runs only after `Synchronize` returns. Only tables that
					// both had a queued conflict and exist in the PnP database get
					// `InvalidateAttributes`, and names missing from `db.Tables` are skipped.
					syncAgent.Synchronize(false);

					// Invalidate only the modified tables - datamagr will lazy load as it needs to
					PnPDatabase db = DataLinksManager.GetPnPDatabase();
					foreach (string tableName in restOfTheFixedModifiedTables.Keys)
					{
						if (db.Tables.Contains(tableName))
							db.Tables[tableName].InvalidateAttributes();
					}
				}
				catch
				{
					// On any exception the failure is logged and counted, and then rethrown with
					// `throw` so the caller sees the original stack. No tables are invalidated on
					// this path.
					diffs.WriteToLog(LocalResources.IDS_PROJECT_MERGE_FAILED, 2);
					diffs.MergeErrorsCount++;
					throw;
				}
			}
		}

		#endregion

		#region Picklists Merge

		/// <summary>
		/// Only regular and symbol picklists take part in the comparison, and lists are matched by
		/// name. A list that is missing here becomes an Add conflict with one Add child per item.
		/// It also gets a list-setting Add conflict that carries the source `IsShared`. A name
		/// match whose `Type` differs becomes a Fatal conflict with no children. Otherwise the
		/// items are compared, and removals are recorded only when `IgnoreDeleted` is false.
		/// </summary>
		public virtual void ComparePicklists(Project tempPrj, ProjectDiffs diffs)
		{
			PnPPicklistCollection otherPicklists = tempPrj.Picklists;
			PnPPicklistCollection thisPicklists = Picklists;

			foreach (PnPPicklist otherPl in otherPicklists)
			{
				if (!(otherPl is PnPRegularPicklist || otherPl is PnPSymbolPicklist))
					continue;

				if (!thisPicklists.Contains(otherPl.Name))	// add
				{
					Dictionary<string, Conflict> childConflicts = new Dictionary<string, Conflict>();
					// Children are keyed by item `Value`, so a later item with the same value
					// replaces the earlier entry.
					foreach (PnPPicklistItem otherPlItem in otherPl)
					{
						childConflicts[otherPlItem.Value] = new ObjectConflict()
						{
							Name = otherPlItem.Value,
							SourceObject = otherPlItem,
							Type = ConflictType.Add,
							Category = ConflictCategory.PicklistItem
						};
					}
					diffs.PiklistConflicts.Add(otherPl.Name, new PickListConflict()
					{
						Name = otherPl.Name,
						SourceObject = otherPl,
						Type = ConflictType.Add,
						ChildConflicts = childConflicts,
						ListSettingConflict = new ObjectConflict()
						{
							Name = SELECTIONLISTTYPE,
							SourceObject = otherPl.IsShared,
							Type = ConflictType.Add,
							Category = ConflictCategory.Unknown
						},
						Category = ConflictCategory.Picklist
					});
				}
				else		// check modifications
				{
					PnPPicklist thisPl = thisPicklists[otherPl.Name];

					if (otherPl.Type != thisPl.Type) // cannot modify type
					{
						// A Fatal conflict is a plain `Conflict` with no source or target object.
						// `MergePicklists` skips it because the `ObjectConflict` cast fails.
						diffs.PiklistConflicts.Add(otherPl.Name, new Conflict()
						{
							Name = otherPl.Name,
							Type = ConflictType.Fatal,
							Category = ConflictCategory.Picklist
						});
						continue;
					}

					Dictionary<string, Conflict> childConflicts = new Dictionary<string, Conflict>();
					foreach (PnPPicklistItem otherItem in otherPl)
					{
						if (!thisPl.Contains(otherItem.Value))
						{
							childConflicts[otherItem.Value] = new ObjectConflict()
							{
								Name = otherItem.Value,
								SourceObject = otherItem,
								Type = ConflictType.Add,
								Category = ConflictCategory.PicklistItem
							};
						}
						else
						{
							PnPPicklistItem thisItem = thisPl[otherItem.Value];
							PnPSymbolPicklistItem symItem = otherItem as PnPSymbolPicklistItem;
							// When both items are symbol items, only `SymbolName` is compared, and
							// the `continue` skips the description check. Example: the same symbol
							// name with a different description gives no child conflict. If only
							// the source item is a symbol item, the code falls through to the
							// description comparison.
							if (symItem != null)			// symbol pl items
							{
								PnPSymbolPicklistItem thisSymItem = thisItem as PnPSymbolPicklistItem;
								if (thisSymItem != null)
								{
									if (symItem.SymbolName != thisSymItem.SymbolName)
									{
										childConflicts[otherItem.Value] = new ObjectConflict()
										{
											Name = otherItem.Value,
											SourceObject = otherItem,
											TargetObject = thisItem,
											Type = ConflictType.Modify,
											Category = ConflictCategory.PicklistItem
										};
									}
									continue;
								}
							}

							// The `!=` string comparison here is ordinal and case-sensitive, so a
							// change in letter case alone gives a Modify child.
							if (otherItem.Description != thisItem.Description)
							{
								childConflicts[otherItem.Value] = new ObjectConflict()
								{
									Name = otherItem.Value,
									SourceObject = otherItem,
									TargetObject = thisItem,
									Type = ConflictType.Modify,
									Category = ConflictCategory.PicklistItem
								};
							}	
						}
					}

					// Items that exist only in this project become Remove children, which carry
					// just the target item.
					if (!diffs.IgnoreDeleted)
					{
						foreach (PnPPicklistItem thisItem in thisPl)
						{
							if (!otherPl.Contains(thisItem.Value))
							{
								childConflicts[thisItem.Value] = new ObjectConflict()
								{
									Name = thisItem.Value,
									TargetObject = thisItem,
									Type = ConflictType.Remove,
									Category = ConflictCategory.PicklistItem
								};
							}
						}
					}

					// A list-level Modify is recorded only when there is a child conflict or
					// `DisplayName` or `IsReadOnly` differs. An `IsShared` difference on its own
					// does not meet this condition.
					if (childConflicts.Count > 0 || otherPl.DisplayName != thisPl.DisplayName || otherPl.IsReadOnly != thisPl.IsReadOnly)
					{
						diffs.PiklistConflicts.Add(otherPl.Name, new PickListConflict()
						{
							Name = otherPl.Name,
							SourceObject = otherPl,
							TargetObject = thisPl,
							Type = ConflictType.Modify,
							ChildConflicts = childConflicts,
							ListSettingConflict = otherPl.IsShared.Equals(thisPl.IsShared) ? null :
							new ObjectConflict()
							{
								Name = SELECTIONLISTTYPE,
								SourceObject = otherPl.IsShared,
								TargetObject = thisPl.IsShared,
								Type = ConflictType.Modify,
								Category = ConflictCategory.Unknown
							},
							Category = ConflictCategory.Picklist
						});
					}
				}
			}

			// Whole-list removals are skipped entirely when deletions are ignored.
			if (diffs.IgnoreDeleted) return;

			foreach (PnPPicklist thisPl in thisPicklists)
			{
				if (!(thisPl is PnPRegularPicklist || thisPl is PnPSymbolPicklist)) continue;

				if (!otherPicklists.Contains(thisPl.Name))
				{
					// Removed lists are recorded as plain `ObjectConflict` objects, not
					// `PickListConflict`, so they carry no children and no list-setting conflict.
					diffs.PiklistConflicts.Add(thisPl.Name, new ObjectConflict()
					{
						Name = thisPl.Name,
						TargetObject = thisPl,
						Type = ConflictType.Remove,
						Category = ConflictCategory.Picklist
					});
				}
			}
		}

		/// <summary>
		/// Applies each selected, unfixed picklist conflict to this project's collection. Add
		/// builds a new list, Modify edits the existing one and Remove deletes by name. Item
		/// children are applied for Add and Modify, and the list conflict is marked `Fixed` only
		/// when no child is left pending. Item descriptions are then pushed into the string tables.
		/// </summary>
		public virtual void MergePicklists(Project tempPrj, ProjectDiffs diffs)
		{
			if (!SomethingSelected(diffs.PiklistConflicts.Values))
				return;

			diffs.WriteToLog(LocalResources.IDS_PROJECT_MERGE_CATEGORY_PICKLISTS, 2);

			PnPPicklistCollection otherPicklists = tempPrj.Picklists;
			PnPPicklistCollection thisPicklists = Picklists;

			foreach (Conflict conflict in diffs.PiklistConflicts.Values)
			{
				if (conflict.Fixed || !conflict.Selected) continue;

				ObjectConflict plConflict = conflict as ObjectConflict;
				// This cast filters out the Fatal type-change conflicts, which are plain
				// `Conflict` instances.
				if (plConflict == null) continue;

				PnPPicklist otherPl = plConflict.SourceObject as PnPPicklist;
				PnPPicklist thisPl = plConflict.TargetObject as PnPPicklist;

				// The XML-changed flag is raised for any symbol-picklist conflict that reaches
				// this point, before anything is applied.
				if ((otherPl as PnPSymbolPicklist)!=null)
				{
					diffs.XmlChanged = true;
				}

				diffs.WriteToLog(conflict, 3);

				// The list setting is applied only if its own conflict was selected and unfixed.
				// It is marked `Fixed` and logged either way, so an unselected setting is not
				// offered again.
				bool bAllowListSettingChange = false;
				ObjectConflict lsc = (conflict as PickListConflict)?.ListSettingConflict;
				if (lsc != null)
				{
					if (!lsc.Fixed && lsc.Selected)
						bAllowListSettingChange = true;
					lsc.Fixed = true;
					diffs.WriteToLog(lsc, 4);
				}

				// `MergedTargetItems` exists only on `PickListConflict` and may be null, in which
				// case no merged items are copied.
				SortedList<string, PnPPicklistItem> mergedTargetPicklistItems = (conflict as PickListConflict)?.MergedTargetItems;

				switch (conflict.Type)
				{
					case ConflictType.Add:
						// A `continue` inside the switch moves on to the next picklist conflict,
						// leaving this one unfixed.
						if (otherPl == null) continue;

						// A symbol list is rebuilt from the same-named rule in `tempPrj`. That
						// rule must be a class rule whose operator is a switch on a table column.
						// The default symbol comes from the switch default, but only when it is a
						// literal string assignment; otherwise it is empty. Regular lists are
						// created by the provider registered for the list type.
						thisPl = null;
						if (otherPl as PnPSymbolPicklist != null)
						{
							if (tempPrj.Rules.Contains(otherPl.Name))
							{
								PnPClassRule pnpClassRule = tempPrj.Rules[otherPl.Name] as PnPClassRule;
								if (pnpClassRule != null)
								{
									PnPSwitch pnpSwitch = pnpClassRule.Operator as PnPSwitch;
									if (pnpSwitch != null)
									{
										PnPTableColumn pnpTableColumn = pnpSwitch.SwitchOperand as PnPTableColumn;
										if (pnpTableColumn != null)
										{
											string defaultSymbol = string.Empty;
											PnPAssignment pnpAssignment = pnpSwitch.Default as PnPAssignment;
											if (pnpAssignment != null)
											{
												PnPLiteral pnpLiteral = pnpAssignment.Source as PnPLiteral;
												if (pnpLiteral != null && pnpLiteral.Value is string)
												{
													defaultSymbol = pnpLiteral.Value as string;
												}
											}
											thisPl = new PnPSymbolPicklist(pnpClassRule.Classname, pnpTableColumn.ColumnName, defaultSymbol);
										}
									}
								}
							}
						}
						else
						{
							PnPPicklistProvidersManager pnpPlpm = PicklistProvidersManager;
							if (pnpPlpm != null)
							{
								PicklistProvider pnpPlp = pnpPlpm.Find(otherPl.Type);
								if (pnpPlp != null)
								{
									thisPl = pnpPlp.CreateInstance(otherPl.Type, otherPl.Name, otherPl.DisplayName, otherPl.IsReadOnly, -1);
								}
							}
						}

						// If no list could be built, the conflict stays unfixed and nothing is
						// added.
						if (thisPl == null) continue;

						// The new list is added to the collection before any items are merged into
						// it.
						thisPicklists.Add(thisPl);

						if (bAllowListSettingChange)
						{
							thisPl.IsShared = otherPl.IsShared;

							// `SortedList` keeps `Keys` and `Values` aligned by index, so `i`
							// addresses the same entry in both. Existing keys only get their
							// description replaced, and missing keys are added.
							if (mergedTargetPicklistItems != null && thisPl.IsShared)
							{
								for (int i = 0; i < mergedTargetPicklistItems.Count; ++i)
								{
									string key = mergedTargetPicklistItems.Keys[i];

									if (thisPl.Contains(key))
										thisPl[key].Description = mergedTargetPicklistItems.Values[i].Description;
									else
										thisPl.Add(mergedTargetPicklistItems.Values[i].Value, mergedTargetPicklistItems.Values[i].Description);
								}
							}
						}

						// The list conflict becomes `Fixed` only if every `ObjectConflict` child
						// was already fixed or applied. Example: with three children, one
						// unselected and two applied, the list stays unfixed. Children that are
						// not `ObjectConflict` are skipped without blocking.
						bool bFixed = true;
						foreach (KeyValuePair<string, Conflict> child in conflict.ChildConflicts)
						{
							try
							{
								ObjectConflict itemConflict = child.Value as ObjectConflict;
								if (itemConflict == null) continue;
								if (itemConflict.Fixed) continue;

								if (!itemConflict.Selected)
								{
									bFixed = false;
									continue;
								}

								// A `continue` inside the `using` block still disposes the logger
								// before moving to the next child.
								using (diffs.NewLogger(itemConflict, 4))
								{
									PnPPicklistItem itemFrom = itemConflict.SourceObject as PnPPicklistItem;
									if (itemFrom == null)
									{
										bFixed = false;
										continue;
									}

									// An existing item is removed and re-added so it takes the
									// source's data. A symbol item passes `SymbolName` as the
									// second argument where a regular item passes its description.
									if (thisPl.Contains(itemFrom.Value))
									{
										thisPl.Remove(itemFrom.Value);
									}
									PnPSymbolPicklistItem symItem = itemFrom as PnPSymbolPicklistItem;
									if (symItem != null)
										thisPl.Add(symItem.Value, symItem.SymbolName);
									else
										thisPl.Add(itemFrom.Value, itemFrom.Description);

									itemConflict.Fixed = true;
								}
							}
							catch
							{
								// Any exception from one child is swallowed and only keeps the
								// list unfixed, and the remaining children are still processed.
								bFixed = false;
							}
						}

						if (bFixed) conflict.Fixed = true;

						// The description string table is refreshed from every item of the list,
						// not only the merged ones.
						UpdatePickListItemsDescripLocalString(diffs, thisPl);

						// The list is added or replaced through `AddOrReplacePickList` only when
						// the list setting was applied.
						if (bAllowListSettingChange)
							AddOrReplacePickList(thisPl);

						break;
					case ConflictType.Modify:
						if (otherPl == null) continue;
						if (thisPl == null) continue;

						// `DisplayName` and `IsReadOnly` are copied whenever they differ, whether
						// or not any child is selected.
						if (otherPl.DisplayName != thisPl.DisplayName)
							thisPl.DisplayName = otherPl.DisplayName;

						if (otherPl.IsReadOnly != thisPl.IsReadOnly)
							thisPl.IsReadOnly = otherPl.IsReadOnly;

						if (bAllowListSettingChange)
						{
							thisPl.IsShared = otherPl.IsShared;

							if (mergedTargetPicklistItems != null && thisPl.IsShared)
							{
								for (int i = 0; i < mergedTargetPicklistItems.Count; ++i)
								{
									string key = mergedTargetPicklistItems.Keys[i];

									if (thisPl.Contains(key))
										thisPl[key].Description = mergedTargetPicklistItems.Values[i].Description;
									else
										thisPl.Add(mergedTargetPicklistItems.Values[i].Value, mergedTargetPicklistItems.Values[i].Description);
								}
							}
						}

						bFixed = true;
						// Unlike the Add branch, these child updates are not wrapped in try/catch.
						// An exception therefore leaves both the loop and the method.
						foreach (KeyValuePair<string, Conflict> child in conflict.ChildConflicts)
						{
							ObjectConflict itemConflict = child.Value as ObjectConflict;
							if (itemConflict == null) continue;
							if (itemConflict.Fixed) continue;

							if (!itemConflict.Selected)
							{
								bFixed = false;
								continue;
							}

							PnPPicklistItem itemFrom = itemConflict.SourceObject as PnPPicklistItem;
							PnPPicklistItem itemTo = itemConflict.TargetObject as PnPPicklistItem;

							using (diffs.NewLogger(itemConflict, 4))
							{
								switch (itemConflict.Type)
								{
									// An added item replaces any item that already has the same
									// value, just as in the list-level Add branch.
									case ConflictType.Add:
										if (itemFrom == null)
										{
											bFixed = false;
											continue;
										}
										if (thisPl.Contains(itemFrom.Value))
										{
											thisPl.Remove(itemFrom.Value);
										}
										PnPSymbolPicklistItem symItem = itemFrom as PnPSymbolPicklistItem;
										if (symItem != null)
											thisPl.Add(symItem.Value, symItem.SymbolName);
										else
											thisPl.Add(itemFrom.Value, itemFrom.Description);
										itemConflict.Fixed = true;
										break;
									case ConflictType.Modify:
										// `SymbolName` is copied only when both items are symbol
										// items, but the description is always copied. If either
										// side is missing, the list stays unfixed.
										if (itemFrom != null && itemTo != null)
										{
											PnPSymbolPicklistItem symItemFrom = itemFrom as PnPSymbolPicklistItem;
											if (symItemFrom != null)
											{
												PnPSymbolPicklistItem symItemTo = itemTo as PnPSymbolPicklistItem;
												if (symItemTo != null)
												{
													symItemTo.SymbolName = symItemFrom.SymbolName;
												}
											}
											itemTo.Description = itemFrom.Description;
											itemConflict.Fixed = true;
										}
										else
										{
											bFixed = false;
										}
										break;
									case ConflictType.Remove:
										if (itemTo == null)
										{
											bFixed = false;
											continue;
										}
										// The item is removed by object rather than by value,
										// using the target item recorded at compare time.
										thisPl.Remove(itemTo);
										itemConflict.Fixed = true;
										break;
								}
							}
						}
						if (bFixed) conflict.Fixed = true;

						UpdatePickListItemsDescripLocalString(diffs, thisPl);

						if (bAllowListSettingChange)
							AddOrReplacePickList(thisPl);
						
						break;
					case ConflictType.Remove:
						// If the list is already absent, the conflict stays unfixed.
						if (thisPicklists.Contains(conflict.Name))
						{
							thisPicklists.Remove(conflict.Name);
							conflict.Fixed = true;
						}
						break;
				}
			}
		}

		/// <summary>
		/// Walks the items by index and skips null entries. The parent's string-table flag is set
		/// only when the list has at least one item.
		/// </summary>
		private void UpdatePickListItemsDescripLocalString(ProjectDiffs diffs, PnPPicklist pl)
		{
			for (int i = 0; i < pl.Count; i++)
			{
				PnPPicklistItem pnPPicklistItem = pl[i];
				if(pnPPicklistItem != null)
					UpdatePickListValueDescripLocalString(pl.Name, pnPPicklistItem.Value, pnPPicklistItem.Description);
			}

			if(pl.Count > 0 && diffs.Parent != null)
				diffs.Parent.StringTableChanged = true;
		}
		/// <summary>
		/// Writes two entries per item, both keyed by picklist name and value. The value table
		/// stores the value as its own localized string, and the description table stores the
		/// description.
		/// </summary>
		private void UpdatePickListValueDescripLocalString(string picklistname, string val, string desc)
		{
			AppStringTableReader.StringTableType valueST = GetStringTableTypeForPickLisValue();
			AppStringTableReader.StringTableType descST = GetStringTableTypeForPickListDescription();

			AppStringTableReader rdr = m_OwnerPlantProject.GetStringTableReader();

			//value string table, The value and the locstr is not needed
			rdr.SetLocalizedString(valueST, picklistname, val, val);

			//desc string table, Set the locstr with the description
			rdr.SetLocalizedString(descST, picklistname, val, desc);
		}
		#endregion

		#region Autogen Properties Merge

		/// <summary>
		/// Runs the comparison twice into the same `AutogenConflicts` list. The first pass covers
		/// the autogen properties of the project drawing GUID, and the second covers the project
		/// drawing autogen metadata.
		/// </summary>
		public virtual void CompareAutogenProperties(Project tempPrj, ProjectDiffs diffs)
		{
			CompareAutogenProperties(tempPrj.GetDrawingAutogenPropertiesAsList(PROJECTDWGGUID), 
				GetDrawingAutogenPropertiesAsList(PROJECTDWGGUID), diffs);
			CompareAutogenProperties(tempPrj.GetProjectDrawingAutogenMetadata(), 
				GetProjectDrawingAutogenMetadata(), diffs);
		}

		private void CompareAutogenProperties(List<AutogenProperty> sourceProperties, List<AutogenProperty> targetProperties, ProjectDiffs diffs)
		{
			foreach (AutogenProperty sourceProp in sourceProperties)
			{
				// Properties with `Id` above zero and those at or below zero form two separate
				// groups, and a key only matches within its own group, ignoring case. Example:
				// source "Tag" with Id 5 does not match target "TAG" with Id 0. This yields an Add
				// and, unless deletions are ignored, a Remove.
				bool bProject = sourceProp.Id > 0;

				AutogenProperty targetProp = targetProperties.FirstOrDefault(
						x => string.Compare(x.Key, sourceProp.Key, StringComparison.OrdinalIgnoreCase) == 0
						&& ((x.Id > 0) == bProject) );
				
				if (targetProp == null)
				{
					diffs.AutogenConflicts.Add(new ObjectConflict()
					{
						Name = sourceProp.Key,
						Type = ConflictType.Add,
						Category = ConflictCategory.Autogen,
						SourceObject = sourceProp
					});
				}
				else if (sourceProp.Description != targetProp.Description
					|| sourceProp.DisplayName != targetProp.DisplayName
					|| sourceProp.Increment != targetProp.Increment)
				{
					diffs.AutogenConflicts.Add(new ObjectConflict()
					{
						Name = sourceProp.Key,
						Type = ConflictType.Modify,
						Category = ConflictCategory.Autogen,
						SourceObject = sourceProp,
						TargetObject = targetProp
					});
				}
			}

			if (diffs.IgnoreDeleted) return;

			foreach (AutogenProperty targetProp in targetProperties)
			{
				bool bProject = targetProp.Id > 0;

				AutogenProperty sourceProp = sourceProperties.FirstOrDefault(
						x => string.Compare(x.Key, targetProp.Key, StringComparison.OrdinalIgnoreCase) == 0
						&& ((x.Id > 0) == bProject));

				if (sourceProp == null)
				{
					diffs.AutogenConflicts.Add(new ObjectConflict()
					{
						Name = targetProp.Key,
						Type = ConflictType.Remove,
						Category = ConflictCategory.Autogen,
						TargetObject = targetProp
					});
				}
			}
		}

		/// <summary>
		/// Applies the selected, unfixed autogen conflicts. Properties with `Id` above zero go
		/// through the project property calls, and the rest go through the drawing metadata calls.
		/// A conflict is marked `Fixed` only when the called method returns true.
		/// </summary>
		public virtual void MergeAutogenProperties(Project tempPrj, ProjectDiffs diffs)
		{
			if (!SomethingSelected(diffs.AutogenConflicts))
				return;

			diffs.WriteToLog(LocalResources.IDS_PROJECT_MERGE_CATEGORY_AUTOGEN, 2);

			foreach (Conflict conflict in diffs.AutogenConflicts)
			{
				if (conflict.Fixed || !conflict.Selected) continue;

				ObjectConflict pConflict = conflict as ObjectConflict;
				if (pConflict == null) continue;

				AutogenProperty source = pConflict.SourceObject as AutogenProperty;
				AutogenProperty target = pConflict.TargetObject as AutogenProperty;

				using (diffs.NewLogger(conflict, 3))
				{
					switch (conflict.Type)
					{
						case ConflictType.Add:
							if (source == null) continue;
							// The new property copies key, description, display name and
							// increment, but not `Id`. The source `Id` is used only to choose
							// which store receives it.
							target = new AutogenProperty()
							{
								Key = source.Key,
								Description = source.Description,
                                DisplayName = source.DisplayName,
								Increment = source.Increment
							};

							if (source.Id > 0)
							{
								if (SetProjectAutogenProperty(target))
									conflict.Fixed = true;
							}
							else
							{
								// Only the drawing metadata path raises the XML-changed flag.
								if (AddProjectDrawingAutogenMetadata(target))
								{
									conflict.Fixed = true;
									diffs.XmlChanged = true;
								}
							}
							break;

						case ConflictType.Modify:
							if (source == null) continue;
							if (target == null) continue;
							// The target found at compare time is edited in place and then written
							// back to the store its own `Id` selects.
							target.Description = source.Description;
							target.DisplayName = source.DisplayName;
							target.Increment = source.Increment;

							if (target.Id > 0)
							{
								if (SetProjectAutogenProperty(target))
									conflict.Fixed = true;
							}
							else
							{
								if (UpdateProjectDrawingAutogenMetadata(target))
								{
									conflict.Fixed = true;
									diffs.XmlChanged = true;
								}
							}
							break;

						case ConflictType.Remove:
							if (target == null) continue;

							// Only properties with `Id` above zero are removed, by conflict name.
							// Any other Remove conflict stays unfixed.
							if(target.Id > 0)
								if (RemoveProjectAutogenProperty(conflict.Name))
									conflict.Fixed = true;

							break;
					}
				}
			}
		}

		#endregion

		#region File Format Merge

		/// <summary>
		/// File formats are matched by name, ignoring case. A Modify is recorded when `Type`,
		/// `Length`, `Delimiter` or `NameType` differ. The removal pass runs without consulting
		/// `IgnoreDeleted`.
		/// </summary>
		public virtual void CompareFileFormats(Project tempPrj, ProjectDiffs diffs)
		{
			List<FileNameFormat> sourceFormats = tempPrj.GetFileFormatNames();
			List<FileNameFormat> targetFormats = GetFileFormatNames();

			foreach (FileNameFormat sourceFormat in sourceFormats)
			{
				FileNameFormat targetFormat = targetFormats.FirstOrDefault(
					x => string.Compare(x.Name, sourceFormat.Name, StringComparison.OrdinalIgnoreCase) == 0);

				if (targetFormat == null)
				{
					diffs.FileFormatConflicts.Add(new ObjectConflict()
					{
						Name = sourceFormat.Name,
						Type = ConflictType.Add,
						Category = ConflictCategory.FileFormat,
						SourceObject = sourceFormat						
					});
				}
				else if (sourceFormat.Type != targetFormat.Type
					|| sourceFormat.Length != targetFormat.Length
					|| sourceFormat.Delimiter != targetFormat.Delimiter
					|| sourceFormat.NameType != targetFormat.NameType)
				{
					diffs.FileFormatConflicts.Add(new ObjectConflict()
					{
						Name = sourceFormat.Name,
						Type = ConflictType.Modify,
						Category = ConflictCategory.FileFormat,
						SourceObject = sourceFormat,
						TargetObject = targetFormat
					});
				}
			}

			foreach (FileNameFormat targetFormat in targetFormats)
			{
				FileNameFormat sourceFormat = sourceFormats.FirstOrDefault(
					x => string.Compare(x.Name, targetFormat.Name, StringComparison.OrdinalIgnoreCase) == 0);

				if (sourceFormat == null)
				{
					diffs.FileFormatConflicts.Add(new ObjectConflict()
					{
						Name = targetFormat.Name,
						Type = ConflictType.Remove,
						Category = ConflictCategory.FileFormat,
						TargetObject = targetFormat						
					});
				}
			}
		}

		/// <summary>
		/// Applies file format conflicts either by replacing the whole list or one conflict at a
		/// time.
		/// </summary>
		public virtual void MergeFileFormats(Project tempPrj, ProjectDiffs diffs)
		{
			if (!SomethingSelected(diffs.FileFormatConflicts))
				return;

			diffs.WriteToLog(LocalResources.IDS_PROJECT_MERGE_CATEGORY_FILEFORMATS, 2);

			if (diffs.FileFormatConflicts.Count == 0) return;

			List<FileNameFormat> otherFormats = tempPrj.GetFileFormatNames();
			List<FileNameFormat> thisFormats = GetFileFormatNames();

			// When every conflict is selected and unfixed, this project's formats are replaced
			// outright by the source list, including formats that had no conflict. Example: three
			// conflicts, all selected, take this path. If one is unselected, the per-conflict loop
			// below is used instead.
			if (diffs.FileFormatConflicts.All(x => !x.Fixed && x.Selected)) 
			{
				RemoveAllFileFormatNames();
				otherFormats.ForEach(x =>
				{
					AddFileFormatEntry(x);
				});

				// The conflicts are logged and marked `Fixed` only after all source formats have
				// been added.
				diffs.FileFormatConflicts.ForEach(x =>
				{
					diffs.WriteToLog(x, 3);
					x.Fixed = true;
				});

				return;
			}

			foreach (Conflict conflict in diffs.FileFormatConflicts)
			{
				if (conflict.Fixed || !conflict.Selected)
					continue;

				using (diffs.NewLogger(conflict, 3))
				{
					FileNameFormat otherFormat;
					FileNameFormat thisFormat;
					switch (conflict.Type)
					{
						case ConflictType.Add:
							otherFormat = otherFormats.FirstOrDefault(
								x => string.Compare(x.Name, conflict.Name, StringComparison.OrdinalIgnoreCase) == 0);

							// A `continue` here leaves the `using` block and moves to the next
							// conflict, which stays unfixed.
							if (otherFormat == null) continue;

							AddFileFormatEntry(otherFormat);
							conflict.Fixed = true;
							break;

						case ConflictType.Modify:
							otherFormat = otherFormats.FirstOrDefault(
								x => string.Compare(x.Name, conflict.Name, StringComparison.OrdinalIgnoreCase) == 0);

							if (otherFormat == null) continue;

							thisFormat = thisFormats.FirstOrDefault(
								x => string.Compare(x.Name, conflict.Name, StringComparison.OrdinalIgnoreCase) == 0);

							// The four compared fields are copied onto this project's format and
							// then saved with `UpdateFileFormatEntry`. If no same-named format
							// exists here, the conflict stays unfixed.
							if (thisFormat != null)
							{
								thisFormat.Type = otherFormat.Type;
								thisFormat.Length = otherFormat.Length;
								thisFormat.Delimiter = otherFormat.Delimiter;
								thisFormat.NameType = otherFormat.NameType;

								UpdateFileFormatEntry(thisFormat);

								conflict.Fixed = true;
							}
							break;

						case ConflictType.Remove:
							thisFormat = thisFormats.FirstOrDefault(
								x => string.Compare(x.Name, conflict.Name, StringComparison.OrdinalIgnoreCase) == 0);

							if (thisFormat != null)
							{
								// Removal uses the format object looked up by name from this
								// project's list, and the conflict is fixed only when that lookup
								// succeeds.
								RemoveFileFormatEntry(thisFormat);

								conflict.Fixed = true;
							}
							break;
					}
				}
			}
		}

		#endregion
	}
}
