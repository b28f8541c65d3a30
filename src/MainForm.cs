using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

/// <summary>The app's single window: passcode page, then Claude Code launcher.</summary>
class MainForm : Form
{
    readonly LoginPage login = new LoginPage { Dock = DockStyle.Fill };
    readonly HomePage home = new HomePage { Dock = DockStyle.Fill, Visible = false };
    readonly ContextMenuStrip savedMenu;
    RowList.Item menuItem;                              // which row the open menu belongs to
    string token, passcode, label;                      // current session; passcode is kept only to reuse it
    readonly List<Process> running = new List<Process>();
    readonly Dictionary<Process, string> procToken = new Dictionary<Process, string>(); // token each Claude Code was started with

    volatile string claude;                             // Claude Code path, null if not found
    volatile bool claudeSearched;
    volatile int gen;                                   // invalidates stream and folder work started for an earlier state
    volatile HttpWebRequest current;
    int alertIn, alertOut, alertDay, alertTotal;
    int lastStrikes;
    bool lastPaused, lastRevoked;
    readonly Queue<string[]> popups = new Queue<string[]>();   // policy messages waiting to be shown
    bool popupOpen;                                     // a policy message is currently on screen
    double refreshedFor;                                // which pause/window end was already fetched once
    volatile bool closing;

    readonly UpdateBar bar = new UpdateBar { Dock = DockStyle.Top };
    Updater.Info update;
    Version dismissed;                                  // noted with "Later"
    bool updating;                                      // a download is running
    volatile bool exiting;
    string pendingFile;                                 // downloaded, waiting for the purchase window to close
    Updater.Info pendingInfo;
    int minH;                                           // minimum height with no bar shown
    Action barAgain;

    [StructLayout(LayoutKind.Sequential)]
    struct FLASHWINFO
    {
        public uint cbSize;
        public IntPtr hwnd;
        public uint dwFlags;
        public uint uCount;
        public uint dwTimeout;
    }
    [DllImport("user32.dll")]
    static extern bool FlashWindowEx(ref FLASHWINFO f);

    public MainForm()
    {
        Text = "Melvatec Code";
        AutoScaleMode = AutoScaleMode.None;
        FormBorderStyle = FormBorderStyle.Sizable;
        MaximizeBox = true;
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = T.Bg; ForeColor = T.Text; Font = T.Body;
        try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }
        ClientSize = new Size(T.P(800), T.P(560));
        MinimumSize = Size;

        var wa = Screen.PrimaryScreen.WorkingArea;
        // A window larger than the working area is clamped to it.
        if (Width > wa.Width || Height > wa.Height)
        {
            MinimumSize = new Size(Math.Min(Width, wa.Width), Math.Min(Height, wa.Height));
            Size = MinimumSize;
        }

