using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

// History chart. One bar per day of spend, ending today, with the daily allowance drawn as
// a dashed line behind the bars. Custom GDI+ painting on a plain surface with hit testing,
// RTL mirroring and tooltip anchoring, and a keyboard focusable accessible role=chart control.
// A day can have spend without request detail, so the tooltip reports that as not recorded
// rather than as a zero.

class HistoryChart : Painted {
    public class Day {
        public DateTime Date; public double Usd, Requests; public double In, Out, Read, Write;
    }

    public List<Day> Days = new List<Day>();
    public double Daily;       // 0 or less means no allowance is configured
    public string Message = ""; // "Loading" or an error; null when there is data

    // The limit line is scaled into the plot only while it is within sight. A $300 allowance
    // against $4 of actual spend is a reference, not a budget, and dragging the axis up to it
    // would squash the bars flat.
    const double LimitRule = 1.6;

    /// <summary>
    /// These are the UI Automation ids for the Text control type and the Name property.
    /// </summary>
    const int TextControlType = 50020;
    const int NameProperty = 30005;

    const TextFormatFlags Single = TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding;
    const TextFormatFlags Center = Single | TextFormatFlags.HorizontalCenter;
    const TextFormatFlags Wrapped = Center | TextFormatFlags.WordBreak;
    const TextFormatFlags RightAligned = Single | TextFormatFlags.Right;

    int hover = -1, sel = -1;
    bool keys;
    RectangleF plot;
    float slot;

    public HistoryChart() {
        TabStop = true;
        AccessibleRole = AccessibleRole.Chart;
        Cursor = Cursors.Default; // the point finger reads as a link; a chart is furniture
    }

    protected override UiaProvider CreateUiaProvider() { return new UiaProvider(this, TextControlType, null); }

    // Loading or unreachable is a message, not history, so the chart is cleared and it
    // announces that instead of the totals left over from the last refresh.
    public void SetMessage(string m) {
        Message = m; hover = sel = -1; Invalidate(); Announce();
    }

    public void Set(List<Day> days, double daily) {
        Days = days; Daily = daily; Message = null;
        hover = -1;
        // The selection is kept by position, not by date, and is dropped only when it lies past
        // the end of the new list.
        if (sel >= days.Count) sel = -1;
        Invalidate(); Announce();
    }

    // Called on theme and text size changes; the data is unchanged, so the chart redraws and
    // the accessible text is rebuilt.
    public void Changed() { Invalidate(); Announce(); }

    public static string Label(Day d) {
        return d.Date.ToString("dddd", L.Lang == "en" ? Melvatec.Inv : L.Culture) + " " + L.Date(d.Date, false);
    }

    // A date with spend but no detail fields is the daily endpoint having nothing recorded
    // for that day; say so rather than reporting it as zero requests and zero tokens.
    static bool NoDetails(Day d) { return d.Usd > 0 && d.Requests <= 0 && d.In <= 0 && d.Out <= 0; }
    static string Details(Day d) {
        if (NoDetails(d)) return L.T("Details were not recorded for this day.");
        return L.F("{0} requests", d.Requests.ToString("#,0", Melvatec.Inv)) + ". "
            + L.F("Tokens: {0} in, {1} out", Melvatec.Tok(d.In), Melvatec.Tok(d.Out)) + ". "
            + L.F("Cache: {0} read, {1} written", Melvatec.Tok(d.Read), Melvatec.Tok(d.Write)) + ".";
    }

    // The whole chart is exposed through one accessible name: the message, or the selected
    // day (the newest one when none is selected) with its details.
    void Announce() {
        string s = L.T("Spend per day") + ". ";
        if (Message != null) s += Message;
        else {
            // An empty list leaves only the title.
            int i = sel >= 0 ? sel : Days.Count - 1;
            if (i >= 0) s += Label(Days[i]) + ": " + Melvatec.Usd(Days[i].Usd) + ". " + Details(Days[i]) + " " + L.T("Use the arrow keys to move between days.");
        }
        // Unchanged text raises no events, so repaints and refreshes do not make screen readers
        // repeat it.
        if (AccessibleName == s) return;
        AccessibleName = s;
        AccessibilityNotifyClients(AccessibleEvents.NameChange, -1);
        UiaChanged(NameProperty, s);
    }

