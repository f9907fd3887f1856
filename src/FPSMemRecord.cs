using System.Collections.Generic;

/// <summary>
/// Describes information being written into single log record. To fill information, use <see cref="FPSMemDataAbstract"/>.
/// To store information, use <see cref="FPSMemStoreAbstract"/>.
/// </summary>
public class FPSMemRecord
{
    Dictionary<string, object> _dict = new Dictionary<string, object>();

    /// <summary>
    /// Pair order is not guaranteed.
    /// </summary>
    public IEnumerable<KeyValuePair<string, object>> Data()
    {
        foreach (var pair in _dict)
        {
            yield return pair;
        }
    }

    /// <summary>
    /// Dictionary.Add throws on a repeated key, so each data component needs its own keys.
    /// </summary>
    public void Add(string key, object value)
    {
        _dict.Add(key, value);
    }

    public void Clear()
    {
        _dict.Clear();
    }
}
