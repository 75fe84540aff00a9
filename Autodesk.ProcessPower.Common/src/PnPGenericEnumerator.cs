/*
 * Enumerates a PnPAbstractCollection by index: the position starts before the first item, MoveNext
 * steps it and compares it with the collection's Count read each time, and Current indexes into
 * the collection. Current throws before the first MoveNext or past the end, and changes made
 * during enumeration are not detected.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.ProcessPower.Common
{
    public class PnPGenericEnumerator<T, Owner>
        : IEnumerator<T>
        where Owner : PnPAbstractCollection<T>
    {
        internal Owner m_coll;
        internal int m_pos;

        internal PnPGenericEnumerator(Owner coll)
        {
            m_coll = coll;
            m_pos = -1;
        }

        public virtual void Dispose()
        { }

        public T Current
        {
            get
            {
                if (m_pos < 0 || m_pos >= m_coll.Count)
                    throw new InvalidOperationException();
                return m_coll[m_pos];
            }
        }

        public virtual bool MoveNext()
        {
            ++m_pos;
            if (m_pos >= m_coll.Count)
                return false;
            return true;
        }

        public virtual void Reset()
        { m_pos = -1; }

        object IEnumerator.Current { get { return Current; } }
    }
}