    // Axis scale for the largest day, max of actual spend and the daily limit when in sight.
    // 3 to 5 equal steps from step * count = top, whichever size leaves the least dead space
    // above the bars.
    static double Step(double top, out int count) {
        // The 6% headroom keeps the tallest bar off the top rule, and the 0.01 floor keeps Log10
        // defined when every day is zero. Only 3 to 5 steps are accepted, and when two tops tie,
        // fewer steps win. For a top of $4: want is 4.24 and pow is 0.1. A step of 1 gives 5 steps
        // to $5, and a step of 2 gives 3 steps to $6, so the $1 step wins.
        double want = Math.Max(top, 0.01) * 1.06, eps = 1e-9, bestTop = double.MaxValue, best = 1;
        count = 4;
        double pow = Math.Pow(10, Math.Floor(Math.Log10(want / 5)));
        foreach (double p in new double[] { pow, pow * 10 }) {
            foreach (double f in new double[] { 1, 2, 2.5, 5 }) {
                double step = f * p;
                // Without eps, floating point noise on an exact multiple would round up to one
                // extra step.
                int c = (int)Math.Ceiling(want / step - eps);
                if (c < 3 || c > 5) continue;
                double t = c * step;
                if (t > bestTop || (t == bestTop && c < count)) continue;
                bestTop = t; best = step; count = c;
            }
        }
        return best;
    }
    static string Axis(double v) { return v == 0 ? "$0" : "$" + v.ToString(v >= 100 ? "#,0" : v >= 1 ? "0.##" : "0.0##", Melvatec.Inv); }
    string Tick(Day d) {
        CultureInfo inv = L.Lang == "en" ? Melvatec.Inv : L.Culture;
        return Days.Count <= 7 ? d.Date.ToString("ddd", inv) + " " + d.Date.Day.ToString(Melvatec.Inv)
            : d.Date.Day.ToString(Melvatec.Inv) + " " + d.Date.ToString("MMM", inv);
    }

