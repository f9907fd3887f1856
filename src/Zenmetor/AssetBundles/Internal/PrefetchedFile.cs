/*
 * Downloads one remote file over HTTP into its own folder under the temporary cache, then checks
 * its length and MD5 against the response headers. Prefetch runs StartGetBody on a background
 * thread, which issues an async GET, and GetBodyResponse then GetBodyStream continue on I/O
 * callbacks, writing packets to disk through a 64 KiB buffer. A Watcher thread shares the same
 * Download object and counts idle milliseconds under watcherLocker, and each callback resets that
 * count. Callers poll result and progress. Failures go through DispatchException, which deletes
 * the folder and picks the failure Result.
 */
namespace Zenmetor.AssetBundles.Internal
{
    #region Using statements

    using System;
    using System.IO;
    using System.Net;
    using System.Security.Cryptography;
    using System.Threading;
    using UnityEngine;

    #endregion

    public class PrefetchedFile
    {
        #region Auxiliary class

        private class Logger : LoggerSingleton<Logger>
        {
            // Constructor
            public Logger()
            {
                SetLoggerName("Package.AssetBundles.DownloadManager.PrefetchedFile");
            }
        }

        #endregion

        #region Constants

        /// <summary>
        /// Uses forward slashes and has no trailing slash, so the "{0}/{1}" join in
        /// localPartFilename yields single separators.
        /// </summary>
        private static readonly string AGGREGATED_DIRECTORY = Path.Combine(Application.temporaryCachePath, "INTERMEDIATEASSETBUNDLESCACHE").Replace('\\', '/').TrimEnd('/');
        private const int PACKET_SIZE = 1448; // Maximum Transfer Unit (MTU 1500) - IPv4 Header (20) - TCP Header (20) - TCP Time Stamps (12)
        /// <summary>
        /// GetBodyStream splits a packet across a flush at most once, so this must be at least
        /// PACKET_SIZE for the carried-over part to fit at the start of the emptied buffer.
        /// </summary>
        private const int BUFFER_SIZE = 65536; // it should be greater or equal to PACKET_SIZE

        #endregion

        #region Auxiliary classes and enumerations

        /// <summary>
        /// The constructor sets Prefetching and MakeSure sets Checking, then ends in Ready or
        /// WrongChecksum. Watcher sets Timeout, and DispatchException sets the remaining failures.
        /// </summary>
        public enum Result
        {
            Unknown,
            Prefetching,
            Timeout,
            NotAvailableOnline,
            NoFreeSpace,
            BadInternetConnection,
            Checking,
            WrongChecksum,
            Ready
        }

        private class Headers
        {
            public int statusCode;
            public string entityTag;
            public long contentLength;
            public string contentMD5;
            public string server;
        }

        /// <summary>
        /// Per-request state passed as AsyncState from callback to callback and to the Watcher
        /// thread. Of its fields, only watcherTimeout is accessed under watcherLocker.
        /// </summary>
        private class Download
        {
            public byte[] packet;
            public int packetSize;
            /// <summary>
            /// Bytes received so far; progress divides this by Content-Length.
            /// </summary>
            public int aggregatedPacketSize;

            public byte[] buffer;
            public int bufferSize;
            /// <summary>
            /// Bytes written to the file. It equals the received count only after the last partial
            /// buffer is flushed, and MakeSure compares it with Content-Length.
            /// </summary>
            public int aggregatedBufferSize;

            public HttpWebRequest httpWebRequest;
            public HttpWebResponse httpWebResponse;
            public PrefetchedFile.Headers headers;

            public FileStream fileStream;
            public Stream httpWebResponseStream;

            public object watcherLocker;
            /// <summary>
            /// Idle milliseconds since the last callback. It is reset to 0 by each callback and
            /// raised by 500 on each Watcher tick. Setting it to -1 stops the Watcher.
            /// </summary>
            public int watcherTimeout;

            public Download()
            {
                packet = new byte[PACKET_SIZE];
                buffer = new byte[BUFFER_SIZE];

                watcherLocker = new object();
            }
        }

        #endregion

        #region Constructors

