/*
 * Turns the synchronization conflicts between this project's database and a temporary project's
 * database into a ProjectDiffs tree of relationship, table, column and attribute conflicts, then
 * checks that tree for merge errors. CompareTables gets a sync agent from PrepareSync, collects
 * its metadata conflicts and files each one under a TableConflict keyed by table name. Column and
 * attribute conflicts hang below it, with values read from both databases: NewValue from the
 * temporary project and OldValue from this one. It then prunes entries that carry no change, and
 * also removals when IgnoreDeleted is set. Finally it walks the remaining added and modified
 * tables for duplicated columns, incompatible column types and differing base-table chains. The
 * errors come from MakeError, MakeBaseTablesError and MakeTypeError, which name tables through
 * LocalTableName, while AllDerivedTables supplies a table's descendants for the duplicate-column
 * search.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.Common;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataObjects.Synchronization;

namespace Autodesk.ProcessPower.ProjectManager
{
  public abstract partial class Project : XmlDocument
  {
    #region Public member functions

    /// <summary>
    /// <para>Compares two tables to generate diffs</para>
    /// </summary>
    /// <param name="tempPrj">Project</param>
    /// <param name="diffs"></param>
    public virtual void CompareTables(Project tempPrj, ProjectDiffs diffs)
    {
      // Both databases are fetched once. Later steps read the temporary one for new values and
      // this project's one for old values and base-table hierarchies.
      PnPDatabase tempPnPDb = tempPrj.DataLinksManager.GetPnPDatabase();
      PnPDatabase srcPnPDb = this.DataLinksManager.GetPnPDatabase();

      // Conflicts is read only after CollectConflicts has run on the agent that PrepareSync built
      // against tempPrj.
      PnPSyncAgentTable syncAgt = this.PrepareSync(tempPrj);
      syncAgt.CollectConflicts();
      PnPSyncConflicts syncConflicts = syncAgt.Conflicts;

      //
      // Walk through metadata conflicts
      //
      for (int ixMdConflict = 0; ixMdConflict < syncConflicts.MetadataConflictsCount; ixMdConflict++)
      {
        // Each metadata conflict passes through at most two switches. The first handles
        // relationship kinds, and the second files table, table-attribute and column kinds under
        // the table's TableConflict. A continue inside any switch skips straight to the next
        // conflict.
        PnPSyncMetadataConflict mdConflict = syncConflicts.GetMetadataConflict(ixMdConflict);
        //
        // Ignore system tables
        //
        if (string.Compare(mdConflict.TableName, PROJECTTABLE, StringComparison.OrdinalIgnoreCase) == 0 ||
            string.Compare(mdConflict.TableName, DRAWINGSTABLE, StringComparison.OrdinalIgnoreCase) == 0)
        {
          // The comparison ignores case, so PROJECTTABLE or DRAWINGSTABLE in any casing produce no
          // diff entry at all.
          continue;
        }

        switch (mdConflict.Type)
        {
          //
          // Ignore relationship conflict, it should be treated as an normal
          // table, and is processed in similar way as nomal table does
          //
          case PnPSyncMetadataConflictType.TableRelationshipConflict:
            continue;
          //
          // Process adding of a relationship conflict
          //
          case PnPSyncMetadataConflictType.RelationshipAdded:
            {
              // Relationship conflicts are kept apart from TableConflicts and keyed by table name,
              // so a later conflict for the same name replaces an earlier one.
              Conflict conflict = new Conflict();
              conflict.BaseConflict = mdConflict;
              conflict.Name = mdConflict.TableName;
              conflict.Type = ConflictType.Add;
              conflict.Category = ConflictCategory.Table;

              diffs.RelationshipConflicts[mdConflict.TableName] = conflict;
              continue;
            }
          //
          // Process removing of a relationship conflict
          //
          case PnPSyncMetadataConflictType.RelationshipRemoved:
            {
              //
              // Ignore removed relationships when removed
              // information is not to be included
              //
              if (diffs.IgnoreDeleted)
              {
                continue;
              }

              // Reached only when IgnoreDeleted is false. The removal is recorded in the same
              // shape as an addition, but with the Remove type.
              Conflict conflict = new Conflict();
              conflict.BaseConflict = mdConflict;
              conflict.Name = mdConflict.TableName;
              conflict.Type = ConflictType.Remove;
              conflict.Category = ConflictCategory.Table;

              diffs.RelationshipConflicts[mdConflict.TableName] = conflict;
              continue;
            }
        }

        // All non-relationship conflicts for one table share a single TableConflict, so several
        // conflicts on the same table accumulate on one entry.
        TableConflict tblConflict = null;
        Conflict baseConflcit = null;
        //
        // Create table conflict if not existed
        //
        if (diffs.TableConflicts.TryGetValue(mdConflict.TableName, out baseConflcit))
        {
          tblConflict = baseConflcit as TableConflict;
        }
        else
        {
          tblConflict = new TableConflict();
          //
          // tblConflict need to have a default type. This is
          // a workaround to make table conflicts show in the
          // project diff view
          //
          tblConflict.Type = ConflictType.Modify;
          tblConflict.Category = ConflictCategory.Table;

          diffs.TableConflicts[mdConflict.TableName] = tblConflict;
        }

        // Name is set on every pass, so it matches the key under which the entry is stored.
        tblConflict.Name = mdConflict.TableName;

        //
        // Process table conflict
        // 
        switch (mdConflict.Type)
        {
          //
          // Table adding
          //
          case PnPSyncMetadataConflictType.TableAdded:
            // A table-level add or remove overrides the Modify default and makes this conflict the
            // BaseConflict. For added tables, the fatal-error pass later adds duplicated column
            // names to its IgnoreColumns.
            tblConflict.Type = ConflictType.Add;
            tblConflict.BaseConflict = mdConflict;
            continue;
          //
          // Table removing
          //
          case PnPSyncMetadataConflictType.TableRemoved:
            tblConflict.Type = ConflictType.Remove;
            tblConflict.BaseConflict = mdConflict;
            continue;
          case PnPSyncMetadataConflictType.TableAttributeAdded:
          case PnPSyncMetadataConflictType.TableAttributeModified:
          case PnPSyncMetadataConflictType.TableAttributeRemoved:
            {
              // Table attribute conflicts are appended to a list, not keyed, so an attribute
              // reported twice yields two entries.
              AttributeConflict tblAttrConflict = new AttributeConflict();
              tblAttrConflict.Name = mdConflict.AttributeName;
              tblAttrConflict.BaseConflict = mdConflict;
              tblAttrConflict.Category = ConflictCategory.Table;
              tblConflict.AttributeConflicts.Add(tblAttrConflict);

              switch (mdConflict.Type)
              {
                // 
                // Table attribute adding
                //
                case PnPSyncMetadataConflictType.TableAttributeAdded:
                  tblAttrConflict.Type = ConflictType.Add;
                  // NewValue comes from the temporary table only. If the table or attribute lookup
                  // throws, the empty catch leaves NewValue unset, and the conflict is still kept.
                  try
                  {
                    PnPTable tempPnPTable = tempPnPDb.Tables[mdConflict.TableName];
                    tblAttrConflict.NewValue = tempPnPTable.GetTableAttributeValueLocal(mdConflict.AttributeName);
                  }
                  catch { }
                  break;
                //
                // Attribute removing
                //
                case PnPSyncMetadataConflictType.TableAttributeRemoved:
                  // A removed table attribute reads no OldValue; only its type is set.
                  tblAttrConflict.Type = ConflictType.Remove;
                  break;
                //
                // Attribute modifying
                //
                case PnPSyncMetadataConflictType.TableAttributeModified:
                  tblAttrConflict.Type = ConflictType.Modify;
                  // If the source lookup throws after NewValue has been read, OldValue stays unset
                  // while NewValue is kept.
                  try
                  {
                    PnPTable tempPnPTable = tempPnPDb.Tables[mdConflict.TableName];
                    tblAttrConflict.NewValue = tempPnPTable.GetTableAttributeValueLocal(mdConflict.AttributeName);

                    PnPTable sourcePnPTable = srcPnPDb.Tables[mdConflict.TableName];
                    tblAttrConflict.OldValue = sourcePnPTable.GetTableAttributeValueLocal(mdConflict.AttributeName);
                  }
                  catch { }
                  break;
                default:
                  break;
              }
              continue;
            }
          ///
          /// Handle column conflict
          ///
          case PnPSyncMetadataConflictType.ColumnAdded:
          case PnPSyncMetadataConflictType.ColumnRemoved:
          case PnPSyncMetadataConflictType.ColumnTypeModified:
          case PnPSyncMetadataConflictType.ColumnAttributeAdded:
          case PnPSyncMetadataConflictType.ColumnAttributeRemoved:
          case PnPSyncMetadataConflictType.ColumnAttributeModified:
            // Column conflicts are keyed by column name within the table and start as Modify.
            // Attribute changes on one column therefore collect under a single ColumnConflict,
            // whose type becomes Add or Remove if such a conflict arrives for that column.
            ColumnConflict colConflict = null;
            if (!tblConflict.ColumnConflicts.TryGetValue(mdConflict.ColumnName, out colConflict))
            {
              colConflict = new ColumnConflict();
              colConflict.Type = ConflictType.Modify;
              colConflict.Category = ConflictCategory.Table;

              tblConflict.ColumnConflicts[mdConflict.ColumnName] = colConflict;
            }
            colConflict.Name = mdConflict.ColumnName;
            switch (mdConflict.Type)
            {
              case PnPSyncMetadataConflictType.ColumnAdded:
                colConflict.Type = ConflictType.Add;
                colConflict.BaseConflict = mdConflict;
                continue;
              //
              // Attribute removing
              //
              case PnPSyncMetadataConflictType.ColumnRemoved:
                colConflict.BaseConflict = mdConflict;
                colConflict.Type = ConflictType.Remove;
                continue;
              // A type change is recorded only when both the temporary and the source column are
              // expression columns. It becomes a CL_TYPE attribute conflict holding the two
              // expressions. Otherwise nothing is added, and the Modify column is pruned below
              // unless other attribute conflicts land on it.
              case PnPSyncMetadataConflictType.ColumnTypeModified:
                try
                {
                  PnPTable tmpPnPTbl = tempPnPDb.Tables[mdConflict.TableName];
                  PnPTable sourcePnPTbl = srcPnPDb.Tables[mdConflict.TableName];
                  PnPColumn col = tmpPnPTbl.Columns[mdConflict.ColumnName];
                  PnPColumn sourceCol = sourcePnPTbl.Columns[mdConflict.ColumnName];

                  if (col.IsExpression && sourceCol.IsExpression)
                  {
                    AttributeConflict attrConflict = new AttributeConflict();
                    attrConflict.IsExpression = true;
                    attrConflict.Type = ConflictType.Modify;
                    attrConflict.Name = CL_TYPE;
                    attrConflict.BaseConflict = mdConflict;
                    attrConflict.Category = ConflictCategory.Table;
                    attrConflict.NewValue = col.Expression;
                    attrConflict.OldValue = sourceCol.Expression;

                    colConflict.AttributeConflicts.Add(attrConflict);
                  }
                }
                catch { }
                continue;
            }

            // Only ColumnAttributeAdded, ColumnAttributeRemoved and ColumnAttributeModified get
            // here, because the other column kinds above end with continue.
            AttributeConflict attrConflict2 = new AttributeConflict();
            attrConflict2.Name = mdConflict.AttributeName;
            attrConflict2.BaseConflict = mdConflict;
            attrConflict2.Category = ConflictCategory.Table;
            // Starts as true, so an added or removed attribute is kept unless the value test
            // below clears the flag; modified attributes never clear it in this switch.
            bool bKeepAttribute = true;

          switch (mdConflict.Type)
          {
            case PnPSyncMetadataConflictType.ColumnAttributeAdded:
              attrConflict2.Type = ConflictType.Add;
              try
              {
                PnPTable tmpPnPTbl = tempPnPDb.Tables[mdConflict.TableName];
                attrConflict2.NewValue = tmpPnPTbl.GetColumnAttribute(mdConflict.ColumnName, mdConflict.AttributeName);
                // An added attribute is recorded only when it carries a value that matters:
                // non-empty and not the default "false" of ISREADONLY, ISHIDDEN,
                // isHiddenInAreaView, isNewCreation or ISGEOMETRY, nor "true" for ISREMOVABLE. For
                // example ISHIDDEN added as "false" clears bKeepAttribute and the attribute
                // conflict is dropped, while ISHIDDEN added as "True" is kept.
                if (string.IsNullOrEmpty(attrConflict2.NewValue) ||
                    ((string.Compare(attrConflict2.NewValue, "false", StringComparison.OrdinalIgnoreCase) == 0 &&
                    (string.Compare(mdConflict.AttributeName, "ISREADONLY", StringComparison.OrdinalIgnoreCase) == 0 ||
                     string.Compare(mdConflict.AttributeName, "ISHIDDEN", StringComparison.OrdinalIgnoreCase) == 0 ||
                     string.Compare(mdConflict.AttributeName, "isHiddenInAreaView", StringComparison.OrdinalIgnoreCase) == 0 ||
                     string.Compare(mdConflict.AttributeName, "isNewCreation", StringComparison.OrdinalIgnoreCase) == 0 ||
                     string.Compare(mdConflict.AttributeName, "ISGEOMETRY", StringComparison.OrdinalIgnoreCase) == 0)) ||
                     (string.Compare(attrConflict2.NewValue, "true", StringComparison.OrdinalIgnoreCase) == 0 &&
                     (string.Compare(mdConflict.AttributeName, "ISREMOVABLE", StringComparison.OrdinalIgnoreCase) == 0))))
                {
                  //
                  // make sure the column is not removed
                  //
                  if (tmpPnPTbl.Columns.Contains(mdConflict.ColumnName))
                  {
                    // If the column itself is gone from the temporary table, the flag stays true.
                    // The default-valued attribute is then kept next to the column's own removal.
                    bKeepAttribute = false;
                  }
                }
              }
              catch { }
              break;
            // Mirrors the added case but tests the old value from this project. A removed
            // attribute whose value was empty, a default "false" flag or ISREMOVABLE "true" is
            // dropped while the column still exists in the source table.
            case PnPSyncMetadataConflictType.ColumnAttributeRemoved:
              attrConflict2.Type = ConflictType.Remove;
              try
              {
                PnPTable sourcePnPTbl = srcPnPDb.Tables[mdConflict.TableName];
                attrConflict2.OldValue = sourcePnPTbl.GetColumnAttribute(mdConflict.ColumnName, mdConflict.AttributeName);

                if (string.IsNullOrEmpty(attrConflict2.OldValue) ||
                    ((string.Compare(attrConflict2.OldValue, "false", StringComparison.OrdinalIgnoreCase) == 0 &&
                    (string.Compare(mdConflict.AttributeName, "ISREADONLY", StringComparison.OrdinalIgnoreCase) == 0 ||
                     string.Compare(mdConflict.AttributeName, "ISHIDDEN", StringComparison.OrdinalIgnoreCase) == 0 ||
                     string.Compare(mdConflict.AttributeName, "isHiddenInAreaView", StringComparison.OrdinalIgnoreCase) == 0 ||
                     string.Compare(mdConflict.AttributeName, "isNewCreation", StringComparison.OrdinalIgnoreCase) == 0 ||
                     string.Compare(mdConflict.AttributeName, "ISGEOMETRY", StringComparison.OrdinalIgnoreCase) == 0)) ||
                     (string.Compare(attrConflict2.OldValue, "true", StringComparison.OrdinalIgnoreCase) == 0 &&
                     (string.Compare(mdConflict.AttributeName, "ISREMOVABLE", StringComparison.OrdinalIgnoreCase) == 0))))
                {
                  //
                  // make sure the column still exists in the source table
                  //
                  if (sourcePnPTbl.Columns.Contains(mdConflict.ColumnName))
                  {
                    bKeepAttribute = false;
                  }
                }
              }
              catch { }
              break;
            // A modified attribute is always kept. Both reads share one try, so a failing source
            // lookup leaves OldValue unset after NewValue is already filled.
            case PnPSyncMetadataConflictType.ColumnAttributeModified:
              try
              {
                PnPTable tmpPnPTbl = tempPnPDb.Tables[mdConflict.TableName];
                attrConflict2.NewValue = tmpPnPTbl.GetColumnAttribute(mdConflict.ColumnName, mdConflict.AttributeName);

                PnPTable sourcePnPTbl = srcPnPDb.Tables[mdConflict.TableName];
                attrConflict2.OldValue = sourcePnPTbl.GetColumnAttribute(mdConflict.ColumnName, mdConflict.AttributeName);
              }
              catch { }
              attrConflict2.Type = ConflictType.Modify;
              break;
            default:
              bKeepAttribute = false;
              break;
            }
            // A true flag means the attribute conflict is kept and a false one means it is
            // dropped. Every path that leaves the flag true, including an exception thrown while
            // the value is read, keeps the attribute.
            if (bKeepAttribute)
            {
              colConflict.AttributeConflicts.Add(attrConflict2);
            }
          // This break ends the column case of the outer switch and so finishes work on this
          // conflict.
          break;
        }
      }

		// filter out modified columns having no conflicts
		var columnConflictsToRemove = new List<string>();
		// A column conflict left as Modify with no attribute conflicts carries no change, for
		// example a type change between non-expression columns, or attributes all dropped as
		// defaults. Keys are gathered first and removed afterwards, because removing from a
		// Dictionary while enumerating it throws. The one list is cleared after each table and
		// reused later.
		foreach (Conflict conflict in diffs.TableConflicts.Values)
		{
			TableConflict tblConflict = conflict as TableConflict;
			if (tblConflict == null)
			{
				continue;
			}
			foreach (var colConflictPair in tblConflict.ColumnConflicts)
			{
				if (colConflictPair.Value.Type == ConflictType.Modify 
						&& colConflictPair.Value.AttributeConflicts.Count == 0)
				{
					columnConflictsToRemove.Add(colConflictPair.Key);
				}
			}
			foreach (var columnToRemove in columnConflictsToRemove)
			{
				tblConflict.ColumnConflicts.Remove(columnToRemove);
			}
			columnConflictsToRemove.Clear();
		}

		if (diffs.IgnoreDeleted)
      {
		  // removedColumns collects the keys of TableConflicts whose type is Remove. Whole removed
		  // tables go first, and only then are Remove column conflicts stripped from the tables
		  // that survive.
		  var removedColumns = new List<string>();
		  foreach (var pair in diffs.TableConflicts)
		  {
		    if (pair.Value.Type == ConflictType.Remove)
		    {
		      removedColumns.Add(pair.Key);
		    }
		  }
		  foreach (var removedColumn in removedColumns)
		  {
		    diffs.TableConflicts.Remove(removedColumn);
		  }

		  foreach (Conflict conflict in diffs.TableConflicts.Values)
		  {
		    TableConflict tblConflict = conflict as TableConflict;
		    if (tblConflict == null)
		    {
		      continue;
		    }
		    foreach (var pair in tblConflict.ColumnConflicts)
		    {
		      if (pair.Value.Type == ConflictType.Remove)
		      {
		        // The list shared with the pruning pass is empty here, since it is cleared after
		        // every table.
		        columnConflictsToRemove.Add(pair.Key);
		      }
		    }
		    foreach (var columnConflictToRemove in columnConflictsToRemove)
		    {
		      tblConflict.ColumnConflicts.Remove(columnConflictToRemove);
		    }
		    columnConflictsToRemove.Clear();
		  }
		}
      // filter out modified tables having no conflicts
		var modifiedTablessToRemove = new List<string>();
		foreach (var pair in diffs.TableConflicts)
		{
			if (pair.Value.Type == ConflictType.Modify
					&& (pair.Value as TableConflict).AttributeConflicts.Count == 0
					&& (pair.Value as TableConflict).ColumnConflicts.Count == 0)
			{
				modifiedTablessToRemove.Add(pair.Key);
			}
		}
		foreach (var tableToRemove in modifiedTablessToRemove)
		{
			diffs.TableConflicts.Remove(tableToRemove);
		}

      //
      // Find fatal errors
      //
      foreach (Conflict conflict in diffs.TableConflicts.Values)
      {
        // Only Add and Modify tables are checked; tables of type Remove get no error checks.
        TableConflict tblConflict = conflict as TableConflict;
        switch (tblConflict.Type)
        {
          //
          // Check add conflicts
          //
          case ConflictType.Add:
            // For an added table, its temporary base chain is climbed to the first ancestor whose
            // name also exists in this project. srcBaseTable is this project's copy of that
            // ancestor, and srcTbl stays the temporary copy. With no shared ancestor, no check is
            // made.
            if (tempPnPDb.Tables.Contains(tblConflict.Name))
            {
              PnPTable tempTable = tempPnPDb.Tables[tblConflict.Name];
              PnPTable srcTbl = tempTable.BaseTable;
              PnPTable srcBaseTable = null;

            //Go to first non-null Base table for the temporary table
              while (srcTbl != null)
              {
                if (srcPnPDb.Tables.Contains(srcTbl.Name))
                {
                  srcBaseTable = srcPnPDb.Tables[srcTbl.Name];
                  break;
                }
                else
                {
                  srcTbl = srcTbl.BaseTable;
                }
              }

              if (srcBaseTable != null)
              {
                //Loop through all the columns in the current temporary table and compare the column names with 
                //columns in the current source base table and the  source base table hierarchy to find if the 
                //conflict exists
                foreach (PnPColumn col in tempTable.Columns)
                {
                  PnPTable tmpBase = srcBaseTable;
                  while (tmpBase != null)
                  {
                    if (tmpBase.Columns.Contains(col.Name))
                    {
                      tblConflict.HasErrors = true;
                      tblConflict.BaseConflict.IgnoreColumns.Add(col.Name);
                      ColumnConflict colConflict = null;
                      if (tblConflict.ColumnConflicts.ContainsKey(col.Name))
                      {
                        colConflict = tblConflict.ColumnConflicts[col.Name];
                        colConflict.Type = ConflictType.Fatal;
                      }
                      else
                      {
                        colConflict = new ColumnConflict()
                        {
                          Name = col.Name,
                          Type = ConflictType.Fatal
                        };
                        tblConflict.ColumnConflicts[col.Name] = colConflict;
                      }
                      colConflict.Error = MakeError(diffs.PartName, tempPrj.OwnerPlantProject,
                        OwnerPlantProject, tblConflict.Name, tmpBase.Name, col.Name);
                      break;
                    }
                    tmpBase = tmpBase.BaseTable;
                  }
                }

              //loop through the source BaseTable and check if the source base table base table names are same as the 
              //temporary table heirarchy base table names
                  // if diff each return error else point to the next base table and continue looping.
              while (srcBaseTable != null && srcTbl != null)
              {
                if (string.Compare(srcBaseTable.BaseTableName, srcTbl.BaseTableName, StringComparison.OrdinalIgnoreCase) != 0 )
                {
                    tblConflict.HasErrors = true;
    								tblConflict.Error = MakeBaseTablesError(diffs.PartName, tblConflict.Name, tempPrj.OwnerPlantProject,
    									OwnerPlantProject, srcTbl.BaseTableName, srcBaseTable.BaseTableName);
                    break;
                }
                srcBaseTable = srcBaseTable.BaseTable;
                srcTbl = srcTbl.BaseTable;
              }
              }
            }
            break;
          //
          // Check modified attribs and columns for fatal errors
          //
          case ConflictType.Modify:
            // Checks on a modified table run only while this project still has the table. Its
            // ancestors and all of its descendants are where a newly added column can clash.
            if (srcPnPDb.Tables.Contains(tblConflict.Name))
            {
              PnPTable srcTable = srcPnPDb.Tables[tblConflict.Name];
              PnPTable srcBaseTable = srcTable.BaseTable;
              Dictionary<string, PnPTable> srcChildTables = AllDerivedTables(srcPnPDb, srcTable);
              foreach (ColumnConflict colConflict in tblConflict.ColumnConflicts.Values)
              {
                switch (colConflict.Type)
                {
                  case ConflictType.Add:
                    {
                      PnPTable tmpTbl = null;
                      // An added column that already exists in any ancestor in this project
                      // becomes Fatal, and the first such ancestor up the chain is named in the
                      // error.
                      for (tmpTbl = srcBaseTable; tmpTbl != null; tmpTbl = tmpTbl.BaseTable)
                      {
                        if (tmpTbl.Columns.Contains(colConflict.Name))
                        {
                          tblConflict.HasErrors = true;
                          colConflict.Type = ConflictType.Fatal;
                          colConflict.Error = MakeError(diffs.PartName, tempPrj.OwnerPlantProject,
                            OwnerPlantProject, tblConflict.Name, tmpTbl.Name, colConflict.Name);
                          break;
                        }
                      }

                      // Descendants are searched only when no ancestor clashed. Dictionary order
                      // decides which descendant is named when several hold the column.
                      if (colConflict.Type != ConflictType.Fatal)
                      {
                        foreach (PnPTable pnPTable in srcChildTables.Values)
                        {
                          if (pnPTable.Columns.Contains(colConflict.Name))
                          {
                            tblConflict.HasErrors = true;
                            colConflict.Type = ConflictType.Fatal;
                            colConflict.Error = MakeError(diffs.PartName, tempPrj.OwnerPlantProject,
                              OwnerPlantProject, tblConflict.Name, pnPTable.Name, colConflict.Name);
                            break;
                          }
                        }
                      }
                    }
                    break;
                  case ConflictType.Modify:
                    {
                      // The entry named CL_TYPE comes from the expression case above or from a
                      // column attribute conflict with that name. Its NewValue is compared as a
                      // type name against the CLR type of the column in this project's AllColumns.
                      AttributeConflict type = colConflict.AttributeConflicts.FirstOrDefault(x => string.Compare(x.Name, CL_TYPE, StringComparison.OrdinalIgnoreCase) == 0);
                      if (type != null)
                      {
                        if (type.Type == ConflictType.Add || type.Type == ConflictType.Modify)
                        {
                          if (type.NewValue != null && !string.IsNullOrEmpty(type.NewValue) &&
                            srcTable.AllColumns.Contains(colConflict.Name))
                          {
                            string srcNewType = type.NewValue;
                            Type srcType = srcTable.AllColumns[colConflict.Name].ColumnType;
                            bool bError = false;
                            // compare columns of new creation with source table
                            if (string.Compare(srcNewType, "PnPStringType", StringComparison.OrdinalIgnoreCase) == 0 ||
                              string.Compare(srcNewType, "PnPPickListType", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                              // String and pick-list type names require System.String. For
                              // example, PnPPickListType over an Int32 column fails, and any
                              // PICKLISTNAME attribute conflict on the column is also made Fatal.
                              if (srcType != typeof(System.String))
                              {
                                bError = true;
                                AttributeConflict picklist = colConflict.AttributeConflicts.FirstOrDefault(x => string.Compare(x.Name, "PICKLISTNAME", StringComparison.OrdinalIgnoreCase) == 0);
                                if (picklist != null)
                                {
                                  picklist.Type = ConflictType.Fatal;
                                  picklist.Error = MakeTypeError(diffs.PartName, this.OwnerPlantProject,
                                    colConflict.Name, tblConflict.Name, srcNewType, srcType.ToString());
                                }
                              }
                            }
                            else if (string.Compare(srcNewType, "PnPDoubleType", StringComparison.OrdinalIgnoreCase) == 0 ||
                                     string.Compare(srcNewType, "PnPNumberUnitType", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                              // Either double or float satisfies the double and number-unit type
                              // names.
                              if ((srcType != typeof(double)) && (srcType != typeof(float)))
                              {
                                bError = true;
                              }
                            }
                            else if (string.Compare(srcNewType, "PnPUnitEnum", StringComparison.OrdinalIgnoreCase) == 0 ||
                                     string.Compare(srcNewType, "PnPIntType", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                              // Only Int16, ushort, Int32 and uint satisfy the integer type names,
                              // so for example an Int64 column with PnPIntType sets bError.
                              if ((srcType != typeof(Int16)) && (srcType != typeof(ushort)) && (srcType != typeof(Int32)) && (srcType != typeof(uint)))
                              {
                                bError = true;
                              }
                            }

                            // Type names not listed here, such as an expression string from the
                            // CL_TYPE expression case, never set bError.
                            if (string.Compare(srcNewType, "PnPBooleanType", StringComparison.OrdinalIgnoreCase) == 0 &&
                              (srcType != typeof(bool)))
                            {
                              bError = true;
                            }

                            // The error is placed on the CL_TYPE attribute conflict, and the table
                            // is flagged. The column conflict keeps its Modify type.
                            if (bError)
                            {
                              tblConflict.HasErrors = true;
                              type.Type = ConflictType.Fatal;
                              type.Error = MakeTypeError(diffs.PartName, this.OwnerPlantProject,
                                colConflict.Name, tblConflict.Name, srcNewType, srcType.ToString());
                            }
                          }
                        }
                      }
                    }
                    break;
                }
              }
              // Both chains are walked in step starting from the table itself. The loop advances
              // srcTable, which is no longer needed by the column checks above, and the first
              // BaseTableName mismatch gives a DifferentParent error.
              if (tempPnPDb.Tables.Contains(tblConflict.Name))
              {
                for (PnPTable tmpTbl = tempPnPDb.Tables[tblConflict.Name]; tmpTbl != null && srcTable != null; tmpTbl = tmpTbl.BaseTable, srcTable = srcTable.BaseTable)
                {
                  if (string.Compare(tmpTbl.BaseTableName, srcTable.BaseTableName, StringComparison.OrdinalIgnoreCase) != 0)
                  {
                    tblConflict.HasErrors = true;
                    tblConflict.Error = MakeBaseTablesError(diffs.PartName, tblConflict.Name, tempPrj.OwnerPlantProject,
                      OwnerPlantProject, tmpTbl.BaseTableName, srcTable.BaseTableName);
                    break;
                  }
                }
              }
            }
            break;
        }
      }
    }

    /// <summary>
    /// Breadth-first walk over DerivedTables names that gathers every descendant of tbl found in
    /// db, keyed by name. Names missing from db are skipped along with their subtrees, and the
    /// ContainsKey test keeps a table reached by two paths from being queued twice. Example: if A
    /// lists B and C, and B lists D, the result holds B, C and D but not A.
    /// </summary>
    internal Dictionary<string, PnPTable> AllDerivedTables(PnPDatabase db, PnPTable tbl)
    {
      Dictionary<string, PnPTable> allTables = new Dictionary<string, PnPTable>();
      Queue<PnPTable> queue = new Queue<PnPTable>();

      queue.Enqueue(tbl);
      while (queue.Count > 0)
      {
        PnPTable child = queue.Dequeue();
        foreach (string childTableName in child.DerivedTables)
        {
          if (!allTables.ContainsKey(childTableName) && db.Tables.Contains(childTableName))
          {
            PnPTable childTable = db.Tables[childTableName];
            queue.Enqueue(childTable);
            allTables[childTableName] = childTable;
          }
        }
      }
      return allTables;
    }

    /// <summary>
    /// Builds a DuplicatedColumn error. The message and TableName use the localized name of the
    /// table in the target project that already holds the column, while SourceTableName and
    /// TargetTableName keep the raw names.
    /// </summary>
    private Autodesk.ProcessPower.ProjectManager.FatalError MakeError(string partName, PlantProject sourcePrj, PlantProject targetPrj,
      string sourceTableName, string targetTableName, string colName)
    {
      string tblName = LocalTableName(partName, targetPrj, targetTableName);
      return new FatalError
      {
        Type = Autodesk.ProcessPower.ProjectManager.FatalError.ErrorType.DuplicatedColumn,
        Message = string.Format(LocalResources.IDS_PROJECT_MERGE_COLUMN_ERROR, colName, tblName),
        ColumnName = colName,
        TableName = tblName,
        SourceProjectName = sourcePrj.Name,
        TargetProjectName = targetPrj.Name,
        SourceTableName = sourceTableName,
        TargetTableName = targetTableName
      };
    }

    /// <summary>
    /// The table is localized through sourcePrj and each base name through its own project. A null
    /// base name becomes an empty string in the message, while the raw value stays in
    /// SourceTableName and TargetTableName.
    /// </summary>
    private Autodesk.ProcessPower.ProjectManager.FatalError MakeBaseTablesError(string partName, string tableName, PlantProject sourcePrj, PlantProject targetPrj,
      string sourceTableName, string targetTableName)
    {
      string tblName = LocalTableName(partName, sourcePrj, tableName);
      string sourceBaseTblName = sourceTableName == null ? string.Empty : LocalTableName(partName, sourcePrj, sourceTableName);
      string targetBaseTblName = targetTableName == null ? string.Empty : LocalTableName(partName, targetPrj, targetTableName);
      return new Autodesk.ProcessPower.ProjectManager.FatalError
      {
        Type = Autodesk.ProcessPower.ProjectManager.FatalError.ErrorType.DifferentParent,
        Message = string.Format(LocalResources.IDS_PROJECT_MERGE_TABLE_ERROR, tblName, sourceBaseTblName, targetBaseTblName),
        TableName = tblName,
        SourceProjectName = sourcePrj.Name,
        TargetProjectName = targetPrj.Name,
        SourceTableName = sourceTableName,
        TargetTableName = targetTableName
      };
    }

    /// <summary>
    /// Records a single project as the target. sourceType is the type name from the conflict, and
    /// targetType is the CLR type name of the existing column.
    /// </summary>
    private Autodesk.ProcessPower.ProjectManager.FatalError MakeTypeError(string partName, PlantProject prj,
      string colName, string tableName, string sourceType, string targetType)
    {
      string tblName = LocalTableName(partName, prj, tableName);
      return new FatalError
      {
        Type = Autodesk.ProcessPower.ProjectManager.FatalError.ErrorType.IncompatibleColumnType,
        Message = string.Format(LocalResources.IDS_PROJECT_MERGE_COLUMN_TYPE_ERROR, sourceType, targetType),
        ColumnName = colName,
        TableName = tblName,
        TargetProjectName = prj.Name,
        SourceColumnType = sourceType,
        TargetColumnType = targetType,
      };
    }

    /// <summary>
    /// Gets the local name of the table 
    /// </summary>
    /// <param name="prj">The prj.</param>
    /// <param name="name">The name.</param>
    /// <returns></returns>
    protected string LocalTableName(string partName, PlantProject prj, string name)
    {
      // Only parts named "PnId" or "Piping", compared without case, get a string-table lookup. Any
      // other partName returns the raw name, so the initial PnID value matters only as a starting
      // value.
      AppStringTableReader.StringTableType localTableType = AppStringTableReader.StringTableType.PnID;
      if (string.Compare(partName, "PnId", StringComparison.OrdinalIgnoreCase) == 0)
      {
        localTableType = AppStringTableReader.StringTableType.PnID;
      }
      else if (string.Compare(partName, "Piping", StringComparison.OrdinalIgnoreCase) == 0)
      {
        localTableType = AppStringTableReader.StringTableType.Piping;
      }
      else
      {
        return name;
      }

      string localName = string.Empty;
      // The raw name is returned when the string table has no entry or yields an empty one.
      if (prj.GetStringTableReader().FindLocalizedString(localTableType, name, ref localName) &&
        !string.IsNullOrEmpty(localName))
      {
        return localName;
      }
      else
      {
        return name;
      }
    }

    #endregion
  }
}
