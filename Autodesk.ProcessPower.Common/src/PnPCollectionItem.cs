/*
 * Base type for items held by PnPGenericNamedCollection: Name is the lookup key, and Owner, which
 * that collection sets on Add and clears on Remove, is left out of XML serialization.
 */
using System;
using System.Xml.Serialization;

namespace Autodesk.ProcessPower.Common
{
    [Serializable]
    public abstract class PnPCollectionItem : IPnPCollectionItem
    {
        private string m_name;
        private object m_owner;

        public PnPCollectionItem()
        {
            m_owner = null;
            m_name = string.Empty;
        }

        public PnPCollectionItem(string name)
        {
            m_owner = null;
            m_name = name;
        }

        /// <summary>
        /// Renaming an item after it is added does not re-key its collection's name map.
        /// </summary>
        public virtual string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        [XmlIgnore]
        public object Owner
        {
            get { return m_owner; }
            set { m_owner = value; }
        }
    }
}
