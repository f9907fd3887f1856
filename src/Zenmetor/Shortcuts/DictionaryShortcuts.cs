using System.Collections.Generic;

namespace Zenmetor.Shortcuts
{
    public static class DictionaryShortcuts
    {
        // The value under the key, or the given default when the key is absent.
        public static TValue Peek<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : defaultValue;
        }
    }
}
