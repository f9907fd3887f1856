namespace Zenmetor.AssetBundles
{
    using System;
    using System.IO;
    using Zenmetor.AssetBundles.Internal;

    /// <summary>
    /// Starts downloads of single files over HTTP. Each runs on its own background threads as a
    /// PrefetchedFile, in a temporary folder of its own, so two downloads of the same URL never
    /// share a file; its Info is polled from the main thread.
    /// </summary>
    public static class DownloadManager
    {
        private const int TIMEOUT = 30000; // milliseconds without a byte received

        public class Info
        {
            public enum State
            {
                InProgress,
                Downloaded,
                Failed
            }

            private readonly PrefetchedFile file;

            internal Info(string url)
            {
                var name = Path.GetFileName(url.Contains("?") ? url.Remove(url.IndexOf("?")) : url);
                file = new PrefetchedFile(url, TIMEOUT, Guid.NewGuid().ToString("N") + "-" + name);
                file.Prefetch();
            }

            public string url { get { return file.remoteURL; } }

            // Ready means received whole and checked against the headers the server sent; every
            // other final result of the PrefetchedFile (a Timeout flag included) is a failure.
            public State state
            {
                get
                {
                    switch (file.result)
                    {
                        case PrefetchedFile.Result.Unknown:
                        case PrefetchedFile.Result.Prefetching:
                        case PrefetchedFile.Result.Checking:
                            return State.InProgress;
                        case PrefetchedFile.Result.Ready:
                            return State.Downloaded;
                        default:
                            return State.Failed;
                    }
                }
            }

            public PrefetchedFile.Result result { get { return file.result; } }

            // From 0 to 1; 0 until the headers have come.
            public float ReceivingProgress { get { return state == State.Downloaded ? 1f : file.progress; } }

            // The downloaded file, there until Dismiss.
            public string path { get { return new Uri(file.localURL).LocalPath; } }

            public void Dismiss()
            {
                file.Dismiss();
            }
        }

        public static Info Download(string url)
        {
            return new Info(url);
        }
    }
}
