/*
 * Keeps named items in insertion order with a lookup by name that ignores case. Add, Remove and
 * Clear keep the ordered list and the name map in step and set or clear each item's Owner; Refresh
 * empties both without touching Owner. Enumeration walks the list by index through
 * PnPGenericEnumerator.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;

namespace Autodesk.ProcessPower.Common
{
    [Serializable]
    public class PnPGenericNamedCollection<T> : PnPAbstractCollection<T>
        where T : PnPCollectionItem
    {
        private ArrayList m_items;
        private Dictionary<string, T> m_itemmap;

        public PnPGenericNamedCollection()
        {
            m_items = new ArrayList();
            m_itemmap = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
        }

        public virtual int Count
        {
            get { return m_items.Count; }
        }

        public virtual bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// The duplicate check runs before either store changes, so a rejected Add, such as Pipe
        /// after PIPE, leaves the collection as it was.
        /// </summary>
        public virtual void Add(T item)
        {
            if (m_itemmap.ContainsKey(item.Name))
                throw new Exception("Name already exists");

            m_items.Add(item);
            m_itemmap.Add(item.Name, item);
            item.Owner = this;
        }

        /// <summary>
        /// Goes through Remove one item at a time so every Owner is cleared, which Refresh does not
        /// do.
        /// </summary>
        public virtual void Clear()
        {
            while (Count > 0)
                Remove(this[0]);
        }

        public virtual void Refresh()
        {
            m_items.Clear();
            m_itemmap.Clear();
        }

        /// <summary>
        /// Searches the list with Equals in one linear pass; Contains(string) uses the
        /// case-insensitive map instead.
        /// </summary>
        public virtual bool Contains(T item)
        {
            return m_items.Contains(item);
        }

        public bool Contains(string name)
        {
            return m_itemmap.ContainsKey(name);
        }

        public virtual void CopyTo(T[] arr, int startAt)
        {
            if (arr == null)
                throw new ArgumentNullException();
            if (startAt < 0)
                throw new ArgumentOutOfRangeException();

            // The items must fit from startAt on: with an array of 5, startAt 3 and 3 items, 3 + 3
            // > 5 throws ArgumentException. startAt equal to the array length throws even when the
            // collection is empty.
            if (arr.Rank != 1 || startAt >= arr.Length || Count + startAt > arr.Length)
                throw new ArgumentException();

            for (int i = 0; i < Count; i++)
                arr[startAt + i] = this[i];
        }

        public virtual bool Remove(T item)
        {
            if (!Contains(item))
                return false;

            m_items.Remove(item);
            // The map entry is found by the item's current Name.
            m_itemmap.Remove(item.Name);
            item.Owner = null;
            return true;
        }

        public virtual bool Remove(string name)
        {
            if (!Contains(name))
                return false;

            T item = this[name];
            m_items.Remove(item);
            m_itemmap.Remove(item.Name);
            item.Owner = null;
            return true;
        }

        public virtual IEnumerator<T> GetEnumerator()
        {
            return new PnPGenericEnumerator<T, PnPGenericNamedCollection<T>>(this);
        }

        public virtual T this[int index]
        {
            get
            {
                Debug.Assert(typeof(T).IsValueType == false);
                // An out-of-range index throws from the ArrayList.
                return (T)m_items[index];
            }
        }

        public virtual T this[string name]
        {
            get
            {
                Debug.Assert(typeof(T).IsValueType == false);
                // An unknown name throws KeyNotFoundException.
                return m_itemmap[name];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
