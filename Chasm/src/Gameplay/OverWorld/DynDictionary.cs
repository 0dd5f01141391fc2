namespace Chasm.Gameplay.OverWorld
{
    using System.Collections.Generic;

    /// <summary>
    /// A dictionary whose indexer gives the default value for a key it does not hold, so counters
    /// can be read before they are first set.
    /// </summary>
    public class DynDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public new TValue this[TKey key]
        {
            get
            {
                TValue value;
                if (TryGetValue(key, out value))
                {
                    return value;
                }
                return default(TValue);
            }
            set
            {
                base[key] = value;
            }
        }
    }
}
