using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices { [AttributeUsage(AttributeTargets.Method)] sealed class ModuleInitializerAttribute : Attribute { } }

/// <summary>Test helpers: one stand-in server and one private data folder for the run, and a UI thread that pumps.</summary>
static class Ui
{
    /// <summary>
    /// One stub server is shared by every test; DisableTestParallelization keeps tests from using
    /// it at the same time.
    /// </summary>
    public static StubServer Stub;
    public static string Home;

    // Before any of the app's statics read them: the server setting and the user's folders.
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Init()
    {
        // A new folder per run, so no settings from earlier runs or the user are seen.
        Home = Path.Combine(Path.GetTempPath(), "melvatec-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Home);
        // The XDG variables point the user's config and data folders into Home.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Home);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Home);
        // Port 0 lets the OS pick a free port; the listener is stopped at once so the stub can
        // bind it.
        var l = new TcpListener(IPAddress.Loopback, 0); l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
        Stub = new StubServer(port);
        Stub.Start();
        Environment.SetEnvironmentVariable("MELVATEC_SERVER", Stub.Url);
        L.Load();
    }

    /// <summary>Pumps the UI until the condition holds; fails after the timeout.</summary>
    public static void Until(Func<bool> cond, int ms = 15000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(ms);
        // The condition is checked before pumping, so one that already holds costs no wait.
        while (!cond())
        {
            if (DateTime.UtcNow > end) throw new TimeoutException("condition not met in " + ms + " ms");
            // DoEvents runs queued messages and WinForms timers on this thread, the one that owns
            // the test's forms.
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    /// <summary>Pumps the UI for a while.</summary>
    public static void Pump(int ms) { var end = DateTime.UtcNow.AddMilliseconds(ms); while (DateTime.UtcNow < end) { Application.DoEvents(); Thread.Sleep(10); } }

    /// <summary>Next modal dialog of type F that opens: act on it once it shows (e.g. click a button).</summary>
    public static void OnDialog<F>(Action<F> act) where F : Form
    {
        // A WinForms timer ticks on the UI thread, even inside a modal dialog's loop, so act runs
        // while ShowDialog blocks the caller.
        var t = new System.Windows.Forms.Timer { Interval = 50 };
        t.Tick += (s, e) =>
        {
            // Only a visible form counts; a dialog that is created but not yet shown waits for a
            // later tick.
            var f = Application.OpenForms.OfType<F>().FirstOrDefault(x => x.Visible);
            if (f == null) return;
            // The timer is stopped before act, so a slow act or a later dialog cannot fire it
            // again.
            t.Stop(); t.Dispose();
            act(f);
        };
        t.Start();
    }

    /// <summary>All controls of type C below a control, depth first.</summary>
    public static IEnumerable<C> All<C>(Control root) where C : Control
    {
        foreach (Control c in root.Controls)
        {
            if (c is C x) yield return x;
            foreach (var y in All<C>(c)) yield return y;
        }
    }

    /// <summary>A private field of the app's object, for what the window holds but does not publish.</summary>
    public static V Get<V>(object o, string name) =>
        (V)o.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).GetValue(o);

    /// <summary>A test's own call to the stand-in (its /stub/ routes).</summary>
    public static string Call(string method, string path, object body = null)
    {
        var q = (HttpWebRequest)WebRequest.Create(Stub.Url + path);
        q.Method = method;
        if (body != null)
        {
            var b = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(body));
            q.ContentType = "application/json";
            using (var s = q.GetRequestStream()) s.Write(b, 0, b.Length);
        }
        // A status outside 2xx throws; the error response's body is returned the same way, so the
        // test reads the stub's answer either way.
        try { using (var r = q.GetResponse()) using (var s = new StreamReader(r.GetResponseStream())) return s.ReadToEnd(); }
        catch (WebException e) when (e.Response != null) { using (var s = new StreamReader(e.Response.GetResponseStream())) return s.ReadToEnd(); }
    }

    /// <summary>Opens a session on the stand-in; returns its body, as a sign-in hands it to the window.</summary>
    public static Dictionary<string, object> Session(string token, Dictionary<string, object> snapshot = null)
    {
        // This is a copy, so adding the token and label leaves the caller's snapshot unchanged.
        var d = new Dictionary<string, object>(snapshot ?? new Dictionary<string, object>()) { ["token"] = token };
        if (!d.ContainsKey("label")) d["label"] = "Test";
        Call("POST", "/stub/sessions", d);
        // The JSON round trip gives the window the same object types that a parsed response body
        // has.
        return (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(new JavaScriptSerializer().Serialize(d));
    }

    /// <summary>A program in place of Claude Code: answers --version like it; else copies where it runs and its
    /// settings file, waits for the test's "go" file and exits with the code in it.</summary>
    public static string FakeClaude()
    {
        // Each fake gets its own folder, because the script writes its .cwd, .set and .go files
        // beside itself.
        var f = Path.Combine(Home, Guid.NewGuid().ToString("N"), "claude");
        Directory.CreateDirectory(Path.GetDirectoryName(f));
        File.WriteAllText(f, "#!/bin/sh\n[ \"$1\" = --version ] && { echo '9.9.9 (Claude Code)'; exit 0; }\n" +
            "pwd > \"$0.cwd\"; cat \"$2\" > \"$0.set\"\nwhile [ ! -e \"$0.go\" ]; do sleep 0.1; done; exit $(cat \"$0.go\")\n");
        // The chmod is waited for, so the file can be started as soon as this returns.
        System.Diagnostics.Process.Start("chmod", "+x " + f).WaitForExit();
        return f;
    }

    /// <summary>MainForm as Program builds it, shown.</summary>
    public static MainForm Main()
    {
        var f = new MainForm();
        // A test that disposes the window without closing it must still stop its stream, as closing does.
        f.Disposed += (s, e) => typeof(MainForm).GetMethod("StopStream", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(f, null);
        // Shown and pumped once, so handles exist and the first layout has run before tests read
        // the controls.
        f.Show();
        Application.DoEvents();
        return f;
    }

    /// <summary>Signs the window in with a session the test opened itself, as DoLogin does after a 200.</summary>
    public static void Enter(MainForm f, Dictionary<string, object> body)
    {
        typeof(MainForm).GetMethod("EnterSession", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(f, new object[] { body });
    }
}
