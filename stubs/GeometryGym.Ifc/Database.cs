// Stand-in for the GeometryGym IFC library (GeometryGym.Ifc), which NuGet does not serve: the database,
// the entity base and the ISO-10303-21 writer. Only what IFCoutCommon calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;

namespace GeometryGym.Ifc
{
    public enum ReleaseVersion { IFC2x3, IFC4X3 }

    public class FactoryIfc
    {
        public string ApplicationVersion { get; set; } = "";
        public string ApplicationFullName { get; set; } = "";
        public IfcOrganization Organization { get; set; }
    }

    /// <summary>
    /// Holds every entity made with it, numbered in order of creation.
    /// </summary>
    public class DatabaseIfc
    {
        readonly List<BaseClassIfc> _entities = new List<BaseClassIfc>();
        readonly ReleaseVersion _release;
        IfcAxis2Placement3D _world;
        BaseClassIfc _model, _body;

        public DatabaseIfc(bool generate, ReleaseVersion release) { _release = release; }

        public double Tolerance { get; set; } = 1e-5;
        public FactoryIfc Factory { get; } = new FactoryIfc();

        internal int Add(BaseClassIfc e) { _entities.Add(e); return _entities.Count; }

        internal IfcAxis2Placement3D World => _world ?? (_world = new IfcAxis2Placement3D(new IfcCartesianPoint(this, 0, 0, 0)));
        internal BaseClassIfc Model => _model ?? (_model = new StepEntity(this, "IFCGEOMETRICREPRESENTATIONCONTEXT", null, "Model", 3, Tolerance, World, null));
        internal BaseClassIfc Body => _body ?? (_body = new StepEntity(this, "IFCGEOMETRICREPRESENTATIONSUBCONTEXT",
            "Body", "Model", Raw.Star, Raw.Star, Raw.Star, Raw.Star, Model, null, new Raw(".MODEL_VIEW."), null));

        /// <summary>
        /// Writes the model as ISO-10303-21 text. False when the file cannot be written.
        /// </summary>
        public bool WriteFile(string path)
        {
            string app = (Factory.ApplicationFullName + " " + Factory.ApplicationVersion).Trim();
            var lines = new List<string> { "ISO-10303-21;", "HEADER;", "FILE_DESCRIPTION(('ViewDefinition [ReferenceView]'),'2;1');",
                "FILE_NAME" + Format(new object[] { Path.GetFileName(path), DateTime.Now.ToString("s"), new[] { "" },
                    new[] { Factory.Organization?.Name ?? "" }, app, app, "" }) + ";",
                "FILE_SCHEMA((" + Format(_release == ReleaseVersion.IFC2x3 ? "IFC2X3" : "IFC4X3_ADD2") + "));", "ENDSEC;", "DATA;" };
            foreach (BaseClassIfc e in _entities)
            {
                var a = new List<object>();
                e.Args(a);
                lines.Add("#" + e.StepId + "=" + e.StepName + Format(a) + ";");
            }
            lines.AddRange(new[] { "ENDSEC;", "END-ISO-10303-21;" });
            try
            {
                File.WriteAllLines(path, lines);
                return true;
            }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
        }

        internal static string Format(object o)
        {
            switch (o)
            {
                case null: return "$";
                case BaseClassIfc e: return "#" + e.StepId;
                case string s:
                    return "'" + string.Concat(s.Select(c => c == '\'' ? "''" : c == '\\' ? "\\\\"
                        : c < 32 || c > 126 ? "\\X2\\" + ((int)c).ToString("X4") + "\\X0\\" : c.ToString())) + "'";
                case bool b: return b ? ".T." : ".F.";
                case Enum en: return "." + en + ".";
                case Raw r: return r.Text;
                case IfcSimpleValue v: return v.GetType().Name.ToUpperInvariant() + "(" + Format(v.Value) + ")";
                case double d:
                    string t = d.ToString("R", CultureInfo.InvariantCulture);
                    int exp = t.IndexOf('E');
                    return t.Contains(".") ? t : exp < 0 ? t + "." : t.Insert(exp, ".");
                case IEnumerable l: return "(" + string.Join(",", l.Cast<object>().Select(Format)) + ")";
                default: return Convert.ToString(o, CultureInfo.InvariantCulture);
            }
        }
    }

    /// <summary>
    /// Text written as it is, such as "*" or an enumeration value.
    /// </summary>
    internal class Raw
    {
        internal static readonly Raw Star = new Raw("*");
        internal readonly string Text;
        internal Raw(string text) { Text = text; }
    }

    /// <summary>
    /// An entity registers with its database on creation. Attr holds the attributes of entities that
    /// write their constructor arguments as given; the others add theirs in Args.
    /// </summary>
    public abstract class BaseClassIfc
    {
        internal readonly int StepId;
        internal object[] Attr = new object[0];

        protected BaseClassIfc(DatabaseIfc db)
        {
            Database = db;
            StepId = db.Add(this);
        }

        public DatabaseIfc Database { get; }
        internal virtual string StepName => GetType().Name.ToUpperInvariant();
        internal virtual void Args(List<object> a) { a.AddRange(Attr); }
    }

    /// <summary>
    /// An entity the callers never name (units, contexts, aggregation).
    /// </summary>
    internal class StepEntity : BaseClassIfc
    {
        readonly string _name;
        internal StepEntity(DatabaseIfc db, string name, params object[] args) : base(db) { _name = name; Attr = args; }
        internal override string StepName => _name;
    }

    /// <summary>
    /// A set: adding an item already in it does nothing.
    /// </summary>
    public class SET<T> : Collection<T>
    {
        protected override void InsertItem(int index, T item)
        {
            if (!Contains(item))
                base.InsertItem(index, item);
        }
    }

    public abstract class IfcSimpleValue
    {
        internal readonly object Value;
        protected IfcSimpleValue(object value) { Value = value; }
    }

    public interface IfcValue { }
    public interface IfcSizeSelect { }
    public class IfcLabel : IfcSimpleValue, IfcValue { public IfcLabel(string value) : base(value) { } }
    public class IfcLengthMeasure : IfcSimpleValue, IfcValue, IfcSizeSelect { public IfcLengthMeasure(double value) : base(value) { } }
    public class IfcPositiveLengthMeasure : IfcSimpleValue, IfcValue, IfcSizeSelect { public IfcPositiveLengthMeasure(double value) : base(value) { } }
}
