using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

using Autodesk.ProcessPower.ProjectManager;
using Autodesk.ProcessPower.PnPCommonDbx;

namespace Autodesk.ProcessPower.ProjectManager
{
    public abstract partial class Project : XmlDocument
    {
        #region Project Categories

        public virtual void CompareProjectCategories(Project tempPrj, ProjectDiffs diffs)
        {
            List<ProjectCategory> sourceProjectCategories = tempPrj.GetProjectCategoryMetadata();
            List<ProjectCategory> targetProjectCategories = GetProjectCategoryMetadata();

            // look for added and modified project categories
            foreach (var sourceCat in sourceProjectCategories)
            {
                // Get the source project properties
                List<ProjectProperty> sourceProjectProperties = tempPrj.GetProjectPropertyMetadata(sourceCat.Name);

                // Get the appropriate target project category
                ProjectCategory targetCat = targetProjectCategories.FirstOrDefault(x => string.Compare(x.Name, sourceCat.Name, StringComparison.OrdinalIgnoreCase) == 0);

                // Add new category if the target doesn't have this category
                if (targetCat == null)
                {
                    Dictionary<string, Conflict> childConflicts = new Dictionary<string, Conflict>();

                    // Add conflicts for all the children of the new category to the conflict list
                    sourceProjectProperties.ForEach(x => { childConflicts[x.Name] = new ObjectConflict() { Name = x.Name, SourceObject = x, Type = ConflictType.Add }; });

                    diffs.ProjectCategoryConflicts.Add(new ObjectConflict() { Name = sourceCat.Name, SourceObject = sourceCat, Type = ConflictType.Add, ChildConflicts = childConflicts, Category = ConflictCategory.ProjectCategory });
                }
                else // the target DOES have a category that matches this name (may still have different properties)
                {
                    // Get the associated target project properties
                    var targetProjectProperties = GetProjectPropertyMetadata(targetCat.Name);

                    Dictionary<string, Conflict> childConflicts = new Dictionary<string, Conflict>();

                    // look for added and modified source project properties
                    foreach (var sourceProp in sourceProjectProperties)
                    {
                        // Find a match from the target properties
                        var targetProp = targetProjectProperties.FirstOrDefault(x => string.Compare(x.Name, sourceProp.Name, StringComparison.OrdinalIgnoreCase) == 0);

                        // Came up empty, this is obviously a new property
                        if (targetProp == null)
                        {
                            childConflicts[sourceProp.Name] = new ObjectConflict() { Name = sourceProp.Name, SourceObject = sourceProp, Type = ConflictType.Add };
                        } // found a match, need to determine if they are different
                        else if (string.Compare(sourceProp.DisplayName, targetProp.DisplayName, StringComparison.Ordinal) != 0 || string.Compare(sourceProp.Description, targetProp.Description, StringComparison.Ordinal) != 0)
                        {
                            childConflicts[sourceProp.Name] = new ObjectConflict() { Name = sourceProp.Name, SourceObject = sourceProp, TargetObject = targetProp, Type = ConflictType.Modify };
                        }
                    }

                    // Look for removed properties
                    if (!diffs.IgnoreDeleted)
                    {
                        foreach (var targetProp in targetProjectProperties)
                        {
                            var sourceProp = sourceProjectProperties.FirstOrDefault(x => string.Compare(x.Name, targetProp.Name, StringComparison.OrdinalIgnoreCase) == 0);
                            if (sourceProp == null)
                            {
                                childConflicts[targetProp.Name] = new ObjectConflict() { Name = targetProp.Name, TargetObject = targetProp, Type = ConflictType.Remove };
                            }
                        }
                    }

                    // Add the conflict object if there is anything to report
                    if (childConflicts.Count > 0 || string.Compare(sourceCat.DisplayName, targetCat.DisplayName, StringComparison.Ordinal) != 0)
                    {
                        diffs.ProjectCategoryConflicts.Add(new ObjectConflict() { Name = sourceCat.Name, SourceObject = sourceCat, TargetObject = targetCat, Type = ConflictType.Modify, ChildConflicts = childConflicts, Category = ConflictCategory.ProjectCategory });
                    }
                }
            }

            // Look for removed categories
            if (diffs.IgnoreDeleted)
                return;

            foreach (var targetCat in targetProjectCategories)
            {
                if (sourceProjectCategories.FirstOrDefault(x => string.Compare(x.Name, targetCat.Name, StringComparison.OrdinalIgnoreCase) == 0) == null)
                {
                    diffs.ProjectCategoryConflicts.Add(new ObjectConflict() { Name = targetCat.Name, TargetObject = targetCat, Type = ConflictType.Remove, Category = ConflictCategory.ProjectCategory });
                }
            }
        }