        public PrefetchedFile(String url, int timeout, string filename)
        {
            remoteURL = url;

            this.timeout = timeout;
            this.segmentCount = 1;

            retryCount = 0;

            // Without an explicit name, the last URL path segment with the query removed is used;
            // for example ".../bundles/level1.pack?v=2" gives "level1.pack".
            localFilenameOnly = filename ?? Path.GetFileName(url.Contains("?") ? url.Remove(url.IndexOf("?")) : url);

            result = Result.Prefetching;
        }

        #endregion

        #region Properties

        public String remoteURL { get; private set; }
        public String localURL { get { return string.Format("file://{0}", localPartFilename); } }
        public int timeout { get; private set; }
        public int segmentCount { get; private set; }
        public int retryCount { get; private set; }
        /// <summary>
        /// Fraction of Content-Length received; for example, 32768 of 131072 bytes gives 0.25. It
        /// stays 0 until headers arrive, and also when the server sends no positive length.
        /// </summary>
        public float progress
        {
            get
            {
                var progress = 0f;

                if (
                    (downloadForProgress != null)
                    && (downloadForProgress.headers != null)
                    && (downloadForProgress.headers.contentLength > 0)
                    )
                {
                    progress = (float)downloadForProgress.aggregatedPacketSize / (float)downloadForProgress.headers.contentLength;
                }

                return progress;
            }
        }
        public Result result { get; private set; }

        private string localFilenameOnly { get; set; }
        /// <summary>
        /// Each file gets its own folder, named after the file with dots turned into underscores.
        /// For example, "level1.pack" is stored as
        /// ".../INTERMEDIATEASSETBUNDLESCACHE/level1_pack/level1.pack".
        /// </summary>
        private string localDirectory { get { return Path.Combine(AGGREGATED_DIRECTORY, Path.GetFileName(localFilenameOnly).Replace('.', '_')).Replace('\\', '/').TrimEnd('/'); } }
        private string localPartFilename { get { return string.Format("{0}/{1}", localDirectory, localFilenameOnly); } }

        private Download downloadForProgress { get; set; }

        #endregion

        #region Public interface

        /// <summary>
        /// Returns at once. The download runs on a background thread, which does not keep the
        /// process alive, so result must be polled for the outcome.
        /// </summary>
        public void Prefetch()
        {
            var prefetch = new Thread(new ThreadStart(Start));
            prefetch.IsBackground = true;
            prefetch.Start();
        }

        /// <summary>
        /// Deletes the file's folder recursively, and returns false if that throws, for example
        /// when the folder does not exist. DispatchException uses it to drop partial data.
        /// </summary>
        public bool Dismiss()
        {
            var folderRemoved = false;

            try
            {
                Directory.Delete(localDirectory, true);

                folderRemoved = true;
            }
            catch (Exception) { }

            return folderRemoved;
        }

        #endregion

        #region Internal implementation

        private void Start()
        {
            StartGetBody();
        }

