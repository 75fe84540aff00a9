/*
 * Keeps per-project settings as elements and attributes under this XmlDocument's root, and builds
 * project item objects from rows of the drawings table reached through DataLinksManager. The XML
 * accessors check assertLatestXmlState and Isloaded before touching the document; the setters
 * create any missing ValidationSettings, ReportError, ValidationState or GeneralSettings container
 * on demand. The interactive zoom factor is not kept in the XML: it is read from and written to
 * the registry under sRegUserFixedProfile. The item lookups all end in CreateProjectItem(PnPRow),
 * and their failures are passed to FireErrorOccurred instead of being thrown.
 * SelectRelatedProjectFiles reads a drawing's xrefs and maps each one to a file in one of the
 * owner plant project's parts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.Common;
using Database = Autodesk.AutoCAD.DatabaseServices.Database;
using Autodesk.AutoCAD.ApplicationServices;
using ApplicationSvc = Autodesk.AutoCAD.ApplicationServices.Core.Application;


namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// An Abstract Class for various Projects like P&amp;ID, P2D, P3D, and Electrical.
    /// </summary>
    public abstract partial class Project : XmlDocument
    {
        #region XML persistence helpers

        //   <xsd:element name="ValidationSettings">
        //     <xsd:complexType>
        //       <xsd:sequence>
        //         <xsd:element minOccurs="0" type="EnabledRuleGuids" name="EnabledRuleGuids"/>
        //         <xsd:element type="ReportError" name="ReportError"/>
        //         <xsd:element type="ValidationState" name="ValidationState"/>
        //       </xsd:sequence>
        //     </xsd:complexType>
        //   </xsd:element>
        //
        public bool SetReportErrorStateString(string name, bool bValue)
        {
            // The XML state check runs before anything else, and an unloaded document makes the
            // method return false, so a false result cannot tell an unloaded project apart from a
            // failure to build an element.
            assertLatestXmlState();
            if (!Isloaded())
                return false;
            // ValidationSettings is searched for only as a direct child of the root; if it is
            // missing, it is created and appended there.
            XmlNode vs = DocumentElement.SelectSingleNode("ValidationSettings");
            XmlElement ele;
            if (vs == null)
            {
                vs = CreateElement("ValidationSettings");
                DocumentElement.AppendChild(vs);
                if (vs == null)
                    return false;
            }
            // The name picks the storage layout. A name in the AutoCAD legacy set is stored as an
            // attribute of ReportError/AutoCADObject. A name in the PnP legacy set is stored on
            // ReportError/PnPObject. Any other name is treated as a dynamic rule guid. The PnP set
            // is tested only when the AutoCAD set misses, so a name found in both sets counts as
            // AutoCAD.
            bool bIsLegacyAcadObjectRule = s_legacyAcadObjectRESNames.Contains(name);
            bool bIsLegacyPnPObjectRule = !bIsLegacyAcadObjectRule && s_legacyPnPObjectRESNames.Contains(name);

            if (!bIsLegacyAcadObjectRule && !bIsLegacyPnPObjectRule)
            {   //This is a rule set for the selected Project type, so just update the appropriate dynamic rule settings based on rule guids.
                XmlNode xnRuleGuids = vs.SelectSingleNode("EnabledRuleGuids");
                if (xnRuleGuids == null)
                {
                    xnRuleGuids = CreateElement("EnabledRuleGuids");
                    if (xnRuleGuids == null)
                        return false;
                    vs.AppendChild(xnRuleGuids);
                }
                // The rule is matched by the text of its Guid child, so each name maps to at most
                // one RuleGuid entry that is reused on later calls. The resulting shape is
                // EnabledRuleGuids/RuleGuid/{Guid, Enabled}.
                XmlNode xn = xnRuleGuids.SelectSingleNode(string.Format("RuleGuid[Guid='{0}']", name));
                if (xn == null)
                {
                    xn = CreateElement("RuleGuid");
                    if (xn == null)
                        return false;
                    XmlElement ruleGuid = CreateElement("Guid");
                    if (ruleGuid == null)
                        return false;
                    XmlText ruleGuidValue = CreateTextNode(name);
                    if (ruleGuidValue == null)
                        return false;
                    ruleGuid.AppendChild(ruleGuidValue);
                    xn.AppendChild(ruleGuid);
                    xnRuleGuids.AppendChild(xn);
                }
                XmlElement xe = (XmlElement)xn.SelectSingleNode("Enabled");
                if (xe == null)
                {
                    xe = CreateElement("Enabled");
                    if (xe == null)
                        return false;
                    XmlText textValue = CreateTextNode("Undefined");
                    if (textValue == null)
                        return false;
                    xe.AppendChild(textValue);
                    xn.AppendChild(xe);
                }
                // The value is written in lowercase; GetReportErrorStateString compares it
                // case-insensitively, so either casing reads back correctly.
                xe.InnerText = bValue ? "true" : "false";
                return true;
            }
            //Legacy AutoCAD and PnP settings supported via hard-coded rule guids (technically also dynamic rules but set outside the editor)... 
            //Now "ReportError" has a AutoCADObject child element that contains attributes representing the auto ReportError settings.
            ele = (XmlElement)vs.SelectSingleNode("ReportError");
            if (ele == null)
            {
                ele = CreateElement("ReportError");
                vs.AppendChild(ele);
                if (ele == null)
                    return false;
            }

            //Add Report Error: PnP object
            XmlElement xeRePnPObject = (XmlElement)ele.SelectSingleNode("PnPObject");
            if (xeRePnPObject == null)
            {
                xeRePnPObject = CreateElement("PnPObject");
                ele.AppendChild(xeRePnPObject);
                if (xeRePnPObject == null)
                    return false;
            }

            //Add Report Error:  AutoCAD object
            XmlElement xeRePnPDwg = (XmlElement)ele.SelectSingleNode("AutoCADObject");
            if (xeRePnPDwg == null)
            {
                xeRePnPDwg = CreateElement("AutoCADObject");
                ele.AppendChild(xeRePnPDwg);
                if (xeRePnPDwg == null)
                    return false;
            }

            // The attribute name is the rule name itself. For example, setting a legacy AutoCAD
            // name to false yields AutoCADObject with that name set to "false".
            string sValue = bValue ? "true" : "false";
            if (bIsLegacyAcadObjectRule)
            {
                xeRePnPDwg.SetAttribute(name, sValue);
            }
            else
            {
                xeRePnPObject.SetAttribute(name, sValue);
            }
            return true;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        [Obsolete("Use GetReportErrorStateString.")]
        public bool GetReportErrorState(ReportErrorState enumReportError)
        {
            // Only these fifteen enum members are forwarded; any other value returns false without
            // reading the XML. A forwarded value uses its enum name text as the lookup key.
            if (enumReportError != ReportErrorState.eAllEntities
                 && enumReportError != ReportErrorState.eAnnotation
                 && enumReportError != ReportErrorState.eApparentConnection
                 && enumReportError != ReportErrorState.eBlock
                 && enumReportError != ReportErrorState.eCircle
                 && enumReportError != ReportErrorState.eFlowDirectionConflict
                 && enumReportError != ReportErrorState.eLine
                 && enumReportError != ReportErrorState.eNonTerminatingLine
                 && enumReportError != ReportErrorState.eOrphanedAnnotation
                 && enumReportError != ReportErrorState.ePolyline
                 && enumReportError != ReportErrorState.eSizeMismatch
                 && enumReportError != ReportErrorState.eSpecMismatch
                 && enumReportError != ReportErrorState.eUnresolvedOffPageArrow
                 && enumReportError != ReportErrorState.eFlippedReducer
                 && enumReportError != ReportErrorState.eNonReducingReducer)
                return false;

            return this.GetReportErrorStateString(enumReportError.ToString());
        }

        /// <summary>
        /// Disabled is the default for dynamic rules, and enabled is the default for legacy rules,
        /// but only once the needed containers exist. A missing ValidationSettings or ReportError
        /// element, or both missing PnPObject and AutoCADObject children, returns false.
        /// </summary>
        public bool GetReportErrorStateString(string name)
        {
            assertLatestXmlState();
            if (!Isloaded())
                return false;
            XmlNode vs = DocumentElement.SelectSingleNode("ValidationSettings");
            if (vs == null)
                return false;
            // bRet starts true so that, on the legacy path, a missing attribute reads as enabled.
            // For example, if AutoCADObject exists but has no attribute for the name, the result
            // is true.
            bool bRet = true;
            bool bIsLegacyAcadObjectRule = s_legacyAcadObjectRESNames.Contains(name);
            bool bIsLegacyPnPObjectRule = !bIsLegacyAcadObjectRule && s_legacyPnPObjectRESNames.Contains(name);
            if (!bIsLegacyAcadObjectRule && !bIsLegacyPnPObjectRule)
            {   //This a dynamic rule setting (returned below) instead of legacy hard-coded setting.
                // The XPath selects the Enabled element whose sibling Guid equals the name. If no
                // such node exists, the result is false, and only the text "true" in any casing
                // gives true.
                XmlNode xn = vs.SelectSingleNode(string.Format("EnabledRuleGuids/RuleGuid/Enabled[../Guid='{0}']", name));
                bRet = xn != null && StringComparer.InvariantCultureIgnoreCase.Equals("true", xn.InnerText);
                return bRet;
            }

            //ReportError now has a AutoCADObject child element that contains attributes representing the ReportError settings.
            XmlNode xnReportError = vs.SelectSingleNode("ReportError");
            if (xnReportError == null)
                return false;
            XmlElement xeRePnPObject = (XmlElement)xnReportError.SelectSingleNode("PnPObject");
            XmlElement xeRePnPDwg = (XmlElement)xnReportError.SelectSingleNode("AutoCADObject");
            if (xeRePnPObject == null && xeRePnPDwg == null)
                return false;

            // Only the element that matches the name's legacy set is consulted. A PnP name is
            // never read from AutoCADObject, and an AutoCAD name is never read from PnPObject.
            string sValue = string.Empty;
            if (bIsLegacyAcadObjectRule)
            {
                if (xeRePnPDwg != null && xeRePnPDwg.HasAttribute(name))
                {
                    //Get the persisted value if it exists...
                    sValue = xeRePnPDwg.Attributes.GetNamedItem(name).Value;
                }
            }
            else if (xeRePnPObject != null && xeRePnPObject.HasAttribute(name))
            {
                //Get the persisted value if it exists...
                sValue = xeRePnPObject.Attributes.GetNamedItem(name).Value;
            }

            // Only an explicit "false" in any casing disables a legacy rule. An empty value, a
            // missing attribute or any other text such as "no" leaves the result true.
            if (!string.IsNullOrEmpty(sValue))
            {
                if (string.Compare(sValue, "false", StringComparison.OrdinalIgnoreCase) == 0)
                    bRet = false;
            }
            return bRet;
        }
        #endregion XML persistence helpers

        #region Validation state persistence methods
        /// <summary>
        /// Gets the validation state of this project as it relates to the given enumeration value.
        /// </summary>
        /// <param name="enumValState">An enumeration value detailing what action is currently being performed on this project.</param>
        /// <returns></returns>
        /// <remarks>This method will return false if the passed in enumeration value should not be used for this project object.</remarks>
        public bool GetValidationState(ValidationState enumValState)
        {
            // Any state outside these five returns false, whatever is stored.
            assertLatestXmlState();
            //Make sure user didn't pass in an enumeration value that only applies to projects.
            if (enumValState == ValidationState.eArchiveProject
                || enumValState == ValidationState.eLoadProject
                || enumValState == ValidationState.ePlotPublish
                || enumValState == ValidationState.eRefreshProject
                || enumValState == ValidationState.eReport)
            {
                if (!Isloaded())
                    return false;
                XmlNode vs = DocumentElement.SelectSingleNode("ValidationSettings");
                if (vs == null)
                    return false;
                XmlElement vSt = (XmlElement)vs.SelectSingleNode("ValidationState");
                if (vSt == null)
                    return false;

                // When an attribute is absent, report and plotPublish default to true and the
                // other three default to false. For example, a ValidationState element with no
                // attributes gives true for eReport and false for eLoadProject. A missing
                // ValidationState element gives false for every state, including eReport.
                bool bRet = false;
                string sValue = string.Empty;

                //get the attribute for the appropriate project action/state.
                switch (enumValState)
                {
                    case ValidationState.eArchiveProject:
                        if (vSt.HasAttribute("archiveProject") == true)
                        {
                            //Get the persisted value if it exists...
                            sValue = vSt.Attributes.GetNamedItem("archiveProject").Value;
                        }
                        break;
                    case ValidationState.eReport:
                        if (vSt.HasAttribute("report") == true)
                        {
                            //Get the persisted value if it exists...
                            sValue = vSt.Attributes.GetNamedItem("report").Value;
                        }
                        else
                        {
                            //report out defaults to true
                            bRet = true;
                        }
                        break;
                    case ValidationState.eRefreshProject:
                        if (vSt.HasAttribute("refreshProject") == true)
                        {
                            //Get the persisted value if it exists...
                            sValue = vSt.Attributes.GetNamedItem("refreshProject").Value;
                        }
                        break;
                    case ValidationState.eLoadProject:
                        if (vSt.HasAttribute("loadProject") == true)
                        {
                            //Get the persisted value if it exists...
                            sValue = vSt.Attributes.GetNamedItem("loadProject").Value;
                        }
                        break;
                    case ValidationState.ePlotPublish:
                        if (vSt.HasAttribute("plotPublish") == true)
                        {
                            //Get the persisted value if it exists...
                            sValue = vSt.Attributes.GetNamedItem("plotPublish").Value;
                        }
                        else
                        {
                            //plotPublish defaults to true
                            bRet = true;
                        }
                        break;
                    default:
                        break;
                }


                // A stored value can only switch the result on. An attribute holding "false", or
                // any text other than "true", leaves bRet false even for report and plotPublish,
                // because their true default is set only when the attribute is absent.
                if (!string.IsNullOrEmpty(sValue))
                {
                    if (string.Compare(sValue, "true", StringComparison.OrdinalIgnoreCase) == 0)
                        bRet = true;
                }
                return bRet;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the action/state for this project object.
        /// </summary>
        /// <param name="enumValState">An enumeration value detailing what action is currently being performed on this project.</param>
        /// <param name="bValue">A value explaining if the given action state is enabled or disabled.</param>
        /// <returns></returns>
        public bool SetValidationState(ValidationState enumValState, bool bValue)
        {
            // False is returned for a state outside the five project states or for an unloaded
            // document. Otherwise the containers are created as needed, and the attribute is
            // written, so the method reports true.
            assertLatestXmlState();
            //Make sure user didn't pass in an enumeration value that only applies to projects.
            if ((enumValState != ValidationState.eArchiveProject
                && enumValState != ValidationState.eLoadProject
                && enumValState != ValidationState.ePlotPublish
                && enumValState != ValidationState.eRefreshProject
                && enumValState != ValidationState.eReport)
                || (Isloaded() == false))
            {
                return false;
            }

            XmlNode vs = DocumentElement.SelectSingleNode("ValidationSettings");
            if (vs == null)
            {
                vs = CreateElement("ValidationSettings");
                DocumentElement.AppendChild(vs);
                if (vs == null)
                    return false;
            }

            //Make sure Element exists.
            XmlElement vSt = (XmlElement)vs.SelectSingleNode("ValidationState");
            if (vSt == null)
            {
                vSt = CreateElement("ValidationState");
                vs.AppendChild(vSt);
                if (vSt == null)
                    return false;
            }

            // The lowercase text matches what GetValidationState expects, since its comparison
            // ignores case.
            string sValue = bValue ? "true" : "false";


            switch (enumValState)
            {
                case ValidationState.eArchiveProject:
                    vSt.SetAttribute("archiveProject", sValue);
                    break;
                case ValidationState.eReport:
                    vSt.SetAttribute("report", sValue);
                    break;
                case ValidationState.eRefreshProject:
                    vSt.SetAttribute("refreshProject", sValue);
                    break;
                case ValidationState.eLoadProject:
                    vSt.SetAttribute("loadProject", sValue);
                    break;
                case ValidationState.ePlotPublish:
                    vSt.SetAttribute("plotPublish", sValue);
                    break;
                default:
                    break;
            }

            return true;
        }
        #endregion Validation state persistence methods

        #region Interactive zoom persistence methods

        /// <summary>
        /// Both bounds are inclusive, so 0.0 and 1.0 are accepted by the getter and the setter
        /// alike.
        /// </summary>
        private const float MIN_INTERACTIVE_ZOOM = 0.0f;
        private const float MAX_INTERACTIVE_ZOOM = 1.0f;
        /// <summary>
        /// The zoom factor is static and is shared through the registry rather than kept in any
        /// project's XML. The getter falls back to 0.6 when the value is missing, empty or
        /// unparsable, or when reading throws. An out-of-range number is also replaced by 0.6,
        /// which is written back to the registry first.
        /// </summary>
        public static float InteractiveZoomFactor
        {
            get
            {
                bool fConvert;
                float prefZoom;

                try
                {
                    // If the stored value is not a string, the cast throws, and the empty catch
                    // below turns that into the 0.6 default.
                    var prefValue = (string)Microsoft.Win32.Registry
                       .GetValue(sRegUserFixedProfile, "InteractiveZoomFactor", "");

                    // first check the current preferences
                    if (!string.IsNullOrEmpty(prefValue))
                    {
                        // TryParse uses the current culture, as does value.ToString() in the
                        // setter, so values round-trip only under the same culture settings.
                        fConvert = float
                           .TryParse(prefValue, out prefZoom);

                        if (fConvert == true)
                        {
                            // For example, 1.5 fails the upper bound, so "0.6" is written back and
                            // 0.6 is returned. A parsed NaN also fails, because float.CompareTo
                            // orders NaN below every number.
                            if (prefZoom.CompareTo(MIN_INTERACTIVE_ZOOM) >= 0 &&
                                prefZoom.CompareTo(MAX_INTERACTIVE_ZOOM) <= 0)
                            {
                                return prefZoom;
                            }
                            else
                            {
                                Microsoft.Win32.Registry
                                .SetValue(sRegUserFixedProfile, "InteractiveZoomFactor", "0.6");
                            }
                        }
                    }
                }
                catch
                {
                }

                // set the default with a valid value
                return 0.6F;
            }
            set
            {
                // An out-of-range value is ignored silently: nothing is written and no exception
                // is raised.
                if (value.CompareTo(MIN_INTERACTIVE_ZOOM) >= 0 &&
                    value.CompareTo(MAX_INTERACTIVE_ZOOM) <= 0)
                {
                    Microsoft.Win32.Registry
                        .SetValue(sRegUserFixedProfile, "InteractiveZoomFactor", value.ToString());
                }
            }
        }

        /// <summary>
        /// Opened to alternatives to this based on project type.
        /// </summary>
        /// <returns></returns>
        public virtual float GetZoomFactor()
        {
            // Virtual so that a project type can supply its own zoom factor; the base class
            // returns the shared registry value.
            return InteractiveZoomFactor;
        }
        #endregion Interactive zoom persistence methods

        #region Work history persistence methods
        /// <summary>
        /// Gets the action to prompt the user in regards to work history logging.
        /// </summary>
        public WorkHistoryPromptType WorkHistoryPromptType
        {
            get
            {
                // eUnknown is returned when the document is unloaded, when GeneralSettings is not
                // a direct child of the root, or when the workHistory attribute is missing.
                // Otherwise the stored text is converted by
                // GetWorkHistoryPromptTypeEnumFromString.
                assertLatestXmlState();
                if (!Isloaded())
                    return WorkHistoryPromptType.eUnknown;
                XmlElement ge = (XmlElement)DocumentElement.SelectSingleNode("GeneralSettings");
                if (ge == null)
                    return WorkHistoryPromptType.eUnknown;
                if (ge.HasAttribute("workHistory") == true)
                {
                    return GetWorkHistoryPromptTypeEnumFromString(ge.Attributes.GetNamedItem("workHistory").Value);
                }
                return WorkHistoryPromptType.eUnknown;
            }
            set
            {
                assertLatestXmlState();
                // Values rejected by ValidateWorkHistoryPromptType, and any set on an unloaded
                // document, are dropped without notice.
                if ((Isloaded() == false) || (ValidateWorkHistoryPromptType(value) == false))
                    return;
                XmlElement ge = (XmlElement)DocumentElement.SelectSingleNode("GeneralSettings");
                if (ge == null)
                {
                    ge = CreateElement("GeneralSettings");
                    DocumentElement.AppendChild(ge);
                }

                ge.SetAttribute("workHistory", GetWorkHistoryPromptTypeStringFromEnum(value));
            }
        }
        #endregion Work history persistence methods

        #region DrawingAutogen persistence methods
        /// <summary>
        /// Returns true if there are any GeneralSettings defined of type DrawingAutogen
        /// </summary>
        public bool HasDefinedDrawingAutogenProperties
        {
            get
            {
                assertLatestXmlState();
                if (Isloaded() == false)
                    return false;
                // The absolute path requires the root element to be named Project. One or more
                // DrawingAutogenItem elements under a Project/DrawingAutogen child make this true.
                string sXPath = "/Project/DrawingAutogen/DrawingAutogenItem";
                XmlNodeList nl = DocumentElement.SelectNodes(sXPath);
                if (nl == null)
                    return false;
                if (nl.Count < 1)
                    return false;
                return true;
            }
        }
        #endregion DrawingAutogen persistence methods

        #region AnnotationOffsetDistance values

        /// <summary>
        /// Gets and sets the offset distance use when moving annotation from 
        /// its locked position.
        /// </summary>
        public float AnnotationOffsetDistance
        {
            get
            {
                assertLatestXmlState();
                // The default of 1 holds when the document is unloaded or the attribute is
                // missing. An unparsable attribute instead yields 0, because float.TryParse sets
                // its out value to 0 on failure.
                float fPrefVal = 1f;

                if (Isloaded())
                {
                    // The getter looks only at a GeneralSettings element directly under a root
                    // named Project.
                    XmlElement ge = (XmlElement)this.SelectSingleNode("/Project/GeneralSettings");
                    if (ge != null && ge.HasAttribute("annotationOffsetDistance"))
                    {
                        float.TryParse(ge.Attributes["annotationOffsetDistance"].Value, out fPrefVal);
                    }
                }

                return fPrefVal;

            }
            set
            {
                assertLatestXmlState();
                if (Isloaded())
                {
                    XmlElement rt = this.DocumentElement;

                    // The setter takes the first GeneralSettings element found anywhere in the
                    // document. It creates one under the root only when none exists at all.
                    XmlElement ge = (XmlElement)rt.SelectSingleNode("//GeneralSettings");
                    if (ge == null)
                    {
                        ge = this.CreateElement("GeneralSettings");
                        rt.AppendChild(ge);
                    }
                    if (ge != null)
                    {
                        ge.SetAttribute("annotationOffsetDistance", value.ToString());
                    }
                }

            }
        }
        #endregion  // AnnotationOffsetDistance values

        #region Generic file and folder methods
        public string GetLocalResolvedFilePath(PnPProjectFile file)
        {
            // Without an owner plant project or document service, the file's own ResolvedFilePath
            // is used. Otherwise the document service supplies the local path.
            if (this.OwnerPlantProject == null || this.OwnerPlantProject.DocumentService == null)
                return file.ResolvedFilePath;
            return this.OwnerPlantProject.DocumentService.LocalResolvedFilePath(file);
        }

        public string GetLocalResolvedFolderPath(PnPProjectFolder folder)
        {
            // Same fallback rule as GetLocalResolvedFilePath, applied to folders through
            // ResolvedFolderPath.
            if (this.OwnerPlantProject == null || this.OwnerPlantProject.DocumentService == null)
                return folder.ResolvedFolderPath;
            return this.OwnerPlantProject.DocumentService.LocalResolvedFolderPath(folder);
        }
        #endregion   // file and folder methods

        /// <summary>
        /// Maps an xref path stored in a drawing to a path under this project.
        /// </summary>
        public string GetXrefLocalResolvedPath(string ownerPath, string xrefPath)
        {
            string localResolvedPath = string.Empty;
            // Both searches are ordinal and case-sensitive, and both matches must start after
            // index 0. A relative xref path that begins with the drawing folder therefore takes
            // the else branch.
            int indexProjName = xrefPath.IndexOf(this.ProjectName, StringComparison.Ordinal);
            int indexProjDWGDir = xrefPath.IndexOf(this.ProjectDwgDirectoryRelative, StringComparison.Ordinal);

            if (indexProjName > 0 && indexProjDWGDir > 0)
            {
                // For example, with ProjectName "P1" and drawing folder "Dwg", the xref
                // "D:\Old\P1\Dwg\a.dwg" is cut to "Dwg\a.dwg" and joined to ProjectDirectory. This
                // relocates drawings whose project was moved.
                xrefPath = xrefPath.Substring(indexProjDWGDir); //remove the "C:\ProjectPath\" or "C:\ProjectPath\ProjectName\" part.
                localResolvedPath = Path.Combine(this.ProjectDirectory, xrefPath);
            }
            else
            {
                // Otherwise the xref is resolved against the owner drawing's folder. For example,
                // owner "C:\X\Dwg\b.dwg" with xref "..\Ref\c.dwg" gives "C:\X\Ref\c.dwg". A rooted
                // xref path replaces the folder, because Path.Combine returns its second argument
                // when that argument is rooted.
                localResolvedPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(ownerPath), xrefPath));
            }
            return localResolvedPath;
        }
        /// <summary>
        /// This should be called to instaniate these Project items.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public virtual PnPProjectItem CreateProjectItem(int id)
        {
            // Catch if the DataLinksManager is still Null
            if (DataLinksManager == null)
                return null;

            try
            {
                // The row found by id goes to the row overload, which returns null for a null row.
                // Exceptions are reported through FireErrorOccurred, and then null is returned.
                PnPRow row = DataLinksManager.GetPnPDatabase().Tables[DRAWINGSTABLE].Rows.Find(id);
                return CreateProjectItem(row);
            }
            catch (Exception exp)
            {
                ProjectErrorOccurredEventArgs args = new ProjectErrorOccurredEventArgs(this, exp.Message, exp);
                FireErrorOccurred(args);
            }

            return null;
        }

        /// <summary>
        /// This should be called to instaniate this Project.
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public virtual PnPProjectItem CreateProjectItem(Guid guid)
        {
            // Catch if the DataLinksManager is still Null
            if (DataLinksManager == null)
                return null;

            try
            {
                // The filter is built with ToSQLIdentifier and ToSQLLiteral on the PnPGuid column.
                // An item is produced only when exactly one row matches; zero or several matches
                // return null.
                PnPRow[] foundrows = DataLinksManager.GetPnPDatabase().Tables[DRAWINGSTABLE].Select(string.Format("{0}={1}", PnPDatabase.ToSQLIdentifier("PnPGuid"), PnPDatabase.ToSQLLiteral(guid)));

                if (foundrows != null && foundrows.Length == 1)
                {
                    return CreateProjectItem(foundrows[0]);
                }
            }
            catch (Exception exp)
            {
                ProjectErrorOccurredEventArgs args = new ProjectErrorOccurredEventArgs(this, exp.Message, exp);
                FireErrorOccurred(args);
            }

            return null;
        }

        /// <summary>
        /// This should be called to instaniate this Project items.
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public virtual PnPProjectItem CreateProjectItem(PnPRow row)
        {           
            if (row == null)
                return null;
            try
            {
                // A DBNull entry type counts as a drawing. A type other than the four known
                // constants returns a null item without an error. The type comparisons are
                // ordinal, so case must match exactly.
                object oType = row[DWGENTRYTYPE];
                string sType = PnPProjectItem.DWGTYPE;
                PnPProjectItem item = null;
                if (Convert.IsDBNull(oType) == false)
                    sType = Convert.ToString(oType);
                if (String.Compare(sType, PnPProjectItem.DWGTYPE, StringComparison.Ordinal) == 0)
                {                   
                    item = new PnPProjectDrawing(this, row);
                }
                else if (String.Compare(sType, PnPProjectItem.FOLDERTYPE, StringComparison.Ordinal) == 0)
                {
                    item = new PnPProjectFolder(this, row);
                }
                else if (String.Compare(sType, PnPProjectItem.MISCTYPE, StringComparison.Ordinal) == 0)
                {
                    item = new PnPProjectMiscItem(this, row);
                }
                else if (String.Compare(sType, PnPProjectItem.SPECTYPE, StringComparison.Ordinal) == 0)
                {
                    item = new PnPProjectSpecItem(this, row);
                }
                return item;
            }
            catch (Exception exp)
            {
                ProjectErrorOccurredEventArgs args = new ProjectErrorOccurredEventArgs(this, exp.Message, exp);
                FireErrorOccurred(args);
            }

            return null;
        }

        /// <summary>
        /// Find the project item based on the PnPGuid.
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public PnPProjectItem FindProjectItem(string guid)
        {
            if (string.IsNullOrEmpty(guid))
            {
                return null;
            }
            try
            {

                // A null DataLinksManager gives id -1, and only positive ids are looked up, so an
                // unknown guid or an unavailable manager returns null.
                int id = DataLinksManager != null ? DataLinksManager.GetItemId(guid) : -1;
                if (id > 0)
                {
                    return GetProjectItem(id);
                }
            }
            catch (Exception exp)
            {
                ProjectErrorOccurredEventArgs args = new ProjectErrorOccurredEventArgs(this, exp.Message, exp);
                FireErrorOccurred(args);
            }
            return null;
        }

        /// <summary>
        /// Find the tree item at the given ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public PnPProjectItem FindProjectItem(int id)
        {
            return GetProjectItem(id);
        }

        /// <summary>
        /// Find the tree item with the given guid
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public PnPProjectItem FindProjectItem(Guid guid)
        {
            return GetProjectItem(guid);
        }

        /// <summary>
        /// Get back the project items for this project
        /// </summary>
        public List<PnPProjectItem> ProjectItems
        {
            get
            {
                List<PnPProjectItem> projItems = new List<PnPProjectItem>();

                try
                {
                    // Only top-level items are returned, meaning rows whose parent guid is an
                    // empty string or null. A new list of newly created items is built on each
                    // call. A null DataLinksManager throws here, and that is reported with an
                    // empty list returned.
                    PnPTable table = DataLinksManager.GetPnPDatabase().Tables[DRAWINGSTABLE];
                    string expression = string.Format("{0}='' or {1} is null", PnPDatabase.ToSQLIdentifier(DWGPARENTGUIDPROP), PnPDatabase.ToSQLIdentifier(DWGPARENTGUIDPROP));

                    PnPRow[] rows = table.Select(expression);

                    if (rows != null)
                    {
                        foreach (PnPRow row in rows)
                        {
                            PnPProjectItem item = CreateProjectItem(row);

                            if (item != null)
                            {
                                projItems.Add(item);
                            }
                        }
                    }
                }
                catch (Exception exp)
                {
                    ProjectErrorOccurredEventArgs args = new ProjectErrorOccurredEventArgs(this, exp.Message, exp);
                    FireErrorOccurred(args);
                }

                return projItems;
            }
        }

        /// <summary>
        /// Returns a collection of PnPProjectFile instances representing the project files
        /// </summary>
        public virtual List<PnPProjectFile> ProjectFiles
        {
            get
            {
                List<PnPProjectFile> fileItems = new List<PnPProjectFile>();

                try
                {
                    // Items of ProjectFileItemType that are not PnPProjectFile instances are
                    // skipped silently.
                    List<PnPProjectItem> fileProjItems = GetProjectItemsByType(this.ProjectFileItemType);

                    foreach (PnPProjectItem item in fileProjItems)
                    {
                        PnPProjectFile projectFile = item as PnPProjectFile;

                        if (projectFile != null)
                        {
                            fileItems.Add(projectFile);
                        }
                    }
                }
                catch (Exception exp)
                {
                    ProjectErrorOccurredEventArgs args = new ProjectErrorOccurredEventArgs(this, exp.Message, exp);
                    FireErrorOccurred(args);
                }

                return fileItems;
            }
        }

        /// <summary>
        /// Return a project file that matches the given file path or null
        /// </summary>
        /// <param name="fpath"></param>
        /// <returns></returns>
        public PnPProjectFile FindProjectFileByPath(string fpath)
        {
            try
            {
                // Two passes are made over one snapshot of ProjectFiles. The first compares
                // relative names and the second compares local resolved paths, both ignoring case.
                // A relative-name match therefore wins even if another file's resolved path also
                // equals fpath.
                List<PnPProjectFile> fileItems = this.ProjectFiles;
                foreach (PnPProjectFile pfil in fileItems)
                {
                    if (string.Compare(pfil.RelativeFileName, fpath, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return pfil;
                    }
                }

                foreach (PnPProjectFile pfil in fileItems)
                {
                    if (string.Compare(this.GetLocalResolvedFilePath(pfil), fpath, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return pfil;
                    }
                }
            }
            catch (Exception exp)
            {
                ProjectErrorOccurredEventArgs args = new ProjectErrorOccurredEventArgs(this, exp.Message, exp);
                FireErrorOccurred(args);
            }
            return null;
        }

        /// <summary>
        /// Return a project folder item that matches the given
        /// relative folder path or null
        /// </summary>
        /// <param name="fpath"></param>
        /// <returns></returns>
        public PnPProjectFolder FindProjectFolderByPath(string fpath)
        {
            try
            {
                // Folders follow the same two-pass order: RelativeFolderPath is compared first,
                // then the local resolved folder path.
                List<PnPProjectItem> folderItems = GetProjectItemsByType(PnPProjectItem.FOLDERTYPE);
                foreach (PnPProjectItem fit in folderItems)
                {
                    PnPProjectFolder pfit = fit as PnPProjectFolder;
                    if (pfit != null && string.Compare(pfit.RelativeFolderPath, fpath, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return pfit;
                    }
                }

                foreach (PnPProjectItem fit in folderItems)
                {
                    PnPProjectFolder pfit = fit as PnPProjectFolder;
                    if (pfit != null && string.Compare(this.GetLocalResolvedFolderPath(pfit), fpath, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return pfit;
                    }
                }
            }
            catch (Exception exp)
            {
                ProjectErrorOccurredEventArgs args = new ProjectErrorOccurredEventArgs(this, exp.Message, exp);
                FireErrorOccurred(args);
            }
            return null;
        }

        /// <summary>
        /// Returns the file item type for this project
        /// </summary>
        public virtual string ProjectFileItemType
        {
            // Virtual so that a project type can list files of another item type; ProjectFiles and
            // FindProjectFileByPath depend on it.
            get { return PnPProjectItem.DWGTYPE; }
        }

        #region Select Related Projects functions

        /// <summary>
        /// Certain PnP object types may reference other files.
        /// If the extRef(db) argument is not specified in the method call, we 
        /// open/read this file using Database.ReadDwgFile and go through the
        /// xrefs. If the extRef db is already open (not specified), then we 
        /// go through the xrefs from the database in memory.
        /// </summary>
        /// <param name="pfile"></param>
        /// <returns></returns>
        public List<ProjectFileAssociation> GetAssociations(PnPProjectFile pfile, Autodesk.AutoCAD.DatabaseServices.Database db)
        {
            // Each tuple maps in order to the related file, the association type string,
            // IsXrefAttach, IsXrefNested and DwgHandle.
            return this.SelectRelatedProjectFiles(pfile, db)
                .Select(t => new ProjectFileAssociation(pfile, t.Item1, t.Item2) { IsXrefAttach = t.Item3, IsXrefNested = t.Item4, DwgHandle = t.Item5 })
                .ToList();
        }

        /// <summary>
        /// Return a List of tuples that each contain a select projects
        /// (PnPProjectFile) and the type of association (P3Ds, P&amp;IDs, or
        /// XREF, given as a string).
        /// </summary>
        /// <param name="pfile"></param>
        /// <param name="db">can be null, used to pass a cached dwgfile (avoid opening document to collect Reference Info)</param>
        /// <returns></returns>
        public virtual List< Tuple<PnPProjectFile, string, bool, bool, long>> SelectRelatedProjectFiles(PnPProjectFile pfile, Autodesk.AutoCAD.DatabaseServices.Database db)
        {
            List<Tuple<PnPProjectFile, string, bool, bool, long>> dbAssoc = new List<Tuple<PnPProjectFile, string, bool, bool, long>>();
            string fullOwnerDwgPath = GetLocalResolvedFilePath(pfile);

            // A missing owner file, or any path not ending in ".dwg" in any casing, returns an
            // empty list without opening anything.
            if (!Autodesk.ProcessPower.Common.FileExistsChecker.FileExists(fullOwnerDwgPath, 3000))
               return dbAssoc;

            if (!fullOwnerDwgPath.ToLower().EndsWith(".dwg", StringComparison.Ordinal))     
                return dbAssoc;

            // closeDb records ownership. Only a database created here is disposed; a passed-in
            // database or the database of an open document stays with its owner.
            bool closeDb = false;
            try
            {
                if (db == null)
                {
                    // An open document with the same name, compared ignoring case, is reused, so
                    // its in-memory xrefs are read instead of the file on disk.
                    foreach (Autodesk.AutoCAD.ApplicationServices.Document doc in Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager)
                    {
                        if (string.Compare(doc.Name, fullOwnerDwgPath, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            db = doc.Database;
                            break;
                        }
                    }
                    if (db == null)
                    {
                        closeDb = true;
                        // Builds an empty database with no document attached, then fills it from
                        // the file, opened for shared reading with code page conversion allowed.
                        db = new Database(false, true);
                        // Catch Out-of-Date Input File Exceptions
                        db.ReadDwgFile(fullOwnerDwgPath, System.IO.FileShare.Read, true, null);
                    }
                }
                var xrefList = CollectXrefsForDatabase(db);

                if (xrefList != null)
                {
                    foreach (Tuple<string, bool, bool, long> xref in xrefList)
                    {
                        // Each xref is tried against every part project in order. The first part
                        // that resolves it to a drawing wins, and the result is tagged "XREF".
                        // Xrefs that match no part are dropped.
                        foreach (Project subProj in this.OwnerPlantProject.ProjectParts)
                        {
                            var localResolvedPath = subProj.GetXrefLocalResolvedPath(fullOwnerDwgPath, xref.Item1);
                            var pf = subProj.GetDwgByLocalResolvedPath(localResolvedPath);
                            if (pf != null)
                            {
                                dbAssoc.Add(new Tuple<PnPProjectFile, string, bool, bool, long>(pf, "XREF", xref.Item2, xref.Item3, xref.Item4));
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {
                // Ignoring possible exceptions if xref collections fail
            }
            finally
            {
                // Runs even after an exception, so a database read from disk is always released.
                // Because the catch above swallows errors, the list returned below may be partial.
                if (db != null && closeDb == true) 
                {
                    db.Dispose();
                }
            }

            return dbAssoc;
        }
        #endregion Select Related Projects functions
    }
}