        public virtual void MergeProjectCategories(Project tempPrj, ProjectDiffs diffs)
        {
            // quit early if nothing is selected
            if (!SomethingSelected(diffs.ProjectCategoryConflicts))
                return;

            diffs.WriteToLog(LocalResources.IDS_PROJECT_MERGE_CATEGORY_PROJECTCATEGORIES, 2);

            foreach (var conflict in diffs.ProjectCategoryConflicts)
            {
                if (conflict.Fixed || !conflict.Selected)
                    continue;

                // Entries that are not object conflicts cannot carry source or target categories
                // and are passed over.
                var objectConflict = conflict as ObjectConflict;

                if (objectConflict == null)
                    continue;

                var sourceCategory = objectConflict.SourceObject as ProjectCategory;
                var targetCategory = objectConflict.TargetObject as ProjectCategory;

                diffs.WriteToLog(conflict, 3);

                switch (conflict.Type)
                {
                    case ConflictType.Add:
                        // continue here moves to the next conflict, skipping the parent's fixed
                        // check entirely.
                        if (sourceCategory == null)
                            continue;

                        // The parent counts as fixed only if the category was added and every
                        // selected child applied; any unselected child keeps it open so a later
                        // merge can pick it up.
                        bool fixedSet = true;

                        // Add the new category
                        if (AddProjectCategory(sourceCategory))
                        {
                            // Go through each property conflict
                            foreach (var propConf in conflict.ChildConflicts)
                            {
                                var subObjConflict = propConf.Value as ObjectConflict;

                                // Children already fixed are skipped, so running the merge again
                                // applies only what is still pending.
                                if (subObjConflict == null || subObjConflict.Fixed)
                                    continue;

                                if (!subObjConflict.Selected)
                                {
                                    fixedSet = false;
                                    continue;
                                }

                                using (diffs.NewLogger(subObjConflict, 4))
                                {
                                    var sourceProperty = subObjConflict.SourceObject as ProjectProperty;

                                    // A child with no source property is neither applied nor
                                    // counted as failed, so it does not hold the parent open.
                                    if (sourceProperty != null)
                                    {
                                        // Add the new property
                                        if (AddProjectProperty(sourceProperty))
                                            subObjConflict.Fixed = true;
                                        else
                                            fixedSet = false;
                                    }
                                }
                            }
                        }
                        else
                            fixedSet = false;

                        // A parent left open here is visited again on the next merge, where
                        // AddProjectCategory is called a second time for the same category.
                        if (fixedSet == true)
                            conflict.Fixed = true;
                        break;

                    case ConflictType.Modify:
                        if (sourceCategory == null || targetCategory == null)
                            continue;

                        // Update the display name if they are different
                        fixedSet = true;
                        // The category itself is rewritten only when its display name differs;
                        // property changes go through their own child conflicts.
                        if (String.Compare(sourceCategory.DisplayName, targetCategory.DisplayName, StringComparison.Ordinal) != 0)
                        {
                            // update the name for users
                            if (!UpdateProjectCategory(sourceCategory))
                                fixedSet = false;
                        }

                        foreach (var propConf in conflict.ChildConflicts)
                        {
                            var subObjConflict = propConf.Value as ObjectConflict;

                            if (subObjConflict == null || subObjConflict.Fixed)
                                continue;

                            if (!subObjConflict.Selected)
                            {
                                fixedSet = false;
                                continue;
                            }

                            var sourceProperty = subObjConflict.SourceObject as ProjectProperty;
                            var targetProperty = subObjConflict.TargetObject as ProjectProperty;

                            using (diffs.NewLogger(subObjConflict, 4))
                            {
                                switch (subObjConflict.Type)
                                {
                                    case ConflictType.Add:
                                        // Add the new property
                                        if (sourceProperty != null && AddProjectProperty(sourceProperty))
                                            subObjConflict.Fixed = true;
                                        else
                                            fixedSet = false;
                                        break;

                                    case ConflictType.Modify:
                                        if (sourceProperty != null && targetProperty != null && UpdateProjectProperty(sourceProperty))
                                            subObjConflict.Fixed = true;
                                        else
                                            fixedSet = false;
                                        break;

                                    case ConflictType.Remove:
                                        // Remove the property
                                        if (targetProperty != null && RemoveProjectProperty(targetProperty))
                                            subObjConflict.Fixed = true;
                                        else
                                            fixedSet = false;
                                        break;
                                }
                            }
                        }

                        if (fixedSet == true)
                            conflict.Fixed = true;
                        break;

                    // Removing a category ignores its child conflicts; a removed category carries
                    // none.
                    case ConflictType.Remove:
                        if (targetCategory != null)
                        {
                            // Remove the category
                            if (RemoveProjectCategory(targetCategory))
                                conflict.Fixed = true;
                        }
                        break;
                }
            }
        }

