using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;
using Zenmetor.AssetBundles;

/// <summary>
/// Downloadable packs served from a listener on 127.0.0.1, the FPS/memory recorder and the movie player.
/// One content server serves the whole run; each test names a pack folder of its own in dlc.xml.
/// </summary>
public class DlcTests : IDisposable
{
    static readonly HttpListener listener = new HttpListener();
    static readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
    static readonly List<string> requests = new List<string>();
    static readonly List<string> posted = new List<string>();
    static readonly string url;
    readonly string pack = Guid.NewGuid().ToString("N") + "/";

    static DlcTests()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        url = "http://127.0.0.1:" + port + "/";
        listener.Prefixes.Add(url);
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("GAME_CONTENT_URL", null);
    }

    static void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = listener.GetContext(); } catch { return; }
            string path = context.Request.Url.AbsolutePath.TrimStart('/');
            byte[] body;
            string form = new System.IO.StreamReader(context.Request.InputStream).ReadToEnd();
            lock (files) { requests.Add(path); posted.Add(form); files.TryGetValue(path, out body); }
            if (body == null) context.Response.StatusCode = 404;
            else
            {
                // The body's MD5 in base64, as RFC 1864 has a server send it.
                context.Response.AddHeader("Content-MD5", Convert.ToBase64String(MD5.HashData(body)));
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            context.Response.Close();
        }
    }

    static int Requests(string path) { lock (files) return requests.Count(r => r == path); }

    int BundleRequests() { return Requests("content/" + pack + "suit.bundle"); }

    // The remote config names the pack hd_pack that the black suit's data row requires; its index lists one
    // bundle with its size and MD5.
    void ServePack(byte[] bundle, string md5 = null)
    {
        lock (files)
        {
            files["content/dlc.xml"] = Encoding.UTF8.GetBytes("<dlc variant=\"A\"><pack id=\"hd_pack\" url=\"" + pack + "index.txt\" /></dlc>");
            files["content/" + pack + "suit.bundle"] = bundle;
            md5 = md5 ?? Convert.ToHexString(MD5.HashData(bundle)).ToLowerInvariant();
            files["content/" + pack + "index.txt"] = Encoding.UTF8.GetBytes("suit.bundle " + bundle.Length + " " + md5 + "\n");
        }
    }

    static byte[] Bundle(int size) { return Enumerable.Range(0, size).Select(i => (byte)(i * 7)).ToArray(); }

    // A game that started on an earlier test's config takes this test's at its 30-second config check.
    string StartGame(string folder = null)
    {
        Environment.SetEnvironmentVariable("GAME_CONTENT_URL", url + "content");
        if (folder != null) TestGame.Start(folder);
        else folder = TestGame.StartPastTutorial();
        FramesUntil(() => Singleton.dlc.GetIndexInfo("hd_pack")?.url == url + "content/" + pack + "index.txt");
        return folder;
    }

    static CostumeShopItem Suit() { return Singleton.shopData.GetCostumeShopItemByCostume("suit_black"); }

    static DLCHandler.PacksState State(CostumeShopItem item)
    {
        float size, loaded;
        return item.GetDLCPacksState(out size, out loaded);
    }

    static void FramesUntil(Func<bool> done)
    {
        var until = DateTime.Now.AddSeconds(20);
        while (!done() && DateTime.Now < until) { Engine.Frame(); Thread.Sleep(2); }
    }

    // The black suit's plate, tapped in the costumes shop; the suit shows from level 4.
    static ShopScreen TapTheBlackSuit()
    {
        var stats = Singleton.playerInfo.stats;
        if (stats.level < 4) stats.xp = stats.GetLevelXP(4);
        stats.levelUpState = 0;
        Singleton.nui.OpenShopScreenCostumes();
        Engine.Frame();
        var shop = Singleton.nui.windowManager.FindActiveWindowOfType<ShopScreen>();
        shop.GetComponentsInChildren<CommonShopItemPlate>().Single(p => p.item == Suit()).gameObject.SendMessage("OnClick");
        Engine.Frame();
        return shop;
    }

    // The download status that the open shop shows.
    static string DownloadText() { return TestGame.Window<ShopScreen>().GetComponentInChildren<DLCLoadingInfo>().GetComponentInChildren<UILabel>().text; }

    static bool ShowsBuy(ShopScreen shop) { return shop.GetComponentsInChildren<UILabel>().Any(l => l.text == "BUY"); }

    // The pack's bundle holds the black suit's shop image.
    [Fact]
    public void ALockedSuitsPackDownloadsIsCheckedAndCachedAndIsReadFromTheCacheNextTime()
    {
        const string image = "Assets/UI/Shop/Textures/Bundles/Shop/Suit_Black";
        ServePack(Encoding.UTF8.GetBytes(image + "\n").Concat(Bundle(200000)).ToArray());
        string folder = StartGame();
        Assert.True(Suit().IsLockedByDLC());

        ShopScreen shop = TapTheBlackSuit();
        Assert.StartsWith("DOWNLOADING...", DownloadText());
        Assert.False(ShowsBuy(shop));
        FramesUntil(() => ShowsBuy(shop));
        Assert.True(ShowsBuy(shop));
        Assert.False(Suit().IsLockedByDLC());
        Assert.Equal(1, BundleRequests());
        // The pack arrived with the shop open: the suit's plate shows the image from the pack's bundle.
        CommonShopItemPlate plate = shop.GetComponentsInChildren<CommonShopItemPlate>().Single(p => p.item == Suit());
        Assert.Same(Singleton.dlc.GetIndexInfo("hd_pack").assetBundleInfo.Single().assetBundle.Load(image, typeof(Texture)), plate.icon.mainTexture);

        // The next run finds the pack in its cache: the bundle is loaded from there, not fetched again.
        StartGame(folder);
        Assert.False(Suit().IsLockedByDLC());
        IndexInfo.AssetBundleInfo bundle = Singleton.dlc.GetIndexInfo("hd_pack").assetBundleInfo.Single();
        Assert.NotNull(bundle.assetBundle);
        Assert.Null(bundle.downloadInfo);
        Assert.Equal(1, BundleRequests());
        // The suit's plate in the shop shows the image from the loaded bundle, not the one in Resources.
        plate = TapTheBlackSuit().GetComponentsInChildren<CommonShopItemPlate>().Single(p => p.item == Suit());
        Assert.Same(bundle.assetBundle.Load(image, typeof(Texture)), plate.icon.mainTexture);
    }

    // A bundle that does not match the MD5 in its index fails the download: nothing is cached and the item stays
    // locked; tapping it again once the server is right downloads it.
    [Fact]
    public void ADownloadThatFailsLeavesThePackNotDownloadedAndTheItemLocked()
    {
        ServePack(Bundle(5000), "00000000000000000000000000000000");
        StartGame();

        ShopScreen shop = TapTheBlackSuit();
        FramesUntil(() => State(Suit()) != DLCHandler.PacksState.InProgress);
        Engine.Frames(30); // past the shop's next look at the item
        Assert.Equal("DOWNLOAD FAILED", DownloadText());
        Assert.False(Singleton.dlc.GetIndexInfo("hd_pack").isCached);
        Assert.True(Suit().IsLockedByDLC());
        Assert.False(ShowsBuy(shop));

        ServePack(Bundle(5000));
        shop = TapTheBlackSuit();
        FramesUntil(() => ShowsBuy(shop));
        Assert.False(Suit().IsLockedByDLC());
    }

    // The handler checks cached packs 5 seconds after it starts: an index that changed on the server marks the
    // cache outdated, which locks the item until the new pack is downloaded.
    [Fact]
    public void AChangedIndexMarksTheCacheOutdated()
    {
        ServePack(Bundle(5000));
        string folder = StartGame();
        Suit().DownloadDLC();
        FramesUntil(() => State(Suit()) != DLCHandler.PacksState.InProgress);
        StartGame(folder);
        ServePack(Bundle(6000));

        IndexInfo index = Singleton.dlc.GetIndexInfo("hd_pack");
        FramesUntil(() => index.checkStatus == IndexInfo.CheckStatus.Outdated);
        Assert.Equal(IndexInfo.CheckStatus.Outdated, index.checkStatus);
        Assert.True(Suit().IsLockedByDLC());

        Suit().DownloadDLC();
        FramesUntil(() => State(Suit()) != DLCHandler.PacksState.InProgress);
        Assert.False(Suit().IsLockedByDLC());
        Assert.Equal(2, BundleRequests());
    }

    // A recorder as a scene holds it: the checker (which the base data requires), its data and both stores.
    [Fact]
    public void TheRecordersRecordHoldsFpsMemorySceneAndPlatformAndReachesBothStores()
    {
        TestGame.StartPastTutorial();
        var logged = new List<string>();
        Application.LogCallback grab = (text, trace, type) => { lock (logged) logged.Add(text); };
        var recorder = new GameObject("FPSMem");
        recorder.AddComponent<FPSMemDataBase>();
        recorder.AddComponent<FPSMemDataScene>();
        recorder.AddComponent<FPSMemDataPlatform>();
        recorder.AddComponent<FPSMemStoreConsole>();
        recorder.AddComponent<FPSMemStoreWeb>().WebStoreAddress = url + "fps";
        Application.logMessageReceived += grab;
        try { Engine.Frames(160); }
        finally { Application.logMessageReceived -= grab; }

        string line;
        lock (logged) line = logged.Single(l => l.Contains("fps: "));
        Assert.Contains("fps: 30", line);
        Assert.Matches("mem: [1-9][0-9]*", line);
        Assert.Contains("scene: " + Application.loadedLevelName, line);
        Assert.NotEqual("", Application.loadedLevelName);
        Assert.Contains("platform: Android", line);
        FramesUntil(() => Requests("fps") == 1);
        string form;
        lock (files) form = posted[requests.IndexOf("fps")];
        Assert.Contains("platform=Android", form);
    }

    [Fact]
    public void AMoviePlayedToItsEndCallsBack()
    {
        Engine.Reset();
        bool played = false;
        MoviePlayer.PlayMovie("Intro.mov", true, () => played = true);
        Engine.Frames(5);
        Assert.False(played);
        Engine.Frames(10);
        Assert.True(played);
        Engine.Frame();
        Assert.Null(GameObject.Find("MoviePlayer"));
    }
}
