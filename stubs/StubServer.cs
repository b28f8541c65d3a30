// Stand-in for the Melvatec server (the real one is Melvatec's own sign-in, billing and usage
// service and is not rebuilt). It listens on 127.0.0.1, keeps everything in memory, and answers
// the app's calls with the shapes the app reads. Sign-in always refuses; sessions, usage, history,
// paid orders and updates exist only through a test's own calls under /stub/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

public partial class StubServer
{
    readonly int port;
    readonly HttpListener http = new HttpListener();
    readonly object gate = new object();
    static readonly JavaScriptSerializer Ser = new JavaScriptSerializer();

    const string Refused = "Passcode not accepted. Check the code; it may have expired or been revoked.";
    int loginStatus = 401;
    string loginMessage = Refused;
    readonly Dictionary<string, Dictionary<string, object>> sessions = new Dictionary<string, Dictionary<string, object>>();
    readonly Dictionary<string, Dictionary<string, object>> histories = new Dictionary<string, Dictionary<string, object>>();
    readonly Dictionary<string, List<Stream>> streams = new Dictionary<string, List<Stream>>();

    public StubServer(int port) { this.port = port; http.Prefixes.Add(Url + "/"); }
    public string Url { get { return "http://127.0.0.1:" + port; } }

    public void Start()
    {
        // Mono's listener and HTTP client both finish their work on the thread pool, which it grows
        // only slowly; in the tests' process a few blocked calls would stall every request for seconds.
        int w, io; ThreadPool.GetMinThreads(out w, out io);
        ThreadPool.SetMinThreads(Math.Max(w, 32), Math.Max(io, 32));
        http.Start();
        new Thread(() =>
        {
            while (http.IsListening)
            {
                HttpListenerContext c;
                try { c = http.GetContext(); } catch { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(c));
            }
        }) { IsBackground = true, Name = "stub" }.Start();
        new Thread(() => { while (http.IsListening) { Thread.Sleep(5000); Ping(); } }) { IsBackground = true }.Start();
    }

    public void Stop() { try { http.Stop(); } catch { } }

    static void Main(string[] args)
    {
        var s = new StubServer(args.Length > 0 ? int.Parse(args[0]) : 5080);
        s.Start();
        Console.WriteLine("Melvatec stand-in listening on " + s.Url);
        Thread.Sleep(Timeout.Infinite);
    }

    void Serve(HttpListenerContext c)
    {
        var path = c.Request.Url.AbsolutePath.TrimEnd('/');
        try
        {
            if (!(Sessions(c, path) || Checkout(c, path) || Update(c, path))) Error(c, 404, "Not found.");
        }
        catch (Exception e) { try { Error(c, 500, e.Message); } catch { } }
    }

    // ---- sign-in, sessions, usage, history ----

    bool Sessions(HttpListenerContext c, string path)
    {
        var m = c.Request.HttpMethod;
        var token = c.Request.Headers["x-api-key"];
        var parts = path.Split('/');
        if (m == "POST" && path == "/app/code/login")
        {
            Body(c);                                         // read, and refused all the same
            int status; string msg;
            lock (gate) { status = loginStatus; msg = loginMessage; }
            Error(c, status, msg);
        }
        else if (m == "POST" && path == "/stub/login")
        {
            var b = Body(c);
            lock (gate)
            {
                loginStatus = b.ContainsKey("status") ? Convert.ToInt32(b["status"]) : 401;
                loginMessage = b.ContainsKey("message") ? (string)b["message"] : loginStatus == 401 ? Refused : null;
            }
            Json(c, 200, new Dictionary<string, object>());
        }
        else if (m == "POST" && path == "/stub/sessions")
        {
            var b = Body(c);
            var tok = (string)b["token"];
            b.Remove("token");
            lock (gate) sessions[tok] = b;
            // A refused session drops its streams: they come back to the 403 below.
            if (b.ContainsKey("refused")) Send(tok, "", true);
            else Send(tok, "data: " + Ser.Serialize(b) + "\n\n", false);
            Json(c, 200, b);
        }
        else if (m == "POST" && parts.Length == 5 && parts[1] == "stub" && parts[2] == "sessions" && parts[4] == "end")
        {
            lock (gate) sessions.Remove(parts[3]);
            Send(parts[3], "event: end\ndata: {}\n\n", true);
            Json(c, 200, new Dictionary<string, object>());
        }
        else if (m == "POST" && parts.Length == 5 && parts[1] == "stub" && parts[2] == "sessions" && parts[4] == "history")
        {
            lock (gate) histories[parts[3]] = Body(c);
            Json(c, 200, new Dictionary<string, object>());
        }
        else if (!path.StartsWith("/app/code/usage") && !path.StartsWith("/app/code/history") && path != "/app/code/logout") return false;
        else
        {
            Dictionary<string, object> snap;
            lock (gate) sessions.TryGetValue(token ?? "", out snap);
            if (snap == null) { Error(c, 401, "Your session ended. Connect again to continue."); return true; }
            if (path == "/app/code/logout")
            {
                lock (gate) sessions.Remove(token);
                Send(token, "event: end\ndata: {}\n\n", true);
                Json(c, 200, new Dictionary<string, object>());
            }
            else if (path == "/app/code/usage") Json(c, 200, snap);
            else if (path == "/app/code/history") Json(c, 200, History(token, c.Request.QueryString["days"]));
            else if (path == "/app/code/usage/stream") Stream(c, token, snap);
            else return false;
        }
        return true;
    }

