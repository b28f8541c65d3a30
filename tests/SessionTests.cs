/*
 * Drives the main form through sign-in, live usage updates, policy changes, history and sign-out
 * against a local stub server, checking what the user would read in status text, accessible names
 * and dialog titles. Tests feed the stub through its POST endpoints, using Push for session
 * snapshots and /stub/login for refusals. Through Quietly they also change its session map
 * directly, so the app only sees that change when it fetches. Each test builds its own MainForm
 * and closes it through Done in a finally block, and most use a fresh random token so their
 * sessions do not share a key. Dialogs confirms any Dlg that appears, so modal prompts do not hold
 * up a test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Xunit;

/// <summary>Sign-in, live usage, usage policy, history and sign-out, against the stand-in.</summary>
public class SessionTests
{
    /// <summary>
    /// Parses JSON written with single quotes: every apostrophe becomes a double quote first, so no
    /// literal here can contain an apostrophe in its text. JavaScriptSerializer returns objects as
    /// Dictionary&lt;string, object&gt;, and the cast fails if the top level is not an object.
    /// </summary>
    static Dictionary<string, object> J(string json) =>
        (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(json.Replace('\'', '"'));
    /// <summary>
    /// The token is "t-" followed by 32 hex digits, so each call gives a key no other test shares
    /// on the stub.
    /// </summary>
    static string NewToken() => "t-" + Guid.NewGuid().ToString("N");
    /// <summary>
    /// The token is written into the parsed object after parsing, so callers' JSON never has to
    /// carry it.
    /// </summary>
    static void Push(string tok, string json) { var d = J(json); d["token"] = tok; Ui.Call("POST", "/stub/sessions", d); }
    /// <summary>
    /// Single throws on zero or several matches, so these helpers also assert that the form holds
    /// exactly one page of each kind.
    /// </summary>
    static HomePage Home(MainForm f) => Ui.All<HomePage>(f).Single();
    static LoginPage Login(MainForm f) => Ui.All<LoginPage>(f).Single();
    static string Status(MainForm f) => Ui.Get<string>(Login(f), "status");

    // The stand-in's own state, for what a test changes without the stream hearing of it.
    static void Quietly(Action<Dictionary<string, Dictionary<string, object>>> act)
    { lock (Ui.Get<object>(Ui.Stub, "gate")) act(Ui.Get<Dictionary<string, Dictionary<string, object>>>(Ui.Stub, "sessions")); }
    /// <summary>
    /// Reads the stub's streams map under the same gate lock that Quietly takes, so it never reads
    /// the map while another thread is changing it.
    /// </summary>
    static bool Streaming(string tok)
    { lock (Ui.Get<object>(Ui.Stub, "gate")) return Ui.Get<Dictionary<string, List<Stream>>>(Ui.Stub, "streams").ContainsKey(tok); }

    /// <summary>
    /// Closing comes before disposing, with a pause between, so close-time work such as stopping
    /// the usage stream can finish while the form's handles still exist.
    /// </summary>
    static void Done(MainForm f) { f.Close(); Ui.Pump(100); f.Dispose(); }

    /// <summary>Answers every Dlg with OK and keeps its title.</summary>
    sealed class Dialogs : IDisposable
    {
        /// <summary>
        /// Titles are kept in the order the dialogs were answered; tests check both the count and
        /// the contents.
        /// </summary>
        public readonly List<string> Titles = new List<string>();
        /// <summary>
        /// A WinForms timer ticks on the UI thread, so it keeps firing while a modal dialog runs
        /// its own message loop.
        /// </summary>
        readonly System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 50 };
        /// <summary>
        /// HashSet.Add returns false for a dialog already answered, so a dialog still visible on
        /// the next tick is not counted twice.
        /// </summary>
        readonly HashSet<Form> seen = new HashSet<Form>();
        public Dialogs()
        {
            t.Tick += (s, e) =>
            {
                // ToList copies the matches first, because setting DialogResult closes a modal
                // form and would change OpenForms while it is being enumerated.
                foreach (var d in Application.OpenForms.OfType<Dlg>().Where(x => x.Visible && seen.Add(x)).ToList())
                { Titles.Add(d.Text); d.DialogResult = DialogResult.OK; }
            };
            t.Start();
        }
        public void Dispose() => t.Dispose();
    }

    /// <summary>
    /// Takes the passcode page through each refusal in turn: empty input, a wrong code, a
    /// usage-policy pause, an admin pause, rate limiting, an unavailable server and an unreachable
    /// one. Only the policy pause raises a dialog; the other cases show their text in the status
    /// line alone.
    /// </summary>
    [Fact]
    public void SignInShowsEachRefusal()
    {
        Melvatec.EditSaved(s => { s.Clear(); return true; });   // an empty passcode falls back to a saved one
        var f = Ui.Main();
        var login = Login(f);
        bool stopped = false;
        // Each attempt sets the passcode, clicks Connect and then waits until Connect is enabled
        // again, which marks the attempt as finished.
        Action<string> connect = p => { login.Pass.Text = p; login.Connect.PerformClick(); Ui.Until(() => login.Connect.Enabled); };
        try
        {
            using (var dl = new Dialogs())
            {
                connect("");
                Assert.Equal("Enter your passcode.", Status(f));
                connect("wrong-code");
                Assert.Equal("Passcode not accepted. Check the code; it may have expired or been revoked.", Status(f));
                // After a refusal the whole passcode is selected, so the next keystroke replaces
                // it; "wrong-code" is 10 characters long.
                Assert.Equal(10, login.Pass.Box.SelectionLength);

                // The server's 403 message is shown word for word, and it comes with a dialog
                // titled "Passcode paused".
                var paused = "This passcode is paused for 1 hour after repeated usage-policy refusals. It resumes at 14:00 UTC (in 42 min).";
                Ui.Call("POST", "/stub/login", new { status = 403, message = paused });
                connect("code");
                Assert.Equal(paused, Status(f));
                Ui.Until(() => dl.Titles.Count == 1);
                Assert.Equal("Passcode paused", dl.Titles[0]);

                // A 403 with a different message is also shown as given, but the final
                // single-title check proves it raised no dialog.
                Ui.Call("POST", "/stub/login", new { status = 403, message = "This passcode is paused by the admin." });
                connect("code");
                Assert.Equal("This passcode is paused by the admin.", Status(f));
                // The 429 and 503 replies carry no message, so their status text comes from the
                // app itself.
                Ui.Call("POST", "/stub/login", new { status = 429 });
                connect("code");
                Assert.Equal("Too many attempts. Try again in 30 minutes.", Status(f));
                Ui.Call("POST", "/stub/login", new { status = 503 });
                connect("code");
                Assert.Equal("Melvatec is temporarily unavailable. Please try again shortly.", Status(f));
                // With the stub stopped the attempt fails at the connection; stopped tells the
                // finally block that it must start the stub again.
                Ui.Stub.Stop(); stopped = true;
                connect("code");
                Assert.Equal("Could not reach the Melvatec server. Check your internet connection.", Status(f));
                Assert.Single(dl.Titles);                         // only the usage-policy refusal is a dialog
                Assert.True(login.Visible);
            }
        }
        finally
        {
            if (stopped) Ui.Stub.Start();
            // Resets the stub's login answer to 401, so a later sign-in does not receive this
            // test's last refusal.
            Ui.Call("POST", "/stub/login", new { status = 401 });
            Done(f);
        }
    }

    /// <summary>
    /// Checks that the usage line's accessible name reflects the first snapshot and then each
    /// pushed update, and that a dropped stream reconnects on its own and keeps the last figures.
    /// </summary>
    [Fact]
    public void LiveUsageFollowsTheStream()
    {
        var tok = NewToken();
        var f = Ui.Main();
        try
        {
            // The compact counts are checked here: 12345 becomes 12.3K, 4500000 becomes 4.5M and
            // 950 stays as it is. Today's 1 of 10 leaves $9.00.
            Ui.Enter(f, Ui.Session(tok, J("{'dailyUsd':10,'usedTodayUsd':1,'usedUsd':3,'inputTokens':12345,'requests':7,"
                + "'session':{'startedAt':0,'usedUsd':0.5,'inputTokens':950,'outputTokens':4500000,'requests':2}}")));
            var u = Home(f).Usage;
            Func<string, Func<bool>> says = s => () => u.AccessibleName.Contains(s);
            Assert.True(Home(f).Visible);
            Assert.True(says("Today: $1.00 of $10.00 used. $9.00 left.")());
            Assert.Contains("This session. $0.50 used. 950 input tokens. 4.5M output tokens.", u.AccessibleName);
            Assert.Contains("All sessions. $3.00 used. 12.3K input tokens.", u.AccessibleName);
            Assert.Contains("7 requests.", u.AccessibleName);
            // Updates only reach the form once its stream is open, so the test waits for that
            // before the first push.
            Ui.Until(() => Streaming(tok));

            // 8.5 of 10 is 85 percent, past the 80 percent line; the next push, 10 of 10, then
            // reads as used up.
            Push(tok, "{'dailyUsd':10,'usedTodayUsd':8.5}");
            Ui.Until(says("At least 80 percent of today's allowance used."));
            Push(tok, "{'dailyUsd':10,'usedTodayUsd':10}");
            Ui.Until(says("Today's allowance is used up."));
            var tz = Environment.GetEnvironmentVariable("TZ");            // west of UTC, the drop keeps its UTC date
            // ClearCachedData makes TimeZoneInfo read the changed TZ; without it the local zone
            // cached earlier would stay in use. The finally block restores both.
            Environment.SetEnvironmentVariable("TZ", "America/New_York"); TimeZoneInfo.ClearCachedData();
            try { Push(tok, "{'dailyUsd':10,'dailyDropsAt':1899763200000,'dailyNextUsd':5}"); Ui.Until(says("Drops to $5.00 a day on 15 Mar 2030 (UTC).")); }
            finally { Environment.SetEnvironmentVariable("TZ", tz); TimeZoneInfo.ClearCachedData(); }
            // 16.5 of 20 is 82.5 percent, which adds the 80 percent note to the balance line.
            Push(tok, "{'totalUsd':20,'usedUsd':16.5,'leftTotalUsd':3.5}");
            Ui.Until(says("Balance: $16.50 of $20.00 used. $3.50 left. At least 80 percent of the balance used."));
            // Input with its budget of 10 fully spent reads as used up, while output, sent without
            // a budget, is described as having no limit.
            Push(tok, "{'budgetInUsd':10,'usedInUsd':10,'leftInUsd':0,'usedOutUsd':2}");
            Ui.Until(says("Input: $10.00 of $10.00 used. $0.00 left. Allowance used up."));
            Assert.Contains("Output: $2.00 used, no limit.", u.AccessibleName);

            Ui.Stub.Drop();                                       // a dropped stream comes back by itself
            // The note reads "Reconnecting..." while the stream is down and clears once a new
            // stream is open; the input line still shows the figures from before the drop.
            Ui.Until(() => u.Note == "Reconnecting...");
            Ui.Until(() => u.Note == null && Streaming(tok));
            Assert.Contains("Input: $10.00 of $10.00 used.", u.AccessibleName);
        }
        finally { Done(f); }
    }

    /// <summary>
    /// Each way a session can end sends the form back to the login page. Only a refusal pushed down
    /// the stream shows its own message; the ended session and the lost session share one
    /// signed-out message.
    /// </summary>
    [Theory]
    [InlineData("end")]
    [InlineData("401")]
    [InlineData("403")]
    public void StreamEndAnd401SignOutAnd403ShowsWhy(string how)
    {
        var tok = NewToken();
        var f = Ui.Main();
        try
        {
            Ui.Enter(f, Ui.Session(tok, J("{'dailyUsd':10}")));
            Ui.Until(() => Streaming(tok));
            // In the 401 case the session is removed quietly and then the stream is dropped, so
            // the form only finds out when its reconnect fails.
            if (how == "end") Ui.Call("POST", "/stub/sessions/" + tok + "/end", new { });
            else if (how == "401") { Quietly(s => s.Remove(tok)); Ui.Stub.Drop(); }
            else Push(tok, "{'refused':'This passcode is paused by the admin.'}");
            Ui.Until(() => Login(f).Visible);
            Assert.False(Home(f).Visible);
            Assert.Equal(how == "403" ? "This passcode is paused by the admin." : "Your session ended. Connect again to continue.", Status(f));
        }
        finally { Done(f); }
    }

    /// <summary>
    /// Checks that each change in policy state raises exactly one dialog, even when the same state
    /// arrives again with other figures changed.
    /// </summary>
    [Fact]
    public void PolicyChangesBringTheirDialogOnce()
    {
        var tok = NewToken();
        // now is read once, so every window and pause below is measured from the same instant.
        long now = Melvatec.NowMs();
        var f = Ui.Main();
        try
        {
            using (var dl = new Dialogs())
            {
                Ui.Enter(f, Ui.Session(tok, J("{'dailyUsd':10,'policy':{'strikes':0,'max':3}}")));
                var home = Home(f);
                // Formats the home page's current policy data with Policy.Status and throws away
                // the colour, so the card text can be compared directly.
                Func<string> card = () => { System.Drawing.Color c; return Policy.Status(Ui.Get<Dictionary<string, object>>(home, "policy"), out c); };
                Assert.Equal("Policy strikes: 0 of 3", card());
                Ui.Until(() => Streaming(tok));
                // The # is replaced with the day's usage, so the two pushes differ only in that
                // figure. windowEndsAt is 86400000 ms, or 24 hours, ahead, which shows as "resets
                // in 24 h 0 min".
                var strike = "{'dailyUsd':10,'usedTodayUsd':#,'policy':{'strikes':1,'max':3,'windowEndsAt':" + (now + 86400000) + "}}";
                Push(tok, strike.Replace("#", "1"));
                Ui.Until(() => dl.Titles.Count == 1);
                Assert.StartsWith("Policy strikes: 1 of 3 (resets in 24 h 0 min)", card());
                Push(tok, strike.Replace("#", "2"));                // the same strike again: no second dialog
                // Usage reading 2 proves the second push arrived; the 300 ms after it gives a late
                // dialog time to appear before the count is checked.
                Ui.Until(() => Melvatec.Num(home.Usage.Data, "usedTodayUsd") == 2);
                Ui.Pump(300);
                Assert.Single(dl.Titles);

                // pausedUntil is 3600000 ms, or one hour, ahead, so the dialog names a one-hour
                // pause and the usage text gains the time left.
                Push(tok, "{'dailyUsd':10,'policy':{'strikes':2,'max':3,'pausedUntil':" + (now + 3600000) + ",'windowEndsAt':" + (now + 86400000) + "}}");
                Ui.Until(() => dl.Titles.Count == 2);
                Assert.StartsWith("Paused until ", card());
                Assert.Contains("left). ", home.Usage.AccessibleName);
                Push(tok, "{'dailyUsd':10,'policy':{'strikes':3,'max':3,'revoked':true}}");
                Ui.Until(() => dl.Titles.Count == 3);
                Assert.Equal("Passcode revoked (usage-policy violations)", card());
                Assert.Contains("Passcode revoked (usage-policy violations). ", home.Usage.AccessibleName);
                // The three titles arrive in the same order as the states were pushed.
                Assert.Equal(new[] { "Usage-policy warning", "Passcode paused for 1 hour", "Passcode revoked" }, dl.Titles);
            }
        }
        finally { Done(f); }
    }

    /// <summary>
    /// Checks that when a pause runs out and then the policy window runs out, the form fetches
    /// usage once at each edge and not again afterwards.
    /// </summary>
    [Fact]
    public void PolicyEdgeFetchesUsageOnceEach()
    {
        var tok = NewToken();
        var f = Ui.Main();
        try
        {
            using (new Dialogs())
            {
                Ui.Enter(f, Ui.Session(tok, J("{'dailyUsd':10}")));
                var u = Home(f).Usage;
                Func<double> used = () => Melvatec.Num(u.Data, "usedTodayUsd");
                Ui.Until(() => Streaming(tok));
                // The pause ends 1 s from now and the window 2.5 s from now, so both edges pass
                // within a few seconds of the test.
                long now = Melvatec.NowMs(), pause = now + 1000, window = now + 2500;
                var pol = ",'policy':{'strikes':2,'max':3,'pausedUntil':" + pause + ",'windowEndsAt':" + window + "}}";
                Push(tok, "{'dailyUsd':10,'usedTodayUsd':1" + pol);
                Ui.Until(() => used() == 1);
                // What the stand-in now holds reaches the window only by a fetch: one per edge passed.
                Quietly(s => s[tok] = J("{'dailyUsd':10,'usedTodayUsd':2" + pol));
                Ui.Until(() => used() == 2);
                // The new figure must not appear before 2 s past the pause edge; the same check is
                // made at the window edge below.
                Assert.True(Melvatec.NowMs() >= pause + 2000);
                Quietly(s => s[tok] = J("{'dailyUsd':10,'usedTodayUsd':3" + pol));
                Ui.Until(() => used() == 3);
                Assert.True(Melvatec.NowMs() >= window + 2000);
                Quietly(s => s[tok] = J("{'dailyUsd':10,'usedTodayUsd':4" + pol));
                // Once both edges have passed, a further change stays unseen: 2.5 s later the
                // figure is still 3.
                Ui.Pump(2500);
                Assert.Equal(3, used());
            }
        }
        finally { Done(f); }
    }

    /// <summary>
    /// Opens the history window and checks loading each range, hovering and keys on the chart,
    /// today's bar following the live figure, and the message shown when a load fails.
    /// </summary>
    [Fact]
    public void HistoryLoadsRangesAndFollowsToday()
    {
        var tok = NewToken();
        var today = DateTime.UtcNow.Date;
        // Builds ninety days ending today, oldest first. Day i has usd i × 0.1, except every third
        // day, which is zero, plus i requests and i × 1000 input tokens. Yesterday is i = 88:
        // $8.80, 88 requests and 88K tokens in.
        var days = Enumerable.Range(0, 90).Select(i => new Dictionary<string, object> {
            { "date", today.AddDays(i - 89).ToString("yyyy-MM-dd") }, { "usd", i % 3 == 0 ? 0 : i * 0.1 }, { "requests", i },
            { "inputTokens", i * 1000 }, { "outputTokens", 300 }, { "cacheReadTokens", 0 }, { "cacheWriteTokens", 0 } }).ToList();
        Ui.Call("POST", "/stub/sessions/" + tok + "/history", new { days, since = today.AddDays(-89).ToString("yyyy-MM-dd"), dailyUsd = 10 });
        var f = Ui.Main();
        // Results are copied out of the dialog callback and asserted after it returns; a failure
        // inside is kept in err instead of being lost in the modal loop.
        Exception err = null;
        var counts = new List<int>();
        // hover and stale start at values the assertions never expect, so a value that was never
        // set fails the test.
        string spoken = null, failed = null; int hover = -2, stale = -1; double last = 0;
        try
        {
            Ui.Enter(f, Ui.Session(tok, J("{'dailyUsd':10,'usedTodayUsd':8.9}")));
            Ui.Until(() => Streaming(tok));
            // The callback runs while the history window is open; its finally closes the window so
            // that the History click can return.
            Ui.OnDialog<HistoryForm>(h =>
            {
                try
                {
                    var chart = Ui.All<HistoryChart>(h).Single();
                    var range = Ui.Get<Btn[]>(h, "range");
                    // A range counts as loaded only when no message shows and the day count
                    // matches: 30 at first, then 7 and 90 from the first and third range buttons.
                    Func<int, Func<bool>> shows = n => () => chart.Message == null && chart.Days.Count == n;
                    Ui.Until(shows(30)); counts.Add(chart.Days.Count);
                    range[0].PerformClick(); Ui.Until(shows(7)); counts.Add(chart.Days.Count);
                    range[2].PerformClick(); Ui.Until(shows(90)); counts.Add(chart.Days.Count);

                    // OnMouseMove and OnKeyDown are protected, so reflection calls them to give
                    // the chart events without real input.
                    var mm = typeof(Control).GetMethod("OnMouseMove", BindingFlags.NonPublic | BindingFlags.Instance);
                    var kd = typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance);
                    chart.Refresh();                                    // lays the bars out
                    var plot = Ui.Get<System.Drawing.RectangleF>(chart, "plot");
                    var slot = Ui.Get<float>(chart, "slot");
                    // The pointer sits 10.5 slots into the plot, just above its bottom, which is
                    // the middle of bar 10.
                    mm.Invoke(chart, new object[] { new MouseEventArgs(MouseButtons.None, 0, (int)(plot.X + slot * 10.5f), (int)plot.Bottom - 1, 0) });
                    hover = Ui.Get<int>(chart, "hover");
                    // End and then Left moves to the second-last bar, yesterday, whose description
                    // becomes the chart's accessible name.
                    kd.Invoke(chart, new object[] { new KeyEventArgs(Keys.End) });
                    kd.Invoke(chart, new object[] { new KeyEventArgs(Keys.Left) });
                    spoken = chart.AccessibleName;

                    Push(tok, "{'dailyUsd':10,'usedTodayUsd':9.5}");      // today's bar follows the live figure
                    Ui.Until(() => chart.Days.Last().Usd == 9.5);
                    last = chart.Days.Last().Usd;
                    // dayResetsAt 1 lies in the past, so today's bar drops to 0 instead of showing
                    // 9.9, and alertDay is expected to read 0.
                    Push(tok, "{'dailyUsd':10,'usedTodayUsd':9.9,'dayResetsAt':1}");   // past its reset: yesterday's figure
                    Ui.Until(() => chart.Days.Last().Usd == 0);
                    stale = Ui.Get<int>(f, "alertDay");

                    Quietly(s => s.Remove(tok));                        // the next load fails
                    range[0].PerformClick();
                    // "Loading..." is the in-progress text, so the wait skips it and takes the
                    // failure message that follows.
                    Ui.Until(() => chart.Message != null && chart.Message != "Loading...");
                    failed = chart.Message;
                }
                catch (Exception e) { err = e; }
                finally { h.Close(); }
            });
            Home(f).History.PerformClick();
            // A failure from inside the window is thrown again here, with the original kept as the
            // inner exception.
            if (err != null) throw new Exception("in the history window", err);
            Assert.Equal(new[] { 30, 7, 90 }, counts);
            Assert.Equal(10, hover);
            var day = today.AddDays(-1);
            // The day name uses the invariant culture while the date goes through L.Date, matching
            // how the chart words it.
            Assert.StartsWith("Spend per day. " + day.ToString("dddd", CultureInfo.InvariantCulture) + " " + L.Date(day, false) + ": $8.80. 88 requests. Tokens: 88K in, 300 out.", spoken);
            Assert.Equal(9.5, last);
            Assert.Equal(0, stale);
            Assert.Equal("Couldn't load the history. Check your connection and try again.", failed);
        }
        finally { Done(f); }
    }

    /// <summary>
    /// Checks that signing out and closing the form both end the session, but that a tracked
    /// process still using the key delays the logout until the process exits.
    /// </summary>
    [Fact]
    public void SignOutAndQuitLogOutUnlessClaudeStillRuns()
    {
        var f = Ui.Main();
        // A session counts as live while its usage can still be fetched.
        Func<string, bool> live = t => Melvatec.Usage(t) != null;
        Process p = null;
        try
        {
            var a = NewToken();
            Ui.Enter(f, Ui.Session(a));
            Home(f).SignOut.PerformClick();
            Assert.True(Login(f).Visible);
            Assert.Equal("Signed out.", Status(f));
            Ui.Until(() => !live(a));

            // A Claude Code still running on the key keeps it until it ends.
            var b = NewToken();
            Ui.Enter(f, Ui.Session(b));
            // A sleep process is added to the form's running list and mapped to token b in
            // procToken, so it is tracked as still using that key.
            p = Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false });
            Ui.Get<List<Process>>(f, "running").Add(p);
            Ui.Get<Dictionary<Process, string>>(f, "procToken")[p] = b;
            Home(f).SignOut.PerformClick();
            Ui.Pump(500);
            Assert.True(live(b));
            p.Kill(); p.WaitForExit();
            // After the kill, the form's exit handler is called through reflection, and b is then
            // expected to log out.
            typeof(MainForm).GetMethod("ClaudeExited", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, new object[] { p, DateTime.Now });
            Ui.Until(() => !live(b));

            var c = NewToken();                                       // quitting logs out the same way
            Ui.Enter(f, Ui.Session(c));
            // Closing the form is the quit path, and it logs out c the same way.
            f.Close();
            Ui.Until(() => !live(c));
        }
        finally { try { p?.Kill(); } catch { } Done(f); }
    }

    /// <summary>
    /// Checks the policy rules directly on parsed data, without a form.
    /// </summary>
    [Fact]
    public void PolicyRules()
    {
        long now = Melvatec.NowMs();
        Func<string, Dictionary<string, object>> pol = s => J("{'policy':{" + s + "}}");
        System.Drawing.Color c;

        Assert.False(Policy.Known(J("{}")));
        // With no policy data, max falls back to 3.
        Assert.Equal(3, Policy.Max(J("{}")));
        var d = pol("'strikes':1,'max':3,'windowEndsAt':" + (now + 90 * 60000));
        Assert.True(Policy.Known(d));
        Assert.Equal(1, Policy.Strikes(d));
        Assert.Equal("Policy strikes: 1 of 3 (resets in 1 h 30 min)", Policy.Status(d, out c));
        Assert.Equal(T.Warn, c);
        // At 1 strike of 3 the next refusal brings a pause; at 2 strikes the next one revokes.
        Assert.Equal("A 2nd refusal in 24 h = 1-hour pause.", Policy.Next(d));
        d = pol("'strikes':1,'max':3,'windowEndsAt':" + (now - 1000));        // the window ended: nothing counts
        Assert.Equal(0, Policy.Strikes(d));
        Assert.Equal("Policy strikes: 0 of 3", Policy.Status(d, out c));
        d = pol("'strikes':2,'max':3,'pausedUntil':" + (now + 30 * 60000));
        Assert.Equal(now + 30 * 60000, Policy.PausedUntil(d));
        Assert.Equal("Paused until " + Melvatec.When(now + 30 * 60000).ToString("HH:mm") + " (30 min left)", Policy.Status(d, out c));
        Assert.Equal(T.Danger, c);
        Assert.Equal("One more refusal in 24 h = revoked, no refund.", Policy.Next(d));
        // A pause that has already ended reads as 0, the same as no pause.
        Assert.Equal(0, Policy.PausedUntil(pol("'strikes':2,'pausedUntil':" + (now - 1000))));
        // Revocation takes priority over an active pause in the status text.
        d = pol("'strikes':3,'revoked':true,'pausedUntil':" + (now + 60000));
        Assert.True(Policy.Revoked(d));
        Assert.Equal("Passcode revoked (usage-policy violations)", Policy.Status(d, out c));
        Assert.False(Policy.Revoked(pol("'revoked':false")));
        d = pol("'strikes':3,'max':5");                                        // a larger max moves the last warning
        Assert.Equal("Policy strikes: 3 of 5", Policy.StrikesText(d));
        Assert.Equal("A 2nd refusal in 24 h = 1-hour pause.", Policy.Next(d));
        Assert.Equal("One more refusal in 24 h = revoked, no refund.", Policy.Next(pol("'strikes':4,'max':5")));
    }

    /// <summary>
    /// Num and Str must accept any JSON kind. Numbers and numeric strings give their value, while
    /// other strings, booleans, null, objects and arrays give 0. Str gives text only for scalars,
    /// with true rendered as "True".
    /// </summary>
    [Theory]
    [InlineData("3", 3.0, "3")]
    [InlineData("12345678901", 12345678901.0, "12345678901")]
    [InlineData("2.5", 2.5, "2.5")]
    [InlineData("'4.25'", 4.25, "4.25")]
    [InlineData("'soon'", 0.0, "soon")]
    [InlineData("true", 0.0, "True")]
    [InlineData("null", 0.0, null)]
    [InlineData("{'a':1}", 0.0, null)]
    [InlineData("[1]", 0.0, null)]
    public void NumAndStrTakeEachJsonKind(string json, double num, string str)
    {
        var was = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");     // a decimal comma must not leak in
        try
        {
            var d = J("{'v':" + json + "}");
            Assert.Equal(num, Melvatec.Num(d, "v"));
            Assert.Equal(str, Melvatec.Str(d, "v"));
            // A missing key reads as 0 instead of throwing.
            Assert.Equal(0, Melvatec.Num(d, "missing"));
        }
        finally { Thread.CurrentThread.CurrentCulture = was; }
    }

    /// <summary>
    /// Boundaries: 0.004 shows as &lt;$0.01 but 0.005 rounds to $0.01; 999.6 rounds to 1K; 999940
    /// stays 999.9K while 999950 moves up to 1M; 99.9 percent shows 99%, not 100%.
    /// </summary>
    [Fact]
    public void FormattingEdges()
    {
        Assert.Equal(new[] { "$0.00", "<$0.01", "$0.01", "$12.50", "$1,234.50" },
            new[] { 0, 0.004, 0.005, 12.5, 1234.5 }.Select(Melvatec.Usd));
        Assert.Equal(new[] { "950", "1K", "12.3K", "999.9K", "1M", "4.5M", "2.5B" },
            new[] { 950, 999.6, 12345, 999940, 999950, 4.5e6, 2.5e9 }.Select(Melvatec.Tok));
        Assert.Equal(new[] { "0%", "99%", "100%" }, new[] { 0, 99.9, 100 }.Select(Melvatec.Pct));
        // Local times are converted to epoch ms. Today and yesterday are named with the time, and
        // two days back falls back to the plain date.
        Func<DateTime, long> ms = t => new DateTimeOffset(t).ToUnixTimeMilliseconds();
        Assert.Equal("today 00:05", Melvatec.Rel(ms(DateTime.Today.AddMinutes(5))));
        Assert.Equal("yesterday 23:59", Melvatec.Rel(ms(DateTime.Today.AddMinutes(-1))));
        Assert.Equal(L.Date(DateTime.Today.AddDays(-2), false), Melvatec.Rel(ms(DateTime.Today.AddDays(-2).AddHours(12))));
    }
}
