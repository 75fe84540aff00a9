using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.ProcessPower.DataObjects;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// One value of a pick list. Once the list belongs to a project, the Description setter
    /// writes the value row; SetDescriptionLocal changes only this object.
    /// </summary>
    public class PnPPicklistItem
    {
        private string m_description;
        internal PnPPicklist m_list;

        public PnPPicklistItem(string value, string description)
        {
            Value = value;
            m_description = description;
            RowId = -1;
        }

        public string Value { get; private set; }
        public int RowId { get; set; }

        public string Description
        {
            get { return m_description; }
            set
            {
                m_description = value;
                m_list?.Owner?.UpdatePicklistRow(Project.PICKLISTVALUESTABLE, RowId, Project.PICKLISTVALUEDESCRIPTIONCOLUMN, value);
            }
        }

        public void SetDescriptionLocal(string desc)
        {
            m_description = desc;
        }
    }

    public class PnPSymbolPicklistItem : PnPPicklistItem
    {
        private string m_symbolName;

        public PnPSymbolPicklistItem(string value, string symbolName) : base(value, string.Empty)
        {
            m_symbolName = symbolName;
        }

        /// <summary>
        /// The symbol (graphical style) the value selects: the case of the list's class rule.
        /// </summary>
        public string SymbolName
        {
            get { return m_symbolName; }
            set
            {
                m_symbolName = value;
                (m_list as PnPSymbolPicklist)?.StoreCase(this, true);
            }
        }
    }

    /// <summary>
    /// A pick list: a PnPPicklists row and its PnPPicklistValues rows. While the list has no owner
    /// project (not yet added to a project's collection) every change stays in memory.
    /// </summary>
    public abstract class PnPPicklist : IEnumerable<PnPPicklistItem>
    {
        private readonly List<PnPPicklistItem> m_items = new List<PnPPicklistItem>();
        private string m_displayName;
        private bool m_isReadOnly;
        private bool m_isShared;

        protected PnPPicklist(string type, string name, string displayName, bool isReadOnly, int rowId)
        {
            Type = type;
            Name = name;
            m_displayName = displayName;
            m_isReadOnly = isReadOnly;
            RowId = rowId;
        }

        internal Project Owner { get; set; }
        public string Type { get; private set; }
        public string Name { get; private set; }
        public int RowId { get; internal set; }

        public string DisplayName
        {
            get { return m_displayName; }
            set
            {
                m_displayName = value;
                if (Owner?.UpdatePicklistRow(Project.PICKLISTTABLE, RowId, Project.PICKLISTDISPLAYNAMECOLUMN, value) == true)
                    Owner.OwnerPlantProject?.GetStringTableReader()?.SetLocalizedString(Owner.GetStringTableTypeForPickListName(), Name, null, value);
            }
        }

        public bool IsReadOnly
        {
            get { return m_isReadOnly; }
            set
            {
                m_isReadOnly = value;
                Owner?.UpdatePicklistRow(Project.PICKLISTTABLE, RowId, Project.PICKLIST_ISREADONLY_COLUMN, value);
            }
        }

        public bool IsShared
        {
            get { return m_isShared; }
            set
            {
                m_isShared = value;
                Owner?.UpdatePicklistRow(Project.PICKLISTTABLE, RowId, Project.PICKLIST_ISSHARED_COLUMN, value);
            }
        }

        public int Count
        {
            get { return m_items.Count; }
        }

        public PnPPicklistItem this[int index]
        {
            get { return m_items[index]; }
        }

        public PnPPicklistItem this[string value]
        {
            get { return m_items.Find(x => string.Equals(x.Value, value, StringComparison.Ordinal)); }
        }

        public bool Contains(string value)
        {
            return this[value] != null;
        }

        public PnPPicklistItem Add(string value, string descriptionOrSymbol)
        {
            return Add(value, descriptionOrSymbol, false);
        }

        /// <summary>
        /// bLoading adds the item in memory only (the loader reads it from its row). Otherwise a
        /// list that belongs to a project stores the value row first and returns null when that
        /// fails.
        /// </summary>
        public PnPPicklistItem Add(string value, string descriptionOrSymbol, bool bLoading)
        {
            PnPPicklistItem item = CreateItem(value, descriptionOrSymbol);
            if (!bLoading && Owner != null)
            {
                item.RowId = Owner.AddPickListValue(Name, value, item.Description);
                if (item.RowId < 0)
                    return null;
                Stored(item, true);
            }
            item.m_list = this;
            m_items.Add(item);
            return item;
        }

        public bool Remove(string value)
        {
            return Remove(this[value]);
        }

        public bool Remove(PnPPicklistItem item)
        {
            if (item == null || !m_items.Remove(item))
                return false;
            if (Owner != null && Owner.RemovePickListValue(item.RowId))
                Stored(item, false);
            return true;
        }

        /// <summary>
        /// Called after an item's value row is added (or removed) in the owner project.
        /// </summary>
        internal virtual void Stored(PnPPicklistItem item, bool added)
        {
        }

        protected virtual PnPPicklistItem CreateItem(string value, string descriptionOrSymbol)
        {
            return new PnPPicklistItem(value, descriptionOrSymbol);
        }

        public IEnumerator<PnPPicklistItem> GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class PnPRegularPicklist : PnPPicklist
    {
        public PnPRegularPicklist(string name, string displayName, bool isReadOnly, int rowId)
            : base(Project.PicklistRegular, name, displayName, isReadOnly, rowId)
        {
        }
    }

    /// <summary>
    /// A SymbolSelect list: each value selects a symbol (graphical style) through the class rule
    /// named like the list, which switches on the list's column.
    /// </summary>
    public class PnPSymbolPicklist : PnPPicklist
    {
        public PnPSymbolPicklist(string classname, string columnName, string defaultSymbol)
            : base(Project.PicklistSymbol, SymbolPicklists.PnPSymbolPicklistHelper.GetPicklistName(classname, columnName), string.Empty, false, -1)
        {
            ClassName = classname;
            ColumnName = columnName;
            DefaultSymbol = defaultSymbol;
        }

        internal PnPSymbolPicklist(string name, string displayName, bool isReadOnly, int rowId)
            : base(Project.PicklistSymbol, name, displayName, isReadOnly, rowId)
        {
        }

        public string ClassName { get; private set; }
        public string ColumnName { get; private set; }
        public string DefaultSymbol { get; private set; }

        protected override PnPPicklistItem CreateItem(string value, string symbolName)
        {
            return new PnPSymbolPicklistItem(value, symbolName);
        }

        internal override void Stored(PnPPicklistItem item, bool added)
        {
            StoreCase(item as PnPSymbolPicklistItem, added);
        }

        /// <summary>
        /// Writes (or drops) the case of the item's value in the list's class rule.
        /// </summary>
        internal void StoreCase(PnPSymbolPicklistItem item, bool keep)
        {
            PnPSwitch swtch = ((Owner?.Rules?[Name]) as PnPClassRule)?.Operator as PnPSwitch;
            if (swtch == null || item == null)
                return;
            swtch.RemoveCase(item.Value);
            if (keep && !string.IsNullOrEmpty(item.SymbolName))
                swtch.AddCase(item.Value, new PnPAssignment(new PnPObjectProperty(PnPObjectProperty.Styles, PnPObjectProperty.GraphicalStyle), new PnPLiteral(item.SymbolName)));
        }
    }

    /// <summary>
    /// A project's pick lists by name. Add and Remove store through the owning project.
    /// </summary>
    public class PnPPicklistCollection : IEnumerable<PnPPicklist>
    {
        private readonly Project m_project;
        private readonly List<PnPPicklist> m_lists = new List<PnPPicklist>();

        public PnPPicklistCollection(Project project)
        {
            m_project = project;
        }

        public int Count
        {
            get { return m_lists.Count; }
        }

        public PnPPicklist this[string name]
        {
            get { return m_lists.Find(x => string.Equals(x.Name, name, StringComparison.Ordinal)); }
        }

        public bool Contains(string name)
        {
            return this[name] != null;
        }

        /// <summary>
        /// bLoading adds a list already read from the database. Otherwise the list is stored
        /// first (a symbol list with its class rule) and left out when that fails.
        /// </summary>
        public void Add(PnPPicklist pl, bool bLoading)
        {
            if (pl == null || Contains(pl.Name))
                return;
            if (!bLoading)
            {
                PnPSymbolPicklist symbolList = pl as PnPSymbolPicklist;
                pl.RowId = symbolList != null && symbolList.ClassName != null
                    ? m_project.AddSymbolSelectPicklist(symbolList.ClassName, symbolList.ColumnName, symbolList.DefaultSymbol, pl.IsReadOnly)
                    : m_project.AddPicklist(pl.Name, pl.DisplayName, pl.Type, pl.IsReadOnly, pl.IsShared);
                if (pl.RowId < 0)
                    return;
            }
            pl.Owner = m_project;
            m_lists.Add(pl);
        }

        public void Add(PnPPicklist pl)
        {
            Add(pl, false);
        }

        /// <summary>
        /// Creates and stores a new regular list; null when the name exists or storing fails.
        /// </summary>
        public PnPPicklist Add(string name, string displayName, bool isShared)
        {
            int rowId = m_project.AddPicklist(name, displayName, Project.PicklistRegular, false, isShared);
            if (rowId < 0)
                return null;
            PnPPicklist pl = new PnPRegularPicklist(name, displayName, false, rowId);
            pl.IsShared = isShared;
            pl.Owner = m_project;
            m_lists.Add(pl);
            return pl;
        }

        public bool Remove(string name)
        {
            PnPPicklist pl = this[name];
            if (pl == null || !m_project.RemovePickList(name))
                return false;
            m_lists.Remove(pl);
            return true;
        }

        public IEnumerator<PnPPicklist> GetEnumerator()
        {
            return m_lists.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Builds the in-memory list of one PicklistType.
    /// </summary>
    public class PicklistProvider
    {
        private readonly Func<string, string, bool, int, PnPPicklist> m_create;

        public PicklistProvider(Func<string, string, bool, int, PnPPicklist> create)
        {
            m_create = create;
        }

        public PnPPicklist CreateInstance(string type, string name, string displayName, bool isReadOnly, int rowId)
        {
            return m_create(name, displayName, isReadOnly, rowId);
        }
    }

    public class PnPPicklistProvidersManager
    {
        private readonly Dictionary<string, PicklistProvider> m_providers = new Dictionary<string, PicklistProvider>()
        {
            { Project.PicklistRegular, new PicklistProvider((n, d, r, id) => new PnPRegularPicklist(n, d, r, id)) },
            { Project.PicklistSymbol, new PicklistProvider((n, d, r, id) => new PnPSymbolPicklist(n, d, r, id)) }
        };

        public PicklistProvider Find(string type)
        {
            PicklistProvider provider;
            return type != null && m_providers.TryGetValue(type, out provider) ? provider : null;
        }
    }
}

namespace Autodesk.ProcessPower.ProjectManager.SymbolPicklists
{
    public static class PnPSymbolPicklistHelper
    {
        /// <summary>
        /// Name of the SymbolSelect list of a class column; its class rule has the same name.
        /// </summary>
        public static string GetPicklistName(string className, string columnName)
        {
            return string.Format("{0}_{1}", className, columnName);
        }
    }
}
