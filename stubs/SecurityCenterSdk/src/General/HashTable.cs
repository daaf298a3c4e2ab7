// Stand-in for the maker's collections library (Lantedor.Collections.Generic): a hash table typed by
// its intended keys and values; its indexer takes any key, as its callers use enum keys too.
using System.Collections;

namespace Lantedor.Collections.Generic
{
    public class HashTable<TKey, TValue> : Hashtable
    {
    }
}
