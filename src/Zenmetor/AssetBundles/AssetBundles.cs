namespace Zenmetor.AssetBundles
{
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    /// <summary>
    /// The package's entry point: one IndexInfo for each index URL, kept for the whole run, so
    /// every caller asking for the same URL shares its state and its downloads.
    /// </summary>
    public static class AssetBundles
    {
        private static readonly Dictionary<string, IndexInfo> indexes = new Dictionary<string, IndexInfo>();

        public static IndexInfo GetOrCreateIndex(string url)
        {
            IndexInfo index;
            if (!indexes.TryGetValue(url, out index))
            {
                index = new IndexInfo(url);
                indexes[url] = index;
            }
            return index;
        }

        // The bundles of every index that are loaded now.
        public static IEnumerable<AssetBundle> loadedBundles
        {
            get { return indexes.Values.SelectMany(i => i.assetBundleInfo).Where(b => b.assetBundle != null).Select(b => b.assetBundle); }
        }
    }
}