        #endregion

        #region Drawing Categories

        public virtual void CompareDrawingCategories(Project tempPrj, ProjectDiffs diffs)
        {
            List<DrawingCategory> sourceDrawingCategories = tempPrj.GetDrawingCategoryMetadata();
            List<DrawingCategory> targetDrawingCategories = GetDrawingCategoryMetadata();

            //look for added and modified drawing categories
            foreach (var sourceCat in sourceDrawingCategories)
            {
                //Get the source drawing properties
                List<DrawingProperty> sourceDrawingProperties = tempPrj.GetDrawingPropertyMetadata(sourceCat.Name);

                //Get the appropriate target drawing category
                DrawingCategory targetCat = targetDrawingCategories.FirstOrDefault(x => string.Compare(x.Name, sourceCat.Name, StringComparison.OrdinalIgnoreCase) == 0);

                //Add new category if the target doesn't have this category
                if (targetCat == null)
                {
                    Dictionary<string, Conflict> childConflicts = new Dictionary<string, Conflict>();

                    // Add conflicts for all the children of the new category to the conflict list
                    sourceDrawingProperties.ForEach(x => { childConflicts[x.Name] = new ObjectConflict() { Name = x.Name, SourceObject = x, Type = ConflictType.Add }; });

                    diffs.DrawingCategoryConflicts.Add(new ObjectConflict() { Name = sourceCat.Name, SourceObject = sourceCat, Type = ConflictType.Add, ChildConflicts = childConflicts, Category = ConflictCategory.DrawingCategory });
                }
                else//the target DOES have a category that matches this name (may still have different properties)
                {
                    //Get the associated target drawing properties
                    var targetDrawingProperties = GetDrawingPropertyMetadata(targetCat.Name);

                    Dictionary<string, Conflict> childConflicts = new Dictionary<string, Conflict>();

                    //look for added and modified source drawing properties
                    foreach (var sourceProp in sourceDrawingProperties)
                    {
                        //Find a match from the target properties
                        var targetProp = targetDrawingProperties.FirstOrDefault(x => string.Compare(x.Name, sourceProp.Name, StringComparison.OrdinalIgnoreCase) == 0);

                        // Came up empty, this is obviously a new property
                        if (targetProp == null)
                        {
                            childConflicts[sourceProp.Name] = new ObjectConflict() { Name = sourceProp.Name, SourceObject = sourceProp, Type = ConflictType.Add };
                        }//found a match, need to determine if they are different
                        else if (string.Compare(sourceProp.DisplayName, targetProp.DisplayName, StringComparison.Ordinal) != 0 || string.Compare(sourceProp.Description, targetProp.Description, StringComparison.Ordinal) != 0)
                        {
                            childConflicts[sourceProp.Name] = new ObjectConflict() { Name = sourceProp.Name, SourceObject = sourceProp, TargetObject = targetProp, Type = ConflictType.Modify };
                        }
                    }

                    //look for removed properties
                    if (!diffs.IgnoreDeleted)
                    {
                        foreach (var targetProp in targetDrawingProperties)
                        {
                            var sourceProp = sourceDrawingProperties.FirstOrDefault(x => string.Compare(x.Name, targetProp.Name, StringComparison.OrdinalIgnoreCase) == 0);
                            if (sourceProp == null)
                            {
                                childConflicts[targetProp.Name] = new ObjectConflict() { Name = targetProp.Name, TargetObject = targetProp, Type = ConflictType.Remove };
                            }
                        }
                    }

                    // Add the conflict object if there is anything to report
                    if (childConflicts.Count > 0 || string.Compare(sourceCat.DisplayName, targetCat.DisplayName, StringComparison.Ordinal) != 0)
                    {
                        diffs.DrawingCategoryConflicts.Add(new ObjectConflict() { Name = sourceCat.Name, SourceObject = sourceCat, TargetObject = targetCat, Type = ConflictType.Modify, ChildConflicts = childConflicts, Category = ConflictCategory.DrawingCategory });
                    }
                }
            }

            //look for removed categories
            if (diffs.IgnoreDeleted)
                return;

            foreach (var targetCat in targetDrawingCategories)
            {
                if (sourceDrawingCategories.FirstOrDefault(x => string.Compare(x.Name, targetCat.Name, StringComparison.OrdinalIgnoreCase) == 0) == null)
                {
                    diffs.DrawingCategoryConflicts.Add(new ObjectConflict() { Name = targetCat.Name, TargetObject = targetCat, Type = ConflictType.Remove, Category = ConflictCategory.DrawingCategory });
                }
            }
        }

