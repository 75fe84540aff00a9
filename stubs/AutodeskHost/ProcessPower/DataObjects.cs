// Stand-in for the CAD host's API: the plant project database (Autodesk.ProcessPower.DataObjects) as System.Data tables of one DataSet.
// PnPDatabase.Open(file) reads a data-cache file (the DataSet's XML with schema) or creates it holding the root table PnPBase (PnPID, PnPGuid).
// Rows change in memory; AcceptChanges() / AcceptChanges(ids) / AcceptSchemaChanges() commit and rewrite the file with all committed rows
// (nothing is written while Mode is eReadOnly). Row ids (PnPID) are unique in the database and given, with a new PnPGuid, by NewRow.
// A table has its own columns plus those of its base table; column and table attributes are kept per column/table (names starting
// with "PnP" are reserved). Filters are DataTable.Select expressions, so ToSQLIdentifier gives [name] and ToSQLLiteral a quoted literal.
// The class rules (Rules, RuleManager) are saved in the file too, when the file is written.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.ProcessPower.DataObjects
{
    public enum PnPDatabaseMode { eReadOnly, eReadWrite }

    public enum PnPCompletionStatus { complete, failed }

    public sealed class PnPDatabase
    {
        public const string PnPID = "PnPID", PnPBase = "PnPBase", DisplayNameAttribute = "DISPLAYNAME";
        internal const string GuidColumn = "PnPGuid", BaseKey = "PnPBaseTable", ExpressionKey = "PnPExpression", RulesKey = "PnPRules";
        internal readonly DataSet ds;
        readonly Dictionary<DataTable, PnPTable> tables = new Dictionary<DataTable, PnPTable>();
        int lastId;

        PnPDatabase(DataSet ds, string fileName)
        {
            this.ds = ds;
            FileName = fileName;
            ds.CaseSensitive = true;
            lastId = ds.Tables.Cast<DataTable>().SelectMany(t => t.Rows.Cast<DataRow>()).Select(PnPRow.Id).DefaultIfEmpty().Max();
            RuleManager = new PnPRuleManager(Rules);
            if (ds.ExtendedProperties[RulesKey] is string rules)
                foreach (var e in XElement.Parse(rules).Elements())
                {
                    var rule = (PnPClassRule)RuleXml.Read(e);
                    Rules.Add(rule);
                    if ((bool?)e.Attribute("SelfTrigger") == true)
                        RuleManager.AddSelfTrigger(rule);
                }
        }

        public static PnPDatabase Open(string fileName)
        {
            var ds = new DataSet("PnPDatabase") { Locale = CultureInfo.InvariantCulture };
            var exists = File.Exists(fileName);
            if (exists)
            {
                ds.ReadXml(fileName, XmlReadMode.ReadSchema);
                ds.AcceptChanges();
            }

            var db = new PnPDatabase(ds, fileName);
            if (!exists)
            {
                db.Tables.Add(new PnPTable(PnPBase, null, false));
                db.Save();
            }

            return db;
        }

        public string FileName { get; }
        public PnPDatabaseMode Mode { get; set; } = PnPDatabaseMode.eReadWrite;
        public PnPTableCollection Tables => new PnPTableCollection(this);
        public PnPRuleCollection Rules { get; } = new PnPRuleCollection();
        public PnPRuleManager RuleManager { get; }

        internal int NextId() => ++lastId;

        internal PnPTable Wrap(DataTable t) => t == null ? null : tables.TryGetValue(t, out var w) ? w : tables[t] = new PnPTable(t, this);

        internal void Register(PnPTable t) => tables[t.dt] = t;

        public PnPRow GetRow(int rowId) => ds.Tables.Cast<DataTable>().Where(t => t.PrimaryKey.Length > 0).Select(t => t.Rows.Find(rowId) is DataRow r ? new PnPRow(r, Wrap(t)) : null).FirstOrDefault(r => r != null);

        public bool HasChanges() => ds.HasChanges();

        List<DataRow> Rows(IEnumerable<int> ids) => ds.Tables.Cast<DataTable>().SelectMany(t => t.Rows.Cast<DataRow>()).Where(r => ids.Contains(PnPRow.Id(r))).ToList();

        public bool AcceptChanges()
        {
            CheckWritable();
            ds.AcceptChanges();
            Save();
            return true;
        }

        /// <summary>
        /// The release flag is ignored because rows are never locked here; in the host, true also
        /// releases the rows' locks.
        /// </summary>
        public bool AcceptChanges(PnPRowIdArray rowIds, bool release = false)
        {
            CheckWritable();
            Rows(rowIds).ForEach(r => r.AcceptChanges());
            Save();
            return true;
        }

        public bool RejectChanges(PnPRowIdArray rowIds)
        {
            Rows(rowIds).ForEach(r => r.RejectChanges());
            return true;
        }

        public bool AcceptSchemaChanges()
        {
            CheckWritable();
            Save();
            return true;
        }

        /// <summary>Rows are never locked by this stand-in, so there is nothing to release.</summary>
        public void ReleaseRows(PnPRowIdArray rowIds) { }

        public bool BackupDatabase()
        {
            if (File.Exists(FileName))
                File.Copy(FileName, FileName + ".bak", true);
            return true;
        }

        /// <summary>Reports tables whose base table is missing (failed) and gives rows without a PnPGuid a new one (complete), by table name.</summary>
        public bool Audit(bool fix, ref List<KeyValuePair<PnPCompletionStatus, object>> actions)
        {
            var fixedIds = new PnPRowIdArray();
            foreach (var t in Tables)
            {
                if (t.BaseTableName != null && t.BaseTable == null)
                    actions.Add(new KeyValuePair<PnPCompletionStatus, object>(PnPCompletionStatus.failed, t.Name));
                var rows = t.dt.Columns.Contains(GuidColumn) ? t.Select().Where(r => r.IsNull(GuidColumn)).ToList() : new List<PnPRow>();
                if (!fix || rows.Count == 0)
                    continue;
                rows.ForEach(r => r[GuidColumn] = Guid.NewGuid());
                fixedIds.AddRange(rows.Select(r => r.RowId));
                actions.Add(new KeyValuePair<PnPCompletionStatus, object>(PnPCompletionStatus.complete, t.Name));
            }

            if (fixedIds.Count > 0)
                AcceptChanges(fixedIds);
            return true;
        }

        /// <summary>
        /// No index is built: this only reports whether the table and all the columns exist,
        /// whereas the host database creates the index.
        /// </summary>
        public bool CreateIndex(PnPTableIndex index) =>
            Tables.Contains(index.TableName) && index.Columns.Cast<string>().All(c => Tables[index.TableName].AllColumns.Contains(c));

        void CheckWritable()
        {
            if (Mode == PnPDatabaseMode.eReadOnly)
                throw new InvalidOperationException("The project database " + FileName + " is open read-only.");
        }

        void Save()
        {
            var rules = new XElement("Rules");
            foreach (var r in Rules)
            {
                var e = RuleXml.Write(r);
                if (RuleManager.SelfTriggers.Contains(r))
                    e?.Add(new XAttribute("SelfTrigger", true));
                rules.Add(e);
            }

            ds.ExtendedProperties[RulesKey] = rules.ToString(SaveOptions.DisableFormatting);
            var copy = ds.Copy();
            copy.RejectChanges();
            copy.WriteXml(FileName, XmlWriteMode.WriteSchema);
        }

        public static string ToSQLIdentifier(string name) => "[" + name.Replace("\\", "\\\\").Replace("]", "\\]") + "]";

        public static string ToSQLLiteral(object value)
        {
            switch (value)
            {
                case null:
                case DBNull _:
                    return "NULL";
                case bool b:
                    return b ? "true" : "false";
                case DateTime d:
                    return "#" + d.ToString("o", CultureInfo.InvariantCulture) + "#";
                case string _:
                case Guid _:
                    return "'" + value.ToString().Replace("'", "''") + "'";
                case IFormattable f:
                    return f.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return "'" + value.ToString().Replace("'", "''") + "'";
            }
        }
    }

    public sealed class PnPTableCollection : IEnumerable<PnPTable>
    {
        readonly PnPDatabase db;

        internal PnPTableCollection(PnPDatabase db) { this.db = db; }

        public int Count => db.ds.Tables.Count;
        public PnPTable this[string name] => db.Wrap(db.ds.Tables[name]);

        public bool Contains(string name) => db.ds.Tables.Contains(name);

        public PnPTable Add(PnPTable table)
        {
            db.ds.Tables.Add(table.dt);
            table.db = db;
            db.Register(table);
            return table;
        }

        /// <summary>Removes the table and the tables derived from it.</summary>
        public bool Remove(string name)
        {
            var t = this[name];
            if (t == null)
                return false;
            foreach (var d in t.DerivedTables.ToList())
                Remove(d);
            db.ds.Tables.Remove(t.dt);
            return true;
        }

        public IEnumerator<PnPTable> GetEnumerator() => db.ds.Tables.Cast<DataTable>().Select(db.Wrap).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class PnPTable
    {
        internal readonly DataTable dt;
        internal PnPDatabase db;
        readonly PnPTable baseRef;

        internal PnPTable(DataTable dt, PnPDatabase db)
        {
            this.dt = dt;
            this.db = db;
        }

        /// <summary>A new table (add it with PnPDatabase.Tables.Add); without a base table it is a root table with PnPID and PnPGuid. The flag is not used here.</summary>
        public PnPTable(string name, PnPTable baseTable, bool flag)
        {
            dt = new DataTable(name);
            baseRef = baseTable;
            if (baseTable == null)
            {
                dt.Columns.Add(PnPDatabase.PnPID, typeof(int));
                dt.Columns.Add(PnPDatabase.GuidColumn, typeof(Guid));
            }
            else
            {
                dt.ExtendedProperties[PnPDatabase.BaseKey] = baseTable.Name;
                foreach (DataColumn c in baseTable.dt.Columns)
                    dt.Columns.Add(c.ColumnName, c.DataType);
            }

            dt.PrimaryKey = new[] { dt.Columns[PnPDatabase.PnPID] };
        }

        public string Name => dt.TableName;
        public string BaseTableName => dt.ExtendedProperties[PnPDatabase.BaseKey] as string;
        public PnPTable BaseTable => db == null ? baseRef : BaseTableName == null ? null : db.Tables[BaseTableName];
        public IEnumerable<string> DerivedTables => db == null ? Enumerable.Empty<string>() : db.Tables.Where(t => t.BaseTableName == Name).Select(t => t.Name).ToList();
        public PnPColumnCollection Columns => new PnPColumnCollection(this, false);
        public PnPColumnCollection AllColumns => new PnPColumnCollection(this, true);
        public PnPRowCollection Rows => new PnPRowCollection(this);

        IEnumerable<PnPTable> Derived => DerivedTables.Select(n => db.Tables[n]);

        internal Dictionary<string, string> Attributes => PnPColumn.Props(dt.ExtendedProperties);

        public PnPRow NewRow()
        {
            var r = dt.NewRow();
            r[PnPDatabase.PnPID] = db.NextId();
            if (dt.Columns.Contains(PnPDatabase.GuidColumn))
                r[PnPDatabase.GuidColumn] = Guid.NewGuid();
            return new PnPRow(r, this);
        }

        public PnPRow[] Select() => Select(null);

        public PnPRow[] Select(string filter) => dt.Select(filter).Select(r => new PnPRow(r, this)).ToArray();

        public PnPRow[] Select(string filter, PnPRowIdArray rowIds) => Select(filter).Where(r => rowIds.Contains(r.RowId)).ToArray();

        /// <summary>The column as stored in the table that defines it (inherited columns live in their base table).</summary>
        internal DataColumn Owner(string column)
        {
            var b = BaseTable;
            return b != null && b.dt.Columns.Contains(column) ? b.Owner(column) : dt.Columns[column];
        }

        public string GetColumnAttribute(string columnName, string attributeName) => Owner(columnName)?.ExtendedProperties[attributeName] as string;

        public bool SetColumnAttribute(string columnName, string attributeName, string value) => Set(Owner(columnName)?.ExtendedProperties, attributeName, value);

        public string GetTableAttributeValueLocal(string attributeName) => Attributes.TryGetValue(attributeName, out var v) ? v : null;

        public bool SetTableAttribute(string attributeName, string value) => Set(dt.ExtendedProperties, attributeName, value);

        internal static bool Set(PropertyCollection p, string key, string value)
        {
            if (p == null)
                return false;
            if (value == null)
                p.Remove(key);
            else
                p[key] = value;
            return true;
        }

        /// <summary>Attributes are read from the columns each time; nothing is cached.</summary>
        public void InvalidateAttributes() { }

        internal PnPColumn AddColumn(PnPColumn column)
        {
            column.Bind(dt.Columns.Add(column.Name, column.ColumnType));
            foreach (var d in Derived)
                d.Inherit(column.Name, column.ColumnType);
            return column;
        }

        void Inherit(string name, Type type)
        {
            dt.Columns.Add(name, type);
            foreach (var d in Derived)
                d.Inherit(name, type);
        }

        internal bool RemoveColumn(string name)
        {
            if (!Columns.Contains(name))
                return false;
            Drop(name);
            return true;
        }

        void Drop(string name)
        {
            dt.Columns.Remove(name);
            foreach (var d in Derived)
                d.Drop(name);
        }

        /// <summary>Gives the column (here and in derived tables) a new type, converting the values it can, and a new expression.</summary>
        internal void Retype(string name, Type type, string expression)
        {
            new PnPColumn(Owner(name)).Expression = expression;
            var old = dt.Columns[name];
            if (old.DataType != type)
            {
                var col = dt.Columns.Add(name + "\u0001", type);
                foreach (var k in old.ExtendedProperties.Keys.Cast<object>().ToList())
                    col.ExtendedProperties[k] = old.ExtendedProperties[k];
                foreach (var r in dt.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted))
                {
                    var unchanged = r.RowState == DataRowState.Unchanged;
                    try
                    {
                        r[col] = r.IsNull(old) ? DBNull.Value : Convert.ChangeType(r[old], type, CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                    }

                    if (unchanged)
                        r.AcceptChanges();
                }

                var ordinal = old.Ordinal;
                dt.Columns.Remove(old);
                col.ColumnName = name;
                col.SetOrdinal(ordinal);
            }

            foreach (var d in Derived)
                d.Retype(name, type, expression);
        }
    }

    public sealed class PnPColumn
    {
        DataColumn dc;
        readonly string name;
        readonly Type type;
        string expression;

        public PnPColumn(string name, Type type, int length)
        {
            this.name = name;
            this.type = type;
        }

        internal PnPColumn(DataColumn dc) { this.dc = dc; }

        public string Name => dc?.ColumnName ?? name;
        public Type ColumnType => dc?.DataType ?? type;
        public bool IsExpression => !string.IsNullOrEmpty(Expression);

        public string Expression
        {
            get => dc == null ? expression : dc.ExtendedProperties[PnPDatabase.ExpressionKey] as string;
            set
            {
                if (dc == null)
                    expression = value;
                else
                    PnPTable.Set(dc.ExtendedProperties, PnPDatabase.ExpressionKey, string.IsNullOrEmpty(value) ? null : value);
            }
        }

        internal Dictionary<string, string> Attributes => Props(dc?.ExtendedProperties);

        internal void Bind(DataColumn column)
        {
            var e = expression;
            dc = column;
            Expression = e;
        }

        internal static Dictionary<string, string> Props(PropertyCollection p) =>
            p == null ? new Dictionary<string, string>() : p.Keys.Cast<string>().Where(k => !k.StartsWith("PnP", StringComparison.Ordinal)).ToDictionary(k => k, k => p[k] as string);
    }

    public sealed class PnPColumnCollection : IEnumerable<PnPColumn>
    {
        readonly PnPTable table;
        readonly bool all;

        internal PnPColumnCollection(PnPTable table, bool all)
        {
            this.table = table;
            this.all = all;
        }

        IEnumerable<string> Names
        {
            get
            {
                var b = table.BaseTable;
                return table.dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName).Where(n => all || b == null || !b.dt.Columns.Contains(n));
            }
        }

        public int Count => Names.Count();
        public PnPColumn this[string name] => Contains(name) ? new PnPColumn(table.Owner(name)) : null;

        public bool Contains(string name) => Names.Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));

        public PnPColumn Add(PnPColumn column) => table.AddColumn(column);

        /// <summary>Removes one of the table's own columns (also from the tables derived from it).</summary>
        public bool Remove(string name) => table.RemoveColumn(name);

        public IEnumerator<PnPColumn> GetEnumerator() => Names.Select(n => new PnPColumn(table.Owner(n))).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class PnPRow
    {
        internal readonly DataRow dr;
        /// <summary>The values the row had when handed out: a row removed since (callers read a row after removing it) still answers with them.</summary>
        readonly object[] kept;

        internal PnPRow(DataRow dr, PnPTable table)
        {
            this.dr = dr;
            Table = table;
            kept = dr.HasVersion(DataRowVersion.Default) ? dr.ItemArray : null;
        }

        public PnPTable Table { get; }
        public int RowId => Id(dr);

        public object this[string columnName]
        {
            get => dr.HasVersion(DataRowVersion.Default) || kept == null ? dr[columnName] : kept[dr.Table.Columns[columnName].Ordinal];
            set => dr[columnName] = value ?? DBNull.Value;
        }

        public bool IsNull(string columnName) => this[columnName] is DBNull;

        public bool Delete()
        {
            dr.Delete();
            return true;
        }

        internal static int Id(DataRow r)
        {
            if (!r.Table.Columns.Contains(PnPDatabase.PnPID))
                return -1;
            var v = r.RowState == DataRowState.Deleted ? r[PnPDatabase.PnPID, DataRowVersion.Original] : r[PnPDatabase.PnPID];
            return v is DBNull ? -1 : Convert.ToInt32(v);
        }
    }

    public sealed class PnPRowCollection
    {
        readonly PnPTable table;

        internal PnPRowCollection(PnPTable table) { this.table = table; }

        public PnPRow Find(int rowId) => table.dt.Rows.Find(rowId) is DataRow r ? new PnPRow(r, table) : null;

        public void Add(PnPRow row) => table.dt.Rows.Add(row.dr);
    }

    public sealed class PnPRowIdArray : List<int>
    {
        public PnPRowIdArray() { }

        internal PnPRowIdArray(IEnumerable<int> ids) : base(ids) { }

        public int AddLast(int rowId)
        {
            Add(rowId);
            return Count - 1;
        }
    }

    public sealed class PnPTableIndex
    {
        public PnPTableIndex(string name, string tableName, StringCollection columns)
        {
            Name = name;
            TableName = tableName;
            Columns = columns;
        }

        public string Name { get; }
        public string TableName { get; }
        public StringCollection Columns { get; }
    }
}
