using System.Collections.Generic;

namespace Autodesk.ProcessPower.Common
{
    /// <summary>
    /// A collection whose items can also be reached by position.
    /// </summary>
    public interface PnPAbstractCollection<T> : ICollection<T>
    {
        T this[int index] { get; }
    }
}
