/*
 * Shows a dialog that fetches spend per day for a span of 7, 30 or 90 days through the supplied
 * load delegate, puts the parsed days into a chart inside a card, and paints four stat cards and a
 * note directly on the form. Fetch runs load on a worker task and throws away any result that a
 * newer fetch has replaced, using a generation counter. SetToday updates the last day's spend from
 * outside and reloads once when the UTC date moves past the chart's last day. OnLayout fills in
 * the rectangles that OnPaint draws into.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Drawing;

class HistoryForm : Form
{
    const TextFormatFlags Wrap = TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding;
    /// <summary>
    /// These are the selectable spans in days, and range holds one button for each entry at the
    /// same index.
    /// </summary>
    static readonly int[] Spans = { 7, 30, 90 };
    readonly Btn[] range = new Btn[Spans.Length];
    readonly Btn close = new Btn("", Btn.Kind.Secondary);
    readonly Card card = new Card();
    readonly HistoryChart chart = new HistoryChart();
    readonly Func<int, Dictionary<string, object>> load;
    /// <summary>
    /// gen counts the fetches started so far: a result is applied only if gen has not changed since
    /// that fetch began, and gen == 0 means no fetch has run.
    /// </summary>
    int days = 30, gen;
    /// <summary>
    /// since is the start date taken from the response, or MinValue when there is none;
    /// refetchedFor records the UTC date SetToday already reloaded for, so a rollover reloads only
    /// once per date.
    /// </summary>
    DateTime since = DateTime.MinValue, refetchedFor;
    Rectangle subR, noteR;
    Rectangle[] stats = new Rectangle[4];

    public HistoryForm(Func<int, Dictionary<string, object>> load)
    {
        this.load = load;
        AutoScaleMode = AutoScaleMode.None;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        DoubleBuffered = true;
        MaximizeBox = MinimizeBox = false;
        ShowInTaskbar = false;
        ShowIcon = false;
        BackColor = T.Bg;
        Font = T.Body;
        StartPosition = FormStartPosition.CenterParent;
        if (T.Rtl) RightToLeft = RightToLeft.Yes;
        ClientSize = new Size(T.P(780), T.P(540));

        for (var i = 0; i < Spans.Length; i++)
        {
            var n = Spans[i];
            range[i] = new Btn("", Btn.Kind.Secondary);
            // n is copied on each pass so every lambda keeps its own span. Clicking the active
            // span does nothing unless the chart shows a message, which lets a failed or empty
            // load be retried.
            range[i].Click += (s, e) => { if (n != days || chart.Message != null) Fetch(n); };
            Controls.Add(range[i]);
        }
        close.Click += (s, e) =>
        {
            Close();
        };
        CancelButton = close;

        card.Controls.Add(chart);
        Controls.Add(card);
        Controls.Add(close);
        // Button texts have to be set before layout measures them.
        Relabel();
        Fetch(days);
    }

    protected override void OnHandleCreated(EventArgs e) { base.OnHandleCreated(e); T.DarkTitle(Handle); }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        chart.Focus();
    }

    public void Relabel()
    {
        Text = L.T("Usage history");
        for (var i = 0; i < Spans.Length; i++) range[i].Text = L.F("{0} days", Spans[i]);
        close.Text = L.T("Close");
        RightToLeft = T.Rtl ? RightToLeft.Yes : RightToLeft.No;
        PerformLayout();
        Invalidate();
        chart.Changed();
    }

    protected override void OnLayout(LayoutEventArgs e)
    {
        base.OnLayout(e);
        // Setting ClientSize in the constructor can run layout before the loop creates the
        // buttons; the last slot is filled last, so a null there means the buttons are not ready
        // yet.
        if (range[range.Length - 1] == null) return;
        var w = ClientSize.Width;
        var h = ClientSize.Height;
        var pad = T.P(24);
        var right = w - pad;
        // Buttons are placed from the right edge leftwards, each as wide as its bold text plus
        // padding with an 8-unit gap between them, and subR takes the width that is left.
        for (var i = Spans.Length - 1; i >= 0; i--)
        {
            var bw = T.W(range[i].Text, T.Bold) + T.P(28);
            right -= bw;
            range[i].SetBounds(right, pad, bw, T.P(34));
            right -= T.P(8);
        }
        subR = new Rectangle(pad, pad, right - pad - T.P(8), T.P(34));

        var top = pad + T.P(50);
        var gap = T.P(12);
        // Four equal cards share the width minus both pads and three gaps; for example, at width
        // 780 and unit scale, (780 - 48 - 36) / 4 = 174.
        var cw = (w - 2 * pad - 3 * gap) / 4;
        for (var i = 0; i < 4; i++) stats[i] = new Rectangle(pad + i * (cw + gap), top, cw, T.P(76));

        var cardTop = top + T.P(76) + T.P(14);
        var btnH = T.P(38);
        var btnW = Math.Max(T.P(96), T.W(close.Text, T.Bold) + T.P(36));
        close.SetBounds(w - pad - btnW, h - pad - btnH, btnW, btnH);
        // The note fills the row left of the Close button.
        noteR = new Rectangle(pad, close.Top, close.Left - pad - T.P(12), btnH);
        card.SetBounds(pad, cardTop, w - 2 * pad, close.Top - T.P(14) - cardTop);
        chart.SetBounds(T.P(14), T.P(14), card.Width - T.P(28), card.Height - T.P(24));
        T.Mirror(this, range);
        T.Mirror(this, new Control[] { close, card });
    }

    async void Fetch(int n)
    {
        days = n;
        // g is taken before the await so the continuation can tell whether a later Fetch, from
        // another click or a rollover, has replaced it; IsDisposed covers the form closing while
        // the load runs.
        var g = ++gen;
        for (var i = 0; i < Spans.Length; i++) { range[i].Style = Spans[i] == days ? Btn.Kind.Primary : Btn.Kind.Secondary; range[i].Invalidate(); }
        chart.SetMessage(L.T("Loading..."));
        Invalidate();
        var r = await Task.Run(() => load(n));
        if (g != gen || IsDisposed) return;
        var list = new List<HistoryChart.Day>();
        var rows = Melvatec.Get(r, "days") as IEnumerable;
        if (rows != null)
            foreach (var x in rows)
            {
                var m = Melvatec.Obj(x);
                // Rows that are not objects, or whose date is not yyyy-MM-dd, are skipped instead
                // of failing the whole fetch.
                if (m == null) continue;
                DateTime dt;
                if (!DateTime.TryParseExact(Melvatec.Str(m, "date"), "yyyy-MM-dd", Melvatec.Inv, System.Globalization.DateTimeStyles.None, out dt)) continue;
                list.Add(new HistoryChart.Day
                {
                    Date = dt,
                    Usd = Melvatec.Num(m, "usd"),
                    Requests = Melvatec.Num(m, "requests"),
                    In = Melvatec.Num(m, "inputTokens"),
                    Out = Melvatec.Num(m, "outputTokens"),
                    Read = Melvatec.Num(m, "cacheReadTokens"),
                    Write = Melvatec.Num(m, "cacheWriteTokens")
                });
            }
        // An empty list, whether "days" is missing or every row was skipped, is shown as a load
        // failure.
        if (list.Count == 0)
        {
            chart.SetMessage(L.T("Couldn't load the history. Check your connection and try again."));
            Invalidate();
            return;
        }
        DateTime sv;
        // A missing or malformed since stays MinValue, which keeps OnPaint on the plain hover
        // note.
        since = DateTime.TryParseExact(Melvatec.Str(r, "since") ?? "", "yyyy-MM-dd", Melvatec.Inv, System.Globalization.DateTimeStyles.None, out sv) ? sv : DateTime.MinValue;
        chart.Set(list, Melvatec.Num(r, "dailyUsd"));
        // A range with only zero days still fills the chart but shows the no-usage message;
        // OnPaint and SetToday compare against this same text.
        if (list.All(x => x.Usd <= 0 && x.Requests <= 0)) chart.SetMessage(L.T("No usage in this period yet."));
        Invalidate();
    }

    // The day the window is open on is still running, so keep its figure and
    // its bar current each time the poll brings in a fresher total.
    public void SetToday(double usd)
    {
        var ds = chart.Days;
        // Nothing to extend until a fetch has filled it in.
        if (ds.Count == 0 || gen == 0) return;
        // Once the last day on the chart has rolled over, reload the range once
        // for the new day.
        var now = DateTime.UtcNow;
        // If the chart ends on one day and the UTC date has moved to the next, the first call
        // reloads and later calls just return until the new data arrives.
        if (now.Date > ds[ds.Count - 1].Date)
        {
            if (refetchedFor != now.Date)
            {
                refetchedFor = now.Date;
                Fetch(days);
            }
            return;
        }
        // Only the current UTC day is updated, and a figure that has not changed (within 1e-9)
        // skips the repaint.
        if (ds[ds.Count - 1].Date != now.Date || Math.Abs(ds[ds.Count - 1].Usd - usd) < 1e-9) return;
        ds[ds.Count - 1].Usd = usd;
        // When spend first appears on a range that showed the no-usage message, the chart is set
        // again from its own days and Daily value.
        if (chart.Message == L.T("No usage in this period yet.") && usd > 0) chart.Set(ds, chart.Daily);
        chart.Changed();
        Invalidate();
    }

    // The stat cards and the note live on the form and go through its graphics
    // directly.
    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        var g = e.Graphics;
        T.Smooth(g);
        T.Begin(g, ClientSize.Width);
        var subj = L.T("Spend per day for this passcode. Days run from 00:00 to 24:00 UTC.");
        var subTall = Math.Min(subR.Height, TextRenderer.MeasureText(g, subj, T.Small, new Size(subR.Width, 0), Wrap).Height);
        T.Txt(g, subj, T.Small, new Rectangle(subR.X, subR.Y + (subR.Height - subTall) / 2, subR.Width, subTall + 1), T.Dim, Wrap);

        var ds = chart.Days;
        // Stats show for real data and for an all-zero range, but not while loading or after a
        // failure, when every card shows a dash.
        var has = ds.Count > 0 && (chart.Message == null || chart.Message == L.T("No usage in this period yet."));
        var tot = has ? ds.Sum(x => x.Usd) : 0;
        var tr = has ? ds.Sum(x => x.Requests) : 0;
        var top = has ? ds.OrderByDescending(x => x.Usd).First() : null;
        var on = has ? ds.Count(x => x.Usd > 0) : 0;
        Stat(g, stats[0], L.T("TOTAL"), has ? Melvatec.Usd(tot) : "-", has ? L.F("last {0} days", days) : "");
        // The average divides by every day in the range, not only the used ones: 30 days totalling
        // 15 give 0.50 even if only 3 days had spend.
        Stat(g, stats[1], L.T("AVERAGE PER DAY"), has ? Melvatec.Usd(tot / ds.Count) : "-", has ? L.F("{0} of {1} days used", on, ds.Count) : "");
        // The first day with the highest Usd counts as busiest; if even that day is zero, the card
        // shows a dash.
        Stat(g, stats[2], L.T("BUSIEST DAY"), has && top.Usd > 0 ? Melvatec.Usd(top.Usd) : "-", has && top.Usd > 0 ? L.Date(top.Date, false) : "");
        Stat(g, stats[3], L.T("REQUESTS"), has ? tr.ToString("#,0", Melvatec.Inv) : "-", "");
        var note = L.F("Hover a bar for details. Kept for {0} days.", 90);
        // When recording began after the chart's first day, the note gives that start date instead
        // of the hover hint.
        if (has && since > ds[0].Date) note = L.F("Recorded from {0}. Kept for {1} days.", L.Date(since, false), 90);
        T.Txt(g, note, T.Small, noteR, T.Faint, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
    }

    static void Stat(Graphics g, Rectangle r, string label, string value, string sub)
    {
        // The half-pixel inset and one-pixel shrink keep the stroke inside r.
        var fill = new RectangleF(r.X + .5f, r.Y + .5f, r.Width - 1, r.Height - 1);
        T.Fill(g, fill, T.P(12), T.Elev);
        T.Stroke(g, fill, T.P(12), T.Border);
        var pad = T.P(14);
        var wide = r.Width - 2 * pad;
        T.Txt(g, label, T.Tiny, new Rectangle(r.X + pad, r.Y + T.P(10), wide, T.P(16)), T.Faint, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
        T.Txt(g, value, T.Big, new Rectangle(r.X + pad, r.Y + T.P(26), wide, T.P(28)), T.Text, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
        // An empty sub leaves out the third line.
        if (sub != "") T.Txt(g, sub, T.Tiny, new Rectangle(r.X + pad, r.Y + T.P(54), wide, T.P(16)), T.Dim, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
    }
}
