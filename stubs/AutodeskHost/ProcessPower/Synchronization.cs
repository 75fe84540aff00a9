// Stand-in for the CAD host's API: schema synchronisation of two plant project databases (Autodesk.ProcessPower.DataObjects.Synchronization).
// new PnPSyncAgentTable(clientDb, serverDb); CollectConflicts() reports what the client (source) has that the server (target) lacks or
// holds differently: tables, table attributes, own columns (type or expression), column attributes. Synchronize applies each unresolved
// conflict of Conflicts from its SourceProvider's database to its TargetProvider's (client to server when unset), marks it Resolved and
// commits the target's schema. The stand-in's databases have no relationships, so no Relationship* conflict is ever reported.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Autodesk.ProcessPower.DataObjects.Synchronization
{
    public enum PnPSyncMetadataConflictType
    {
        TableAdded, TableRemoved, TableAttributeAdded, TableAttributeModified, TableAttributeRemoved,
        ColumnAdded, ColumnRemoved, ColumnTypeModified, ColumnAttributeAdded, ColumnAttributeModified, ColumnAttributeRemoved,
        RelationshipAdded, RelationshipRemoved, TableRelationshipConflict
    }

    public sealed class PnPSyncProvider
    {
        public PnPSyncProvider(PnPDatabase database) { Database = database; }

        public PnPDatabase Database { get; }
    }

    public sealed class PnPSyncMetadataConflict
    {
        public PnPSyncMetadataConflict(PnPSyncMetadataConflictType type, string tableName, string columnName, string attributeName)
        {
            Type = type;
            TableName = tableName;
            ColumnName = columnName;
            AttributeName = attributeName;
        }

        public PnPSyncMetadataConflictType Type { get; }
        public string TableName { get; }
        public string ColumnName { get; }
        public string AttributeName { get; }
        public bool Resolved { get; set; }
        /// <summary>Columns an added table is created without.</summary>
        public StringCollection IgnoreColumns { get; } = new StringCollection();
        public PnPSyncProvider SourceProvider { get; set; }
        public PnPSyncProvider TargetProvider { get; set; }
    }

    public sealed class PnPSyncConflicts
    {
        readonly List<PnPSyncMetadataConflict> metadata = new List<PnPSyncMetadataConflict>();

        public int MetadataConflictsCount => metadata.Count;

        public PnPSyncMetadataConflict GetMetadataConflict(int index) => metadata[index];

        public void AddMetadataConflict(PnPSyncMetadataConflict conflict) => metadata.Add(conflict);
    }

    public sealed class PnPSyncAgentTable
    {
        public PnPSyncAgentTable(PnPDatabase client, PnPDatabase server)
        {
            ClientProvider = new PnPSyncProvider(client);
            ServerProvider = new PnPSyncProvider(server);
        }

        public PnPSyncProvider ClientProvider { get; }
        public PnPSyncProvider ServerProvider { get; }
        public PnPSyncConflicts Conflicts { get; } = new PnPSyncConflicts();

        void Add(PnPSyncMetadataConflictType type, string table, string column = null, string attribute = null) =>
            Conflicts.AddMetadataConflict(new PnPSyncMetadataConflict(type, table, column, attribute) { SourceProvider = ClientProvider, TargetProvider = ServerProvider });

        // added + 1 / + 2: the Modified and Removed members that follow each Added member.
        void Compare(Dictionary<string, string> client, Dictionary<string, string> server, string table, string column, PnPSyncMetadataConflictType added)
        {
            foreach (var p in client)
                if (!server.TryGetValue(p.Key, out var v))
                    Add(added, table, column, p.Key);
                else if (v != p.Value)
                    Add(added + 1, table, column, p.Key);
            foreach (var k in server.Keys.Where(k => !client.ContainsKey(k)))
                Add(added + 2, table, column, k);
        }

        public void CollectConflicts()
        {
            var server = ServerProvider.Database.Tables;
            foreach (var ct in ClientProvider.Database.Tables)
            {
                var st = server[ct.Name];
                if (st == null)
                {
                    Add(PnPSyncMetadataConflictType.TableAdded, ct.Name);
                    continue;
                }

                Compare(ct.Attributes, st.Attributes, ct.Name, null, PnPSyncMetadataConflictType.TableAttributeAdded);
                foreach (var cc in ct.Columns)
                {
                    var sc = st.Columns[cc.Name];
                    if (sc == null)
                    {
                        Add(PnPSyncMetadataConflictType.ColumnAdded, ct.Name, cc.Name);
                        continue;
                    }

                    if (sc.ColumnType != cc.ColumnType || (sc.Expression ?? "") != (cc.Expression ?? ""))
                        Add(PnPSyncMetadataConflictType.ColumnTypeModified, ct.Name, cc.Name);
                    Compare(cc.Attributes, sc.Attributes, ct.Name, cc.Name, PnPSyncMetadataConflictType.ColumnAttributeAdded);
                }

                foreach (var sc in st.Columns.Where(c => !ct.Columns.Contains(c.Name)))
                    Add(PnPSyncMetadataConflictType.ColumnRemoved, ct.Name, sc.Name);
            }

            foreach (var st in server.Where(t => !ClientProvider.Database.Tables.Contains(t.Name)))
                Add(PnPSyncMetadataConflictType.TableRemoved, st.Name);
        }

        /// <summary>Applies the unresolved conflicts (an added table after its added base table); the flag is not used here.</summary>
        public void Synchronize(bool flag)
        {
            var todo = Enumerable.Range(0, Conflicts.MetadataConflictsCount).Select(Conflicts.GetMetadataConflict).Where(c => !c.Resolved).ToList();
            var targets = new HashSet<PnPDatabase>();
            while (todo.Count > 0)
            {
                var done = 0;
                foreach (var c in todo.ToList())
                {
                    var target = (c.TargetProvider ?? ServerProvider).Database;
                    if (!Apply(c, (c.SourceProvider ?? ClientProvider).Database.Tables, target.Tables))
                        continue;
                    c.Resolved = true;
                    todo.Remove(c);
                    targets.Add(target);
                    done++;
                }

                if (done == 0)
                    throw new InvalidOperationException("Cannot add " + string.Join(", ", todo.Select(c => c.TableName)) + ": base table missing.");
            }

            foreach (var db in targets)
                db.AcceptSchemaChanges();
        }

        static bool Apply(PnPSyncMetadataConflict c, PnPTableCollection from, PnPTableCollection to)
        {
            PnPTable ft = from[c.TableName], tt = to[c.TableName];
            switch (c.Type)
            {
                case PnPSyncMetadataConflictType.TableAdded:
                    if (tt != null)
                        return true;
                    var b = ft.BaseTableName == null ? null : to[ft.BaseTableName];
                    if (ft.BaseTableName != null && b == null)
                        return false;
                    tt = to.Add(new PnPTable(ft.Name, b, false));
                    foreach (var a in ft.Attributes)
                        tt.SetTableAttribute(a.Key, a.Value);
                    foreach (var col in ft.Columns.Where(col => !c.IgnoreColumns.Contains(col.Name) && !tt.AllColumns.Contains(col.Name)))
                        CopyColumn(col, tt);
                    break;
                case PnPSyncMetadataConflictType.TableRemoved:
                    to.Remove(c.TableName);
                    break;
                case PnPSyncMetadataConflictType.TableAttributeAdded:
                case PnPSyncMetadataConflictType.TableAttributeModified:
                    tt.SetTableAttribute(c.AttributeName, ft.GetTableAttributeValueLocal(c.AttributeName));
                    break;
                case PnPSyncMetadataConflictType.TableAttributeRemoved:
                    tt.SetTableAttribute(c.AttributeName, null);
                    break;
                case PnPSyncMetadataConflictType.ColumnAdded:
                    if (!tt.AllColumns.Contains(c.ColumnName))
                        CopyColumn(ft.Columns[c.ColumnName], tt);
                    break;
                case PnPSyncMetadataConflictType.ColumnRemoved:
                    tt.Columns.Remove(c.ColumnName);
                    break;
                case PnPSyncMetadataConflictType.ColumnTypeModified:
                    var fc = ft.Columns[c.ColumnName];
                    tt.Retype(c.ColumnName, fc.ColumnType, fc.Expression);
                    break;
                case PnPSyncMetadataConflictType.ColumnAttributeAdded:
                case PnPSyncMetadataConflictType.ColumnAttributeModified:
                    tt.SetColumnAttribute(c.ColumnName, c.AttributeName, ft.GetColumnAttribute(c.ColumnName, c.AttributeName));
                    break;
                case PnPSyncMetadataConflictType.ColumnAttributeRemoved:
                    tt.SetColumnAttribute(c.ColumnName, c.AttributeName, null);
                    break;
            }

            return true;
        }

        static void CopyColumn(PnPColumn col, PnPTable to)
        {
            to.Columns.Add(new PnPColumn(col.Name, col.ColumnType, -1) { Expression = col.Expression });
            foreach (var a in col.Attributes)
                to.SetColumnAttribute(col.Name, a.Key, a.Value);
        }
    }
}
