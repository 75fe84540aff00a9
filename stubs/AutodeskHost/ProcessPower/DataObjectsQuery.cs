// Stand-in for the CAD host's API: plant data queries, class rules and localized string tables (Autodesk.ProcessPower.DataObjects).
// A join's result has every column of both tables as "Table.Column" and, unqualified, the right (first given) table's columns then the
// left's not yet named; Right keeps every row of the right table, Left every row of the left one. A database's Rules (and the rules its
// RuleManager triggers) are saved with it.
// String tables: new AppStringTableReader(file) reads the file if present; Save() writes it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.ProcessPower.DataObjects
{
    public enum JoinType { Inner, Left, Right }

    public sealed class PnPSortItem
    {
        public PnPSortItem(string column, ListSortDirection direction)
        {
            Column = column;
            Direction = direction;
        }

        public string Column { get; }
        public ListSortDirection Direction { get; }
    }

    public sealed class PnPTableQuerySpecification
    {
        public PnPTableQuerySpecification(string tableName, string filter)
        {
            TableName = tableName;
            Filter = filter;
        }

        public string TableName { get; }
        public string Filter { get; }
    }

    public abstract class PnPJoinQuerySpecification
    {
        internal abstract DataTable Run(PnPDatabase db);
    }

    public sealed class PnPEqualJoinQuerySpecification : PnPJoinQuerySpecification
    {
        readonly JoinType type;
        readonly StringCollection rightColumns, leftColumns;
        readonly PnPTableQuerySpecification right, left;

        /// <summary>Joins rows of right and left whose rightColumns equal their leftColumns, pair by pair.</summary>
        public PnPEqualJoinQuerySpecification(JoinType type, StringCollection rightColumns, StringCollection leftColumns,
            PnPTableQuerySpecification right, PnPTableQuerySpecification left)
        {
            this.type = type;
            this.rightColumns = rightColumns;
            this.leftColumns = leftColumns;
            this.right = right;
            this.left = left;
        }

        internal override DataTable Run(PnPDatabase db)
        {
            var a = db.Tables[right.TableName] ?? throw new ArgumentException("No table " + right.TableName);
            var b = db.Tables[left.TableName] ?? throw new ArgumentException("No table " + left.TableName);
            var result = new DataTable { CaseSensitive = true, Locale = CultureInfo.InvariantCulture };
            var map = new List<(DataColumn to, bool fromRight, string column)>();
            foreach (var (t, isRight) in new[] { (a, true), (b, false) })
                foreach (DataColumn c in t.dt.Columns)
                {
                    map.Add((result.Columns.Add(t.Name + "." + c.ColumnName, c.DataType), isRight, c.ColumnName));
                    if (!result.Columns.Contains(c.ColumnName))
                        map.Add((result.Columns.Add(c.ColumnName, c.DataType), isRight, c.ColumnName));
                }

            var rowsA = a.Select(right.Filter);
            var rowsB = b.Select(left.Filter);
            bool Equal(PnPRow x, PnPRow y) => rightColumns.Cast<string>().Zip(leftColumns.Cast<string>(), (p, q) =>
                !x.IsNull(p) && Convert.ToString(x[p], CultureInfo.InvariantCulture) == Convert.ToString(y[q], CultureInfo.InvariantCulture)).All(e => e);
            var pairs = type == JoinType.Left
                ? rowsB.SelectMany(y => rowsA.Where(x => Equal(x, y)).Select(x => (x, y)).DefaultIfEmpty((null, y)))
                : rowsA.SelectMany(x =>
                {
                    var m = rowsB.Where(y => Equal(x, y)).Select(y => (x, y));
                    return type == JoinType.Right ? m.DefaultIfEmpty((x, null)) : m;
                });
            foreach (var (x, y) in pairs)
                result.Rows.Add(map.Select(m => (m.fromRight ? x : y)?.dr[m.column] ?? DBNull.Value).ToArray());
            return result;
        }
    }

    public sealed class PnPQueryDefinition
    {
        public PnPQueryDefinition(StringCollection columns, PnPJoinQuerySpecification join, string filter, List<PnPSortItem> sort)
        {
            Columns = columns;
            Join = join;
            Filter = filter;
            Sort = sort;
        }

        public StringCollection Columns { get; }
        public PnPJoinQuerySpecification Join { get; }
        public string Filter { get; }
        public List<PnPSortItem> Sort { get; }
    }

    public sealed class PnPQuery
    {
        readonly PnPDatabase db;
        readonly PnPQueryDefinition definition;

        public PnPQuery(PnPDatabase db, PnPQueryDefinition definition)
        {
            this.db = db;
            this.definition = definition;
        }

        public PnPQueryResults Execute()
        {
            var t = definition.Join.Run(db);
            foreach (var c in definition.Columns?.Cast<string>() ?? Enumerable.Empty<string>())
                if (!t.Columns.Contains(c))
                    throw new ArgumentException("The query has no column " + c);
            var sort = string.Join(",", (definition.Sort ?? new List<PnPSortItem>()).Select(s =>
                PnPDatabase.ToSQLIdentifier(s.Column) + (s.Direction == ListSortDirection.Descending ? " DESC" : " ASC")));
            var table = new PnPTable(t, null);
            var rows = t.Select(definition.Filter, sort);
            // the results hold the selected columns only
            if (definition.Columns != null)
                foreach (var c in t.Columns.Cast<DataColumn>().Where(c => !definition.Columns.Contains(c.ColumnName)).ToList())
                    t.Columns.Remove(c);
            return new PnPQueryResults(rows.Select(r => new PnPRow(r, table)).ToList());
        }
    }

    public sealed class PnPQueryResults
    {
        List<PnPRow> rows;
        int index = -1;

        internal PnPQueryResults(List<PnPRow> rows) { this.rows = rows; }

        public PnPRow CurrentRow => index >= 0 && index < rows.Count ? rows[index] : null;

        public bool Next() => ++index < rows.Count;

        public void Close() => rows = new List<PnPRow>();
    }

    public abstract class PnPOperator { }

    public abstract class PnPOperand : PnPOperator { }

    public sealed class PnPLiteral : PnPOperand
    {
        public PnPLiteral(object value) { Value = value; }

        public object Value { get; }
    }

    public sealed class PnPTableColumn : PnPOperand
    {
        public PnPTableColumn(string columnName) { ColumnName = columnName; }

        public string ColumnName { get; }
    }

    public sealed class PnPObjectProperty : PnPOperand
    {
        public const string Styles = "Styles", GraphicalStyle = "GraphicalStyle";

        public PnPObjectProperty(string objectName, string propertyName)
        {
            ObjectName = objectName;
            PropertyName = propertyName;
        }

        public string ObjectName { get; }
        public string PropertyName { get; }
    }

    public sealed class PnPAssignment : PnPOperator
    {
        public PnPAssignment(PnPOperand target, PnPOperand source)
        {
            Target = target;
            Source = source;
        }

        public PnPOperand Target { get; }
        public PnPOperand Source { get; }
    }

    public sealed class PnPCase
    {
        public PnPCase(string value, PnPOperator action)
        {
            Value = value;
            Action = action;
        }

        public string Value { get; }
        public PnPOperator Action { get; }
    }

    public sealed class PnPSwitch : PnPOperator
    {
        internal readonly List<PnPCase> cases = new List<PnPCase>();

        public PnPSwitch(PnPOperand switchOperand, PnPOperator defaultAction)
        {
            SwitchOperand = switchOperand;
            Default = defaultAction;
        }

        public PnPOperand SwitchOperand { get; }
        public PnPOperator Default { get; }

        public PnPCase FindCase(string value) => cases.FirstOrDefault(c => c.Value == value);

        public void AddCase(string value, PnPOperator action)
        {
            RemoveCase(value);
            cases.Add(new PnPCase(value, action));
        }

        public bool RemoveCase(string value) => cases.RemoveAll(c => c.Value == value) > 0;
    }

    public abstract class PnPRule
    {
        protected PnPRule(string name) { Name = name; }

        public string Name { get; }
    }

    public sealed class PnPClassRule : PnPRule
    {
        public PnPClassRule(string name, string classname) : base(name) { Classname = classname; }

        public string Classname { get; }
        public PnPOperator Operator { get; set; }
    }

    public sealed class PnPRuleCollection : IEnumerable<PnPRule>
    {
        readonly Dictionary<string, PnPRule> rules = new Dictionary<string, PnPRule>(StringComparer.OrdinalIgnoreCase);

        public PnPRule this[string name] => rules.TryGetValue(name, out var r) ? r : null;

        public bool Contains(string name) => rules.ContainsKey(name);

        public bool Remove(string name) => rules.Remove(name);

        public void Add(PnPRule rule) => rules.Add(rule.Name, rule);

        public IEnumerator<PnPRule> GetEnumerator() => rules.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class PnPRuleManager
    {
        public PnPRuleManager(PnPRuleCollection rules) { Rules = rules; }

        public PnPRuleCollection Rules { get; }

        /// <summary>Rules to run again when the column they switch on changes.</summary>
        public List<PnPClassRule> SelfTriggers { get; } = new List<PnPClassRule>();

        public void AddSelfTrigger(PnPClassRule rule)
        {
            if (!SelfTriggers.Contains(rule))
                SelfTriggers.Add(rule);
        }
    }

    static class RuleXml
    {
        internal static XElement Write(object o)
        {
            switch (o)
            {
                case PnPClassRule r:
                    return new XElement("Rule", new XAttribute("Name", r.Name), new XAttribute("Class", r.Classname), Write(r.Operator));
                case PnPSwitch s:
                    return new XElement("Switch", Write(s.SwitchOperand), new XElement("Default", Write(s.Default)),
                        s.cases.Select(c => new XElement("Case", new XAttribute("Value", c.Value), Write(c.Action))));
                case PnPAssignment a:
                    return new XElement("Assign", Write(a.Target), Write(a.Source));
                case PnPTableColumn c:
                    return new XElement("Column", new XAttribute("Name", c.ColumnName));
                case PnPObjectProperty p:
                    return new XElement("Property", new XAttribute("Object", p.ObjectName), new XAttribute("Name", p.PropertyName));
                case PnPLiteral l:
                    return new XElement("Literal", Convert.ToString(l.Value, CultureInfo.InvariantCulture));
                default:
                    return null;
            }
        }

        internal static object Read(XElement e)
        {
            var items = e?.Elements().Select(Read).ToList();
            switch (e?.Name.LocalName)
            {
                case "Rule":
                    return new PnPClassRule((string)e.Attribute("Name"), (string)e.Attribute("Class")) { Operator = (PnPOperator)items.FirstOrDefault() };
                case "Switch":
                    var s = new PnPSwitch((PnPOperand)items[0], (PnPOperator)Read(e.Element("Default").Elements().FirstOrDefault()));
                    foreach (var c in e.Elements("Case"))
                        s.AddCase((string)c.Attribute("Value"), (PnPOperator)Read(c.Elements().FirstOrDefault()));
                    return s;
                case "Assign":
                    return new PnPAssignment((PnPOperand)items[0], (PnPOperand)items[1]);
                case "Column":
                    return new PnPTableColumn((string)e.Attribute("Name"));
                case "Property":
                    return new PnPObjectProperty((string)e.Attribute("Object"), (string)e.Attribute("Name"));
                case "Literal":
                    return new PnPLiteral(e.Value);
                default:
                    return null;
            }
        }
    }

    public sealed class AppStringTableReader
    {
        public enum StringTableType
        {
            PnID, Piping, PnIdUserStringTable, PicklistName, PicklistValue, PicklistDescription
        }

        readonly Dictionary<(StringTableType, string, string), string> strings = new Dictionary<(StringTableType, string, string), string>();

        public AppStringTableReader(string fileName)
        {
            FileName = fileName;
            if (File.Exists(fileName))
                foreach (var e in XElement.Load(fileName).Elements("String"))
                    strings[((StringTableType)Enum.Parse(typeof(StringTableType), (string)e.Attribute("Table")), (string)e.Attribute("Key"), (string)e.Attribute("Value"))] = (string)e.Attribute("Text");
        }

        public string FileName { get; }

        /// <summary>The table- or list-level entry of key.</summary>
        public bool FindLocalizedString(StringTableType table, string key, ref string localized) => FindLocalizedString(table, key, null, ref localized);

        /// <summary>The entry of value within key (a null value: the key's own entry).</summary>
        public bool FindLocalizedString(StringTableType table, string key, string value, ref string localized)
        {
            if (!strings.TryGetValue((table, key, value), out var s))
                return false;
            localized = s;
            return true;
        }

        public void SetLocalizedString(StringTableType table, string key, string value, string localized) => strings[(table, key, value)] = localized;

        public void Save() => new XElement("StringTables", strings.Select(p => new XElement("String", new XAttribute("Table", p.Key.Item1),
            new XAttribute("Key", p.Key.Item2 ?? ""), p.Key.Item3 == null ? null : new XAttribute("Value", p.Key.Item3), new XAttribute("Text", p.Value ?? "")))).Save(FileName);
    }
}
