/*
 * Represents merge conflicts between project data as a tree of nodes that can be rendered for
 * display, selected along with their descendants, and pruned once fixed. Conflict holds the type,
 * category, selection and an optional keyed child dictionary. TableConflict, ColumnConflict and
 * AttributeConflict add typed child lists and override Fixed, ToDisplay, SelectWithChildren and
 * RemoveFixedConflicts; each override runs the base logic first and then walks its own lists.
 * ToDisplay builds localized text from format resources chosen by Type and Category, and passes
 * the same filters down to the children. ObjectConflict and PickListConflict carry raw source and
 * target values and can copy themselves into new instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataObjects.Synchronization;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// Base node of the conflict tree. Its methods recurse only through ChildConflicts, and
    /// subclasses extend that recursion to their own lists.
    /// </summary>
    public class Conflict {
        #region Properties

        public ConflictType Type { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Internal code can assign this field directly, which skips the Fatal guard in the
        /// Selected setter.
        /// </summary>
        internal bool _selected = false;
        public bool Selected {
            get { return _selected; }
            // A Fatal conflict keeps its current selection, false unless set through the field, so
            // user selection can never turn it on.
            set { if (Type != ConflictType.Fatal) _selected = value; }
        }
        /// <summary>
        /// The base class stores Fixed as a plain flag. Attribute, column and table conflicts
        /// compute it from their resolution state and their children instead.
        /// </summary>
        public virtual bool Fixed { get; set; }
        public PnPSyncMetadataConflict BaseConflict { get; set; }
        /// <summary>
        /// May be null. Every method here checks for null before walking it, except
        /// PickListConflict.Clone.
        /// </summary>
        public Dictionary<string, Conflict> ChildConflicts { get; set; }
        public ConflictCategory Category { get; set; }
        public FatalError Error { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// bSelected hides unselected nodes and bNotFixed hides fixed nodes. Null means the node is
        /// filtered out or has no displayable type, and the caller then drops it from its parent's
        /// children.
        /// </summary>
        public virtual ConflictDisplay ToDisplay(bool bChildren, bool bSelected, bool bNotFixed) {
            if (bSelected && !Selected) return null;
            if (bNotFixed && Fixed) return null;

            ConflictDisplay cdisp = null;
            string desc = "", subdesc = "";

            switch (Type) {
                case ConflictType.Add:
                    desc = LocalResources.IDS_PROJECT_MERGE_ADD;
                    break;
                case ConflictType.Modify:
                case ConflictType.NoChange:
                    desc = LocalResources.IDS_PROJECT_MERGE_UPDATE;
                    break;
                case ConflictType.Remove:
                    desc = LocalResources.IDS_PROJECT_MERGE_REMOVE;
                    break;
                // Fatal nodes show only the error message and no children, or nothing at all when
                // Error is null.
                case ConflictType.Fatal:
                    if (Error != null)
                        return new ConflictDisplay() { Value = Error.Message };
                    else return null;
                default:
                    return null;
            }

            // Picks the noun inserted into the type's format string. Categories not listed here,
            // such as ColorSetting, leave subdesc empty.
            switch (Category) {
                case ConflictCategory.Table:
                    // Table-category nodes are labelled by their runtime class. Column and
                    // attribute nodes get their own nouns, and anything else is called a class.
                    if (this is ColumnConflict)
                        subdesc = LocalResources.IDS_PROJECT_MERGE_COLUMN;
                    else if (this is AttributeConflict)
                        subdesc = LocalResources.IDS_PROJECT_MERGE_ATTRIBUTE;
                    else
                        subdesc = LocalResources.IDS_PROJECT_MERGE_CLASS;
                    break;
                case ConflictCategory.Picklist:
                    subdesc = LocalResources.IDS_PROJECT_MERGE_PICKLIST;
                    break;
                case ConflictCategory.PicklistItem:
                    subdesc = LocalResources.IDS_PROJECT_MERGE_PICKLIST_ITEM;
                    break;
                case ConflictCategory.Autogen:
                    subdesc = LocalResources.IDS_PROJECT_MERGE_AUTOGEN;
                    break;
                case ConflictCategory.FileFormat:
                    subdesc = LocalResources.IDS_PROJECT_MERGE_FILEFORMAT;
                    break;
                case ConflictCategory.ProjectCategory:
                    subdesc = LocalResources.IDS_PROJECT_MERGE_PROJECTCATEGORY;
                    break;
                case ConflictCategory.DrawingCategory:
                    subdesc = LocalResources.IDS_PROJECT_MERGE_DRAWINGCATEGORY;
                    break;
                case ConflictCategory.ProjectVariable:
                    subdesc = LocalResources.IDS_PROJECT_MERGE_PROJECTVARIABLE;
                    break;
                case ConflictCategory.TagFormat:
                    subdesc = LocalResources.IDS_PROJECT_MERGE_TAGFORMAT;
                    break;
                case ConflictCategory.GraphicalStyle:
                    subdesc = LocalResources.IDS_PROJECT_MERGE_GRAPHICALSTYLE;
                    break;
                case ConflictCategory.AnnotationStyle:
                    subdesc = LocalResources.IDS_PROJECT_MERGE_ANNOTATIONSTYLE;
                    break;
                case ConflictCategory.Block:
                    subdesc = LocalResources.IDS_PROJECT_MERGE_BLOCK;
                    break;
                case ConflictCategory.Connector:
                    subdesc = LocalResources.IDS_PROJECT_MERGE_CONNECTOR;
                    break;
                case ConflictCategory.PainterStyle:
                    subdesc = LocalResources.IDS_PROJECT_MERGE_PAINTERSTYLE;
                    break;
                case ConflictCategory.ColorStyle3D:
                    subdesc = LocalResources.IDS_PROJECT_MERGE_COLORSTYLE;
                    break;
                case ConflictCategory.Report:
                    subdesc = LocalResources.IDS_PROJECT_MERGE_REPORT;
                    break;
                case ConflictCategory.ImportExport:
                    subdesc = LocalResources.IDS_PROJECT_MERGE_IMPORTEXPORT;
                    break;
                case ConflictCategory.Equipment:
                    subdesc = LocalResources.IDS_PROJECT_MERGE_EQUIPMENT;
                    break;
                case ConflictCategory.AcqRule:
                    subdesc = LocalResources.IDS_PROJECT_MERGE_ACQRULE;
                    break;
                case ConflictCategory.AcqTrigger:
                    subdesc = LocalResources.IDS_PROJECT_MERGE_ACQTRIGGER;
                    break;
                case ConflictCategory.Spec:
                    subdesc = LocalResources.IDS_PROJECT_MERGE_SPEC;
                    break;
                case ConflictCategory.GeneralSetting:
                    subdesc = LocalResources.IDS_PROJECT_MERGE_SETTING;
                    break;
                case ConflictCategory.Color:
                    subdesc = LocalResources.IDS_PROJECT_MERGE_COLOR;
                    break;
                case ConflictCategory.DataView:
                case ConflictCategory.DataViewProperty:
                    subdesc = LocalResources.IDS_PROJECT_MERGE_DATAVIEW;
                    break;
                case ConflictCategory.DataViewLevel:
                    subdesc = LocalResources.IDS_PROJECT_MERGE_DATAVIEW_LEVEL;
                    break;
            }

            // The type's resource is used as a format string, with subdesc as argument 0 and Name
            // as argument 1.
            cdisp = new ConflictDisplay() { Value = string.Format(desc, subdesc, Name) };

            // Only the categories below expand children. All other categories return a node
            // without children, even when bChildren is true.
            if (bChildren) {
                switch (Category) {
                    // Picklist nodes skip their direct children and list the grandchildren, so
                    // each item conflict reached through more than one child appears once.
                    case ConflictCategory.Picklist:
                        // look for grand child conflicts
                        if (ChildConflicts != null) {
                            // HashSet uses reference equality here, since Conflict has no
                            // Equals override, so only the same instance counts as a duplicate.
                            HashSet<Conflict> cset = new HashSet<Conflict>();

                            foreach (Conflict con in ChildConflicts.Values) {
                                if (con.ChildConflicts != null) {
                                    foreach (Conflict con2 in con.ChildConflicts.Values) {
                                        if (!cset.Contains(con2))
                                            cset.Add(con2);
                                    }
                                }
                            }
                            // Grandchildren are displayed with bChildren forced to true, and the
                            // current filters are passed down.
                            foreach (Conflict con in cset) {
                                ConflictDisplay cd = con.ToDisplay(true, bSelected, bNotFixed);
                                if (cd != null)
                                    cdisp.Children.Add(cd);
                            }
                        }
                        break;
                    // For these categories the direct children are listed in the dictionary's
                    // enumeration order.
                    case ConflictCategory.DataView:
                    case ConflictCategory.PicklistItem:
                    case ConflictCategory.FileFormat:
                    case ConflictCategory.TagFormat:
                    case ConflictCategory.GraphicalStyle:
                    case ConflictCategory.AnnotationStyle:
                    case ConflictCategory.Connector:
                        if (ChildConflicts != null) {
                            foreach (KeyValuePair<string, Conflict> o in ChildConflicts) {
                                ConflictDisplay cd = o.Value.ToDisplay(true, bSelected, bNotFixed);
                                if (cd != null)
                                    cdisp.Children.Add(cd);
                            }
                        }
                        break;
                }
            }

            return cdisp;
        }

        /// <summary>
        /// Selects this node and every descendant in ChildConflicts. A Fatal node stays unselected
        /// because of the setter guard, but its children are still visited.
        /// </summary>
        public virtual void SelectWithChildren() {
            Selected = true;
            if (ChildConflicts != null) {
                foreach (Conflict conflict in ChildConflicts.Values) {
                    conflict.SelectWithChildren();
                }
            }
        }

        /// <summary>
        /// Returns true when ChildConflicts is null or when no kept selected child still has
        /// unfixed descendants. The dictionary is replaced by a new one, not edited in place.
        /// </summary>
        public virtual bool RemoveFixedConflicts() {
            bool bAllChildFixed = true;
            if (ChildConflicts != null)
                ChildConflicts = RemoveFixedConflicts(ChildConflicts, ref bAllChildFixed);

            return bAllChildFixed;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Copies every unfixed entry, with its key, into a new dictionary and drops fixed ones.
        /// Example: A is fixed, B is selected with an unfixed grandchild, and C is unselected. The
        /// result holds B and C, the flag becomes false, and C is set unselected again.
        /// </summary>
        internal static Dictionary<string, T> RemoveFixedConflicts<T>(Dictionary<string, T> conflicts, ref bool bAllChildrenFixed) where T : Conflict {
            Dictionary<string, T> mdis = new Dictionary<string, T>();

            foreach (KeyValuePair<string, T> pair in conflicts) {
                if (!pair.Value.Fixed) {
                    // Short-circuit evaluation means only selected children are pruned
                    // recursively; the subtrees of unselected children are left as they are. A
                    // selected child whose own pruning reports all fixed is deselected.
                    if (pair.Value.Selected && !pair.Value.RemoveFixedConflicts())
                        bAllChildrenFixed = false;
                    else
                        pair.Value.Selected = false;

                    // Unfixed entries are kept even when unselected, so the result can still hold
                    // conflicts that the user has not chosen.
                    mdis.Add(pair.Key, pair.Value);
                }
            }
            return mdis;
        }

        /// <summary>
        /// List version of the same pruning, used for the typed child lists of the subclasses.
        /// Order is preserved.
        /// </summary>
        internal static List<T> RemoveFixedConflicts<T>(List<T> conflicts, ref bool bAllChildrenFixed) where T : Conflict {
            List<T> mdis = new List<T>();

            foreach (T conflict in conflicts) {
                if (!conflict.Fixed) {
                    if (conflict.Selected && !conflict.RemoveFixedConflicts())
                        bAllChildrenFixed = false;
                    else
                        conflict.Selected = false;

                    mdis.Add(conflict);
                }
            }
            return mdis;
        }

        #endregion
    }

    /// <summary>
    /// Picklist conflict that also carries a conflict for the list's settings and the merged set of
    /// target items.
    /// </summary>
    public class PickListConflict : ObjectConflict {
        #region Properties

        public ObjectConflict ListSettingConflict { get; set; }
        public SortedList<string, PnPPicklistItem> MergedTargetItems { get; set; }

        #endregion

        #region Public Methods

        public PickListConflict Clone(object newTarget = null) {
            Dictionary<string, Conflict> children = new Dictionary<string, Conflict>();
            
            // Children are copied only unless the list-setting conflict is selected and its source
            // value is the boolean false; in that case the clone has no children. When children
            // are copied, ChildConflicts must be non-null and every child must be an
            // ObjectConflict, or the cast throws.
            if (!(ListSettingConflict != null && ListSettingConflict.Selected && ListSettingConflict.SourceObject is bool && ((bool)ListSettingConflict.SourceObject) == false)) {
                foreach (KeyValuePair<string, Conflict> item in ChildConflicts)
                {
                    children.Add(item.Key, ((ObjectConflict)item.Value).Clone());
                }
            }

            // A null newTarget makes the copy an Add, and any other value makes it a Modify.
            // MergedTargetItems is shared with this instance, not copied. Type is assigned before
            // Selected, so the Fatal guard checks the new type.
            return new PickListConflict() {
                Name = Name,
                SourceObject = SourceObject,
                TargetObject = newTarget,
                Type = newTarget == null ? ConflictType.Add : ConflictType.Modify,
                ChildConflicts = children,
                ListSettingConflict = ListSettingConflict == null ? null : ListSettingConflict.Clone(),
                MergedTargetItems = MergedTargetItems,
                Category = ConflictCategory.Picklist,
                Selected = Selected
            };
        }

        #endregion
    }

    /// <summary>
    /// Attribute-level conflict, holding old and new values plus the tag, graphical style,
    /// annotation style and picklist conflicts that depend on it.
    /// </summary>
    public class AttributeConflict : Conflict {
        #region Properties

        public override bool Fixed { get {
            // With no BaseConflict, the node counts as resolved unless it is Fatal; otherwise it
            // follows BaseConflict.Resolved. It is fixed only if all four child lists are fixed
            // too, and an empty list counts as fixed.
            if (BaseConflict == null ? Type != ConflictType.Fatal : BaseConflict.Resolved) {
                if (TagConflicts.All(x => x.Fixed) && GraphStyleConflicts.All(x => x.Fixed) && AnnoStyleConflicts.All(x => x.Fixed) && PicklistConflicts.All(x => x.Fixed))
                    return true;
            }
            return false;
        } }

        /// <summary>
        /// Start as empty strings rather than null so that the format calls in ToDisplay never
        /// receive null values.
        /// </summary>
        public string OldValue { get; set; } = string.Empty;
        public string NewValue { get; set; } = string.Empty;
        public bool IsExpression { get; set; }
        public List<Conflict> TagConflicts { get; set; } = new List<Conflict>();
        public List<Conflict> GraphStyleConflicts { get; set; } = new List<Conflict>();
        public List<Conflict> AnnoStyleConflicts { get; set; } = new List<Conflict>();
        public List<Conflict> PicklistConflicts { get; set; } = new List<Conflict>();

        #endregion

        #region Public Methods

        /// <summary>
        /// Unlike the base class, this never expands ChildConflicts and shows only the four typed
        /// lists.
        /// </summary>
        public override ConflictDisplay ToDisplay(bool bChildren, bool bSelected, bool bNotFixed) {
            if (bSelected && !Selected) return null;
            if (bNotFixed && Fixed) return null;

            string desc = Name;
            // Without a BaseConflict the label is just Name, whatever the Type is. With one,
            // NoChange and Fatal return null.
            if (BaseConflict != null) {
                switch (Type) {
                    case ConflictType.Add:
                        desc = string.Format(LocalResources.IDS_PROJECT_MERGE_ADD_ATTRIBUTE, LocalResources.IDS_PROJECT_MERGE_ATTRIBUTE, Name, NewValue);
                        break;
                    case ConflictType.Modify:
                        // Expression attributes use the column update format, with only the old
                        // and new values.
                        if (IsExpression)
                            desc = string.Format(LocalResources.IDS_PROJECT_MERGE_UPDATE_COLUMN, OldValue, NewValue);
                        else
                            desc = string.Format(LocalResources.IDS_PROJECT_MERGE_UPDATE_ATTRIBUTE, LocalResources.IDS_PROJECT_MERGE_ATTRIBUTE, Name, OldValue, NewValue);
                        break;
                    case ConflictType.Remove:
                        desc = string.Format(LocalResources.IDS_PROJECT_MERGE_REMOVE, LocalResources.IDS_PROJECT_MERGE_ATTRIBUTE, Name);
                        break;
                    default:
                        return null;
                }
            }
            ConflictDisplay ret = new ConflictDisplay() { Value = desc };

            // Children are appended in a fixed order: tag, graphical style, annotation style, then
            // picklist conflicts.
            if (bChildren) {
                TagConflicts.ForEach(x => { ConflictDisplay cd = x.ToDisplay(true, bSelected, bNotFixed); if (cd != null) ret.Children.Add(cd); });
                GraphStyleConflicts.ForEach(x => { ConflictDisplay cd = x.ToDisplay(true, bSelected, bNotFixed); if (cd != null) ret.Children.Add(cd); });
                AnnoStyleConflicts.ForEach(x => { ConflictDisplay cd = x.ToDisplay(true, bSelected, bNotFixed); if (cd != null) ret.Children.Add(cd); });
                PicklistConflicts.ForEach(x => { ConflictDisplay cd = x.ToDisplay(true, bSelected, bNotFixed); if (cd != null) ret.Children.Add(cd); });
            }
            return ret;
        }

        /// <summary>
        /// Selects the base node and its ChildConflicts first, then every node in the four typed
        /// lists.
        /// </summary>
        public override void SelectWithChildren() {
            base.SelectWithChildren();

            TagConflicts.ForEach(x => { x.SelectWithChildren(); });
            GraphStyleConflicts.ForEach(x => { x.SelectWithChildren(); });
            AnnoStyleConflicts.ForEach(x => { x.SelectWithChildren(); });
            PicklistConflicts.ForEach(x => { x.SelectWithChildren(); });
        }

        /// <summary>
        /// The flag starts from the ChildConflicts result and is cleared by any typed list that
        /// still holds a selected, unfinished conflict.
        /// </summary>
        public override bool RemoveFixedConflicts() {
            bool bAllChildFixed = base.RemoveFixedConflicts();
            
            TagConflicts = RemoveFixedConflicts(TagConflicts, ref bAllChildFixed);
            GraphStyleConflicts = RemoveFixedConflicts(GraphStyleConflicts, ref bAllChildFixed);
            AnnoStyleConflicts = RemoveFixedConflicts(AnnoStyleConflicts, ref bAllChildFixed);
            PicklistConflicts = RemoveFixedConflicts(PicklistConflicts, ref bAllChildFixed);

            return bAllChildFixed;
        }

        #endregion
    }

    /// <summary>
    /// Column-level conflict whose fixed state also depends on its attribute and acquisition
    /// conflicts.
    /// </summary>
    public class ColumnConflict : Conflict {
        #region Properties

        public override bool Fixed { get {
            // Same rule as AttributeConflict: a Fatal node with no BaseConflict is never fixed,
            // and all children must be fixed.
            if (BaseConflict == null ? Type != ConflictType.Fatal : BaseConflict.Resolved) {
                if (AttributeConflicts.All(x => x.Fixed) && AcqConflicts.All(x => x.Fixed))
                    return true;
            }
            return false;
        } }
        public List<AttributeConflict> AttributeConflicts { get; set; } = new List<AttributeConflict>();
        public List<Conflict> AcqConflicts { get; set; } = new List<Conflict>();

        #endregion

        #region Public Methods

        /// <summary>
        /// Calls the base with bChildren false so that ChildConflicts are not listed. Children are
        /// added only when the column itself passes the filters.
        /// </summary>
        public override ConflictDisplay ToDisplay(bool bChildren, bool bSelected, bool bNotFixed) {
            ConflictDisplay ret = base.ToDisplay(false, bSelected, bNotFixed);

            if (ret != null && bChildren) {
                AttributeConflicts.ForEach(x => { ConflictDisplay cd = x.ToDisplay(true, bSelected, bNotFixed); if (cd != null) ret.Children.Add(cd); });
                AcqConflicts.ForEach(x => { ConflictDisplay cd = x.ToDisplay(true, bSelected, bNotFixed); if (cd != null) ret.Children.Add(cd); });
            }
            return ret;
        }

        public override void SelectWithChildren() {
            base.SelectWithChildren();

            AttributeConflicts.ForEach(x => { x.SelectWithChildren(); });
            AcqConflicts.ForEach(x => { x.SelectWithChildren(); });
        }

        /// <summary>
        /// Prunes ChildConflicts first through the base, then the attribute and acquisition lists,
        /// and combines the results.
        /// </summary>
        public override bool RemoveFixedConflicts() {
            bool bAllChildFixed = base.RemoveFixedConflicts();

            AttributeConflicts = RemoveFixedConflicts(AttributeConflicts, ref bAllChildFixed);
            AcqConflicts = RemoveFixedConflicts(AcqConflicts, ref bAllChildFixed);

            return bAllChildFixed;
        }

        #endregion
    }

    /// <summary>
    /// Table-level conflict with its own attributes, columns keyed by name, and acquisition
    /// conflicts.
    /// </summary>
    public class TableConflict : Conflict {
        #region Properties

        public List<AttributeConflict> AttributeConflicts { get; set; } = new List<AttributeConflict>();
        public Dictionary<string, ColumnConflict> ColumnConflicts { get; set; } = new Dictionary<string, ColumnConflict>();
        public List<Conflict> AcqConflicts { get; set; } = new List<Conflict>();
        public bool HasErrors { get; set; }

        public override bool Fixed {
            get {
                // Unlike column and attribute conflicts, a Fatal table with no BaseConflict can
                // still count as fixed once all its children are fixed.
                if (BaseConflict == null || BaseConflict.Resolved) {
                    if (AttributeConflicts.All(x => x.Fixed) && ColumnConflicts.All(x => x.Value.Fixed) && AcqConflicts.All(x => x.Fixed))
                        return true;
                }

                return false;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Children are listed as attributes first, then acquisition conflicts, then columns in the
        /// dictionary's enumeration order. They are added only if the table itself is shown.
        /// </summary>
        public override ConflictDisplay ToDisplay(bool bChildren, bool bSelected, bool bNotFixed) {
            ConflictDisplay ret = base.ToDisplay(false, bSelected, bNotFixed);

            if (ret != null && bChildren) {
                AttributeConflicts.ForEach(x => { ConflictDisplay cd = x.ToDisplay(true, bSelected, bNotFixed); if (cd != null) ret.Children.Add(cd); });
                AcqConflicts.ForEach(x => { ConflictDisplay cd = x.ToDisplay(true, bSelected, bNotFixed); if (cd != null) ret.Children.Add(cd); });

                foreach (ColumnConflict col in ColumnConflicts.Values) {
                    ConflictDisplay cd = col.ToDisplay(true, bSelected, bNotFixed); 
                    if (cd != null)
                        ret.Children.Add(cd);
                }
            }
            return ret;
        }

        public override void SelectWithChildren() {
            base.SelectWithChildren();

            AttributeConflicts.ForEach(x => { x.SelectWithChildren(); });
            AcqConflicts.ForEach(x => { x.SelectWithChildren(); });

            foreach (ColumnConflict col in ColumnConflicts.Values) {
                col.SelectWithChildren();
            }
        }

        /// <summary>
        /// Columns are pruned through the dictionary version, so the surviving columns keep their
        /// names as keys.
        /// </summary>
        public override bool RemoveFixedConflicts() {
            bool bAllChildFixed = base.RemoveFixedConflicts();

            AttributeConflicts = RemoveFixedConflicts(AttributeConflicts, ref bAllChildFixed);
            AcqConflicts = RemoveFixedConflicts(AcqConflicts, ref bAllChildFixed);
            ColumnConflicts = RemoveFixedConflicts(ColumnConflicts, ref bAllChildFixed);

            return bAllChildFixed;
        }

        #endregion
    }

    /// <summary>
    /// Conflict about a file, recording the names on the source side and on the target side.
    /// </summary>
    public class FileConflict : Conflict {
        #region Properties

        public string SourceName { get; set; }
        public string TargetName { get; set; }

        #endregion
    }

    /// <summary>
    /// Conflict over a single value. SourceObject is the incoming value and TargetObject is the
    /// existing one.
    /// </summary>
    public class ObjectConflict : Conflict {
        #region Properties

        public object SourceObject { get; set; }
        public object TargetObject { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Only the categories below get value-level text; all others are formatted by the base
        /// class and can have children there.
        /// </summary>
        public override ConflictDisplay ToDisplay(bool bChildren, bool bSelected, bool bNotFixed) {
            if (bSelected && !Selected) return null;
            if (bNotFixed && Fixed) return null;

            string prefix;
            switch (Category) {
                case ConflictCategory.ProjectVariable:
                    prefix = LocalResources.IDS_PROJECT_MERGE_PROJECTVARIABLE;
                    break;
                case ConflictCategory.GeneralSetting:
                    prefix = LocalResources.IDS_PROJECT_MERGE_SETTING;
                    break;
                // Color settings get an empty prefix, so their label starts directly with the
                // name.
                case ConflictCategory.ColorSetting:
                    prefix = "";
                    break;
                case ConflictCategory.Color:
                    prefix = LocalResources.IDS_PROJECT_MERGE_COLOR;
                    break;
                case ConflictCategory.DataViewProperty:
                    prefix = LocalResources.IDS_PROJECT_MERGE_DATAVIEW;
                    break;
                case ConflictCategory.DataViewLevel:
                    prefix = LocalResources.IDS_PROJECT_MERGE_DATAVIEW_LEVEL;
                    break;
                default:
                    return base.ToDisplay(bChildren, bSelected, bNotFixed);
            }

            // Add needs a non-null SourceObject and Modify needs both objects, because ToString is
            // called on them. The target goes in the old-value slot and the source in the
            // new-value slot, in the same order as AttributeConflict's OldValue and NewValue.
            // Other types keep the plain Name.
            string desc = Name;
            switch (Type) {
                case ConflictType.Add:
                    desc = string.Format(LocalResources.IDS_PROJECT_MERGE_ADD_ATTRIBUTE, prefix, Name, SourceObject.ToString());
                    break;
                case ConflictType.Modify:
                    desc = string.Format(LocalResources.IDS_PROJECT_MERGE_UPDATE_ATTRIBUTE, prefix, Name, TargetObject.ToString(), SourceObject.ToString());
                    break;
                case ConflictType.Remove:
                    desc = string.Format(LocalResources.IDS_PROJECT_MERGE_REMOVE, prefix, Name);
                    break;
            }

            // Value-level conflicts are always shown without children.
            return new ConflictDisplay() { Value = desc };
        }

        /// <summary>
        /// Shallow copy that always produces a plain ObjectConflict, even when called on a
        /// subclass. ChildConflicts is the same dictionary instance, and the base Fixed flag is not
        /// copied, so it starts false.
        /// </summary>
        public ObjectConflict Clone() {
            return new ObjectConflict() {
                Type = this.Type,
                Name = this.Name,
                Selected = this.Selected,
                BaseConflict = this.BaseConflict,
                ChildConflicts = this.ChildConflicts,
                Category = this.Category,
                Error = this.Error,
                SourceObject = this.SourceObject,
                TargetObject = this.TargetObject
            };
        }

        #endregion
    }
}
