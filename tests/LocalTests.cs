/*
 * Tests the app's local features through its real windows: saved passcodes and their protected
 * secrets, the recent-folders list, finding and starting the Claude executable, and the folder
 * picker. The tests click buttons, select list rows and call protected key handlers by reflection.
 * OnModal polls for the next modal window, so a dialog opened by a click can be answered from
 * inside that click's modal loop; it must be armed before the click. Signed wraps a signed-in main
 * window and signs out when disposed. One test changes PATH and restores it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

/// <summary>Saved passcodes, recent folders, opening Claude Code, the folder picker.</summary>
public class LocalTests
{
    /// <summary>
    /// Each call makes a new empty folder under Ui.Home, named by a GUID without dashes, so no two
    /// tests share a folder.
    /// </summary>
    static string NewDir() { var d = Path.Combine(Ui.Home, Guid.NewGuid().ToString("N")); Directory.CreateDirectory(d); return d; }
    /// <summary>
    /// GetField returns null when the object's type has no such non-public instance field, and
    /// SetValue then throws NullReferenceException.
    /// </summary>
    static void Set(object o, string name, object v) => o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, v);
    /// <summary>
    /// Calls the control's protected OnKeyDown directly, so the key reaches the control's own
    /// handler without focus or a real key message.
    /// </summary>
    static void Key(Control c, Keys k) => c.GetType().GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { new KeyEventArgs(k) });
    static string Status(Control page) => Ui.Get<string>(page, "status");
    /// <summary>
    /// Throws NullReferenceException if the dialog has no AcceptButton.
    /// </summary>
    static void Accept(Form d) => d.AcceptButton.PerformClick();

    /// <summary>Acts on the next modal window other than the main one (Dlg, or a Mono common dialog).</summary>
    static void OnModal(Action<Form> act)
    {
        // A Windows Forms timer ticks on the UI thread, so it keeps firing inside the modal loop
        // of the dialog it is waiting for; it checks every 50 ms.
        var t = new Timer { Interval = 50 };
        t.Tick += (s, e) =>
        {
            // Any visible form other than MainForm is taken, so no other such window may be open
            // when the helper is armed.
            var f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && !(x is MainForm));
            if (f == null) return;
            // The timer is stopped before act runs because act usually closes the dialog, which
            // pumps messages; a running timer could then tick again and act twice.
            t.Stop(); t.Dispose(); act(f);
        };
        t.Start();
    }

    /// <summary>The window behind sign-in; disposing signs out first, so its usage stream lets its connection go.</summary>
    sealed class Signed : IDisposable
    {
        public MainForm F; public HomePage Home;
        public Signed(string token)
        {
            F = Ui.Main();
            // Waits for the main form's claudeSearched flag before signing in, so the home page is
            // entered only after that step has finished.
            Ui.Until(() => Ui.Get<bool>(F, "claudeSearched"));
            Ui.Enter(F, Ui.Session(token));
            Home = Ui.All<HomePage>(F).Single();
        }
        public void Dispose() { Home.SignOut.PerformClick(); F.Dispose(); }
    }

    [Fact]
    public void SavedPasscodesListConnectRenameAndRemove()
    {
        // Seeds three entries in a fixed order: "Work" with LastUsed set, "Home" without it, and a
        // third whose secret this account cannot unprotect. The row indexes used below rely on
        // this order.
        Melvatec.EditSaved(l =>
        {
            l.Clear();
            l.Add(new Melvatec.Saved { Name = "Work", Secret = Melvatec.Protect("p-work"), LastUsed = Melvatec.NowMs() });
            l.Add(new Melvatec.Saved { Name = "Home", Secret = Melvatec.Protect("p-home") });
            l.Add(new Melvatec.Saved { Name = "Old", Secret = Convert.ToBase64String(new byte[80]) });   // another account's
            return true;
        });
        using (var f = Ui.Main())
        {
            var login = Ui.All<LoginPage>(f).Single(); var list = login.SavedList;
            Assert.Equal(new[] { "Work", "Home", "Old" }, list.Items.Select(i => i.Title));
            Assert.StartsWith("Last used ", list.Items[0].Sub);
            Assert.Equal("Not used yet", list.Items[1].Sub);

            // Activating the third row does not connect. Its secret does not unprotect (Unprotect
            // returns null, as tested further down), so the page reports it in its status.
            list.SelectItem(2); list.ActivateSelected();
            Assert.Equal("\"Old\" cannot be read by this Windows account. Remove it and add it again.", Status(login));

            // Rename through the menu: names stay unique.
            var menu = Ui.Get<ContextMenuStrip>(f, "savedMenu");
            // menuItem is the row the context menu acts on. Setting it replaces a right-click;
            // menu item 1 renames and item 2 removes.
            Set(f, "menuItem", list.Items[2]);
            OnModal(d => { Ui.Get<Field>(d, "input").Text = " home "; Accept(d); });
            menu.Items[1].PerformClick();
            // Worked example: " home " trims to "home", which clashes with "Home" regardless of
            // case, so UniqueName counts up to "home 2".
            Assert.Equal("home 2", Melvatec.LoadSaved()[2].Name);

            // A click connects; the stand-in refuses, and the app offers to remove it.
            OnModal(Accept);
            // The OnModal above answers the offer to remove the entry after sign-in is refused.
            // Removal happens later, so Until waits for the count to drop from 3 to 2.
            list.SelectItem(0); list.ActivateSelected();
            Ui.Until(() => Melvatec.LoadSaved().Count == 2);
            Assert.Equal("Removed \"Work\".", Status(login));

            // Delete (as the row's X) asks first: Cancel keeps it, Remove removes it.
            OnModal(d => d.CancelButton.PerformClick());
            // Delete on row 0 ("Home") opens the confirmation; the armed handler presses Cancel,
            // so both entries remain.
            list.SelectItem(0); Key(list, Keys.Delete);
            Assert.Equal(2, Melvatec.LoadSaved().Count);
            OnModal(Accept);
            Set(f, "menuItem", list.Items[0]);
            menu.Items[2].PerformClick();
            Assert.Equal(new[] { "home 2" }, Melvatec.LoadSaved().Select(s => s.Name));
            Assert.Equal(new[] { "home 2" }, list.Items.Select(i => i.Title));

            // One that another instance removed already: no removal is reported.
            Melvatec.EditSaved(l => { l.Clear(); return true; });
            OnModal(Accept);
            Set(f, "menuItem", list.Items[0]);
            menu.Items[2].PerformClick();
            // The status still shows the earlier line, because removing an entry the store no
            // longer holds writes no new message.
            Assert.Equal("Removed \"Home\".", Status(login));
        }
    }

    [Fact]
    public void OpenClaudeLocatesItThenStartsItInTheFolderOnTheSessionKey()
    {
        File.Delete(Path.Combine(Melvatec.Dir, "claude.json"));
        string fake = Ui.FakeClaude(), dir = NewDir(), path = Environment.GetEnvironmentVariable("PATH");
        // An empty new folder as PATH means a PATH lookup finds no executable. PATH is put back at
        // 482, before the launches that need it, and again in finally.
        Environment.SetEnvironmentVariable("PATH", NewDir());              // no Claude Code anywhere
        using (var w = new Signed("tok-open"))
        try
        {
            var home = w.Home;
            Assert.Equal("Locate Claude Code...", home.Open.Text);
            Assert.True(home.Install.Visible);

            // The file dialog: a file that is not Claude Code is refused, a good one is remembered.
            foreach (var pick in new[] { "/bin/true", fake })
            {
                // The last control whose type is exactly ComboBox is taken as the file-name box;
                // subclasses are skipped. The path is typed there and accepted.
                OnModal(d => { Ui.All<ComboBox>(d).Last(c => c.GetType() == typeof(ComboBox)).Text = pick; Accept(d); });
                home.Open.PerformClick();
                Ui.Until(() => !home.Busy);
                // "/bin/true" is refused on the first pass and the fake is accepted on the second,
                // so the status is checked only for the refusal.
                if (pick != fake) Assert.Equal("That is not Claude Code. Choose claude.exe.", Status(home));
            }
            Environment.SetEnvironmentVariable("PATH", path);
            Assert.Equal("Found Claude Code. Saved for next time.", Status(home));
            Assert.Equal(fake, Melvatec.FindClaude());
            Assert.Equal("Open Claude Code", home.Open.Text);
            Assert.False(home.Install.Visible);

            home.Folder.Text = Path.Combine(dir, "missing");
            home.Open.PerformClick();
            Ui.Until(() => Status(home) == "That folder does not exist.");

            home.Folder.Text = dir;
            home.Open.PerformClick();
            // Waits until fake + ".set" exists and is non-empty before reading it, so a
            // half-written file is not parsed.
            Ui.Until(() => File.Exists(fake + ".set") && new FileInfo(fake + ".set").Length > 0);
            Assert.Equal(dir, File.ReadAllText(fake + ".cwd").Trim());
            var set = Melvatec.Obj(new System.Web.Script.Serialization.JavaScriptSerializer().DeserializeObject(File.ReadAllText(fake + ".set")));
            // The settings written for the launch point the base URL at the stub server's
            // /app/code, and the key helper echoes the session token.
            Assert.Equal(Ui.Stub.Url + "/app/code", Melvatec.Str(Melvatec.Obj(set["env"]), "ANTHROPIC_BASE_URL"));
            Assert.Equal("echo tok-open", set["apiKeyHelper"]);
            Assert.Equal("Claude Code is running in 1 window.", Status(home));
            Assert.Equal(dir, Melvatec.LoadRecent()[0]);
            Assert.Single(Directory.GetFiles(Melvatec.Dir, "launch-*"));

            // The number written to fake + ".go" becomes the exit code: 0 clears the status, and 7
            // (below) is reported as a quick failure.
            File.WriteAllText(fake + ".go", "0");
            Ui.Until(() => Status(home) == "");
            Assert.Empty(Directory.GetFiles(Melvatec.Dir, "launch-*"));

            // An exit with an error within 5 s shows its code.
            File.WriteAllText(fake + ".go", "7");
            home.Open.PerformClick();
            Ui.Until(() => Status(home) == "Claude Code closed right away (exit code 7).");
        }
        finally { Environment.SetEnvironmentVariable("PATH", path); }
    }

    [Fact]
    public void APausedOrRevokedPasscodeStopsBeforeAnyFolder()
    {
        // The fake is remembered first, so Open goes straight to the policy check without locating
        // anything.
        Melvatec.RememberClaude(Ui.FakeClaude());
        // Two passes, each with a new main window: revoked first, then only paused until ten
        // minutes ahead (600000 ms).
        foreach (var revoked in new[] { true, false })
            using (var f = Ui.Main())
            {
                Ui.Until(() => Ui.Get<bool>(f, "claudeSearched"));
                var policy = new Dictionary<string, object> { ["revoked"] = revoked, ["pausedUntil"] = Melvatec.NowMs() + 600000 };
                bool told = false;
                // Set before Enter, so the policy dialog shown on sign-in is caught and closed.
                Ui.OnDialog<Dlg>(d => { told = true; d.Close(); });              // the policy's own announcement
                Ui.Enter(f, Ui.Session("tok-policy", new Dictionary<string, object> { ["policy"] = policy }));
                Ui.Until(() => told);
                var home = Ui.All<HomePage>(f).Single();
                // A missing folder would give "does not exist" if Open reached the folder check,
                // so the StartsWith assertion proves the policy check comes first.
                home.Folder.Text = Path.Combine(Ui.Home, "missing");            // were it let through: "does not exist"
                home.Open.PerformClick();
                Ui.Until(() => !home.Busy && Status(home) != "");
                Assert.StartsWith(revoked ? "This passcode was revoked for usage-policy violations." : "Paused until ", Status(home));
                home.SignOut.PerformClick();
            }
    }

    [Fact]
    public void RecentFoldersFillTheBoxDropGoneOnesAndRemove()
    {
        string a = NewDir(), b = NewDir(), gone = Path.Combine(Ui.Home, "gone");
        // Stored newest first, so the rows are 0 b, 1 gone, 2 a.
        Melvatec.SaveRecent(new[] { b, gone, a });
        using (var w = new Signed("tok-recent"))
        {
            var home = w.Home;
            Assert.Equal(b, home.Folder.Text);                        // the newest fills the empty box
            home.Recent.SelectItem(2); home.Recent.ActivateSelected();
            Assert.Equal(a, home.Folder.Text);
            home.Recent.SelectItem(1); home.Recent.ActivateSelected();
            Ui.Until(() => Status(home) == "That folder no longer exists. Removed it from Recent.");
            Assert.Equal(new[] { b, a }, Melvatec.LoadRecent());
            Assert.Equal(-1, home.Recent.Selected);
            Key(home.Recent, Keys.Delete);                                // nothing highlighted: Delete only highlights the top row
            Assert.Equal(new[] { b, a }, Melvatec.LoadRecent());
            Assert.Equal(0, home.Recent.Selected);
            home.Recent.SelectItem(0); Key(home.Recent, Keys.Delete);    // as the row's X
            Assert.Equal(new[] { a }, home.Recent.Items.Select(i => (string)i.Tag));
        }
    }

    [Fact]
    public void BrowseOpensOnTheFolderInTheBoxAndFillsIt()
    {
        var dir = NewDir();
        using (var w = new Signed("tok-browse"))
        {
            var home = w.Home;
            home.Folder.Text = dir;
            OnModal(Accept);
            // Accepting the picker right away returns the folder it opened on, so the box still
            // holds dir.
            home.Browse.PerformClick();
            Ui.Until(() => !home.Busy);
            Assert.Equal(dir, home.Folder.Text);
        }
    }

    [Fact]
    public void UniqueNameCountsUpAndSkipsTheEntryItself()
    {
        var l = new[] { "Work", "work 2", "Home" }.Select(n => new Melvatec.Saved { Name = n }).ToList();
        // "Work" and "work 2" are both taken (case ignored), so the next free name is "Work 3",
        // keeping the requested casing.
        Assert.Equal("Work 3", Melvatec.UniqueName(l, "Work", null));
        Assert.Equal("New", Melvatec.UniqueName(l, " New ", null));
        // Passing the entry itself excludes it from the clash check, so "Home" keeps its name.
        // Renaming l[0] to "home" clashes with l[2] and gives "home 2".
        Assert.Equal("Home", Melvatec.UniqueName(l, "Home", l[2]));
        Assert.Equal("home 2", Melvatec.UniqueName(l, "home", l[0]));
    }

    [Fact]
    public void ProtectedSecretsReadBackOnlyForThisAccount()
    {
        var p = Melvatec.Protect("MV-secret-1");
        // Checks both the Base64 text and its decoded bytes, so the plain secret appears in
        // neither.
        Assert.DoesNotContain("MV-secret-1", p + System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(p)));
        Assert.Equal("MV-secret-1", Melvatec.Unprotect(p));
        Assert.Null(Melvatec.Unprotect(Convert.ToBase64String(new byte[120])));   // written by another account
        // Text that is not Base64 yields null, not an exception.
        Assert.Null(Melvatec.Unprotect("not base64 !"));
    }

    [Fact]
    public void EditsFromTwoPlacesAtOnceAreAllKept()
    {
        Melvatec.EditSaved(l => { l.Clear(); return true; });
        // Two workers each add 15 entries at the same time; any lost update would leave fewer than
        // 30.
        Parallel.For(0, 2, i => { for (int n = 0; n < 15; n++) Melvatec.EditSaved(l => { l.Add(new Melvatec.Saved { Name = i + "-" + n, Secret = "s" }); return true; }); });
        Assert.Equal(30, Melvatec.LoadSaved().Count);
        Assert.Throws<InvalidOperationException>(() => Melvatec.EditSaved(l => throw new InvalidOperationException()));
        Melvatec.EditSaved(l => { l.Clear(); return true; });              // the lock was let go
    }

    [Fact]
    public void AddRecentPutsTheFolderOnTopOnceAndKeepsFew()
    {
        Melvatec.SaveRecent(new string[0]);
        // Worked example: after twelve adds the list holds /p/11 down to /p/4, capped at eight.
        // "/P/5" matches "/p/5" regardless of case, so it moves to the top with its new casing and
        // the other seven keep their order.
        for (int i = 0; i < 12; i++) Melvatec.AddRecent("/p/" + i);
        Melvatec.AddRecent("/P/5");
        var r = Melvatec.LoadRecent();
        Assert.Equal(new[] { "/P/5", "/p/11", "/p/10", "/p/9", "/p/8", "/p/7", "/p/6", "/p/4" }, r);
    }

    [Fact]
    public void ClaudeAtTakesOnlyClaudeCode()
    {
        var fake = Ui.FakeClaude();
        Assert.Equal(fake, Melvatec.ClaudeAt(fake));
        Assert.Null(Melvatec.ClaudeAt("/bin/echo"));                   // answers, but is not Claude Code
        // A path that does not exist yields null.
        Assert.Null(Melvatec.ClaudeAt(Path.Combine(Ui.Home, "missing")));
    }
}