        public virtual void MergeDrawingCategories(Project tempPrj, ProjectDiffs diffs)
        {
            // quit early if nothing is selected
            if (!SomethingSelected(diffs.DrawingCategoryConflicts))
                return;

            diffs.WriteToLog(LocalResources.IDS_PROJECT_MERGE_CATEGORY_DRAWINGCATEGORIES, 2);

            foreach (var conflict in diffs.DrawingCategoryConflicts)
            {
                if (conflict.Fixed || !conflict.Selected)
                    continue;

                var objectConflict = conflict as ObjectConflict;

                if (objectConflict == null)
                    continue;

                var sourceCategory = objectConflict.SourceObject as DrawingCategory;
                var targetCategory = objectConflict.TargetObject as DrawingCategory;

                diffs.WriteToLog(conflict, 3);

                switch (conflict.Type)
                {
                    case ConflictType.Add:
                        if (sourceCategory == null)
                            continue;

                        // The parent drawing category is fixed only when it was added and every
                        // selected child property applied.
                        bool fixedSet = true;

                        // Add the new category
                        if (AddDrawingCategory(sourceCategory))
                        {
                            // Go through each property conflict
                            foreach (var propConf in conflict.ChildConflicts)
                            {
                                var subObjConflict = propConf.Value as ObjectConflict;

                                // Already fixed children are skipped so a repeated merge touches
                                // only pending ones.
                                if (subObjConflict == null || subObjConflict.Fixed)
                                    continue;

                                if (!subObjConflict.Selected)
                                {
                                    fixedSet = false;
                                    continue;
                                }

                                using (diffs.NewLogger(subObjConflict, 4))
                                {
                                    var sourceProperty = subObjConflict.SourceObject as DrawingProperty;

                                    // A child with no source property does not hold the parent
                                    // open.
                                    if (sourceProperty != null)
                                    {
                                        // Add the new property
                                        if (AddDrawingProperty(sourceProperty))
                                            subObjConflict.Fixed = true;
                                        else
                                            fixedSet = false;
                                    }
                                }
                            }
                        }
                        else
                            fixedSet = false;

                        // An open parent is retried on the next merge, calling AddDrawingCategory
                        // again.
                        if (fixedSet == true)
                            conflict.Fixed = true;
                        break;

                    case ConflictType.Modify:
                        if (sourceCategory == null || targetCategory == null)
                            continue;

                        // Update the display name if they are different
                        fixedSet = true;
                        // The drawing category is updated only when its display name differs
                        // ordinally.
                        if (String.Compare(sourceCategory.DisplayName, targetCategory.DisplayName, StringComparison.Ordinal) != 0)
                        {
                            // update the name for users
                            if (!UpdateDrawingCategory(sourceCategory))
                                fixedSet = false;
                        }

                        foreach (var propConf in conflict.ChildConflicts)
                        {
                            var subObjConflict = propConf.Value as ObjectConflict;

                            if (subObjConflict == null || subObjConflict.Fixed)
                                continue;

                            if (!subObjConflict.Selected)
                            {
                                fixedSet = false;
                                continue;
                            }

                            var sourceProperty = subObjConflict.SourceObject as DrawingProperty;
                            var targetProperty = subObjConflict.TargetObject as DrawingProperty;

                            using (diffs.NewLogger(subObjConflict, 4))
                            {
                                switch (subObjConflict.Type)
                                {
                                    case ConflictType.Add:
                                        // Add the new property
                                        if (sourceProperty != null && AddDrawingProperty(sourceProperty))
                                            subObjConflict.Fixed = true;
                                        else
                                            fixedSet = false;
                                        break;

                                    case ConflictType.Modify:
                                        if (sourceProperty != null && targetProperty != null && UpdateDrawingProperty(sourceProperty))
                                            subObjConflict.Fixed = true;
                                        else
                                            fixedSet = false;
                                        break;

                                    case ConflictType.Remove:
                                        // Remove the property
                                        if (targetProperty != null && RemoveDrawingProperty(targetProperty))
                                            subObjConflict.Fixed = true;
                                        else
                                            fixedSet = false;
                                        break;
                                }
                            }
                        }

                        if (fixedSet == true)
                            conflict.Fixed = true;
                        break;

                    // Removing a drawing category does not look at child conflicts.
                    case ConflictType.Remove:
                        if (targetCategory != null)
                        {
                            // Remove the category
                            if (RemoveDrawingCategory(targetCategory))
                                conflict.Fixed = true;
                        }
                        break;
                }
            }
        }

