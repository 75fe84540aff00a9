/*
 * Compares StringCollections by item order and ordinal string equality. GetHashCode XORs item
 * hashes and ignores order, so equal collections always hash alike. For example, [a, b] and [b, a]
 * share a hash but are not equal, and [a, a] hashes to 0.
 */
using System.Collections.Specialized;

namespace Autodesk.ProcessPower.Common
{
    public class StringCollectionEqualityComparer : System.Collections.Generic.IEqualityComparer<System.Collections.Specialized.StringCollection>
    {
        public bool Equals( StringCollection x, StringCollection y )
        {
            if ( x.Count != y.Count ) return false;

            for ( int i = 0; i < x.Count; i++ )
                if ( x[i] != y[i] )
                    return false;

            return true;
        }

        public int GetHashCode( StringCollection obj )
        {
            // XOR collection items for produce HashCode 
            int code = 0;
            foreach ( string str in obj )
                code = code ^ str.GetHashCode();

            return code;
        }
    }
}
