/*
 * Exercises the self-update end to end against the local test server. Each test gets its own
 * folder under Ui.Home holding a copy of the running build (1.0.6), which becomes Updater.ExePath,
 * so installs replace that copy and never the test host. A 1.0.7 build is compiled once per run
 * and announced through the server's /stub/update route. The tests then either drive the window's
 * update bar or call Updater.Check, Download and Install directly. Dispose posts an empty
 * announcement and points Updater back at the host's executable.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

/// <summary>The self-update against the stand-in, on a scratch copy of the app (never the test host).</summary>
public class UpdateTests : IDisposable
{
    static readonly string Old = typeof(MainForm).Assembly.Location;      // this build: 1.0.6
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets a fresh, empty folder.
    /// </summary>
    readonly string dir = Path.Combine(Ui.Home, "app-" + Guid.NewGuid().ToString("N"));

    // A newer build of the same app, made once per run: the real thing the update delivers.
    static readonly Lazy<string> New = new Lazy<string>(() =>
    {
        // Walks up parent directories from the test output until the one holding
        // src/MelvatecCode.csproj is found.
        var d = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(d, "src", "MelvatecCode.csproj"))) d = Path.GetDirectoryName(d.TrimEnd('/', '\\'));
        var o = Path.Combine(Ui.Home, "build-1.0.7");
        var p = Process.Start(new ProcessStartInfo("dotnet", "build \"" + Path.Combine(d, "src", "MelvatecCode.csproj") +
            "\" --no-restore -p:Version=1.0.7 -o \"" + Path.Combine(o, "bin") + "\" -p:IntermediateOutputPath=\"" + Path.Combine(o, "obj") + "/\"")
            { UseShellExecute = false, RedirectStandardOutput = true });
        // Reads all output before WaitForExit, so a full pipe cannot stall the build. The output
        // becomes the assertion message on failure.
        var log = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        Assert.True(p.ExitCode == 0, log);
        return Path.Combine(o, "bin", "MelvatecCode.exe");
    });

    /// <summary>
    /// Copies the current build into the scratch folder and makes it the file Updater replaces.
    /// </summary>
    public UpdateTests() { Directory.CreateDirectory(dir); Updater.ExePath = Copy(Old, "MelvatecCode.exe"); }

    public void Dispose() { Ui.Call("POST", "/stub/update", new { }); Updater.ExePath = Application.ExecutablePath; }

    /// <summary>
    /// File.Copy throws if the name already exists, so each name is copied at most once per test.
    /// </summary>
    string Copy(string from, string name) { var f = Path.Combine(dir, name); File.Copy(from, f); return f; }

    /// <summary>
    /// The anonymous object is sent as JSON with version, file and notes fields.
    /// </summary>
    static void Publish(string version, string file, params string[] notes) =>
        Ui.Call("POST", "/stub/update", new { version, file, notes });

    // The process started from that file (Linux: its command line in /proc), or 0.
    static int Started(string exe, out string args)
    {
        // Linux only. Non-numeric entries are filtered out by the int.TryParse below.
        foreach (var p in Directory.GetDirectories("/proc"))
        {
            // Processes that exit during the scan, or whose cmdline cannot be read, are skipped.
            // NUL separators become spaces, so the text ends with a space.
            try { args = File.ReadAllText(Path.Combine(p, "cmdline")).Replace('\0', ' '); } catch { continue; }
            int id;
            if (args.Contains(exe) && int.TryParse(Path.GetFileName(p), out id)) return id;
        }
        args = null;
        return 0;
    }

    [Fact]
    public void BarOffersTheUpdateWhichInstallsAndRestarts()
    {
        var exe = Updater.ExePath;
        Publish("1.0.7", New.Value, "Faster start.");
        string args = null;
        try
        {
            using (var f = Ui.Main())
            {
                var bar = Ui.All<UpdateBar>(f).Single();
                Ui.Until(() => bar.Visible);                                    // the check 3 s after the start
                Assert.Equal("Melvatec Code 1.0.7 is available. You have 1.0.6.", bar.AccessibleName);
                Assert.True(bar.UpdateBtn.Visible && bar.Notes.Visible && bar.Later.Visible);
                var seen = new System.Collections.Generic.List<string>();
                bar.Invalidated += (s, e) => seen.Add(bar.AccessibleName);
                // What's new: the notes, and its Update button starts the update.
                Ui.OnDialog<Dlg>(d => { Assert.Contains(Ui.All<Label>(d), l => l.Text.Contains("Faster start.")); Ui.All<Btn>(d).Single(b => b.Text == "Update").PerformClick(); });
                bar.Notes.PerformClick();
                Ui.Until(() => f.IsDisposed);                                   // installed, restarted, closed
                // The handler added above recorded the bar's text at each repaint, which captures
                // the download progress.
                Assert.Contains(seen, t => t.StartsWith("Downloading Melvatec Code 1.0.7...") && t.EndsWith("100%"));
            }
            // GetAssemblyName reads the version from the file on disk, confirming the copy was
            // replaced.
            Assert.Equal(new Version(1, 0, 7, 0), AssemblyName.GetAssemblyName(exe).Version);
            // The new build runs, told what it replaced, and clears the backup and the download.
            Ui.Until(() => Started(exe, out args) != 0);
            // The trailing space comes from the NUL after the last argument.
            Assert.EndsWith(exe + " --updated-from 1.0.6 ", args);
            // Waits until only the executable remains, once the relaunched build has removed the
            // backup and the download.
            Ui.Until(() => Directory.GetFiles(dir).Length == 1, 30000);
        }
        finally { string a; int id = Started(exe, out a); if (id != 0) Process.GetProcessById(id).Kill(); }
    }

    [Fact]
    public void AnUpdateThatLandsDuringAPurchaseWaitsForItsWindow()
    {
        var exe = Updater.ExePath;
        Publish("1.0.7", New.Value);
        string waiting = null; byte[] during = null;
        try
        {
            using (var f = Ui.Main())
            {
                var bar = Ui.All<UpdateBar>(f).Single();
                Ui.Until(() => bar.Visible);
                // Runs while the purchase window is modal. Until pumps messages from inside that
                // window's loop.
                Ui.OnDialog<BuyForm>(b =>
                {
                    Ui.Until(() => bar.AccessibleName.EndsWith("It installs when you close the purchase window."));
                    waiting = bar.AccessibleName; during = File.ReadAllBytes(exe);
                    b.Close();
                });
                bar.UpdateBtn.PerformClick();                                   // the download runs on while the user buys
                Ui.All<LoginPage>(f).Single().Buy.PerformClick();
                Ui.Until(() => f.IsDisposed);                                   // installed once the purchase window closed
            }
            Assert.Equal("Melvatec Code 1.0.7 is ready. It installs when you close the purchase window.", waiting);
            // The file still matches the old build while the purchase window is open, so nothing
            // was installed early.
            Assert.Equal(File.ReadAllBytes(Old), during);
            Assert.Equal(new Version(1, 0, 7, 0), AssemblyName.GetAssemblyName(exe).Version);
        }
        finally { string a; Ui.Until(() => Started(exe, out a) != 0); Process.GetProcessById(Started(exe, out a)).Kill(); }
    }

    [Theory]
    [InlineData("larger", "The download is larger than announced.")]
    [InlineData("short", "The download is incomplete.")]
    [InlineData("hash", "The download failed its security check (SHA-256).")]
    [InlineData("version", "The download is not the announced version.")]
    public void RefusesADownloadThatIsNotTheAnnouncedOne(string fault, string why)
    {
        // The stand-in announces the file as published; changing it on disk afterwards makes the fault.
        var file = Copy(fault == "version" ? Old : New.Value, "published.exe");
        Publish("1.0.7", file);
        var b = File.ReadAllBytes(file);
        // Appends 100 zero bytes after the announcement was made.
        if (fault == "larger") File.WriteAllBytes(file, b.Concat(new byte[100]).ToArray());
        if (fault == "short") File.WriteAllBytes(file, b.Take(b.Length - 100).ToArray());
        // Flips one bit in the middle byte: the size stays right, so only the SHA-256 check fails.
        if (fault == "hash") { b[b.Length / 2] ^= 1; File.WriteAllBytes(file, b); }
        // Calls Download directly with the current announcement and a progress callback that does
        // nothing.
        var e = Assert.Throws<InvalidDataException>(() => Updater.Download(Updater.Check(), p => { }, CancellationToken.None));
        Assert.Equal(why, e.Message);
        // A refused download leaves the installed copy untouched.
        Assert.Equal(File.ReadAllBytes(Old), File.ReadAllBytes(Updater.ExePath));
    }

    [Fact]
    public void CheckOffersOnlyANewerVersion()
    {
        // Relies on the previous test's Dispose having cleared the announcement.
        Assert.Null(Updater.Check());                                          // nothing published
        foreach (var v in new[] { "1.0.5", "1.0.6", "1.0.6.0" })
        {
            Publish(v, Old);
            Assert.Null(Updater.Check());
        }
        Publish("1.0.7", Old, "One.", "Two.");
        var i = Updater.Check();
        Assert.Equal(new Version(1, 0, 7), i.Version);
        // The announced size is the published file's length.
        Assert.Equal(new FileInfo(Old).Length, i.Size);
        Assert.Equal(new[] { "One.", "Two." }, Updater.NotesFor(i));
        // With the server stopped, Check returns null instead of throwing. The finally block
        // restarts the server for later tests.
        Ui.Stub.Stop();
        try { Assert.Null(Updater.Check()); }                                  // no server
        finally { Ui.Stub.Start(); }
    }

    [Fact]
    public void InstallPutsTheOldFileBackWhenTheSwapFails()
    {
        var exe = Updater.ExePath;
        // The download file does not exist, so the swap fails with an IOException.
        Assert.ThrowsAny<IOException>(() => Updater.Install(Path.Combine(dir, "gone.download"), Updater.Current));
        Assert.Equal(File.ReadAllBytes(Old), File.ReadAllBytes(exe));
        Assert.Equal(new[] { exe }, Directory.GetFiles(dir));                  // no backup left beside it
    }
}