    // The last `days` days of what the test stored for this session.
    Dictionary<string, object> History(string token, string days)
    {
        Dictionary<string, object> h;
        lock (gate) histories.TryGetValue(token, out h);
        var all = h != null && h.ContainsKey("days") ? ((System.Collections.IEnumerable)h["days"]).Cast<object>().ToList() : new List<object>();
        int n;
        if (int.TryParse(days, out n) && n >= 0 && all.Count > n) all = all.Skip(all.Count - n).ToList();
        var r = new Dictionary<string, object> { { "days", all } };
        if (h != null) foreach (var k in new[] { "since", "dailyUsd" }) if (h.ContainsKey(k)) r[k] = h[k];
        return r;
    }

    void Stream(HttpListenerContext c, string token, Dictionary<string, object> snap)
    {
        object refused;
        if (snap.TryGetValue("refused", out refused) && refused is string) { Error(c, 403, (string)refused); return; }
        c.Response.StatusCode = 200;
        c.Response.ContentType = "text/event-stream";
        c.Response.SendChunked = true;
        var o = c.Response.OutputStream;
        var first = Encoding.UTF8.GetBytes("data: " + Ser.Serialize(snap) + "\n\n");
        o.Write(first, 0, first.Length); o.Flush();
        lock (gate)
        {
            List<Stream> l;
            if (!streams.TryGetValue(token, out l)) streams[token] = l = new List<Stream>();
            l.Add(o);
        }
    }

    // Writes to every open stream of a session; `last` closes them.
    void Send(string token, string text, bool last)
    {
        List<Stream> l;
        lock (gate) { if (!streams.TryGetValue(token, out l)) return; l = l.ToList(); if (last) streams.Remove(token); }
        var b = Encoding.UTF8.GetBytes(text);
        foreach (var o in l)
        {
            try { lock (o) { if (b.Length > 0) { o.Write(b, 0, b.Length); o.Flush(); } if (last) o.Close(); } }
            catch { lock (gate) { List<Stream> x; if (streams.TryGetValue(token, out x)) x.Remove(o); } }
        }
    }

    /// <summary>Closes every open usage stream, as a dropped connection would (tests: the app reconnects).</summary>
    public void Drop()
    {
        List<string> tokens;
        lock (gate) tokens = streams.Keys.ToList();
        foreach (var t in tokens) Send(t, "", true);
    }

    // A comment line keeps idle streams inside the app's read timeout.
    void Ping()
    {
        List<string> tokens;
        lock (gate) tokens = streams.Keys.ToList();
        foreach (var t in tokens) Send(t, ":\n", false);
    }

    // ---- helpers ----

    static Dictionary<string, object> Body(HttpListenerContext c)
    {
        using (var r = new StreamReader(c.Request.InputStream, Encoding.UTF8))
        {
            var s = r.ReadToEnd();
            return s.Trim() == "" ? new Dictionary<string, object>() : (Dictionary<string, object>)Ser.DeserializeObject(s);
        }
    }

    static void Json(HttpListenerContext c, int status, object body)
    {
        var b = Encoding.UTF8.GetBytes(Ser.Serialize(body));
        c.Response.StatusCode = status;
        c.Response.ContentType = "application/json";
        c.Response.ContentLength64 = b.Length;
        c.Response.OutputStream.Write(b, 0, b.Length);
        c.Response.Close();
    }

    static void Error(HttpListenerContext c, int status, string message)
    {
        Json(c, status, new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "message", message } } } });
    }
}
