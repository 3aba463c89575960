/*
 * A plain Dictionary under its own name; it adds no members.
 */
using System.Collections.Generic;

namespace game
{
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
