/*
 * Reads and edits the Setting elements under the project XML's ImportExportSettings node. Every
 * lookup goes through SettingNodes and FindSetting, which return the first match in document
 * order. Names are compared exactly, while removal compares resolved file paths and ignores case.
 * Resolve substitutes project variables and joins the result to the settings folder. Edits change
 * only the project's XML document; no member here saves it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// The import/export (data map) settings a project lists in its XML:
    /// /Project/ImportExportSettings/Setting with @name and @file. A file name may use project
    /// variables as $(Name) and is resolved against the project's settings folder.
    /// </summary>
    public class ImportExportMapSettings
    {
        private const string SETTINGSPATH = "/Project/ImportExportSettings";
        private readonly Project m_project;

        internal ImportExportMapSettings(Project project)
        {
            m_project = project;
        }

        private XmlNodeList SettingNodes()
        {
            // Null when the project has no root element; callers treat that as having no settings.
            return m_project.DocumentElement?.SelectNodes(SETTINGSPATH + "/Setting");
        }

        public ICollection<string> GetSettingsFromProjectXml()
        {
            List<string> names = new List<string>();
            XmlNodeList nodes = SettingNodes();
            if (nodes != null)
            {
                // Names are added as they stand, so a duplicate name appears twice and a missing
                // attribute gives an empty string.
                foreach (XmlElement node in nodes)
                    names.Add(node.GetAttribute("name"));
            }
            return names;
        }

        public string GetResolvedSettingFromProjectXml(string settingName)
        {
            XmlElement node = FindSetting(x => x.GetAttribute("name") == settingName);
            return node == null ? null : Resolve(node.GetAttribute("file"));
        }

        public bool AddSettingToProjectXml(string settingName, string fileName)
        {
            if (m_project.DocumentElement == null)
                return false;
            XmlElement node = FindSetting(x => x.GetAttribute("name") == settingName);
            // An existing setting keeps its node and only its file attribute changes; otherwise
            // the ImportExportSettings element is created if absent and a new Setting is appended.
            if (node == null)
            {
                XmlNode settings = m_project.DocumentElement.SelectSingleNode(SETTINGSPATH);
                if (settings == null)
                    settings = m_project.DocumentElement.AppendChild(m_project.CreateElement("ImportExportSettings"));
                node = (XmlElement)settings.AppendChild(m_project.CreateElement("Setting"));
                node.SetAttribute("name", settingName);
            }
            node.SetAttribute("file", fileName);
            return true;
        }

        /// <summary>
        /// Removes the setting whose resolved file is the given path.
        /// </summary>
        public bool RemoveSettingFromProjectXml(string settingFile)
        {
            // Each setting's file is resolved before the comparison, so "$(Dir)\a.xml" with Dir =
            // x is compared as settingsFolder\x\a.xml; only the first match is removed.
            XmlElement node = FindSetting(x => string.Equals(Resolve(x.GetAttribute("file")), settingFile, StringComparison.OrdinalIgnoreCase));
            if (node == null)
                return false;
            node.ParentNode.RemoveChild(node);
            return true;
        }

        private XmlElement FindSetting(Predicate<XmlElement> match)
        {
            XmlNodeList nodes = SettingNodes();
            if (nodes != null)
            {
                foreach (XmlElement node in nodes)
                {
                    if (match(node))
                        return node;
                }
            }
            return null;
        }

        private string Resolve(string file)
        {
            // Each $(Key) token is replaced case-sensitively, in the order GetProjectVariables
            // yields the variables.
            foreach (KeyValuePair<string, string> variable in m_project.GetProjectVariables(null))
                file = file.Replace("$(" + variable.Key + ")", variable.Value);
            // Path.Combine returns an already rooted file unchanged, so an absolute path ignores
            // the settings folder.
            return Path.Combine(m_project.ImportExportSettingsDirectory, file);
        }
    }
}
