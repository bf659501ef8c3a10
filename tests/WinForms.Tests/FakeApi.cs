/*
 * Serves HTTP on a free port from one background thread, handling one request at a time. Tests
 * fill Replies keyed by "METHOD /path". Each request is queued into Requests before its reply is
 * looked up, so Single and Take can check what was sent, including the x-api-key header and the
 * body. The query string is recorded but is not part of the key.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace WinForms.Tests;

/// <summary>
/// A web API on a free port (any host name; Url names 127.0.0.1): answers "METHOD /path" from canned JSON the test sets
/// (404 otherwise) and records every request.
/// </summary>
public sealed class FakeApi : IDisposable
{
    public sealed class Request { public string Method, Path, Query, ApiKey, Body; }

    private readonly HttpListener listener = new HttpListener();
    public readonly ConcurrentDictionary<string, string> Replies = new ConcurrentDictionary<string, string>();
    public readonly ConcurrentQueue<Request> Requests = new ConcurrentQueue<Request>();
    public int Port { get; }
    public string Url => $"http://127.0.0.1:{Port}/";

    public FakeApi()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // The wildcard prefix accepts any host name in the request.
        listener.Prefixes.Add($"http://*:{Port}/");
        listener.Start();
        // A background thread, so it does not keep the test process alive.
        new Thread(Serve) { IsBackground = true }.Start();
    }

    /// <summary>
    /// Single throws unless exactly one matching request was recorded.
    /// </summary>
    public Request Single(string method, string path) => Take(method, path).Single();

    public Request[] Take(string method, string path) => Requests.Where(r => r.Method == method && r.Path == path).ToArray();

    private void Serve()
    {
        while (true)
        {
            HttpListenerContext ctx;
            // Closing the listener in Dispose makes GetContext throw, which ends the loop.
            try { ctx = listener.GetContext(); } catch { return; }
            using (var reader = new StreamReader(ctx.Request.InputStream))
            {
                var request = new Request
                {
                    Method = ctx.Request.HttpMethod, Path = ctx.Request.Url.AbsolutePath, Query = ctx.Request.Url.Query,
                    ApiKey = ctx.Request.Headers["x-api-key"], Body = reader.ReadToEnd()
                };
                Requests.Enqueue(request);
                // An unknown route gets 404 with the body {}.
                bool found = Replies.TryGetValue(request.Method + " " + request.Path, out string json);
                byte[] bytes = Encoding.UTF8.GetBytes(found ? json : "{}");
                ctx.Response.StatusCode = found ? 200 : 404;
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }
    }

    public void Dispose() => listener.Close();
}
