using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;

/// <summary>Self-update: asks the server for a newer build, fetches and checks it, swaps the exe and restarts.</summary>
static class Updater {
    public class Info { public Version Version; public string Url, Sha256; public long Size; public List<string> Notes; }
    public class RestartFailed : Exception { }
    public class ExeMissing : Exception { public string Backup; }

    // The build's own version, so a new build knows itself; 1.0.6 and 1.0.6.0 are one version.
    public static readonly Version Current = Norm(typeof(Updater).Assembly.GetName().Version);
    public static string ExePath = Application.ExecutablePath;   // settable so tests swap a copy, never the host
    const string Arg = "--updated-from";

    static Version Norm(Version v) { return new Version(v.Major, v.Minor, Math.Max(0, v.Build)); }
    static string Backup { get { return ExePath + ".old"; } }
    static string Partial { get { return ExePath + ".download"; } }

    /// <summary>The update on offer, or null when there is none newer or the server can't say.</summary>
    public static Info Check() {
        try {
            var r = Melvatec.Call("GET", Melvatec.Server + "/app/code/update", null, null);
            if (r.Status != 200) return null;
            var d = r.Body;
            var i = new Info {
                Version = Norm(new Version(Melvatec.Str(d, "version"))),
                Url = Melvatec.Str(d, "url"), Sha256 = Melvatec.Str(d, "sha256"), Size = (long)Melvatec.Num(d, "size"),
                Notes = (Melvatec.Get(d, "notes") as object[] ?? new object[0]).OfType<string>().Where(n => n.Trim() != "").ToList(),
            };
            return i.Url != null && i.Sha256 != null && i.Version > Current ? i : null;
        }
        catch { return null; }
    }

    public static List<string> NotesFor(Info info) { return info != null && info.Notes != null && info.Notes.Count > 0 ? info.Notes : null; }

    /// <summary>Whether the app's folder takes new files (else the browser downloads the update).</summary>
    public static bool CanReplace() {
        try {
            var f = Path.Combine(Path.GetDirectoryName(ExePath), Guid.NewGuid().ToString("N") + ".tmp");
            File.WriteAllText(f, "");
            File.Delete(f);
            return true;
        }
        catch { return false; }
    }

    public static void OpenUrl(string url) {
        try { Process.Start(new ProcessStartInfo(L.Site(url)) { UseShellExecute = true }); } catch { }
    }

    /// <summary>Fetches the update beside the exe and refuses it unless size, SHA-256 and version are the announced ones.</summary>
    public static string Download(Info info, Action<int> percent, CancellationToken ct) {
        var q = (HttpWebRequest)WebRequest.Create(info.Url);
        q.Timeout = 20000; q.ReadWriteTimeout = 20000;
        using (var r = q.GetResponse())
        using (var s = r.GetResponseStream())
        using (var o = File.Create(Partial))
        using (var h = SHA256.Create()) {
            var b = new byte[65536];
            long n = 0; int k, last = -1;
            while ((k = s.Read(b, 0, b.Length)) > 0) {
                ct.ThrowIfCancellationRequested();
                // Stop at once: a server that sends more than it announced is not sending the update.
                if ((n += k) > info.Size) throw new InvalidDataException("The download is larger than announced.");
                o.Write(b, 0, k);
                h.TransformBlock(b, 0, k, null, 0);
                int p = (int)(n * 100 / info.Size);
                if (p != last) percent(last = p);
            }
            if (n < info.Size) throw new InvalidDataException("The download is incomplete.");
            h.TransformFinalBlock(b, 0, 0);
            if (!string.Equals(BitConverter.ToString(h.Hash).Replace("-", ""), info.Sha256, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("The download failed its security check (SHA-256).");
        }
        Version v;
        try { v = Norm(AssemblyName.GetAssemblyName(Partial).Version); } catch { v = null; }
        if (v != info.Version) throw new InvalidDataException("The download is not the announced version.");
        return Partial;
    }

    /// <summary>
    /// Swaps the exe for the downloaded file and starts it. A running exe can be renamed but not
    /// overwritten, so the old one moves aside first and comes back if the new one can't take its place.
    /// </summary>
    public static void Install(string file, Version current) {
        var exe = ExePath;
        File.Delete(Backup);
        File.Move(exe, Backup);
        try { File.Move(file, exe); }
        catch {
            try { File.Move(Backup, exe); } catch { throw new ExeMissing { Backup = Backup }; }
            throw;
        }
        try { Start(exe, Arg + " " + current.ToString(3)); } catch { throw new RestartFailed(); }
    }

    // Mono runs an .exe through itself; Windows starts it directly.
    static void Start(string exe, string args) {
        bool mono = Type.GetType("Mono.Runtime") != null;
        Process.Start(new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + args) {
            UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(exe),
        }).Dispose();
    }

    /// <summary>Removes what an earlier update left: the old exe and an unused download.</summary>
    public static void CleanUp() {
        foreach (var f in new[] { Backup, Partial }) try { File.Delete(f); } catch { }
    }

    /// <summary>The version this one replaced, when an update just started it.</summary>
    public static string UpdatedFrom() {
        var a = Environment.GetCommandLineArgs();
        int i = Array.IndexOf(a, Arg);
        Version v;
        return i >= 0 && i + 1 < a.Length && Version.TryParse(a[i + 1], out v) ? v.ToString() : null;
    }

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    static extern void SHChangeNotify(int eventId, uint flags, string item1, IntPtr item2);

    /// <summary>Explorer keeps showing the old file's icon until told that the file changed.</summary>
    public static void RefreshIcon(string path) {
        try { SHChangeNotify(0x2000, 0x0005, path, IntPtr.Zero); } catch { }   // SHCNE_UPDATEITEM, SHCNF_PATHW
    }
}
