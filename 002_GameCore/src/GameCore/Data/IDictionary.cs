using System;
using System.Collections.Generic;

namespace GameCore.Data
{
    /// <summary>
    /// The profile's own id-keyed collection of elements (not System.Collections.Generic's).
    /// Get creates the element when the id is new.
    /// </summary>
    public interface IDictionary<T>
    {
        T Get(int id);
        T GetFirstMatch(Func<T, bool> predicate);
        ICollection<T> GetAll();
        List<T> GetAllSortedById(Func<T, bool> predicate);
    }
}