        #endregion

        #region Project Variables

        public virtual void CompareProjectVariables(Project tempPrj, ProjectDiffs diffs)
        {
            var sourceVariables = tempPrj.GetProjectVariables(null);
            var targetVariables = GetProjectVariables(null);

            //look for added and modified variables
            foreach (KeyValuePair<string, string> srcVar in sourceVariables)
            {
                string name = srcVar.Key;
                string value = srcVar.Value;

                // skip version, we don't need to alert users about version differences ever
                if (name.StartsWith("Version", StringComparison.Ordinal))
                    continue;

                string targetValue;
                if (!targetVariables.TryGetValue(name, out targetValue))
                {
                    // this variable does not exist in target, then it is an Add
                    diffs.ProjectVariableConflicts.Add(new ObjectConflict() { Name = name, Type = ConflictType.Add, Category = ConflictCategory.ProjectVariable, SourceObject = value });
                }
                else if (value != targetValue)
                {
                    // the variable already exists and are different and is a Modification
                    diffs.ProjectVariableConflicts.Add(new ObjectConflict() { Name = name, Type = ConflictType.Modify, Category = ConflictCategory.ProjectVariable, SourceObject = value, TargetObject = targetValue });
                }
            }

            // look for extra variables in target
            if (diffs.IgnoreDeleted)
                return;

            foreach (KeyValuePair<string, string> tgtVar in targetVariables)
            {
                string name = tgtVar.Key;

                // skip version, we don't need to alert users about version differences ever
                if (name.StartsWith("Version", StringComparison.Ordinal))
                    continue;

                if (!sourceVariables.ContainsKey(name))
                {
                    diffs.ProjectVariableConflicts.Add(new ObjectConflict() { Name = name, Type = ConflictType.Remove, Category = ConflictCategory.ProjectVariable, TargetObject = tgtVar.Value });
                }
            }
        }

        public virtual void MergeProjectVariables(Project tempPrj, ProjectDiffs diffs)
        {
            // quit early if nothing is selected
            if (!SomethingSelected(diffs.ProjectVariableConflicts))
                return;

            diffs.WriteToLog(LocalResources.IDS_PROJECT_MERGE_CATEGORY_PROJECTVARIABLES, 2);

            // Go through each project variable
            foreach (var conflict in diffs.ProjectVariableConflicts)
            {
                if (conflict.Fixed || !conflict.Selected)
                    continue;

                using (diffs.NewLogger(conflict, 3))
                {
                    string value;

                    switch (conflict.Type)
                    {
                        // a new or changed variable
                        case ConflictType.Add:
                        case ConflictType.Modify:
                            // The value is read again from the source project at merge time rather
                            // than taken from the conflict's SourceObject.
                            if (tempPrj.GetProjectVariable(conflict.Name, out value))
                            {
                                // Set the selected var in the current project
                                if (SetProjectVariable(conflict.Name, value))
                                    conflict.Fixed = true;
                            }
                            break;
                    }
                }
            }
        }

