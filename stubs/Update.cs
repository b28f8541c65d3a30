// The update part of the stand-in: a test publishes a file of this machine as the update; size and
// SHA-256 are worked out here when it is published, and the download serves the file as it is then,
// so a test produces a bad download by changing the file on disk in between.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;

public partial class StubServer
{
    Dictionary<string, object> update;                  // what GET /app/code/update answers; null: nothing published
    string updateFile;

    bool Update(HttpListenerContext c, string path)
    {
        var m = c.Request.HttpMethod;
        if (m == "POST" && path == "/stub/update")
        {
            var b = Body(c);
            var f = b.ContainsKey("file") ? (string)b["file"] : null;
            if (f == null) { lock (gate) update = null; Json(c, 200, new Dictionary<string, object>()); return true; }   // withdrawn
            if (!File.Exists(f)) { Error(c, 400, "No such file."); return true; }
            var bytes = File.ReadAllBytes(f);
            string sha;
            using (var h = SHA256.Create()) sha = BitConverter.ToString(h.ComputeHash(bytes)).Replace("-", "").ToLowerInvariant();
            var u = new Dictionary<string, object> {
                { "version", b["version"] }, { "url", Url + "/app/code/update/file" }, { "size", bytes.LongLength },
                { "sha256", sha }, { "notes", b.ContainsKey("notes") ? b["notes"] : new object[0] },
            };
            lock (gate) { update = u; updateFile = f; }
            Json(c, 200, u);
        }
        else if (m == "GET" && (path == "/app/code/update" || path == "/app/code/update/file"))
        {
            Dictionary<string, object> u; string f;
            lock (gate) { u = update; f = updateFile; }
            if (u == null) { Error(c, 404, "Not found."); return true; }
            if (path == "/app/code/update") { Json(c, 200, u); return true; }
            var bytes = File.ReadAllBytes(f);
            c.Response.StatusCode = 200;
            c.Response.ContentType = "application/octet-stream";
            c.Response.ContentLength64 = bytes.Length;
            c.Response.OutputStream.Write(bytes, 0, bytes.Length);
            c.Response.Close();
        }
        else return false;
        return true;
    }
}
