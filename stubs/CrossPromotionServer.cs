// Stand-in for the cross-promotion server (a game's server that can't be had here): started in-process on a free loopback port, it speaks the client's protocol with its own small campaign list.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using StbImageWriteSharp;

public sealed class CrossPromotionServer : IDisposable
{
    private static readonly (string appName, string appUrl, string appBundleId)[] campaigns =
    {
        ("Paper Boats", "https://apps.example.com/paper-boats", "com.example.paperboats"),
        ("Stack Tower", "https://apps.example.com/stack-tower", "com.example.stacktower"),
        ("Arena", "https://apps.example.com/arena", "com.example.arena"),
    };

    private readonly HttpListener listener = new HttpListener();
    private readonly Func<string, string> encrypt;
    private readonly Func<string, string> decrypt;

    /// <summary>The protocol's cipher is the client's own, so the host hands it in.</summary>
    public CrossPromotionServer(Func<string, string> encrypt, Func<string, string> decrypt)
    {
        this.encrypt = encrypt;
        this.decrypt = decrypt;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        listener.Prefixes.Add(Url + "/");
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public string Url { get; }

    /// <summary>The decrypted JSON of each click that reached /api/action.</summary>
    public List<string> Clicks { get; } = new List<string>();

    public int ImageDownloads { get; private set; }

    private void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            int status = 200;
            byte[] body;
            try
            {
                body = Answer(context.Request, ref status);
            }
            catch (Exception e)
            {
                status = 400;
                body = Encoding.UTF8.GetBytes(e.Message);
            }
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(body);
            context.Response.Close();
        }
    }

    private byte[] Answer(HttpListenerRequest request, ref int status)
    {
        string path = request.Url.AbsolutePath;
        if (request.HttpMethod == "GET" && path.StartsWith("/images/"))
        {
            ImageDownloads++;
            using var png = new MemoryStream();
            new ImageWriter().WritePng(Enumerable.Repeat((byte)255, 8 * 8 * 4).ToArray(), 8, 8, ColorComponents.RedGreenBlueAlpha, png);
            return png.ToArray();
        }
        if (request.HttpMethod != "POST" || (path != "/api/ads" && path != "/api/action"))
        {
            status = 404;
            return Array.Empty<byte>();
        }
        using var reader = new StreamReader(request.InputStream);
        string data = decrypt(JsonDocument.Parse(reader.ReadToEnd()).RootElement.GetProperty("data").GetString());
        if (path == "/api/action")
        {
            lock (Clicks) Clicks.Add(data);
            return Encoding.UTF8.GetBytes("{}");
        }
        JsonElement ask = JsonDocument.Parse(data).RootElement;
        var offers = campaigns.Where(c => c.appBundleId != ask.GetProperty("bundleId").GetString()).ToArray();
        var app = offers[ask.GetProperty("sessionId").GetInt32() % offers.Length];
        string result = JsonSerializer.Serialize(new { imageUrl = Url + "/images/" + app.appBundleId + ".png", app.appName, app.appUrl, app.appBundleId, version = 1 });
        return Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { data = encrypt(result) }));
    }

    public void Dispose() => listener.Close();
}
