using System.Collections.Generic;
using GeometryGym.Ifc;

namespace IfcCustomProps
{
    internal enum ExportedPropertyMode { Grouped, Tabbed }

    internal class PropData
    {
        internal string ModifiedProperty = "";
    }

    /// <summary>
    /// A property-set template: the set Name, the tag it applies to (OriginalName, or "ALL") and
    /// the properties it takes.
    /// </summary>
    internal class CustomizedProps
    {
        internal string Name = "", OriginalName = "";
        internal List<PropData> _PropData = new List<PropData>();
        internal List<IfcPropertySet> groupProps = new List<IfcPropertySet>();
    }
}