    protected override void OnPaint(PaintEventArgs e) {
        Graphics g = e.Graphics;
        g.Clear(Under); T.Smooth(g);
        T.Begin(g, Width);

        if (Message != null || Days.Count == 0) {
            T.Txt(g, Message ?? "", T.Body, ClientRectangle, T.Faint, Wrapped);
            return;
        }

        double max = Days.Max(d => d.Usd);
        // With $4 as the largest day, a $6 allowance is in sight (6 <= 6.4) and a $300 one is not.
        // When every day is zero, any allowance is out of sight.
        bool inSight = Daily > 0 && Daily <= max * LimitRule;
        // When every day is zero and there is no allowance, the top is 1, so Step still gets a
        // nonzero scale to divide by.
        double top = inSight ? Math.Max(max, Daily) : (max > 0 ? max : (Daily > 0 ? Daily : 1));
        int count; double step = Step(top, out count);
        double scale = step * count;

        int lw = 0;
        for (int i = 0; i <= count; i++) lw = Math.Max(lw, T.W(Axis(step * i), T.Tiny));
        int axis = lw + T.P(10);

        // The 24 px above leaves room for the allowance label drawn 20 px over its line. The 28 px
        // below holds the day labels drawn 8 px under the plot.
        plot = new RectangleF(axis, T.P(24), Width - axis - T.P(2), Height - T.P(24) - T.P(28));
        int n = Days.Count; slot = plot.Width / n;

        using (var rule = new Pen(T.Border))
            for (int i = 0; i <= count; i++) {
                float y = plot.Bottom - plot.Height * i / count;
                g.DrawLine(rule, plot.X, y, plot.Right, y);
                T.Txt(g, Axis(step * i), T.Tiny, new Rectangle(0, (int)y - T.P(9), axis - T.P(8), T.P(18)), T.Faint, RightAligned);
            }

        // The rules are drawn before the bars so that a bar covers the lines behind it.
        float bw = Math.Min(T.P(34), Math.Max(T.P(2), slot * (n > 40 ? 0.7f : 0.62f)));
        // Hover wins over the keyboard selection. The selection is shown only while the chart is
        // focused and after a navigation key has been pressed.
        int focused = hover >= 0 ? hover : (Focused && keys ? sel : -1);

        for (int i = 0; i < n; i++) {
            Day d = Days[i];
            float cx = plot.X + slot * i + slot / 2f;

            // The day being pointed at or landed on gets a 4 px radius wash of Surface
            // behind its column.
            if (i == focused) {
                using (var wash = new SolidBrush(Color.FromArgb(70, T.Surface))) {
                    T.Fill(g, new RectangleF(plot.X + slot * i, plot.Y, slot, plot.Height), T.P(4), wash);
                }
            }

            // A zero day draws no bar at all. Any positive spend gets at least 2 px, so it never
            // vanishes.
            if (d.Usd <= 0) continue;
            float h = Math.Max(T.P(2), (float)(d.Usd / scale * plot.Height));
            RectangleF bar = new RectangleF(cx - bw / 2, plot.Bottom - h, bw, h);
            float r = Math.Min(T.P(4), bw / 2);
            // Reaching the allowance exactly counts as over, matching the red total in the
            // tooltip.
            bool over = Daily > 0 && d.Usd >= Daily;
            bool today = i == n - 1;
            // Red is the one colour on the chart that carries meaning: this day passed the
            // allowance. A filled Accent run and one with a light cap both mean something else
            // (today and the active hover), so they read as a set of two, not three.
            if (over) T.Fill(g, bar, r, i == focused ? T.Mix(T.Danger, Color.White, .2f) : T.Danger);
            else if (today || i == focused)
                using (var fill = T.Grad(bar, i == focused ? .18f : 0f)) T.Fill(g, bar, r, fill);
            else T.Fill(g, bar, r, T.Mix(T.Accent, T.Elev, .45f));
        }

        if (Daily > 0) {
            // When the allowance is out of sight, no dashed line is drawn and its label sits faint
            // at the top of the plot.
            float ly = (float)(inSight ? plot.Bottom - (Daily / scale * plot.Height) : plot.Y);
            if (inSight) using (var rule = new Pen(T.Warn, Math.Max(1, T.S)) { DashStyle = DashStyle.Dash })
                g.DrawLine(rule, plot.X, ly, plot.Right, ly);
            string st = L.F("Daily allowance {0}", Melvatec.Usd(Daily));
            int pw = T.W(st, T.Tiny) + T.P(4);
            T.Txt(g, st, T.Tiny, new Rectangle((int)plot.Right - pw, (int)ly - T.P(20), pw, T.P(16)), inSight ? T.Warn : T.Faint, RightAligned);
        }

        // Labels are spaced by the widest one so they cannot overlap, counting back from
        // today, which is always labelled.
        int tw = Days.Max(d => T.W(Tick(d), T.Tiny)) + T.P(12);
        // Every nth day is labelled, where n is the number of columns the widest label covers. A
        // 60 px label over 20 px slots labels every third day.
        int every = Math.Max(1, (int)Math.Ceiling(tw / (double)slot));
        for (int i = n - 1; i >= 0; i -= every) {
            float tx = plot.X + slot * i + slot / 2f;
            string tl = i == n - 1 ? L.T("Today") : Tick(Days[i]);
            int tlw = T.W(tl, T.Tiny) + T.P(4);
            // Edge labels are kept inside the control so they are not clipped.
            int lx = (int)Math.Max(0, Math.Min(Width - tlw, tx - tlw / 2f));
            T.Txt(g, tl, T.Tiny, new Rectangle(lx, (int)plot.Bottom + T.P(8), tlw, T.P(16)), i == n - 1 ? T.Text : T.Faint, Center);
        }

        if (focused >= 0) Tip(g, focused, scale);
    }