        // The bar and the two pages share one viewport. When the window is too small
        // for them, it scrolls.
        var viewport = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = T.Bg };
        var canvas = new Panel { BackColor = T.Bg };
        Action sizeCanvas = () =>
            canvas.Size = new Size(Math.Max(T.P(800), viewport.ClientSize.Width), Math.Max(T.P(560), viewport.ClientSize.Height));
        canvas.Controls.Add(home);
        canvas.Controls.Add(login);
        viewport.Controls.Add(canvas);
        Controls.Add(viewport);
        Controls.Add(bar);

        // While the bar shows, the minimum height grows by its height, up to the screen's working
        // area and never below minH.
        minH = MinimumSize.Height;                           // grow with the bar, see below
        bar.VisibleChanged += (s, e) => MinimumSize = new Size(
            MinimumSize.Width, Math.Max(minH, bar.Visible
                ? Math.Min(minH + bar.Height, Screen.FromControl(this).WorkingArea.Height) : minH));
        bar.UpdateBtn.Click += (s, e) => DoUpdate();
        bar.Notes.Click += (s, e) => ShowNotes();
        bar.Later.Click += (s, e) => { if (update != null) dismissed = update.Version; bar.Visible = false; };
        L.Changed += Relabel;
        // 6 hours is 21,600,000 ms.
        var recheck = new System.Windows.Forms.Timer { Interval = 6 * 60 * 60 * 1000 };
        recheck.Tick += (s, e) => CheckForUpdate();
        recheck.Start();
        viewport.Resize += (s, e) => sizeCanvas();
        sizeCanvas();

        login.Connect.Click += (s, e) => DoLogin(null);
        login.SavedList.Pick += it => DoLogin((Melvatec.Saved)it.Tag);
        login.SavedList.Remove += it => RemoveSaved((Melvatec.Saved)it.Tag);
        // Right click keeps the row's actions available.
        login.SavedList.Menu += (it, p) => { menuItem = it; savedMenu.Show(login.SavedList, p); };

        // The Menu handler above reads savedMenu only when invoked, by which point it is assigned.
        savedMenu = new ContextMenuStrip
        {
            Renderer = new ToolStripProfessionalRenderer(new DarkColors()),
            ShowImageMargin = false,
            Font = T.Body,
        };
        // Each key doubles as the item's Tag: Relabel translates it again and SavedMenuClick
        // dispatches on it. A "Remove" prefix gets the danger color.
        foreach (var key in new[] { "Connect", "Rename...", "Remove from this PC" })
        {
            var item = new ToolStripMenuItem(L.T(key)) {
                Tag = key,
                ForeColor = key.StartsWith("Remove") ? T.Danger : T.Text,
                Padding = new Padding(T.P(4)),
            };
            item.Click += SavedMenuClick;
            savedMenu.Items.Add(item);
        }
        savedMenu.RightToLeft = T.Rtl ? RightToLeft.Yes : RightToLeft.No;

        home.SignOut.Click += (s, e) => ShowLogin(L.T("Signed out."), T.Dim);
        home.OnTop.Changed += (s, e) => TopMost = home.OnTop.Checked;
        home.History.Click += (s, e) => ShowHistory();
        home.Renew.Click += (s, e) => ShowBuy(true);     // session still alive → straight to payment
        login.Buy.Click += (s, e) => ShowBuy(false);
        home.Browse.Click += (s, e) => BrowseFolder();
        home.Open.Click += (s, e) => OpenClaude();
        home.Install.Click += (s, e) => { try { Process.Start(new ProcessStartInfo("https://docs.claude.com/en/docs/claude-code") { UseShellExecute = true }); } catch { } };
        home.Recent.Pick += it => {
            home.Folder.Text = (string)it.Tag;
            home.Recent.Selected = home.Recent.Items.IndexOf(it);
            home.Recent.Invalidate();                  // clicking a folder fills the box, and it now looks like Enter would start it
            home.Open.Focus();
            CheckRecent((string)it.Tag);
        };
        home.Recent.Remove += it => DropRecent((string)it.Tag);
        home.Folder.Box.TextChanged += (s, e) => {      // highlight the row when the text describes it
            int match = home.Recent.Items.FindIndex(it => ((string)it.Tag).Equals(
                home.Folder.Text.Trim().Trim('"'), StringComparison.OrdinalIgnoreCase));
            if (match != home.Recent.Selected) { home.Recent.Selected = match; home.Recent.Invalidate(); }
        };

        var tick = new System.Windows.Forms.Timer { Interval = 1000 };
        tick.Tick += (s, e) => { if (home.Visible) { home.Usage.Invalidate(); home.TickPolicy(); RefreshAtPolicyEdge(); } };
        tick.Start();

        Task.Run(() =>
        {
            claude = Melvatec.FindClaude();
            claudeSearched = true;                       // a search that is still running must not show a missing state
            Post(UpdateClaude);
        });
        ShowLogin(null, T.Dim);
    }

    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        T.DarkTitle(Handle);
    }

    /// <summary>Every label a Language switch rebuilds, without recreating the form.</summary>
    void Relabel()
    {
        foreach (ToolStripMenuItem item in savedMenu.Items)
            item.Text = L.T((string)item.Tag);
        savedMenu.RightToLeft = T.Rtl ? RightToLeft.Yes : RightToLeft.No;

        bar.Relabel();
        if (barAgain != null) barAgain();
        login.Relabel();
        home.Relabel();
        if (history != null) history.Relabel();
        ShowSaved();                                     // "Last used …" strings are baked in as text
        if (home.Visible) UpdateClaude();
        Invalidate(true);
    }

    /// <summary>Shows a notice on the bar and remembers it, so a Language switch can show it again.</summary>
    void ShowBar(Action show)
    {
        // The show action is kept, so Relabel can run it again in the new language.
        barAgain = show;
        show();
    }

    HistoryForm history;

    void ShowHistory()
    {
        var tok = token;
        // One history window at a time. The token is captured, so every page fetched uses the
        // session it was opened for.
        if (tok == null || history != null) return;
        // Per page: deeper ones are fetched one at a time.
        using (history = new HistoryForm(n => Melvatec.History(tok, n)))
            history.ShowDialog(this);
        history = null;
    }

    BuyForm buy;                                        // at most one open

    void ShowBuy(bool renew)
    {
        if (buy != null) return;
        if (renew && (token == null || passcode == null)) return;   // nothing signed in to renew
        var form = buy = new BuyForm(renew ? passcode : null, renew ? label : null, renew ? home.Usage.Data : null);
        // buy is cleared in finally, so a throw from the dialog cannot block later opens.
        try { form.ShowDialog(this); } finally { buy = null; form.Dispose(); }
        if (IsDisposed) return;
        // FinishUpdate parked the download here while the purchase window was open.
        if (pendingFile != null && updating)              // installed once the purchase window is closed
        {
            var f = pendingFile; var i = pendingInfo;
            pendingFile = null; pendingInfo = null;
            FinishUpdate(f, i);
            // exiting means the install succeeded and Close is already under way.
            if (exiting) return;
        }
        if (login.Visible) ShowSaved();                      // buying may add a key, so the row with it must appear now
        if (form.Renewed && token != null)
        {               // the renewed key replaces the old one, so refresh at once instead of at the next poll
            var tok = token; var my = gen;
            Task.Run(() => { var u = Melvatec.Usage(tok); if (u != null) Post(() => { if (my == gen && tok == token) OnUsage(u); }); });
        }
        if (form.UsePasscode != null)
        {
            if (home.Visible) ShowLogin(null, T.Dim);        // stops and frees the stream and its server connection
            // A disabled Connect means a sign-in is still running, so no second one is started.
            if (!login.Connect.Enabled) return;
            login.Pass.Text = form.UsePasscode;
            DoLogin(null);
        }
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        if (login.Visible) (login.SavedList.Items.Count > 0 ? (Control)login.Connect : login.Pass.Box).Focus();
        if (claudeSearched) UpdateClaude();
        Updater.CleanUp();
        var from = Updater.UpdatedFrom();
        if (from != null)
        {
            Updater.RefreshIcon(Updater.ExePath);
            ShowBar(() => bar.Set(L.F("Melvatec Code was updated to {0} (from {1}). Sign in again to continue.", "1.0.6", from), T.Text, "\uE73E", false, null));
            bar.Visible = true;
        }
        // The first update check runs 3 seconds after the window appears.
        var first = new System.Windows.Forms.Timer { Interval = 3000 };
        first.Tick += (s, ev) => { first.Stop(); first.Dispose(); CheckForUpdate(); };
        first.Start();
    }

    // A failed check is kept off screen: only an available update is shown.
    void CheckForUpdate()
    {
        if (updating) return;
        Task.Run(() => { var i = Updater.Check(); if (i != null) Post(() => ShowUpdate(i)); });
    }

    void ShowUpdate(Updater.Info info)
    {
        if (updating || IsDisposed) return;   // one check task can outlive the window
        // "Later" hides that version and any older one; a newer version shows the bar again.
        if (dismissed != null && info.Version <= dismissed) return;
        update = info;
        bar.UpdateBtn.Enabled = bar.Later.Enabled = true;
        ShowBar(() =>
        {
            bar.Set(L.F("Melvatec Code {0} is available. You have {1}.", info.Version.ToString(3), "1.0.6"),
                    T.Text, "\uE896", true, L.T("Update"));
            if (Updater.NotesFor(info) != null) bar.ShowNotes();
        });
        bar.Visible = true;
    }

    /// <summary>What changed in the pending version, shown on request.</summary>
    void ShowNotes()
    {
        var info = update;
        var notes = Updater.NotesFor(info);
        if (notes == null || updating) return;
        var text = string.Join("\n", notes.ConvertAll(n => "•  " + n));
        if (Dlg.Ask(this, L.F("What's new in Melvatec Code {0}", info.Version.ToString(3)), text,
                    null, L.T("Update"), L.T("Close")) != null) DoUpdate();
    }

    void DoUpdate()
    {
        var info = update;
        if (info == null || updating) return;
        // A sign-in in progress must finish first.
        if (login.Visible && !login.Connect.Enabled)
        {
            ShowBar(() => bar.Set(L.T("Wait for the sign-in to finish, then click Update."),
                                  T.Text, "\uE896", true, L.T("Update")));
            return;
        }
        // Claude Code keeps running across the swap, but its usage is no longer shown here.
        running.RemoveAll(Exited);
        if (running.Count > 0)
        {
            int n = running.Count;
            if (Dlg.Ask(this,
                    L.T("Update Melvatec Code?"),
                    L.F(n == 1
                        ? "Claude Code is open in {0} window. It keeps working, but its usage is not shown here until you sign in again after the update."
                        : "Claude Code is open in {0} windows. It keeps working, but its usage is not shown here until you sign in again after the update.",
                        n),
                    null, L.T("Update"), L.T("Cancel")) == null) return;
        }

        if (!Updater.CanReplace())
        {
            if (Dlg.Ask(this, L.T("Update Melvatec Code"),
                    L.T("Melvatec Code can't update itself in this folder:") + "\n" + Path.GetDirectoryName(Updater.ExePath) + "\n\n" +
                    L.T("Your browser will download the new version. Close Melvatec Code, then use the new file instead of this one."),
                    null, L.T("Download"), L.T("Cancel")) != null)
                Updater.OpenUrl(info.Url);
            return;
        }

        // updating is set before the task starts, so update checks, notes and a second Update all
        // return while the download runs.
        updating = true;
        bar.UpdateBtn.Enabled = bar.Later.Enabled = false;
        var v = info.Version.ToString(3);
        ShowBar(() => bar.Set(L.F("Downloading Melvatec Code {0}...", v), T.Text, "\uE896", true, L.T("Updating...")));
        Task.Run(() =>
        {
            try
            {
                var file = Updater.Download(info, p => Post(() =>
                {
                    // A late progress post must not overwrite the failure message set after
                    // updating was cleared.
                    if (updating)
                        ShowBar(() => bar.Set(L.F("Downloading Melvatec Code {0}...", v) + "  " + p + "%",
                                              T.Text, "\uE896", true, L.T("Updating...")));
                }), CancellationToken.None);                 // already confirmed; no user cancel while downloading
                Post(() => FinishUpdate(file, info));
            }
            catch (Exception ex) { Post(() => UpdateFailed(ex)); }
        });
    }

    /// <summary>Replace, relaunch and exit; otherwise tell the user where the new version is.</summary>
    void FinishUpdate(string file, Updater.Info info)
    {
        // A restart now would close the purchase window in the middle of a payment.
        if (buy != null)
        {
            pendingFile = file;                       // installed when the purchase window closes
            pendingInfo = info;
            ShowBar(() => bar.Set(L.F("Melvatec Code {0} is ready. It installs when you close the purchase window.", info.Version.ToString(3)),
                                  T.Text, "\uE896", true, L.T("Updating...")));
            return;
        }
        ShowBar(() => bar.Set(L.F("Installing Melvatec Code {0}...", info.Version.ToString(3)), T.Text, "\uE896", true, L.T("Updating...")));
        // The bar is painted now because Install blocks the UI thread until the window closes.
        bar.Refresh();
        try { Updater.Install(file, Updater.Current); }
        catch (Updater.RestartFailed)
        {
            // Already replaced. The user still has to start it by hand.
            updating = false;            // the download is over; leaving it set makes re-Check skip
            update = null;
            ShowBar(() => bar.Set(L.F("Melvatec Code was updated to {0}. Close it and start it again to use the new version.", info.Version.ToString(3)), T.Warn, "\uE7BA", false, null));
            return;
        }
        catch (Exception ex) { UpdateFailed(ex, installing: true); return; }
        // exiting lets OnFormClosing skip the sign-in wait, and sends later process exits to
        // ExitedWithoutUi.
        exiting = true;
        Close();
    }

    void UpdateFailed(Exception ex, bool installing = false)
    {
        updating = false;
        // The partial download is removed, so a retry starts clean.
        try { File.Delete(Updater.ExePath + ".download"); } catch { }
        bar.UpdateBtn.Enabled = bar.Later.Enabled = true;
        if (ex is Updater.ExeMissing miss)
        {
            update = null;
            ShowBar(() => bar.Set(L.T("Update failed, and Melvatec Code's file could not be put back."), T.Danger, "\uE7BA", false, null));
            Dlg.Ask(this, L.T("Update failed"),
                L.T("The update failed, and Melvatec Code's file could not be put back. The previous version is saved as:") + "\n" + miss.Backup + "\n\n" +
                L.F("Rename that file to \"{0}\" to use Melvatec Code again.", Path.GetFileName(Updater.ExePath)),
                null, L.T("OK"), null, danger: true);
            return;
        }
        // Order matters. During install an IOException reads as a file in use; otherwise it counts
        // as a failed download.
        string why = ex is InvalidDataException ? ex.Message
            : ex is UnauthorizedAccessException ? "Melvatec Code can't replace its file in this folder."
            : installing && ex is IOException ? "The file is in use. Wait a moment and try again."
            : (ex is WebException || ex is IOException) ? "The download didn't finish. Check your connection."
            : "Something went wrong.";
        ShowBar(() => bar.Set(L.F("Update failed: {0} Nothing was changed.", L.T(why)), T.Danger, "\uE7BA", true, L.T("Try again")));
    }

    // A background thread can get its answer back after the user has closed the window or signed
    // out; BeginInvoke on a disposed or handle-less control throws out of the thread.
    void Post(Action a) => TryPost(a);
    bool TryPost(Action a)
    {
        // The same window can close between these two checks. BeginInvoke then throws, which
        // this contract already treats as "do not post".
        try { if (IsHandleCreated && !IsDisposed) { BeginInvoke(a); return true; } }
        catch { }
        return false;
    }

    void ShowSaved()
    {
        login.SetSaved(Melvatec.LoadSaved().Select(s => new RowList.Item
        {
            Title = s.Name,
            Sub = s.LastUsed > 0 ? L.F("Last used {0}", Melvatec.Rel(s.LastUsed)) : L.T("Not used yet"),
            Glyph = "\uE8D7",
            Tag = s,
        }).ToList());
    }

    void ShowLogin(string msg, Color c)
    {
        if (history != null) history.Close();            // it carries the old session's token
        if (buy != null) buy.Close();
        passcode = label = null;
        // The stream is stopped before the logout, so its loop is already stale and ignores the
        // 401 the logout causes.
        StopStream();
        EndSession();
        ShowSaved();
        login.SetBusy(false);
        login.SetStatus(msg, c);
        home.Visible = false;
        login.Visible = true; AcceptButton = login.Connect;
        (login.SavedList.Items.Count > 0 ? (Control)login.Connect : login.Pass.Box).Focus();
    }

    async void DoLogin(Melvatec.Saved entry)
    {
        // A null result means the stored secret could not be decrypted under this Windows account.
        var pass = entry != null ? Melvatec.Unprotect(entry.Secret) : login.Pass.Text.Trim();
        if (entry != null && pass == null)
        {
            login.SetStatus(L.F("\"{0}\" cannot be read by this Windows account. Remove it and add it again.", entry.Name), T.Warn);
            return;
        }
        if (pass == "")
        {
            // An empty box with saved rows connects with the first saved row.
            if (login.SavedList.Items.Count > 0) DoLogin((Melvatec.Saved)login.SavedList.Items[0].Tag);
            else { login.SetStatus(L.T("Enter your passcode."), T.Warn); login.Pass.Box.Focus(); }
            return;
        }
        login.SetBusy(true);
        login.SetStatus(entry != null ? L.F("Connecting as \"{0}\"...", entry.Name) : L.T("Connecting..."), T.Dim);
        // The request runs on a worker thread, and the code after the await resumes on the UI
        // thread.
        var r = await Task.Run(() => Melvatec.TryLogin(pass));

        if (IsDisposed || Disposing)                         // window closed while connecting: release the token we just created
        {
            var orphan = Melvatec.Str(r.Body, "token");
            if (!string.IsNullOrEmpty(orphan))
                await Task.Run(() => Melvatec.Logout(orphan));
            return;
        }
        login.SetBusy(false);

        if (r.Status == 200 && Melvatec.Str(r.Body, "token") != null)
        {
            try
            {
                Melvatec.EditSaved(saved =>    // under the lock, so another write cannot go over it
                {
                    // A typed passcode is matched by its decrypted value, so re-entering one that
                    // is already saved updates LastUsed instead of adding a duplicate.
                    var match = entry != null
                        ? saved.FirstOrDefault(s => s.Secret == entry.Secret)
                        : saved.FirstOrDefault(s => Melvatec.Unprotect(s.Secret) == pass);
                    if (match != null) { match.LastUsed = Melvatec.NowMs(); return true; }
                    // Returning false writes nothing. That happens when a saved entry was removed
                    // meanwhile, or when Remember is unchecked.
                    if (entry != null || !login.Remember.Checked) return false;
                    // This local is only the saved row's name; the label field is set below from
                    // the same body.
                    var label = Melvatec.Str(r.Body, "label");
                    if (string.IsNullOrWhiteSpace(label)) label = "Melvatec";
                    saved.Add(new Melvatec.Saved
                    {
                        Name = Melvatec.UniqueName(saved, label.Trim(), null),
                        Secret = Melvatec.Protect(pass),
                        LastUsed = Melvatec.NowMs(),
                    });
                    return true;
                });
            }
            catch { /* the session itself still works */ }
            // The box is cleared so the passcode does not stay on the hidden login page.
            login.Pass.Text = "";
            passcode = pass;
            label = Melvatec.Str(r.Body, "label");
            EnterSession(r.Body);
        }
        else
        {
            var msg = r.Message != null ? L.Server(r.Message) : null;
            if (r.Status == 401)
            {
                if (entry != null)
                {
                    login.SetStatus(msg ?? L.F("\"{0}\" was not accepted.", entry.Name), T.Warn);
                    if (Dlg.Ask(this, L.T("Passcode not accepted"),
                            (msg ?? L.F("\"{0}\" was not accepted. It may have expired, been revoked or changed.", entry.Name)) + "\n\n" + L.T("Remove it from this PC?"),
                            null, L.T("Remove"), L.T("Keep"), danger: true) != null)
                        if (Save(saved => saved.RemoveAll(s => s.Secret == entry.Secret) > 0))
                        {
                            ShowSaved();
                            login.SetStatus(L.F("Removed \"{0}\".", entry.Name), T.Dim);
                        }
                }
                else
                {
                    login.SetStatus(msg ?? L.T("Passcode not accepted."), T.Danger);
                    login.Pass.Box.Focus(); login.Pass.Box.SelectAll();
                }
            }
            else if (r.Status == 403)
            {
                login.SetStatus(msg ?? L.T("This passcode is paused by the admin. Try again once it is resumed."), T.Warn);
                // A usage-policy pause or revocation is announced, not only shown on the status line.
                if (r.Message != null && r.Message.IndexOf("usage-policy", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    Flash(severe: true);
                    // The title depends on a case-sensitive "revoked" in the server message.
                    Dlg.Ask(this, r.Message.Contains("revoked") ? L.T("Passcode revoked") : L.T("Passcode paused"),
                        msg, null, L.T("OK"), null, danger: true);
                }
            }
            else if (r.Status == 429)
                login.SetStatus(L.T("Too many attempts. Try again in 30 minutes."), T.Danger);
            else if (r.Status >= 500)
                login.SetStatus(L.T("Melvatec is temporarily unavailable. Please try again shortly."), T.Warn);
            else if (r.Status >= 200)
                login.SetStatus(L.T("Melvatec returned an unexpected response. Please try again shortly."), T.Warn);
            else
                login.SetStatus(L.T("Could not reach the Melvatec server. Check your internet connection."), T.Danger);
        }
    }


    void SavedMenuClick(object sender, EventArgs e)
    {
        var item = menuItem;
        // The menu may close without a row being set.
        if (item == null) return;
        var entry = (Melvatec.Saved)item.Tag;
        var act = (string)((ToolStripMenuItem)sender).Tag;
        if (act == "Connect") DoLogin(entry);
        else if (act.StartsWith("Remove")) RemoveSaved(entry);
        else
        {
            var name = Dlg.Ask(this, L.T("Rename passcode"), L.T("Name for this saved passcode:"), entry.Name, L.T("Save"), L.T("Cancel"));
            if (string.IsNullOrWhiteSpace(name)) return;
            if (!Save(saved =>
            {
                var s = saved.FirstOrDefault(x => x.Secret == entry.Secret);
                if (s == null) return false;              // removed meanwhile: do not write it back
                // The renamed entry is excluded, so keeping its own name does not get a suffix.
                s.Name = Melvatec.UniqueName(saved, name, s);
                return true;
            })) return;
            ShowSaved();
        }
    }

    void RemoveSaved(Melvatec.Saved entry)
    {
        if (Dlg.Ask(this, L.T("Remove saved passcode"), L.F("Remove \"{0}\" from this PC?", entry.Name) + "\n\n" +
                L.T("The passcode keeps working; you will just need to type it again."),
                null, L.T("Remove"), L.T("Cancel"), danger: true) == null) return;
        if (!Save(saved => saved.RemoveAll(s => s.Secret == entry.Secret) > 0)) return;   // already gone elsewhere
        ShowSaved();
        login.SetStatus(L.F("Removed \"{0}\".", entry.Name), T.Dim);
    }

    /// <summary>Keeps removal and rename failures visible instead of updating the list as if they worked.</summary>
    bool Save(Func<List<Melvatec.Saved>, bool> edit)
    {
        try { var done = false; Melvatec.EditSaved(l => done = edit(l)); return done; }   // false: the edit found nothing to change
        catch { login.SetStatus(L.T("Couldn't save the change on this PC. Try again."), T.Warn); return false; }
    }

    void EnterSession(Dictionary<string, object> body)
    {
        token = Melvatec.Str(body, "token");
        // Alert levels, policy state and the edge marker start from zero, so a new session
        // announces its own thresholds.
        alertIn = alertOut = alertDay = alertTotal = 0;
        lastStrikes = 0; lastPaused = lastRevoked = false; refreshedFor = 0;
        home.SetUser(Melvatec.Str(body, "label"));
        home.Usage.Show(body);
        home.SetPolicy(body);
        home.SetBusy(false);
        ShowRecent(fillFolder: true);
        login.Visible = false; home.Visible = true; AcceptButton = home.Open;
        UpdateClaude();
        home.Open.Focus();
        StartStream(token);
        // gen is read after StartStream bumped it, so the posted policy check runs only for this
        // session. Posting lets the page appear before any dialog opens.
        var my = gen;
        Post(() => { if (my == gen) CheckPolicy(body); });
    }

    void ShowRecent(bool fillFolder)
    {
        var recent = Melvatec.LoadRecent();
        home.SetRecent(recent.Select(f => new RowList.Item
        {
            Title = Path.GetFileName(f.TrimEnd('\\')) is { Length: > 0 } nm ? nm : f,
            Sub = f, Glyph = "\uE8B7", Tag = f,
        }).ToList());
        // A folder the user already typed is never replaced.
        if (fillFolder && home.Folder.Text.Trim() == "" && recent.Count > 0) home.Folder.Text = recent[0];
        // Match the text box, not Selected: a typed folder equal to a recent one still deserves its highlight.
        int match = home.Recent.Items.FindIndex(it => ((string)it.Tag).Equals(
            home.Folder.Text.Trim(), StringComparison.OrdinalIgnoreCase));
        home.Recent.Selected = match;
        home.Recent.Invalidate();
    }

    void UpdateClaude()
    {
        if (!home.Visible) return;
        // Nothing counts as missing until the background search has finished.
        bool missing = claudeSearched && claude == null;
        home.ClaudeMissing = missing;
        // Same button: finding Claude Code when it isn't there yet.
        home.Open.Text = missing ? L.T("Locate Claude Code...") : L.T("Open Claude Code");
        home.Open.Glyph = missing ? "\uE721" : "\uE756";
        home.Install.Visible = missing;
        if (missing) home.SetStatus(L.T("Claude Code was not found on this PC."), T.Warn);
        else UpdateRunning(null, T.Dim);
    }

    /// <summary>Shows how many Claude Code windows are still running, or <paramref name="msg"/> for a one-off result.</summary>
    void UpdateRunning(string msg, Color c)
    {
        // HasExited can throw for a process that is gone; it is treated as exited.
        running.RemoveAll(p => { try { return p.HasExited; } catch { return true; } });
        if (msg != null) { home.SetStatus(msg, c); return; }
        int n = running.Count;
        home.SetStatus(n == 0 ? "" : L.F(n == 1 ? "Claude Code is running in {0} window." : "Claude Code is running in {0} windows.", n), T.Ok);
    }

    /// <summary>
    /// The window is gone, or the session or stream has moved on since the work began.
    /// </summary>
    bool Stale(int my) => IsDisposed || Disposing || my != gen;

    static bool FolderExists(string f)
    { try { return Directory.Exists(f); } catch { return false; } }

    bool InRecent(string f) => home.Recent.Items.Any(it => ((string)it.Tag).Equals(f, StringComparison.OrdinalIgnoreCase));
    void DropRecent(string f) { Melvatec.SaveRecent(Melvatec.LoadRecent().Where(x => !x.Equals(f, StringComparison.OrdinalIgnoreCase))); ShowRecent(false); }

    /// <summary>A remembered folder may have been moved or deleted since the last start.</summary>
    async void CheckRecent(string f)
    {
        var my = gen;
        bool exists = await Task.Run(() => FolderExists(f));
        // The row is checked again because it may have been removed while the existence check ran.
        if (Stale(my) || !InRecent(f)) return;
        if (!exists) { DropRecent(f); home.SetStatus(L.T("That folder no longer exists. Removed it from Recent."), T.Warn); }
    }

    /// <summary>
    /// Asks for a folder, starting in the one in the box if it still exists, otherwise the Desktop.
    /// Returns null when cancelled or no longer wanted.
    /// </summary>
    async Task<string> PickFolder(int my)
    {
        var cur = home.Folder.Text.Trim().Trim('"');
        var desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        // The existence check runs off the UI thread, so a slow path does not hold up the window.
        var start = cur == "" ? desktop : await Task.Run(() => FolderExists(cur) ? cur : desktop);
        if (Stale(my)) return null;
        return FolderPicker.Pick(Handle, L.T("Choose the folder to open Claude Code in"), start);
    }

    async void BrowseFolder()
    {
        if (token == null || home.Busy) return;
        var my = gen;
        home.SetBusy(true);
        string picked;
        try
        {
            picked = await PickFolder(my);
        }
        finally { if (!Stale(my)) home.SetBusy(false); }
        if (picked != null && !Stale(my)) { home.Folder.Text = picked; home.Open.Focus(); }
    }

    void LocateClaude()
    {
        using (var dlg = new OpenFileDialog {
            Title = L.T("Find Claude Code (claude.exe)"),
            Filter = "Claude Code|claude.exe;claude.cmd;claude.bat|" + L.T("Programs") + "|*.exe;*.cmd;*.bat",
            CheckFileExists = true,
        })
        {
            if (dlg.ShowDialog(this) != DialogResult.OK) return;
            var real = Melvatec.ClaudeAt(dlg.FileName);
            if (real == null) { home.SetStatus(L.T("That is not Claude Code. Choose claude.exe."), T.Danger); return; }
            Melvatec.RememberClaude(real);
            claude = real;
            UpdateClaude();
            home.SetStatus(L.T("Found Claude Code. Saved for next time."), T.Ok);
        }
    }

    async void OpenClaude()
    {
        if (token == null || home.Busy) return;
        var my = gen;
        home.SetBusy(true);
        try { await OpenClaude(my); }
        finally { if (!Stale(my)) home.SetBusy(false); }
    }

    async Task OpenClaude(int my)
    {
        // A found path is trusted only after the search is done, and its existence is checked
        // again because the file may be gone.
        var known = claudeSearched ? claude : null;
        string path = await Task.Run(() => known != null && File.Exists(known) ? known : Melvatec.FindClaude());
        if (Stale(my)) return;
        claude = path;
        claudeSearched = true;
        UpdateClaude();
        if (path == null) { LocateClaude(); return; }

        // A paused or revoked passcode stops here, on this page, rather than behind a folder picker.
        var d = home.Usage.Data;
        double pausedUntil = Policy.PausedUntil(d);
        if (Policy.Revoked(d))
        {
            home.SetStatus(L.T("This passcode was revoked for usage-policy violations."), T.Danger);
            return;
        }
        if (pausedUntil > 0)
        {
            home.SetStatus(Policy.PausedText(pausedUntil) + ".", T.Danger);
            return;
        }

        var folder = home.Folder.Text.Trim().Trim('"');
        if (folder == "")
        {
            // No folder chosen yet: ask first.
            folder = await PickFolder(my);
            if (folder == null || Stale(my)) return;
            home.Folder.Text = folder;
        }
        // A local path with the \\?\ prefix is used without it.
        if (folder.StartsWith(@"\\?\", StringComparison.Ordinal) && folder.Length >= 7 && char.IsLetter(folder[4]) && folder[5] == ':' && folder[6] == '\\')
            folder = folder.Substring(4);
        bool exists = await Task.Run(() => FolderExists(folder));
        if (Stale(my)) return;
        if (!exists)
        {
            if (InRecent(folder)) { DropRecent(folder); home.SetStatus(L.T("That folder no longer exists. Removed it from Recent."), T.Danger); }
            else home.SetStatus(L.T("That folder does not exist."), T.Danger);
            home.Folder.Box.Focus();
            return;
        }
        folder = Path.GetFullPath(folder);                   // a relative path depends on the current directory
        // A UNC folder is refused unless the launcher is an .exe.
        if (folder.StartsWith(@"\\") && !path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
        {
            home.SetStatus(L.T("Network folders need claude.exe. Map the share to a drive letter first."), T.Danger);
            return;
        }

        try
        {
            string settingsFile;
            var p = Melvatec.StartClaude(path, folder, token, out settingsFile);
            // Used below to tell an immediate failure from a normal exit.
            var started = DateTime.Now;
            var tok = token;
            running.Add(p);
            // procToken is locked because Exited handlers and ExitedWithoutUi reach it from
            // thread-pool threads.
            lock (procToken) procToken[p] = tok;
            p.Exited += (s, ev) =>
            {
                // The launch's settings file is removed on every exit, whether or not the window
                // is still there.
                Melvatec.DeleteLaunchFile(settingsFile);
                // When the window is gone, the token is released here instead.
                if (closing || exiting || !TryPost(() => ClaudeExited(p, started)))
                    ExitedWithoutUi(p, tok);
            };
            p.EnableRaisingEvents = true;
            Melvatec.AddRecent(folder);
            home.Folder.Text = folder;
            ShowRecent(fillFolder: false);
            UpdateRunning(null, T.Ok);
        }
        catch (Exception ex) { home.SetStatus(L.T("Could not start Claude Code:") + " " + ex.Message, T.Danger); }
    }

    /// <summary>Called from <see cref="Process.Exited"/>: drops the process and reports an early failure.</summary>
    void ClaudeExited(Process p, DateTime started)
    {
        // ExitCode can throw; 0 then counts as a normal exit.
        int code = 0; try { code = p.ExitCode; } catch { }
        running.Remove(p);
        // A token from an earlier session is logged out once no process uses it any more.
        string used = null;
        lock (procToken)
            if (procToken.TryGetValue(p, out used))
            {
                procToken.Remove(p);
                // The current session's token is never logged out here. An earlier session's token
                // is logged out only when no other process still holds it.
                if (used != token && !procToken.Values.Contains(used))
                    Melvatec.Background(() => Melvatec.Logout(used));
            }
        p.Dispose();
        if (!home.Visible) return;
        // For example, exit code 1 after 2 seconds is reported as a failed start; after 10 seconds
        // it is not.
        if (code != 0 && (DateTime.Now - started).TotalSeconds < 5)
        {
            UpdateRunning(L.F("Claude Code closed right away (exit code {0}).", code), T.Danger);
            return;
        }
        UpdateRunning(null, T.Dim);
    }

    /// <summary>ClaudeExited never ran for p (the form closed first), so clean up the way sign-out does.</summary>
    void ExitedWithoutUi(Process p, string tok)
    {
        bool orphan;
        lock (procToken)
        {
            // False means ClaudeExited already removed this process and did its cleanup, so the
            // token is not logged out twice.
            if (!procToken.Remove(p)) return;
            orphan = !procToken.Values.Contains(tok);
        }
        if (orphan && tok != null && tok != token)
            Melvatec.Background(() => Melvatec.Logout(tok));
    }

    void StartStream(string tok)
    {
        // Each new stream takes a fresh gen. Any earlier loop, folder task or posted callback
        // still holding an older number sees my != gen and drops its result.
        var my = ++gen;
        new Thread(() => StreamLoop(tok, my)) { IsBackground = true, Name = "usage" }.Start();
    }

    void StopStream()
    {
        gen++;                                               // the loop exits at its next check
        var r = current;
        if (r != null) { try { r.Abort(); } catch { } }      // a blocked receive wakes up now
    }

    void StreamLoop(string tok, int my)
    {
        var ser = new System.Web.Script.Serialization.JavaScriptSerializer();
        Dictionary<string, object> last = null;
        int wait = 2000;

        while (my == gen)
        {
            string refused = null;
            bool ended = false, gotOne = false;
            HttpWebResponse resp = null;
            try
            {
                var q = (HttpWebRequest)WebRequest.Create(Melvatec.Server + "/app/code/usage/stream");
                q.AllowAutoRedirect = false;
                q.Headers["x-api-key"] = tok;
                q.Accept = "text/event-stream";
                q.Timeout = 15000;
                q.ReadWriteTimeout = 15000;
                // The request is published in current before gen is checked. StopStream bumps gen
                // and then reads current, so either it sees this request and aborts it, or this
                // check sees the new gen and returns. No stream can open without one side
                // noticing.
                current = q;
                if (my != gen) return;                       // stopped while connecting: do not open a stream nobody reads
                resp = (HttpWebResponse)q.GetResponse();
                if ((resp.ContentType ?? "").StartsWith("text/event-stream", StringComparison.OrdinalIgnoreCase))
                    using (var reader = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                        while (my == gen && reader.ReadLine() is var line && line != null)
                        {
                            if (line.StartsWith("event: end")) { ended = true; break; }   // session ended: do not reconnect
                            if (line.StartsWith("data: "))
                            {
                                // Substring(6) skips the "data: " prefix.
                                var body = Melvatec.Obj(ser.DeserializeObject(line.Substring(6)));
                                if (body != null) { last = body; gotOne = true; }        // reset backoff only on a real snapshot
                            }
                            // A blank line ends an event. The latest parsed snapshot is posted
                            // only then, so several data lines in one event give one update.
                            if (line.Length == 0 && last != null)
                            {
                                var snap = last;
                                Post(() => { if (my == gen) OnUsage(snap); });
                            }
                        }
            }
            catch (WebException ex)
            {
                // Failures with no HTTP response, such as timeouts, aborts and name lookups, fall
                // through to the backoff and retry.
                var r = ex.Response as HttpWebResponse;
                if (r != null)
                {
                    if ((int)r.StatusCode == 401) ended = true;                 // revoked: do not reconnect
                    else if ((int)r.StatusCode == 403)
                    {
                        // The server refused this session; show its reason when it gives one.
                        try { refused = Melvatec.Str(Melvatec.Obj(Melvatec.Get(Melvatec.ReadJson(r), "error")), "message"); } catch { }
                        refused = refused != null ? L.Server(refused)
                            : L.T("The server no longer accepts this session. The passcode may be paused or revoked.");
                    }
                    try { r.Close(); } catch { }
                }
            }
            catch (Exception) { }
            finally { if (resp != null) try { resp.Close(); } catch { } }

            // A stopped loop leaves without posting anything.
            if (my != gen) return;
            if (ended)
            {
                Post(() => { if (my == gen) ShowLogin(L.T("Your session ended. Connect again to continue."), T.Warn); });
                return;
            }
            if (refused != null)
            {
                Post(() => { if (my == gen) ShowLogin(refused, T.Warn); });
                return;
            }
            if (gotOne) wait = 2000;

            Post(() => { if (my == gen) home.Usage.SetNote(L.T("Reconnecting...")); });
            // The wait is slept in 500 ms slices, so a stop is noticed within half a second rather
            // than after the full backoff.
            for (int i = 0; i < wait && my == gen; i += 500) Thread.Sleep(500);
            // The backoff doubles and is capped: 2000, 4000, 8000, 16000, 32000, then 60000 ms. It
            // returns to 2000 only after a snapshot actually arrived.
            wait = Math.Min(wait * 2, 60000);
        }
    }

    void OnUsage(Dictionary<string, object> d)
    {
        home.Usage.Show(d);
        home.SetPolicy(d);
        if (history != null && Melvatec.Get(d, "usedTodayUsd") != null)   // keep today's figure current in an open history
            history.SetToday(UsageView.TodayUsed(d));
        Alert(ref alertIn, Pct(d, "usedInUsd", "budgetInUsd"));
        Alert(ref alertOut, Pct(d, "usedOutUsd", "budgetOutUsd"));
        // On a new day the level is reset to 0, so the daily alert can fire again.
        Alert(ref alertDay, UsageView.NewDay(d) ? 0 : Pct(d, "usedTodayUsd", "dailyUsd"));
        Alert(ref alertTotal, Pct(d, "usedUsd", "totalUsd"));

        CheckPolicy(d);
    }

    /// <summary>
    /// Announces a new strike, a pause or a revocation once each. Each later change
    /// adds a new message.
    /// </summary>
    void CheckPolicy(Dictionary<string, object> d)
    {
        if (!Policy.Known(d)) return;
        bool revoked = Policy.Revoked(d);
        double until = Policy.PausedUntil(d);
        bool paused = until > 0;
        int strikes = Policy.Strikes(d);

        string head = null, body = null;
        // Revocation outranks a pause, and a pause outranks a strike, so one snapshot produces at
        // most one message.
        if (revoked && !lastRevoked)
        {
            head = L.T("Passcode revoked"); body = Policy.RevokedText;
        }
        else if (paused && !lastPaused && !revoked)
        {
            head = L.T("Passcode paused for 1 hour");
            body = L.T("Another request was refused by the model's safety rules within 24 hours, so this passcode is paused.")
                 + "\n\n" + Policy.PausedText(until) + ". " + L.T("It resumes on its own.")
                 + "\n\n" + L.T("One more refusal within 24 hours revokes this passcode permanently, with no refund.");
        }
        else if (strikes > lastStrikes && !paused && !revoked)
        {
            head = L.T("Usage-policy warning");
            body = L.T("A request was refused by the model's safety rules.") + "\n\n"
                 + Policy.StrikesText(d) + ".\n\n"
                 + (strikes >= Policy.Max(d) - 1
                    ? L.T("One more refusal within 24 hours revokes this passcode permanently, with no refund.")
                    : L.T("A 2nd refusal within 24 hours pauses this passcode for 1 hour; a 3rd revokes it with no refund."));
        }
        // The last state is stored even when nothing is announced, so a pause that lifts re-arms
        // the pause message.
        lastRevoked = revoked; lastPaused = paused; lastStrikes = strikes;
        if (head == null) return;

        Flash(severe: revoked || paused);
        // The third element is "1" when the dialog must be shown in danger style.
        popups.Enqueue(new[] { head, body, (revoked || paused) ? "1" : "" });
        // While an older one waits on its button, later changes queue rather than open a second dialog.
        if (popupOpen) return;
        popupOpen = true;
        try
        {
            // Dlg.Ask is modal. A CheckPolicy reached from OnUsage during it only queues, and this
            // loop shows the queued items in order. It stops once the window is disposed or the
            // home page is left.
            while (popups.Count > 0 && !IsDisposed && home.Visible)
            {
                var it = popups.Dequeue();
                Dlg.Ask(this, it[0], it[1], null, L.T("OK"), null, danger: it[2] == "1");
            }
            popups.Clear();                                  // nothing authenticated to act on any more
        }
        finally { popupOpen = false; }
    }

    /// <summary>
    /// Fetches usage once more, a few seconds after the pause lifts or a window resets, so the lock
    /// comes off without waiting for the next update. One-shot per edge.
    /// </summary>
    void RefreshAtPolicyEdge()
    {
        var d = home.Usage.Data;
        var p = Melvatec.Obj(Melvatec.Get(d, "policy"));
        if (token == null || p == null) return;
        double now = Melvatec.NowMs();
        double edge = 0;
        foreach (var k in new[] { "pausedUntil", "windowEndsAt" })
        {
            double t = Melvatec.Num(p, k);
            // Only edges at least 2 seconds in the past and above refreshedFor qualify. With
            // pausedUntil at 10:00:00, the fetch happens on the first tick at or after 10:00:02.
            if (t <= 0 || t > now - 2000 || t <= refreshedFor) continue;   // upcoming, or already handled
            // The earliest qualifying edge is taken. A later one still lies above refreshedFor and
            // is handled on a following tick.
            if (edge == 0 || t < edge) edge = t;
        }
        if (edge == 0) return;
        refreshedFor = edge;
        var tok = token; var my = gen;
        // The token and gen are captured, so a reply that arrives after sign-out or a new sign-in
        // is dropped.
        Task.Run(() => { var u = Melvatec.Usage(tok); if (u != null) Post(() => { if (my == gen && tok == token) OnUsage(u); }); });
    }

    /// <summary>Sounds, and flashes the taskbar button when the window is not focused.</summary>
    void Flash(bool severe)
    {
        try { if (severe) System.Media.SystemSounds.Hand.Play(); else System.Media.SystemSounds.Exclamation.Play(); }
        catch { }
        if (ContainsFocus || !IsHandleCreated) return;       // nothing to attract when the user is here
        var f = new FLASHWINFO { hwnd = Handle, dwFlags = 0x0E /* caption | tray | timernofg */, uCount = 5 };
        // cbSize must hold the struct's marshalled size before the call.
        f.cbSize = (uint)Marshal.SizeOf(f);
        try { FlashWindowEx(ref f); } catch { }
    }

    static double Pct(Dictionary<string, object> d, string used, string budget)
    {
        double b = Melvatec.Num(d, budget);
        // -1 marks a missing or zero budget. Alert turns it into level 0.
        return b <= 0 ? -1 : Melvatec.Num(d, used) / b * 100;
    }

    /// <summary>0 = none, 1 = 80, 2 = 100. Unlimited (-1) never alerts.</summary>
    void Alert(ref int alerted, double pct)
    {
        // For example, 85% gives level 1 with a normal flash, and 100% gives level 2 with a severe
        // one. Storing a lower level re-arms the alert, so crossing the mark again flashes again.
        int level = pct >= 100 ? 2 : pct >= 80 ? 1 : 0;
        if (level > alerted) Flash(severe: level == 2);
        alerted = level;
    }


    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // closing is set when the first pass was cancelled to wait for the logout. CloseAfter's
        // Close comes back here and goes straight through.
        if (closing) { base.OnFormClosing(e); return; }      // second pass after we logged out
        // A sign-in in progress must finish before the window closes.
        if (e.CloseReason == CloseReason.UserClosing && !exiting && login.Visible && !login.Connect.Enabled) { e.Cancel = true; login.SetStatus(L.T("Please wait for the connection attempt to finish."), T.Dim); return; }
        running.RemoveAll(Exited);
        if (running.Count > 0 && !updating
            && e.CloseReason != CloseReason.WindowsShutDown
            && e.CloseReason != CloseReason.TaskManagerClosing)
        {
            int n = running.Count;
            if (Dlg.Ask(this, L.T("Quit Melvatec Code?"),
                    L.F(n == 1
                        ? "Claude Code is still open in {0} window. It keeps working after you quit, but its usage will not be shown here."
                        : "Claude Code is still open in {0} windows. It keeps working after you quit, but its usage will not be shown here.",
                        n),
                    null, L.T("Quit"), L.T("Cancel")) == null) { e.Cancel = true; return; }
        }
        StopStream();
        var logout = EndSession();
        // Otherwise the close is cancelled, the window hidden, and it closes again once the logout
        // finishes or 2 seconds pass.
        if (logout != null && !logout.IsCompleted && e.CloseReason != CloseReason.WindowsShutDown)
        {
            // Let the logout go out before the process ends, with the window already hidden.
            e.Cancel = true; closing = true; Hide();
            CloseAfter(logout);
            return;
        }
        // A shutdown gets only one short wait for the logout request.
        if (logout != null) try { logout.Wait(2000); } catch { }
        base.OnFormClosing(e);
    }

    async void CloseAfter(Task logout)
    {
        // At most 2 seconds: whichever task finishes first.
        await Task.WhenAny(logout, Task.Delay(2000));
        if (!IsDisposed) Close();
    }

    static bool Exited(Process p) { try { return p.HasExited; } catch { return true; } }

    /// <summary>
    /// Logs the session out on the server. The token may still be used by a running Claude Code
    /// process, so this runs only once no process uses it. Returns the logout task, or null.
    /// </summary>
    Task EndSession()
    {
        string tok;
        lock (procToken)                                     // this run's processes only; a newer sign-in has its own set
        {
            tok = token;
            token = null;
            // This runs under the same lock the Exited handlers use, so a process cannot release
            // the token between this check and the logout. If a live process still holds the
            // token, the logout is left to that process's exit. Its token then no longer equals
            // token, which is null or newer.
            if (tok == null || procToken.Any(kv => kv.Value == tok && !Exited(kv.Key))) return null;
        }
        return Task.Run(() => Melvatec.Logout(tok));
    }
}
