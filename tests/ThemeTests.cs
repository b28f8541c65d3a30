/*
 * Exercises custom controls and drawing helpers by passing raw window messages straight to
 * WndProc, so keyboard, mouse and accessibility paths run as they do for real input. It covers the
 * remember toggle and busy state on the passcode page, and the rename prompt's Enter and Escape.
 * It also covers switching to a right-to-left language and keeping it, the UI Automation
 * providers, and the Steps control. The last test checks that mirrored drawing matches unmirrored
 * drawing at mirrored places. Tests that change the language or direction restore it in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

public class ThemeTests
{
    // A key as the message loop delivers it: PreProcessMessage (dialog keys: Enter, Escape) first, then the control.
    static void Key(Control c, Keys k)
    {
        // When PreProcessMessage returns true the control has handled the message as a dialog key,
        // so the message is not passed on to WndProc as well.
        foreach (int msg in new[] { 0x100, 0x101 })
        {
            // The key code goes in wParam and lParam stays zero.
            var m = Message.Create(c.Handle, msg, (IntPtr)(int)k, IntPtr.Zero);
            if (!c.PreProcessMessage(ref m)) Wnd(c, m);
        }
        Ui.Pump(50);
    }
    /// <summary>
    /// WndProc is protected, so reflection calls it to deliver a message straight to the control,
    /// bypassing the message queue.
    /// </summary>
    static void Wnd(Control c, Message m) => typeof(Control).GetMethod("WndProc", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(c, new object[] { m });
    /// <summary>
    /// Packs a point for lParam, with x in the low 16 bits and y in the high ones: Xy(5, 10) = (10
    /// &lt;&lt; 16) | 5 = 655365. The mask keeps a negative x from spilling into y.
    /// </summary>
    static IntPtr Xy(int x, int y) => (IntPtr)((y << 16) | (x & 0xFFFF));
    /// <summary>
    /// Message 0x202 is sent with a zero wParam and the others with 1.
    /// </summary>
    static void Mouse(Control c, int msg, int x, int y) { Wnd(c, Message.Create(c.Handle, msg, msg == 0x202 ? IntPtr.Zero : (IntPtr)1, Xy(x, y))); Ui.Pump(30); }
    // Closing stops the usage stream, which would otherwise hold one of the few connections to the stand-in.
    static void Done(Form f) { f.Close(); Ui.Pump(300); }
    /// <summary>
    /// A click is three messages at one point, in this order: 0x200, then 0x201, then 0x202.
    /// </summary>
    static void Click(Control c, int x, int y) { Mouse(c, 0x200, x, y); Mouse(c, 0x201, x, y); Mouse(c, 0x202, x, y); }

    [Fact]
    public void PasscodeAndHomePagesWork()
    {
        Melvatec.EditSaved(l => { l.Clear(); return true; });                // no saved row to connect with instead
        using (var f = Ui.Main())
        {
            var login = Ui.All<LoginPage>(f).Single();
            var rem = login.Remember;
            // changed counts each toggle: Space, the left click and the accessibility action make
            // three, while the right click adds none.
            int changed = 0; rem.Changed += (s, e) => changed++;
            Assert.True(rem.Checked);
            rem.Focus(); Key(rem, Keys.Space);
            Assert.False(rem.Checked);
            Click(rem, 5, rem.Height / 2);
            Assert.True(rem.Checked);
            Mouse(rem, 0x204, 5, rem.Height / 2); Mouse(rem, 0x205, 5, rem.Height / 2);   // a right click leaves it
            Assert.True(rem.Checked);
            rem.AccessibilityObject.DoDefaultAction();
            Assert.False(rem.Checked);
            Assert.Equal(3, changed);
            Assert.Equal("Toggle", rem.AccessibilityObject.DefaultAction);

            // Enter in the passcode box reaches Connect, the AcceptButton: an empty passcode asks for one.
            Assert.Same(login.Connect, f.AcceptButton);
            login.Pass.Box.Focus(); Key(login.Pass.Box, Keys.Enter);
            Assert.Equal("Enter your passcode.", Ui.Get<string>(login, "status"));

            // Busy: disabled controls ignore the keyboard and the mouse.
            login.SetBusy(true);
            // While the page is busy, neither the key nor the click toggles it, and PerformClick
            // raises no Click; after SetBusy(false), one real click gets through.
            Key(rem, Keys.Space); Click(rem, 5, rem.Height / 2);
            Assert.False(rem.Checked);
            int clicks = 0; login.Connect.Click += (s, e) => clicks++;
            login.Connect.PerformClick();
            Assert.Equal(0, clicks);
            login.SetBusy(false);
            Click(login.Connect, 10, 10);
            Assert.Equal(1, clicks);

            // Home: Keep on top toggles the window by Space; the launch button is the AcceptButton.
            Ui.Enter(f, Ui.Session("theme-home"));
            var home = Ui.All<HomePage>(f).Single();
            Assert.Same(home.Open, f.AcceptButton);
            // Each Space on the Keep on top toggle flips TopMost.
            home.OnTop.Focus(); Key(home.OnTop, Keys.Space);
            Assert.True(f.TopMost);
            Key(home.OnTop, Keys.Space);
            Assert.False(f.TopMost);
            Done(f);
        }
    }

    /// <summary>
    /// The prompt should open with its whole text selected and with separate accept and cancel
    /// buttons. Enter returns the text trimmed and Escape returns null.
    /// </summary>
    [Theory]
    [InlineData(Keys.Enter, "Work laptop")]
    [InlineData(Keys.Escape, null)]
    public void RenamePromptAnswersEnterAndEscape(Keys key, string want)
    {
        using (var f = Ui.Main())
        {
            bool selected = false, buttons = false;
            Ui.OnDialog<Dlg>(d =>
            {
                Ui.Pump(100);
                var box = Ui.All<Field>(d).Single().Box;
                // Focus and selection are read before the key is sent, because the key closes the
                // prompt.
                selected = box.Focused && box.SelectionLength == box.TextLength;
                buttons = d.AcceptButton is Btn && d.CancelButton is Btn && d.AcceptButton != d.CancelButton;
                Key(box, key);
            });
            // The callback runs while Ask shows the prompt modally, so its flags are only checked
            // after Ask returns.
            var got = Dlg.Ask(f, "Rename passcode", "Name for this saved passcode:", " Work laptop ", "Save", "Cancel");
            Assert.Equal(want, got);
            Assert.True(selected);
            Assert.True(buttons);
        }
    }

    /// <summary>
    /// Switching to Arabic relabels and mirrors the login page, keeps the mirror through a second
    /// layout, still hit-tests rows correctly, and is stored so that a reload brings it back.
    /// </summary>
    [Fact]
    public void LanguageSwitchRelabelsMirrorsAndIsKept()
    {
        Melvatec.RememberClaude(Ui.FakeClaude());                     // found: the home page has room for two recent rows
        try
        {
            using (var f = Ui.Main())
            {
                var login = Ui.All<LoginPage>(f).Single();
                int w = login.ClientSize.Width;
                Assert.Equal(T.P(14), login.Buy.Left);
                L.Set("ar");
                Assert.True(T.Rtl);
                Assert.Equal("اتصال", login.Connect.Text);
                Assert.Equal("العربية", login.Lang.Text);
                Assert.Equal(w - T.P(14), login.Buy.Right);          // the page mirrored: Buy now on the right, Lang on the left
                Assert.Equal(T.P(14), login.Lang.Left);
                login.PerformLayout();                                // a second layout keeps the mirrored places
                Assert.Equal(w - T.P(14), login.Buy.Right);

                // In RTL a pointer on a row still picks that row.
                Ui.Until(() => Ui.Get<bool>(f, "claudeSearched"));
                Ui.Enter(f, Ui.Session("theme-rtl"));
                var home = Ui.All<HomePage>(f).Single();
                home.Recent.Set(new List<RowList.Item> { new RowList.Item { Title = "a", Tag = "/tmp/a" }, new RowList.Item { Title = "b", Tag = "/tmp/b" } });
                var r = home.Recent.Screen(home.Recent.Row(1));
                // A third of the way into row 1 is still inside that row, so the click picks it
                // and fills the folder box with its tag.
                Click(home.Recent, r.X + r.Width / 3, r.Y + r.Height / 2);
                Assert.Equal("/tmp/b", home.Folder.Text);

                L.Lang = "en"; L.Load();                                 // the next start
                Assert.Equal("ar", L.Lang);
                Done(f);
            }
        }
        finally { L.Set("en"); }
        // Once the finally block has reset the language, the direction flag is off again.
        Assert.False(T.Rtl);
    }

    /// <summary>
    /// Checks that the providers appear only when requested, and that they report names, select and
    /// locate rows. After the list is reset, providers handed out earlier fail.
    /// </summary>
    [Fact]
    public void UiaProvidersAnswerAndGoStale()
    {
        Melvatec.RememberClaude(Ui.FakeClaude());                     // found: the home page has room for two recent rows
        using (var f = Ui.Main())
        {
            Ui.Until(() => Ui.Get<bool>(f, "claudeSearched"));
            Ui.Enter(f, Ui.Session("theme-uia"));
            var home = Ui.All<HomePage>(f).Single();
            var list = home.Recent;
            Assert.Null(list.Uia);                                    // nothing made until a client asks
            foreach (Control c in new Control[] { list, home.Usage })
                Wnd(c, Message.Create(c.Handle, 0x3D, IntPtr.Zero, (IntPtr)(-25)));   // WM_GETOBJECT, UiaRootObjectId: inert without UIAutomationCore
            var root = (ListProvider)list.Uia;
            Assert.Equal(home.Usage.AccessibleName, ((IRawElementProviderSimple)home.Usage.Uia).GetPropertyValue(30005));
            home.Usage.Show(new Dictionary<string, object> { ["dailyUsd"] = 5 });   // raises a name change: no throw

            list.Set(new List<RowList.Item> { new RowList.Item { Title = "a", Sub = "/x/a" }, new RowList.Item { Title = "b", Sub = "/x/b" } });
            // Navigate(3) from the root gives the first row and Navigate(1) gives the next one;
            // from the last row Navigate(1) gives null.
            var first = (ListItemProvider)((IRawElementProviderFragment)root).Navigate(3);
            var second = (ListItemProvider)first.Navigate(1);
            Assert.Equal("b. /x/b", second.GetPropertyValue(30005));
            Assert.Equal(50007, second.GetPropertyValue(30003));
            Assert.Same(second, second.GetPatternProvider(10010));
            second.Select();
            Assert.Equal(1, list.Selected);
            Assert.True(second.IsSelected);
            Assert.Null(second.Navigate(1));
            var b = second.BoundingRectangle;
            Assert.Equal(list.RectangleToScreen(list.Row(1)).Top, (int)b.Top);
            // A point 5 px above the second row plus the gap between rows lies in the first row.
            Assert.Equal("a. /x/a", ((IRawElementProviderSimple)((IRawElementProviderFragmentRoot)root).ElementProviderFromPoint(b.Left + 5, b.Top - T.P(list.Gap) - 5)).GetPropertyValue(30005));

            // Resetting the list makes earlier providers stale, so they throw COMException, while
            // the root hands out a provider for the new row.
            list.Set(new List<RowList.Item> { new RowList.Item { Title = "c" } });
            var ex = Assert.Throws<COMException>(() => second.GetPropertyValue(30005));
            Assert.Equal(unchecked((int)0x80040201), ex.ErrorCode);       // UIA_E_ELEMENTNOTAVAILABLE
            Assert.Throws<COMException>(() => first.Select());
            Assert.Equal("c", root.Item(0).GetPropertyValue(30005));
            Done(f);
        }
    }

    /// <summary>
    /// Checks that Steps moves its Index from keys and clicks, reports only user moves through
    /// Changed, and reverses the arrow keys in right-to-left.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void StepsMoveByUserOnly(bool rtl)
    {
        T.Rtl = rtl;
        try
        {
            using (var f = new Form { ClientSize = new Size(400, 100) })
            {
                var s = new Steps { Bounds = new Rectangle(0, 0, 400, 72) };
                f.Controls.Add(s); f.Show(); s.Focus();
                int changed = 0; s.Changed += () => changed++;
                // SetCount(5, 9) clamps 9 to the last index, 4, and raises no Changed.
                s.SetCount(5, 9);
                Assert.Equal(4, s.Index); Assert.Equal(0, changed);    // clamped, and not a user move
                Key(s, Keys.Right);                                     // towards the end in LTR, back in RTL
                // In LTR, Right at the last stop stays at 4; in RTL it steps back to 3.
                Assert.Equal(rtl ? 3 : 4, s.Index);
                Key(s, Keys.Home); Key(s, Keys.Home);
                Assert.Equal(0, s.Index);
                Key(s, rtl ? Keys.Left : Keys.Right);
                Assert.Equal(1, s.Index);
                Key(s, Keys.End);
                Assert.Equal(4, s.Index);
                // x lies a quarter of the span between the two T.P(10) margins, which is the
                // second of five stops; in RTL it mirrors to 400 - x.
                int x = T.P(10) + (400 - 2 * T.P(10)) / 4;              // over the second stop, as drawn
                Mouse(s, 0x201, rtl ? 400 - x : x, 36); Mouse(s, 0x202, rtl ? 400 - x : x, 36);
                Assert.Equal(1, s.Index);
                // Changed fires only when Index actually moves. In LTR the first Right and the
                // second Home move nothing, giving 4; in RTL only the second Home is idle, giving
                // 5.
                Assert.Equal(rtl ? 5 : 4, changed);
            }
        }
        finally { T.Rtl = false; }
    }

    /// <summary>
    /// Checks that Mirror moves a control to its mirrored place, and that text and fills drawn
    /// after Begin match, pixel for pixel, the same drawing made unmirrored at the mirrored places.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void MirrorAndBeginPlaceEverythingAcross(bool rtl)
    {
        T.Rtl = rtl;
        try
        {
            using (var p = new Panel { ClientSize = new Size(200, 50) })
            {
                var c = new Button { Bounds = new Rectangle(10, 5, 30, 20) };
                p.Controls.Add(c);
                T.Mirror(p, c);
                // In a panel 200 wide, the 30-wide button at 10 mirrors to 200 - 10 - 30 = 160.
                Assert.Equal(rtl ? 160 : 10, c.Left);
            }
            // Drawn through Begin, text lands where Mirror would put it and still reads left to right,
            // so it matches the same text drawn unmirrored at the mirrored place (alignment swapped).
            using (Bitmap a = Draw(g => { T.Begin(g, 200); T.Txt(g, "Abc", T.Body, new Rectangle(10, 0, 120, 30), Color.White); T.Fill(g, new RectangleF(0, 40, 20, 10), 0, Color.White); }))
            {
                // The comparison image is drawn with direction off, so only the explicit positions
                // and Right alignment mirror it. The text box 10..130 becomes 70..190, and the
                // fill at 0 becomes 180.
                T.Rtl = false;
                using (Bitmap b = Draw(g => { T.Txt(g, "Abc", T.Body, new Rectangle(rtl ? 70 : 10, 0, 120, 30), Color.White, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding | (rtl ? TextFormatFlags.Right : 0)); T.Fill(g, new RectangleF(rtl ? 180 : 0, 40, 20, 10), 0, Color.White); }))
                    for (int y = 0; y < 50; y++) for (int x = 0; x < 200; x++)
                            Assert.True(a.GetPixel(x, y) == b.GetPixel(x, y), "pixel " + x + "," + y);
            }
        }
        finally { T.Rtl = false; }
    }
    /// <summary>
    /// Each image starts black at 200 by 50, the size both pixel loops cover; the caller disposes
    /// the bitmap.
    /// </summary>
    static Bitmap Draw(Action<Graphics> paint)
    {
        var b = new Bitmap(200, 50);
        using (var g = Graphics.FromImage(b)) { g.Clear(Color.Black); paint(g); }
        return b;
    }
}