        #endregion

        #region Tag Format Conflict

        public virtual void CompareTagFormats(Project tempPrj, ProjectDiffs diffs)
        {
            List<Conflict> foundAutogenConflicts = diffs.AutogenConflicts;

            // Autogen conflicts are only gathered on the PnId part, so any other part borrows them
            // from the PnId diffs; this assumes the parent holds a "PnId" entry, or the indexer
            // lookup will throw.
            if (String.Compare(diffs.PartName, "PnId", StringComparison.OrdinalIgnoreCase) != 0)
            {
                // get pnid version so we can check tag format differences
                foundAutogenConflicts = diffs.Parent.Diffs["PnId"].AutogenConflicts;
            }

            var sourceTagFormats = tempPrj.GetAllTagFormats();
            var targetTagFormats = GetAllTagFormats();

            // If either side has no tag formats at all, nothing is compared, not even additions or
            // removals.
            if (sourceTagFormats == null || targetTagFormats == null)
                return;

            // look for added and modified tag formats
            foreach (var tag in sourceTagFormats)
            {
                var tagName = tag.Key;
                var tagValue = tag.Value;

                Tuple<string, string> targetTagValue;
                if (!targetTagFormats.TryGetValue(tagName, out targetTagValue))
                {
                    // this tag format does not exist in target, then it is a Add
                    diffs.TagFormatConflicts.Add(tagName, new ObjectConflict() { Name = tagName, Type = ConflictType.Add, Category = ConflictCategory.TagFormat, SourceObject = tagValue });
                }
                else // the target has the same tag name, determine if the tag format value or classification is different
                {
                    // determine if tags are valid to compare, we know that the classification is different, then this cannot be done at all
                    if (string.Compare(tagValue.Item1, targetTagValue.Item1, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        var fatalConflict = new ObjectConflict() { Name = tagName, Type = ConflictType.Fatal, Category = ConflictCategory.TagFormat, SourceObject = tagValue, TargetObject = targetTagValue };
                        // The classification differs, so the format cannot be carried over; each
                        // side's table name is resolved against its own project for the message,
                        // and a null classification shows as empty text.
                        string sTableName = (tagValue.Item1 == null) ? string.Empty : LocalTableName(diffs.PartName, tempPrj.OwnerPlantProject, tagValue.Item1);
                        string tTableName = (targetTagValue.Item1 == null) ? string.Empty : LocalTableName(diffs.PartName, OwnerPlantProject, targetTagValue.Item1);

                        fatalConflict.Error = new FatalError()
                        {
                            Type = FatalError.ErrorType.DifferentClasses,
                            Message = string.Format(LocalResources.IDS_PROJECT_MERGE_TAGFORMAT_ERROR, tagName, sTableName, tTableName),
                            TableName = tagName,
                            SourceProjectName = tempPrj.OwnerPlantProject.Name,
                            TargetProjectName = this.OwnerPlantProject.Name,
                            SourceTableName = tagValue.Item1,
                            TargetTableName = targetTagValue.Item1
                        };

                        diffs.TagFormatConflicts.Add(tagName, fatalConflict);
                    }
                    else // the table name is the same, determine if the tag formats are different
                    {
                        // determine if the format of each tag is different
                        bool formatChanged = false;
                        if (tagValue.Item2 != targetTagValue.Item2)
                        {
                            formatChanged = true;
                        }

                        // determine if there are autogenerated properties that should be flagged
                        var causingConflicts = new Dictionary<string, Conflict>();

                        try
                        {
                            // Tokenizing runs in a try with an empty catch, so a format that fails
                            // to parse still reports a plain format change but contributes no
                            // autogen child conflicts.
                            var formatTokens = (new FormatToolsUtil()).Tokenize(tagValue.Item2);
                            foreach (var formatField in formatTokens)
                            {
                                if (!formatField.mbAutogen)
                                    continue;

                                string propName = formatField.msAutogenKey;

                                // find an autogenerated conflict that has this property name and was assigned to the project or container, as well as the same name
                                var causingConflict = foundAutogenConflicts.FirstOrDefault(x =>
                                    {
                                        if (String.Compare(propName, x.Name, StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            ObjectConflict objConf = x as ObjectConflict;
                                            if (objConf != null)
                                            {
                                                AutogenProperty prop = objConf.SourceObject as AutogenProperty;
                                                // An autogen conflict only counts when its scope
                                                // matches the token's: a positive Id is taken as
                                                // project-level and must meet a token whose source
                                                // is the project, otherwise both must be
                                                // container-level.
                                                if (prop != null && ((prop.Id > 0) == formatField.mbAutogenSourceIsProject))
                                                    return true;
                                            }
                                        }
                                        return false;
                                    });

                                if (causingConflict != null)
                                {
                                    // Only added or modified autogen properties mark the tag
                                    // format for review; removed ones are not gathered.
                                    if (causingConflict.Type == ConflictType.Add || causingConflict.Type == ConflictType.Modify)
                                    {
                                        // gather a conflict that indicates this tag format should check annotations
                                        causingConflicts[causingConflict.Name] = causingConflict;
                                    }
                                }
                            }
                        }
                        catch { }

                        // A tag format with an identical format string is still reported as
                        // modified when an autogen property it uses has changed, so annotations
                        // built from it can be checked.
                        if (formatChanged || causingConflicts.Count > 0)
                        {
                            diffs.TagFormatConflicts.Add(tagName, new ObjectConflict() { Name = tagName, Type = ConflictType.Modify, Category = ConflictCategory.TagFormat, SourceObject = tagValue, TargetObject = targetTagValue, ChildConflicts = causingConflicts });
                        }
                    }
                }
            }

            // look for extra tag formats
            if (!diffs.IgnoreDeleted)
            {
                foreach (var tag in targetTagFormats)
                {
                    string tagName = tag.Key;

                    if (!sourceTagFormats.ContainsKey(tagName))
                    {
                        diffs.TagFormatConflicts.Add(tagName, new ObjectConflict() { Name = tagName, Type = ConflictType.Remove, Category = ConflictCategory.TagFormat, TargetObject = tag.Value });
                    }
                }
            }
        }

        public virtual void MergeTagFormats(Project tempPrj, ProjectDiffs diffs)
        {
            // quit early if nothing is selected
            if (!SomethingSelected(diffs.TagFormatConflicts.Values))
                return;

            diffs.WriteToLog(LocalResources.IDS_PROJECT_MERGE_CATEGORY_TAGFORMATS, 2);

            // Go through each tag format
            foreach (var conflict in diffs.TagFormatConflicts.Values)
            {
                if (conflict.Fixed || !conflict.Selected)
                    continue;

                using (diffs.NewLogger(conflict, 3))
                {
                    string value;
                    string tableName;

                    switch (conflict.Type)
                    {
                        case ConflictType.Add:
                        // Add and Modify both re-read the table name and format from the source at
                        // merge time.
                        case ConflictType.Modify:
                            if (tempPrj.GetTagFormat(conflict.Name, out tableName, out value))
                            {
                                // Set the selected tag format in the current project
                                if (SetTagFormat(conflict.Name, tableName, value, false))
                                {
                                    conflict.Fixed = true;

                                    // tag formats are in the pnid project file only
                                    if (String.Compare(diffs.PartName, "PnId", StringComparison.OrdinalIgnoreCase) == 0)
                                        diffs.PSSChanged = true;
                                }
                            }
                            break;

                        case ConflictType.Remove:
                            if (DeleteTagFormat(conflict.Name, false))
                            {
                                conflict.Fixed = true;

                                // tag formats are in the pnid project file only
                                if (String.Compare(diffs.PartName, "PnId", StringComparison.OrdinalIgnoreCase) == 0)
                                    diffs.PSSChanged = true;
                            }
                            break;
                    }
                }
            }
        }

        #endregion

        #region Import Export Settings

        public virtual void CompareImportExportSettings(Project tempPrj, ProjectDiffs diffs)
        {
            var sourceSettings = tempPrj.ImportExportMaps.GetSettingsFromProjectXml();
            // Both sides list setting names from their own project XML; matching is by exact
            // collection membership.
            var targetSettings = ImportExportMaps.GetSettingsFromProjectXml();

            foreach (string settingName in sourceSettings)
            {
                // project variables are resolved against the project from which the files are read, usually for comparison against the current project
                var sourceFile = tempPrj.ImportExportMaps.GetResolvedSettingFromProjectXml(settingName);

                // only compare files that actually exist
                if (!System.IO.File.Exists(sourceFile))
                    continue;

                // if the target does not have this setting name, it's an Add
                if (!targetSettings.Contains(settingName))
                {
                    diffs.ImportExportSettingConflicts.Add(settingName, new FileConflict() { Name = settingName, Type = ConflictType.Add, SourceName = sourceFile, Category = ConflictCategory.ImportExport });
                }
                else
                {
                    // the target project have the same setting name, check that the data files are the same

                    // the target is the default project, so the project variables are resolved against the opened project
                    var targetFile = ImportExportMaps.GetResolvedSettingFromProjectXml(settingName);

                    // Both files are resolved against their own project, so matching setting names
                    // that point at different paths are still compared by content.
                    if (!CompareFiles(sourceFile, targetFile))
                    {
                        diffs.ImportExportSettingConflicts.Add(settingName, new FileConflict() { Name = settingName, Type = ConflictType.Modify, SourceName = sourceFile, TargetName = targetFile, Category = ConflictCategory.ImportExport });
                    }
                }
            }

            // look for extra settings
            if (diffs.IgnoreDeleted)
                return;

            // Removals are judged by setting name only; the target file is resolved even for names
            // that turn out to exist in the source.
            foreach (string settingName in targetSettings)
            {
                var targetFile = ImportExportMaps.GetResolvedSettingFromProjectXml(settingName);

                // look for deleted settings in target that don't exist in source
                if (!sourceSettings.Contains(settingName))
                {
                    diffs.ImportExportSettingConflicts.Add(settingName, new FileConflict() { Name = settingName, Type = ConflictType.Remove, TargetName = targetFile, Category = ConflictCategory.ImportExport });
                }
            }
        }

        public virtual void MergeImportExportSettings(Project tempPrj, ProjectDiffs diffs)
        {
            // quit early if nothing is selected
            if (!SomethingSelected(diffs.ImportExportSettingConflicts.Values))
                return;

            diffs.WriteToLog(LocalResources.IDS_PROJECT_MERGE_CATEGORY_IMPORTEXPORT, 2);

            // store the import export settings directory for later
            string settingsDir = ImportExportSettingsDirectory;

            // Go through each conflict
            foreach (var conflict in diffs.ImportExportSettingConflicts.Values)
            {
                if (conflict.Fixed || !conflict.Selected)
                    continue;

                using (diffs.NewLogger(conflict, 3))
                {
                    // given a name, we can locate the source file that's going to be adopted by the current, targeted project
                    string sourceFile = tempPrj.ImportExportMaps.GetResolvedSettingFromProjectXml(conflict.Name);

                    switch (conflict.Type)
                    {
                        case ConflictType.Add:
                            // the data map doesn't exist on disk in source plant project, go to next conflict
                            if (!System.IO.File.Exists(sourceFile))
                                continue;

                            // get just the file name, so that we can look for the file by typical backup/import locations
                            string newName = System.IO.Path.GetFileName(sourceFile);

                            // where should the file be copied to?
                            string targetFile = System.IO.Path.Combine(settingsDir, newName);

                            // copy the file, then add the xml setting
                            if (CopyFile(sourceFile, targetFile) && ImportExportMaps.AddSettingToProjectXml(conflict.Name, newName))
                            {
                                conflict.Fixed = true;
                                diffs.XmlChanged = true;
                            }
                            break;

                        case ConflictType.Modify:
                            // the data map doesn't exist on disk in source plant project, go to next conflict
                            if (!System.IO.File.Exists(sourceFile))
                                continue;

                            // where should the file be copied to?
                            targetFile = ImportExportMaps.GetResolvedSettingFromProjectXml(conflict.Name);

                            // copy the file over the existing one
                            if (CopyFile(sourceFile, targetFile))
                                conflict.Fixed = true;

                            break;

                        case ConflictType.Remove:
                            // which file should be deleted?  the file may or may not exist anyway
                            targetFile = ImportExportMaps.GetResolvedSettingFromProjectXml(conflict.Name);

                            // delete the file, then remove the xml setting
                            if (DeleteFile(targetFile) && ImportExportMaps.RemoveSettingFromProjectXml(targetFile))
                            {
                                conflict.Fixed = true;
                                diffs.XmlChanged = true;
                            }
                            break;
                    }
                }
            }
        }

        #endregion
    }
}
