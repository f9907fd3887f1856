using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class FPSMemStoreTests
{
    static FPSMemRecord Record()
    {
        var record = new FPSMemRecord();
        record.Add("fps", 30);
        record.Add("mem", 12);
        return record;
    }

    [Fact]
    public void ConsoleStoreLogsEachRecordAsOneLine()
    {
        string logged = null;
        Application.LogCallback grab = (text, trace, type) => logged = text;
        Application.logMessageReceived += grab;
        try { new GameObject("store").AddComponent<FPSMemStoreConsole>().Store(new[] { Record() }); }
        finally { Application.logMessageReceived -= grab; }
        Assert.Equal("fps: 30, mem: 12", logged);
    }

    [Fact]
    public void WebStorePostsTheRecordAsAForm()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/fps/");
        listener.Start();
        var pending = listener.GetContextAsync();

        var store = new GameObject("store").AddComponent<FPSMemStoreWeb>();
        store.WebStoreAddress = "http://127.0.0.1:" + port + "/fps/";
        store.Store(new[] { Record() });

        Assert.True(pending.Wait(10000));
        var context = pending.Result;
        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
        context.Response.Close();
        Assert.Equal("POST", context.Request.HttpMethod);
        Assert.Equal("fps=30&mem=12", body);
    }
}