    void Tip(Graphics g, int i, double scale) {
        Day d = Days[i];
        string date = Label(d), usd = Melvatec.Usd(d.Usd);
        string[] detail = NoDetails(d) ? new[] { L.T("Details were not recorded for this day.") } : new[] {
            L.F("{0} requests", d.Requests.ToString("#,0", Melvatec.Inv)),
            L.F("Tokens: {0} in, {1} out", Melvatec.Tok(d.In), Melvatec.Tok(d.Out)),
            L.F("Cache: {0} read, {1} written", Melvatec.Tok(d.Read), Melvatec.Tok(d.Write))
        };

        int pad = T.P(12), row = T.P(19);
        int tw = Math.Max(T.W(date, T.Small), Math.Max(T.W(usd, T.Big), detail.Max(l => T.W(l, T.Small)))) + pad * 2 + T.P(4);
        int th = pad + T.P(18) + T.P(30) + detail.Length * row + pad - T.P(4);
        float bx = plot.X + slot * i + slot / 2f;
        float by = plot.Bottom - (float)(d.Usd / scale * plot.Height);
        // The tooltip sits to the right of the column and flips to its left when it would run past
        // the edge.
        float x = bx + slot / 2f + T.P(8);
        if (x + tw > Width) x = bx - slot / 2f - T.P(8) - tw;
        x = Math.Max(0, x);
        // The box is centred on the bar top. For short bars it is raised so it ends at the plot
        // bottom, and then it is clamped to the control.
        float y = Math.Max(0, Math.Min(Height - th, Math.Min(by, plot.Bottom - th / 2f) - th / 2f));
        RectangleF box = new RectangleF(x, y, tw, th);

        using (var sh = new SolidBrush(Color.FromArgb(70, 0, 0, 0)))
            T.Fill(g, new RectangleF(box.X + T.P(2), box.Y + T.P(3), box.Width, box.Height), T.P(10), sh);
        T.Fill(g, box, T.P(10), T.Elev2); T.Stroke(g, box, T.P(10), T.Border);

        int ix = (int)x + pad, iy = (int)y + pad - T.P(2), iw = tw - pad * 2;
        T.Txt(g, date, T.Small, new Rectangle(ix, iy, iw, T.P(18)), T.Dim, Single);
        T.Txt(g, usd, T.Big, new Rectangle(ix, iy + T.P(18), iw, T.P(30)), Daily > 0 && d.Usd >= Daily ? T.Danger : T.Text, Single);
        for (int k = 0; k < detail.Length; k++)
            T.Txt(g, detail[k], T.Small, new Rectangle(ix, iy + T.P(48) + k * row, iw, row), T.Faint, Single);
    }

    int At(Point p) {
        // slot is set only while painting, so before the first paint a pointer hits nothing.
        if (Message != null || slot <= 0) return -1;
        float x = T.Rtl ? Width - 1 - p.X : p.X; // the plot mirrors with the rest of the layout
        // The band under the plot counts too, so pointing at a day label picks its day.
        if (x < plot.X || x >= plot.Right || p.Y < plot.Y || p.Y > plot.Bottom + T.P(26)) return -1;
        // The index is clamped because float rounding at the right edge can give one past the last
        // day.
        return Math.Min(Days.Count - 1, (int)((x - plot.X) / slot));
    }

    protected override void OnMouseMove(MouseEventArgs e) {
        int i = At(e.Location);
        if (i != hover) { hover = i; Invalidate(); }
        base.OnMouseMove(e);
    }

    protected override void OnMouseLeave(EventArgs e) {
        if (hover >= 0) { hover = -1; Invalidate(); }
        base.OnMouseLeave(e);
    }

    protected override void OnMouseDown(MouseEventArgs e) {
        Focus();
        int i = At(e.Location);
        if (i >= 0) { sel = i; Announce(); }
        base.OnMouseDown(e);
    }

    protected override void OnGotFocus(EventArgs e) {
        // With no days this stays -1.
        if (sel < 0) sel = Days.Count - 1;
        Invalidate(); Announce(); base.OnGotFocus(e);
    }
    protected override void OnLostFocus(EventArgs e) { Invalidate(); base.OnLostFocus(e); }

    protected override bool IsInputKey(Keys k) {
        if (k == Keys.Left || k == Keys.Right || k == Keys.Home || k == Keys.End) return true;
        return base.IsInputKey(k);
    }

    protected override void OnKeyDown(KeyEventArgs e) {
        if (Message == null && Days.Count > 0) {
            // Under RTL the columns are mirrored, so Left moves toward newer days.
            int step = T.Rtl ? -1 : 1, i = sel < 0 ? Days.Count - 1 : sel;
            if (e.KeyCode == Keys.Left) i -= step; else if (e.KeyCode == Keys.Right) i += step;
            else if (e.KeyCode == Keys.Home) i = 0; else if (e.KeyCode == Keys.End) i = Days.Count - 1;
            i = Math.Max(0, Math.Min(Days.Count - 1, i));
            // keys is set even when the index does not move, so a first press at either end still
            // shows the highlight.
            if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right || e.KeyCode == Keys.Home || e.KeyCode == Keys.End) { keys = true; Invalidate(); }
            // Clearing hover keeps the keyboard choice from being hidden behind a stale pointer
            // hover.
            if (i != sel) { sel = i; hover = -1; Invalidate(); Announce(); }
        }
        base.OnKeyDown(e);
    }
}
