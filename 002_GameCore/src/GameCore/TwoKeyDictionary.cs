using System.Collections.Generic;

namespace GameCore
{
    /// <summary>
    /// A value looked up by two keys: d[a][b]. Each first key holds its own dictionary of second
    /// keys, added by the caller.
    /// </summary>
    public class TwoKeyDictionary<TKey1, TKey2, TValue> : Dictionary<TKey1, Dictionary<TKey2, TValue>>
    {
    }
}
