namespace Zenmetor.AssetBundles
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using UnityEngine;
    using Zenmetor.AssetBundles.Internal;

    /// <summary>
    /// One pack: an index file at a URL that lists its asset bundles one a line, "name size md5"
    /// (size in bytes, md5 in hex), each bundle at its name relative to the index. The pack is
    /// cached under temporaryCachePath/buildTag: the bundles in a folder named after the hash of
    /// the URL, and beside it, as the ".version" file, the index they came with. A cached pack is
    /// read from there; a download replaces it only when every bundle came whole and matches its
    /// MD5 in the index.
    /// </summary>
    public class IndexInfo
    {
        public enum State
        {
            None,
            InProgress,
            Succeeded,
            Failed
        }

        public enum CheckStatus
        {
            Unknown,
            UpToDate,
            Outdated
        }

        public class AssetBundleInfo
        {
            public string name;
            public long Size;
            public string md5;
            public DownloadManager.Info downloadInfo;
            public AssetBundle assetBundle;
        }

        private readonly string directory;
        private readonly string versionFile;
        private bool checking;

        public IndexInfo(string url)
        {
            this.url = url;
            var cache = Path.Combine(Application.temporaryCachePath, Zenmetor.UnityBuildSystem.BuildInfo.buildTag);
            var key = MD5Of(Encoding.UTF8.GetBytes(url));
            directory = Path.Combine(cache, key);
            versionFile = Path.Combine(cache, key + ".version");
            assetBundleInfo = new List<AssetBundleInfo>();
        }

        public string url { get; private set; }
        public State state { get; private set; }
        public CheckStatus checkStatus { get; private set; }

        // The running or last download of the index; null before the first download.
        public DownloadManager.Info IndexDownloadInfo { get; private set; }

        // The bundles loaded, or being downloaded; while downloading each has its downloadInfo.
        public List<AssetBundleInfo> assetBundleInfo { get; private set; }

        public bool isCached { get { return File.Exists(versionFile); } }

        // Loads the cached bundles after checking each against the cached index. A cache that
        // fails the check is forgotten, so the pack reads as not cached.
        public void LoadFromCache()
        {
            var bundles = isCached ? Parse(File.ReadAllText(versionFile)) : null;
            if (bundles == null || bundles.Any(b => MD5OfFile(Path.Combine(directory, b.name)) != b.md5))
            {
                Debug.LogWarning("[AssetBundles] cache of " + url + " is broken");
                if (isCached)
                {
                    File.Delete(versionFile);
                }
                state = State.Failed;
                return;
            }

            Unload();
            foreach (var bundle in bundles)
            {
                bundle.assetBundle = AssetBundle.CreateFromFile(Path.Combine(directory, bundle.name));
            }
            assetBundleInfo = bundles;
            state = State.Succeeded;
        }

        // A cached pack not known to be outdated loads at once; otherwise a download starts,
        // unless one is running.
        public void LoadFromCacheOrDownload()
        {
            if (isCached && checkStatus != CheckStatus.Outdated)
            {
                LoadFromCache();
            }
            else if (state != State.InProgress)
            {
                state = State.InProgress;
                UnityEntity.Instance.StartCoroutine(Download());
            }
        }

        // Downloads the index again and compares it with the cached one: any difference makes
        // the cache Outdated. A failed check changes nothing.
        public void CheckForUpdates()
        {
            if (!checking)
            {
                checking = true;
                UnityEntity.Instance.StartCoroutine(Check());
            }
        }

        private IEnumerator Check()
        {
            var info = DownloadManager.Download(url);
            while (info.state == DownloadManager.Info.State.InProgress)
            {
                yield return null;
            }

            if (info.state == DownloadManager.Info.State.Downloaded && isCached)
            {
                checkStatus = File.ReadAllText(info.path) == File.ReadAllText(versionFile) ? CheckStatus.UpToDate : CheckStatus.Outdated;
            }
            info.Dismiss();
            checking = false;
        }

        private IEnumerator Download()
        {
            Unload();
            assetBundleInfo = new List<AssetBundleInfo>();

            IndexDownloadInfo = DownloadManager.Download(url);
            while (IndexDownloadInfo.state == DownloadManager.Info.State.InProgress)
            {
                yield return null;
            }

            string index = null;
            List<AssetBundleInfo> bundles = null;
            if (IndexDownloadInfo.state == DownloadManager.Info.State.Downloaded)
            {
                index = File.ReadAllText(IndexDownloadInfo.path);
                bundles = Parse(index);
            }
            IndexDownloadInfo.Dismiss();

            if (bundles == null)
            {
                Debug.LogWarning("[AssetBundles] index " + url + " failed: " + IndexDownloadInfo.result);
                state = State.Failed;
                yield break;
            }

            // Bundle URLs are relative to the index, so "b.bundle" beside
            // "http://host/pack/index.txt" is "http://host/pack/b.bundle".
            foreach (var bundle in bundles)
            {
                bundle.downloadInfo = DownloadManager.Download(new Uri(new Uri(url), bundle.name).AbsoluteUri);
            }
            assetBundleInfo = bundles;

            while (bundles.Any(b => b.downloadInfo.state == DownloadManager.Info.State.InProgress))
            {
                yield return null;
            }

            var failed = bundles.FirstOrDefault(b => b.downloadInfo.state != DownloadManager.Info.State.Downloaded || MD5OfFile(b.downloadInfo.path) != b.md5);
            if (failed == null)
            {
                Directory.CreateDirectory(directory);
                foreach (var bundle in bundles)
                {
                    File.Copy(bundle.downloadInfo.path, Path.Combine(directory, bundle.name), true);
                }
                File.WriteAllText(versionFile, index);
            }
            foreach (var bundle in bundles)
            {
                bundle.downloadInfo.Dismiss();
            }

            if (failed != null)
            {
                // A bundle that came whole but differs from the index's MD5 fails on its checksum.
                var reason = failed.downloadInfo.state == DownloadManager.Info.State.Downloaded ? PrefetchedFile.Result.WrongChecksum : failed.downloadInfo.result;
                Debug.LogWarning("[AssetBundles] bundle " + failed.downloadInfo.url + " failed: " + reason);
                state = State.Failed;
                yield break;
            }

            foreach (var bundle in bundles)
            {
                bundle.assetBundle = AssetBundle.CreateFromFile(Path.Combine(directory, bundle.name));
            }
            checkStatus = CheckStatus.UpToDate;
            state = State.Succeeded;
        }

        private void Unload()
        {
            foreach (var bundle in assetBundleInfo.Where(b => b.assetBundle != null))
            {
                bundle.assetBundle.Unload(false);
                bundle.assetBundle = null;
            }
        }

        // Null when a line is not "name size md5".
        private static List<AssetBundleInfo> Parse(string index)
        {
            var bundles = new List<AssetBundleInfo>();
            foreach (var line in index.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                var fields = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                long size;
                if (fields.Length != 3 || !long.TryParse(fields[1], out size))
                {
                    return null;
                }
                bundles.Add(new AssetBundleInfo { name = fields[0], Size = size, md5 = fields[2].ToLowerInvariant() });
            }
            return bundles;
        }

        private static string MD5OfFile(string path)
        {
            return File.Exists(path) ? MD5Of(File.ReadAllBytes(path)) : null;
        }

        private static string MD5Of(byte[] bytes)
        {
            return Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant();
        }
    }
}
