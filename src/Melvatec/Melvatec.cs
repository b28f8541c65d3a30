using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

/// <summary>Data, formatting and the Melvatec server's calls; Store.cs holds what stays on this PC.</summary>
static partial class Melvatec {
    /// <summary>The server's address: MELVATEC_SERVER, read once, else the real service.</summary>
    public static readonly string Server = (Environment.GetEnvironmentVariable("MELVATEC_SERVER") ?? "https://service.example").TrimEnd('/');
    public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly JavaScriptSerializer Ser = new JavaScriptSerializer();

    public class LoginResult { public int Status; public Dictionary<string, object> Body; public string Message; }
    public class ApiResult { public int Status; public Dictionary<string, object> Body; public string Error; }

    // ---- JSON ----
    public static Dictionary<string, object> Obj(object o) { return o as Dictionary<string, object>; }
    public static object Get(Dictionary<string, object> d, string key) { object v; return d != null && key != null && d.TryGetValue(key, out v) ? v : null; }
    public static bool Has(Dictionary<string, object> d, string key) { return Get(d, key) != null; }
    public static string Str(Dictionary<string, object> d, string key) {
        var v = Get(d, key);
        return v == null || v is Dictionary<string, object> || v is object[] ? null : Convert.ToString(v, Inv);
    }
    // JavaScriptSerializer gives int, long, decimal or double; a server may also send a number as a string.
    public static double Num(Dictionary<string, object> d, string key) {
        var v = Get(d, key); double n;
        if (v is string) return double.TryParse((string)v, NumberStyles.Float, Inv, out n) ? n : 0;
        try { return v is IConvertible && !(v is bool) ? Convert.ToDouble(v, Inv) : 0; } catch { return 0; }
    }
    public static Dictionary<string, object> ReadJson(HttpWebResponse r) {
        using (var s = new StreamReader(r.GetResponseStream(), Encoding.UTF8)) return Obj(Ser.DeserializeObject(s.ReadToEnd()));
    }

    // ---- the server ----

    /// <summary>One call: the status (0 when the server can't be reached), the JSON body, and its error message.</summary>
    internal static ApiResult Call(string method, string url, string token, Dictionary<string, object> body) {
        var r = new ApiResult();
        HttpWebResponse resp = null;
        try {
            var q = (HttpWebRequest)WebRequest.Create(url);
            q.Method = method; q.Timeout = 20000; q.ReadWriteTimeout = 20000; q.Accept = "application/json";
            if (token != null) q.Headers["x-api-key"] = token;
            if (body != null || method == "POST") {
                var b = Encoding.UTF8.GetBytes(body != null ? Ser.Serialize(body) : "{}");
                q.ContentType = "application/json";
                using (var s = q.GetRequestStream()) s.Write(b, 0, b.Length);
            }
            try { resp = (HttpWebResponse)q.GetResponse(); }
            catch (WebException e) when (e.Response is HttpWebResponse) { resp = (HttpWebResponse)e.Response; }
            r.Status = (int)resp.StatusCode;
            try { r.Body = ReadJson(resp); } catch { }
            r.Error = Str(Obj(Get(r.Body, "error")), "message");
        }
        catch { r.Status = 0; }
        finally { if (resp != null) resp.Close(); }
        return r;
    }

    public static LoginResult TryLogin(string pass) {
        var r = Call("POST", Server + "/app/code/login", null, new Dictionary<string, object> { { "passcode", pass } });
        return new LoginResult { Status = r.Status, Body = r.Body, Message = r.Error };
    }
    public static void Logout(string token) { Call("POST", Server + "/app/code/logout", token, null); }
    public static Dictionary<string, object> Usage(string token) {
        var r = Call("GET", Server + "/app/code/usage", token, null);
        return r.Status == 200 ? r.Body : null;
    }
    public static Dictionary<string, object> History(string token, int days) {
        var r = Call("GET", Server + "/app/code/history?days=" + days, token, null);
        return r.Status == 200 ? r.Body : null;
    }
    /// <summary>The checkout calls, under /app/code/checkout.</summary>
    public static ApiResult Api(string method, string path, Dictionary<string, object> body) {
        return Call(method, Server + "/app/code/checkout" + path, null, body);
    }
    /// <summary>Fire and forget: nothing waits for it, and its failure is nobody's business.</summary>
    public static void Background(Action a) { Task.Run(() => { try { a(); } catch { } }); }

    // ---- formatting ----
    public static long NowMs() { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
    public static DateTime When(double ms) { return DateTimeOffset.FromUnixTimeMilliseconds((long)ms).LocalDateTime; }
    /// <summary>Dollars in cents, grouped ("$1,234.50"); a spend too small for a cent still shows it is not nothing.</summary>
    public static string Usd(double v) { return v > 0 && v < 0.005 ? "<$0.01" : "$" + v.ToString("#,0.00", Inv); }
    /// <summary>A short token count: "950", "12.3K", "4.5M", "1.2B"; a figure that rounds up to the next unit takes it.</summary>
    public static string Tok(double v) {
        v = Math.Round(v);
        if (v < 1000) return v.ToString("0", Inv);
        var u = new[] { "K", "M", "B" };
        for (int i = 0; ; i++) {
            var x = Math.Round(v / Math.Pow(1000, i + 1), 1, MidpointRounding.AwayFromZero);
            if (x < 1000 || i == u.Length - 1) return x.ToString("#,0.#", Inv) + u[i];
        }
    }
    /// <summary>Rounded down: 100% only once it is all used.</summary>
    public static string Pct(double v) { return Math.Floor(v).ToString("0", Inv) + "%"; }
    /// <summary>"today 14:05", "yesterday 09:30", else the date.</summary>
    public static string Rel(long ms) {
        var t = When(ms); var n = (DateTime.Today - t.Date).Days;
        return n == 0 ? L.F("today {0}", t.ToString("HH:mm", Inv))
            : n == 1 ? L.F("yesterday {0}", t.ToString("HH:mm", Inv)) : L.Date(t, false);
    }
}