        /// <summary>
        /// Redirects are not followed, so a 3xx status reaches OnResponse outside its success set
        /// and ends as NotAvailableOnline. A non-HTTP URL throws NotImplementedException, which
        /// StartGetBody reports as BadInternetConnection.
        /// </summary>
        private HttpWebRequest CreateHttpWebRequest()
        {
            try
            {
                var webRequest = WebRequest.Create(remoteURL);
                if (webRequest is HttpWebRequest)
                {
                    var httpWebRequest = (HttpWebRequest)webRequest;

                    httpWebRequest.AllowAutoRedirect = false;

                    httpWebRequest.KeepAlive = false;

                    return httpWebRequest;
                }
                else
                {
                    var message = string.Format("{0} does not implement request for header to \"{1}\" by use of {2}", GetType().Name, remoteURL, webRequest.GetType().Name);
                    
                    throw new NotImplementedException(message);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Each field is read in its own try, so a missing header keeps its default. A missing or
        /// unparsable Content-Length stays 0, which turns off pre-sizing, progress and the length
        /// check.
        /// </summary>
        private PrefetchedFile.Headers GetResponseHeaders(HttpWebResponse httpWebResponse)
        {
            var headers = new PrefetchedFile.Headers();

            if (httpWebResponse != null)
            {
                try { headers.statusCode = (int)httpWebResponse.StatusCode; }
                catch { }

                try { headers.entityTag = httpWebResponse.Headers[HttpResponseHeader.ETag]; }
                catch { }

                try { headers.contentLength = long.Parse(httpWebResponse.Headers[HttpResponseHeader.ContentLength]); }
                catch { }

                try { headers.contentMD5 = httpWebResponse.Headers[HttpResponseHeader.ContentMd5]; }
                catch { }

                try { headers.server = httpWebResponse.Headers[HttpResponseHeader.Server]; }
                catch { }
            }

            return headers;
        }

        /// <summary>
        /// Closes any streams the download opened, deletes the folder, and maps the cause to a
        /// Result. A null exception (bad status or no response) gives NotAvailableOnline, an
        /// IOException gives NoFreeSpace, and anything else gives BadInternetConnection. It then
        /// sets the counter to -1 so the Watcher exits.
        /// </summary>
        private void DispatchException(PrefetchedFile.Download download, Exception exception)
        {
            if (download != null)
            {
                if (download.httpWebResponseStream != null)
                {
                    download.httpWebResponseStream.Close();
                }

                if (download.httpWebResponse != null)
                {
                    download.httpWebResponse.Close();
                }

                if (download.fileStream != null)
                {
                    download.fileStream.Close();
                }
            }

            Dismiss();

            var result = Result.Unknown;

            if (exception == null)
            {
                result = Result.NotAvailableOnline;
            }
            else if (exception is IOException)
            {
                result = Result.NoFreeSpace;
            }
            else
            {
                result = Result.BadInternetConnection;
            }

            if (download != null)
            {
                lock (download.watcherLocker)
                {
                    // A counter already below zero means a callback found the idle limit passed.
                    // For example, GetBodyStream sees 3500 against a 3000 ms timeout, sets -1 and
                    // passes null, so the outcome becomes BadInternetConnection instead of
                    // NotAvailableOnline.
                    if (download.watcherTimeout < 0)
                    {
                        result = Result.BadInternetConnection;
                    }

                    download.watcherTimeout = -1;
                }
            }

            this.result = result;
        }

        /// <summary>
        /// Runs on its own thread for one download, adding 500 to the idle counter every 500 ms, so
        /// timeout is in milliseconds. While the counter exceeds timeout, each tick sets result to
        /// Timeout. The thread exits only after another path sets the counter negative.
        /// </summary>
        private void Watcher(object obj)
        {
            var download = (PrefetchedFile.Download)obj;

            while (true)
            {
                Thread.Sleep(500);
                
                lock(download.watcherLocker)
                {
                    if (download.watcherTimeout >= 0)
                    {
                        // Saturates at int.MaxValue, because overflowing to a negative value would
                        // be read as the stop signal.
                        if (download.watcherTimeout <= int.MaxValue - 500)
                        {
                            download.watcherTimeout += 500;
                        }
                        else
                        {
                            download.watcherTimeout = int.MaxValue;
                        }

                        if (download.watcherTimeout > timeout)
                        {
                            result = Result.Timeout;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Creates the request and the Download, publishes the Download for progress, starts the
        /// Watcher, and then issues the async GET. All later work happens in GetBodyResponse.
        /// </summary>
        private void StartGetBody()
        {
            PrefetchedFile.Download download = null;

            try
            {
                var httpWebRequest = CreateHttpWebRequest();

                httpWebRequest.Method = "GET";

                download = new Download();
                download.httpWebRequest = httpWebRequest;

                downloadForProgress = download;

                var watcher = new Thread(new ParameterizedThreadStart(Watcher));
                watcher.IsBackground = true;
                watcher.Start(download);

                httpWebRequest.BeginGetResponse(GetBodyResponse, download);
            }
            catch (Exception exception)
            {
                DispatchException(download, exception);
            }
        }

        private void GetBodyResponse(IAsyncResult asyncResult)
        {
            PrefetchedFile.Download download = null;

            try
            {
                // Both the normal path and the ProtocolError path run this, so each reads headers,
                // checks status and idle time, and opens the file the same way.
                Action<HttpWebResponse> OnResponse = delegate(HttpWebResponse httpWebResponse)
                {
                    download.headers = GetResponseHeaders(download.httpWebResponse);

                    var successResponse = false;

                    if (download.headers != null)
                    {
                        switch (download.headers.statusCode)
                        {
                            case (int)HttpStatusCode.OK:
                            case (int)HttpStatusCode.Created:
                            case (int)HttpStatusCode.Accepted:
                            case (int)HttpStatusCode.NonAuthoritativeInformation:
                            case (int)HttpStatusCode.PartialContent:
                                {
                                    successResponse = true;
                                }
                                break;

                            default:
                                break;
                        }
                    }

                    var timedOut = false;

                    // A response that arrives after the idle limit counts as failed. Otherwise the
                    // counter restarts at 0 for the first body read.
                    lock (download.watcherLocker)
                    {
                        if (download.watcherTimeout > timeout)
                        {
                            download.watcherTimeout = -1;

                            timedOut = true;
                        }
                        else
                        {
                            download.watcherTimeout = 0;
                        }
                    }

                    if (successResponse && !timedOut && download.httpWebRequest.HaveResponse)
                    {
                        if (!Directory.Exists(localDirectory))
                        {
                            Directory.CreateDirectory(localDirectory);
                        }

                        download.fileStream = new FileStream(localPartFilename, FileMode.Create);
                        // The file is pre-sized to Content-Length, then reopened so writing starts
                        // at offset 0 in the reserved space. A length that does not fit can raise
                        // an IOException here, which is reported as NoFreeSpace.
                        if (download.headers.contentLength > 0)
                        {
                            download.fileStream.SetLength(download.headers.contentLength);

                            download.fileStream.Flush();

                            download.fileStream.Close();

                            download.fileStream = new FileStream(localPartFilename, FileMode.Open);
                        }

                        download.httpWebResponseStream = download.httpWebResponse.GetResponseStream();
                        // Starts the read chain. Each GetBodyStream call issues the next BeginRead
                        // until a read returns 0.
                        download.httpWebResponseStream.BeginRead(download.packet, 0, PACKET_SIZE, GetBodyStream, download);
                    }
                    else
                    {
                        DispatchException(download, null);
                    }
                };

                try
                {
                    download = (PrefetchedFile.Download)asyncResult.AsyncState;

                    download.httpWebResponse = (HttpWebResponse)download.httpWebRequest.EndGetResponse(asyncResult);
                    OnResponse(download.httpWebResponse);
                }
                catch (Exception exception)
                {
                    var avoidException = false;
                    if (exception is WebException)
                    {
                        var webException = (WebException)exception;
                        var webExceptionStatus = webException.Status;
                        // For a 4xx or 5xx status, EndGetResponse throws with the response
                        // attached. That response goes through OnResponse, so it is handled like
                        // any other non-success status.
                        if (webExceptionStatus == WebExceptionStatus.ProtocolError)
                        {
                            avoidException = true;
                            download.httpWebResponse = (HttpWebResponse)webException.Response;
                            OnResponse(download.httpWebResponse);
                        }
                    }

                    if (!avoidException)
                    {
                        // Any other exception reaches the outer catch and DispatchException.
                        throw;
                    }
                }
            }
            catch (Exception exception2)
            {
                DispatchException(download, exception2);
            }
        }

        private void GetBodyStream(IAsyncResult asyncResult)
        {
            PrefetchedFile.Download download = null;

            try
            {
                download = (PrefetchedFile.Download)asyncResult.AsyncState;

                download.packetSize = download.httpWebResponseStream.EndRead(asyncResult);

                var timedOut = false;

                lock (download.watcherLocker)
                {
                    if (download.watcherTimeout > timeout)
                    {
                        download.watcherTimeout = -1;

                        timedOut = true;
                    }
                    else
                    {
                        download.watcherTimeout = 0;
                    }
                }

                if (!timedOut)
                {
                    if (download.packetSize > 0)
                    {
                        // Fills the buffer, and when a packet overflows it, writes the full buffer
                        // and carries the rest over. For example, with 65000 bytes held and a
                        // 1448-byte packet, 536 bytes complete the buffer, 65536 are written, and
                        // the other 912 start the next buffer.
                        var freeSpace = BUFFER_SIZE - download.bufferSize;
                        var occupied = download.packetSize <= freeSpace ? download.packetSize : freeSpace;

                        Array.Copy(download.packet, 0, download.buffer, download.bufferSize, occupied);

                        download.bufferSize += occupied;
                        if (download.bufferSize == BUFFER_SIZE)
                        {
                            download.fileStream.Write(download.buffer, 0, download.bufferSize);
                            download.fileStream.Flush();

                            download.aggregatedBufferSize += download.bufferSize;

                            download.bufferSize = 0;

                            if (occupied < download.packetSize)
                            {
                                var remained = download.packetSize - occupied;

                                Array.Copy(download.packet, occupied, download.buffer, 0, remained);

                                download.bufferSize = remained;
                            }
                        }

                        download.aggregatedPacketSize += download.packetSize;

                        download.httpWebResponseStream.BeginRead(download.packet, 0, PACKET_SIZE, GetBodyStream, download);
                    }
                    else
                    {
                        // A zero-length read ends the body. The partial buffer is flushed, the
                        // streams are closed, and the counter is set to -1 so the Watcher exits
                        // before verification.
                        if (download.bufferSize > 0)
                        {
                            download.fileStream.Write(download.buffer, 0, download.bufferSize);
                            download.fileStream.Flush();

                            download.aggregatedBufferSize += download.bufferSize;

                            download.bufferSize = 0;
                        }
                        download.fileStream.Close();

                        if (download.httpWebResponseStream != null)
                        {
                            download.httpWebResponseStream.Close();
                        }

                        if (download.httpWebResponse != null)
                        {
                            download.httpWebResponse.Close();
                        }

                        lock (download.watcherLocker)
                        {
                            download.watcherTimeout = -1;
                        }

                        MakeSure(download);
                    }
                }
                else
                {
                    DispatchException(download, null);
                }
            }
            catch (Exception exception)
            {
                DispatchException(download, exception);
            }
        }

        /// <summary>
        /// Hashes the whole downloaded file and returns the digest as lowercase hex. It returns
        /// null if the file cannot be read, in which case MakeSure skips the digest comparisons.
        /// </summary>
        private string ComputeMD5()
        {
            string computedMD5 = null;
            try
            {
                using (var fileStreamForMD5 = new FileStream(localPartFilename, FileMode.Open))
                {
                    var hash = new MD5CryptoServiceProvider().ComputeHash(fileStreamForMD5);

                    computedMD5 = string.Empty;

                    foreach (byte byteValue in hash)
                    {
                        computedMD5 += byteValue.ToString("x2").ToLower();
                    }
                }
            }
            catch (Exception)
            {
                computedMD5 = null;
            }
            return computedMD5;
        }

        /// <summary>
        /// Converts hex digit pairs to bytes and encodes the result as Base64; a trailing odd digit
        /// is ignored.
        /// </summary>
        private static string HexToBase64(string hex)
        {
            var bytes = new byte[hex.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Checks the finished file and stops at the first mismatch with WrongChecksum. First the
        /// byte count is compared with a positive Content-Length, then the digest with Content-MD5,
        /// then the digest with the ETag when the Server header is "AmazonS3". The digest is
        /// computed at most once.
        /// </summary>
        private void MakeSure(PrefetchedFile.Download download)
        {
            result = Result.Checking;

            if (
                (download.headers.contentLength > 0) 
                && (download.headers.contentLength != download.aggregatedBufferSize)
                )
            {
                result = Result.WrongChecksum;

                return;
            }

            string computedMD5 = null;

            if (download.headers.contentMD5 != null)
            {
                computedMD5 = computedMD5 ?? ComputeMD5();

                // Content-MD5 is accepted either as hex compared case-insensitively or as the
                // Base64 of the digest compared exactly.
                if ((computedMD5 != null) && (download.headers.contentMD5.ToLower() != computedMD5.ToLower()) && (download.headers.contentMD5 != HexToBase64(computedMD5)))
                {
                    result = Result.WrongChecksum;

                    return;
                }
            }

            if (
                (download.headers.server == "AmazonS3")
                && (download.headers.entityTag != null)
                )
            {
                computedMD5 = computedMD5 ?? ComputeMD5();

                // The lowercased ETag must equal the lowercase hex digest wrapped in double
                // quotes.
                if ((computedMD5 != null) && (download.headers.entityTag.ToLower() != string.Format("\"{0}\"", computedMD5.ToLower())))
                {
                    result = Result.WrongChecksum;

                    return;
                }
            }

            result = Result.Ready;
        }

        #endregion
    }
}
