/*
 * Draws a usage card for a passcode from a server-supplied dictionary and keeps a spoken
 * accessible name in step with what is drawn. Show, SetNote and Reset replace the shared Data and
 * Note state, then each one invalidates for a repaint and calls Announce, which rebuilds the
 * accessible text. The dictionary selects one of three modes: a daily allowance when dailyUsd is
 * positive, a balance when totalUsd is positive and there is no daily amount, and otherwise
 * separate input and output budgets. OnPaint and Announce both choose the mode with the same Daily
 * and Balance tests. A 30-second timer repaints and re-announces in daily mode, so the countdown
 * to the next UTC midnight advances without new data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// The live usage page.
/// </summary>
internal class UsageView : Painted
{
  /// <summary>
  /// The last dictionary passed to Show. It is null before the first Show and after Reset, and both
  /// painting and Announce treat null as still connecting.
  /// </summary>
  public Dictionary<string, object> Data;
  /// <summary>
  /// Status text shown in place of the live marker and spoken before the figures. Show and Reset
  /// clear it.
  /// </summary>
  public string Note;
  /// <summary>
  /// Local time of the latest Show, printed beside the Live marker.
  /// </summary>
  private DateTime updated;
  /// <summary>
  /// Fires every 30 seconds, but the tick handler redraws only in daily mode, because only that
  /// mode shows a countdown.
  /// </summary>
  private readonly Timer clock = new Timer { Interval = 30000 };

  /// <summary>
  /// Standard UI Automation identifiers: the Text control type reported by the provider, and the
  /// Name property raised when the readout changes.
  /// </summary>
  private const int UIA_TextControlTypeId = 50020;
  private const int UIA_NamePropertyId = 30005;

  /// <summary>
  /// Single line, vertically centred and cut with an ellipsis. NoPrefix makes an ampersand in
  /// figures or notes show literally instead of becoming a mnemonic.
  /// </summary>
  private const TextFormatFlags OneLine = TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix
    | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding;
  private const TextFormatFlags OneLineRight = OneLine | TextFormatFlags.Right;
  /// <summary>
  /// Multi-line word-wrapped text for the explanatory lines and the notice. It is not vertically
  /// centred, so it starts at the top of its rectangle.
  /// </summary>
  private const TextFormatFlags Wrapped = TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak
    | TextFormatFlags.NoPadding;

  /// <summary>
  /// The control is display only: it is out of the tab order and cannot be selected, but it is
  /// exposed as static text whose name carries the whole readout. The first Announce makes that
  /// name say Connecting before any data arrives.
  /// </summary>
  public UsageView()
  {
    TabStop = false;
    SetStyle(ControlStyles.Selectable, false);
    AccessibleRole = AccessibleRole.StaticText;
    Announce();
    clock.Tick += delegate
    {
      // Today's allowance renews at midnight UTC; repaint so the countdown stays current.
      if (Daily(Data)) { Invalidate(); Announce(); }
    };
    clock.Start();
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing) clock.Dispose();
    base.Dispose(disposing);
  }

  /// <summary>
  /// Daily mode wins whenever dailyUsd is above zero, whatever totalUsd holds.
  /// </summary>
  static bool Daily(Dictionary<string, object> d)
  { return d != null && Melvatec.Num(d, "dailyUsd") > 0; }

  /// <summary>
  /// For example, dailyUsd 0 with totalUsd 25 gives balance mode, while both at 0 fall through to
  /// the input and output budgets.
  /// </summary>
  static bool Balance(Dictionary<string, object> d)
  { return d != null && !Daily(d) && Melvatec.Num(d, "totalUsd") > 0; }

  /// <summary>
  /// Spoken form of the balance bar. Left is clamped at zero so an overdraft is never read out as
  /// negative. For example, total 25 and used 20 reaches the 80 percent sentence, and used 25 gives
  /// the used-up sentence instead.
  /// </summary>
  static string SpokenBalance(Dictionary<string, object> d)
  {
    double used = Melvatec.Num(d, "usedUsd"), total = Melvatec.Num(d, "totalUsd");
    double left = Math.Max(0, Melvatec.Num(d, "leftTotalUsd"));
    string s = L.F("Balance: {0} of {1} used. {2} left.",
      Melvatec.Usd(used), Melvatec.Usd(total), Melvatec.Usd(left)) + " ";
    if (used >= total) s += L.T("The balance is used up. Top it up with Renew.") + " ";
    else if (used >= total * 0.8) s += L.T("At least 80 percent of the balance used.") + " ";
    return s;
  }

  /// <summary>
  /// Compares the current epoch milliseconds with dayResetsAt. A missing key gives false, so the
  /// reported figure is kept.
  /// </summary>
  internal static bool NewDay(Dictionary<string, object> d)
  {
    return Melvatec.Has(d, "dayResetsAt") && Melvatec.NowMs() >= Melvatec.Num(d, "dayResetsAt");
  }

  /// <summary>
  /// Today's spend. A passcode that sat idle since yesterday would otherwise keep showing
  /// yesterday's figure right up until its next use, because the server only reports
  /// usedTodayUsd as of the last chargeable request. Once the reported reset moment passes,
  /// nothing of today has been used.
  /// </summary>
  internal static double TodayUsed(Dictionary<string, object> d)
  {
    // For example, usedTodayUsd of 3.2 left over from yesterday reads as 0 once dayResetsAt lies
    // in the past.
    return NewDay(d) ? 0 : Melvatec.Num(d, "usedTodayUsd");
  }

  /// <summary>The next midnight, UTC, in local time.</summary>
  static DateTime NextRenewal(Dictionary<string, object> d)
  {
    // Midnight is built from the UTC date and only then converted, so the renewal always falls on
    // the UTC day boundary. For example, at 23:30 UTC it is 30 minutes away, whatever the local
    // clock shows.
    DateTime t = DateTime.UtcNow;
    DateTime midnight = new DateTime(t.Year, t.Month, t.Day, 0, 0, 0, DateTimeKind.Utc).AddDays(1);
    return midnight.ToLocalTime();
  }

  /// <summary>How long until the daily allowance renews.</summary>
  static string Until(DateTime t)
  {
    // Rounds up, so 30 seconds remaining becomes 1 minute rather than 0 in the count handed to
    // L.Span.
    return L.Span((int)Math.Ceiling((t - DateTime.Now).TotalMinutes));
  }

  /// <summary>
  /// The pricing drop, when the passcode carries one: the daily amount from the drop date,
  /// and that date in UTC.
  /// </summary>
  static string Drop(Dictionary<string, object> d)
  {
    // Callers use null to mean there is no drop sentence. That happens when the drop moment is
    // missing or the next daily amount is not positive.
    if (!Melvatec.Has(d, "dailyDropsAt") || Melvatec.Num(d, "dailyNextUsd") <= 0) return null;
    // The epoch-millisecond drop moment becomes a UTC date, so the date shown matches the (UTC)
    // label.
    DateTime when = DateTimeOffset.FromUnixTimeMilliseconds((long)Melvatec.Num(d, "dailyDropsAt")).UtcDateTime;
    return L.F("Drops to {0} a day on {1} (UTC).",
      Melvatec.Usd(Melvatec.Num(d, "dailyNextUsd")), L.Date(when, false));
  }

  /// <summary>
  /// The order follows the daily card: figures, drop, warning, then renewal. For example, a budget
  /// of 4 with 4.5 used gives 0 left and the used-up sentence.
  /// </summary>
  static string SpokenDaily(Dictionary<string, object> d)
  {
    double used = TodayUsed(d), budget = Melvatec.Num(d, "dailyUsd");
    double left = Math.Max(0, budget - used);
    DateTime renews = NextRenewal(d);
    string s = L.F("Today: {0} of {1} used. {2} left.",
      Melvatec.Usd(used), Melvatec.Usd(budget), Melvatec.Usd(left)) + " ";
    if (Drop(d) != null) s += Drop(d) + " ";
    if (used >= budget) s += L.T("Today's allowance is used up.") + " ";
    else if (used >= budget * 0.8) s += L.T("At least 80 percent of today's allowance used.") + " ";
    return s + L.F("Renews at {0} your time, midnight UTC, in {1}.",
      renews.ToString("HH:mm", Melvatec.Inv), Until(renews)) + " ";
  }

  protected override UiaProvider CreateUiaProvider()
  {
    return new UiaProvider(this, UIA_TextControlTypeId, null);
  }

  /// <summary>
  /// A fresh snapshot clears any status note and restamps the time shown beside Live.
  /// </summary>
  public void Show(Dictionary<string, object> d)
  { Data = d; Note = null; updated = DateTime.Now; Invalidate(); Announce(); }

  public void SetNote(string n) { Note = n; Invalidate(); Announce(); }

  /// <summary>
  /// Returns to the connecting state. The stale timestamp is not shown again until the next Show
  /// overwrites it.
  /// </summary>
  public void Reset() { Data = null; Note = null; Invalidate(); Announce(); }

  /// <summary>A plain usage line for the per-session and all-session counters.</summary>
  static string SpokenStats(Dictionary<string, object> d)
  {
    // A missing session still gets its heading, followed by this sentence, so the spoken structure
    // stays the same.
    if (d == null) return L.T("Not available.") + " ";
    // requests is truncated to a whole number and formatted with the invariant culture. Every
    // piece ends in a space so the caller can join sentences directly.
    return L.F("{0} used. {1} input tokens. {2} output tokens. {3} cache read tokens. {4} cache write tokens. {5} requests.",
      Melvatec.Usd(Melvatec.Num(d, "usedUsd")),
      Melvatec.Tok(Melvatec.Num(d, "inputTokens")), Melvatec.Tok(Melvatec.Num(d, "outputTokens")),
      Melvatec.Tok(Melvatec.Num(d, "cacheReadTokens")), Melvatec.Tok(Melvatec.Num(d, "cacheWriteTokens")),
      ((long)Melvatec.Num(d, "requests")).ToString(Melvatec.Inv)) + " ";
  }

  /// <summary>The spoken description of one budget, in the order the page shows it.</summary>
  static string SpokenBudget(Dictionary<string, object> d, string side)
  {
    // side is "In" or "Out" and builds the key names, for example usedInUsd, budgetOutUsd and
    // leftInUsd. Any side other than "In" is named Output.
    double used = Melvatec.Num(d, "used" + side + "Usd");
    double budget = Melvatec.Num(d, "budget" + side + "Usd");
    double left = Math.Max(0, Melvatec.Num(d, "left" + side + "Usd"));
    string name = side == "In" ? L.T("Input") : L.T("Output");
    // A budget at or below zero means no limit, which matches the Budget drawing that shows no bar
    // in that case.
    if (budget <= 0) return L.F("{0}: {1} used, no limit.", name, Melvatec.Usd(used)) + " ";
    string s = L.F("{0}: {1} of {2} used. {3} left.",
      name, Melvatec.Usd(used), Melvatec.Usd(budget), Melvatec.Usd(left)) + " ";
    if (used >= budget) s += L.T("Allowance used up. Buy a new passcode at melvatec.space.") + " ";
    else if (used >= budget * 0.8) s += L.T("At least 80 percent used.") + " ";
    return s;
  }

  /// <summary>
  /// Builds the whole readout in page order, with each sentence carrying its own trailing
  /// separator.
  /// </summary>
  private void Announce()
  {
    string s = L.T("Live usage") + ". " + (Note == null ? "" : Note + ". ");
    Dictionary<string, object> d = Data;
    if (d == null) s += L.T("Connecting.");
    else
    {
      // Same mode precedence as OnPaint: daily, then balance, then the two budgets.
      s += Daily(d) ? SpokenDaily(d)
        : Balance(d) ? SpokenBalance(d)
        : SpokenBudget(d, "In") + SpokenBudget(d, "Out");
      // The is true pattern matches only a boxed boolean true. A missing key, false or a value of
      // another type skips the sentence.
      if (Melvatec.Get(d, "paused") is true)
        s += L.T("Paused by the admin.") + " ";
      if (Policy.Known(d)) s += Policy.Status(d, out _) + ". ";
      if (Melvatec.Num(d, "replying") > 0) s += L.T("Claude is replying.") + " ";
      // When this yields null, SpokenStats reads Not available and the start-time sentence is
      // skipped.
      Dictionary<string, object> session = Melvatec.Obj(Melvatec.Get(d, "session"));
      s += L.T("This session.") + " " + SpokenStats(session);
      if (session != null) s += L.F("Started {0}.",
        Melvatec.When(Melvatec.Num(session, "startedAt")).ToString("HH:mm", Melvatec.Inv)) + " ";
      s += L.T("All sessions.") + " " + SpokenStats(d)
        + L.T("Session ends after 24 hours unused.") + " "
        + (Melvatec.Has(d, "codeExpiresAt")
          ? L.F("Passcode expires {0}.", L.Date(Melvatec.When(Melvatec.Num(d, "codeExpiresAt")), true))
          : L.T("Passcode never expires.")) + " "
        + L.T("Opus 5.5. 4 dollars per million input tokens; 20 dollars per million output tokens.") + " "
        + (Daily(d) ? L.T("Input, cache and output all come out of the daily allowance.")
          : Balance(d) ? L.T("Input, cache and output all come out of the balance.")
          : L.T("Cache billed as input."));
    }
    // Stopping here when the text is unchanged means the 30-second ticks and repeated notes raise
    // no change events.
    if (AccessibleName == s) return;
    AccessibleName = s;
    // Child id -1 refers to the control itself rather than a child. The legacy accessibility
    // clients are told first, then UI Automation.
    AccessibilityNotifyClients(AccessibleEvents.NameChange, -1);
    UiaChanged(UIA_NamePropertyId, s);
  }

  /// <summary>
  /// One fenced allowance: its name, a bar for the share used, and what is used and left. A
  /// value at or below zero for "budget" means the passcode has no limit of its own. Returns the
  /// share used in percent, or -1 when there is no limit.
  /// </summary>
  private static double Budget(Graphics g, int x, int y, int w, string name,
    double used, double budget, double left, double price, bool daily = false)
  {
    // Rows sit at fixed offsets: the label and figures at y, the track at y+27 and the remainder
    // at y+40 (in T.P units). Each caller advances y by 64 after a bar.
    left = Math.Max(0, left);
    T.Txt(g, name, T.Bold, new Rectangle(x, y, w / 3, T.P(20)), T.Text, OneLine);
    RectangleF track = new RectangleF(x, y + T.P(27), w, T.P(8));
    T.Fill(g, track, T.P(4), T.Surface);

    if (budget <= 0)
    {
      T.Txt(g, L.F("{0} used", Melvatec.Usd(used)), T.Small,
        new Rectangle(x + w / 3, y, w - w / 3, T.P(20)), T.Dim, OneLineRight);
      T.Txt(g, L.T("No limit on this passcode"), T.Small,
        new Rectangle(x, y + T.P(40), w, T.P(18)), T.Faint, OneLine);
      return -1;
    }

    // The share is capped at 100 so the bar never overflows. For example, 3 of 4 gives 75 and a
    // dim colour, while 5 of 4 gives 100 and the danger colour.
    double pct = Math.Min(100, used / budget * 100);
    Color bc = pct >= 100 ? T.Danger : pct >= 80 ? T.Warn : T.Dim;
    T.Txt(g, L.F("{0} of {1}", Melvatec.Usd(used), Melvatec.Usd(budget)) + "   " + Melvatec.Pct(pct),
      T.Small, new Rectangle(x + w / 3, y, w - w / 3, T.P(20)), pct >= 80 ? bc : T.Dim, OneLineRight);
    if (pct > 0)
    {
      // A share whose fill would be narrower than the track is tall is drawn as wide as it is
      // tall, so even a tiny share stays visible.
      RectangleF fill = new RectangleF(track.X, track.Y,
        Math.Max(track.Height, (float)(track.Width * pct / 100)), track.Height);
      // From 80 percent on the warning colour fills the bar; below that, the gradient.
      if (pct >= 80) T.Fill(g, fill, T.P(4), bc);
      else
      {
        using (Brush b = T.Grad(track, 0))
          T.Fill(g, fill, T.P(4), b);
      }
    }
    // Without the daily flag, tokens are estimated as left divided by the per-million price. For
    // example, $2 left at price 4 gives 500,000 tokens. The daily and balance callers both pass
    // true.
    string remainder = daily
      ? L.F("{0} left for input, cache and output", Melvatec.Usd(left))
      : L.F("{0} left", Melvatec.Usd(left)) + "   " + L.F("~{0} tokens", Melvatec.Tok(left / price * 1000000));
    T.Txt(g, remainder, T.Small,
      new Rectangle(x, y + T.P(40), w, T.P(18)), pct >= 80 ? bc : T.Faint, OneLine);
    // The capped share is returned, so a caller's test for 100 or more means used up.
    return pct;
  }

  /// <summary>One label and its value on a line.</summary>
  private static void Line(Graphics g, string label, string value, int x, int y, int w)
  {
    // The value keeps its measured width, capped at the line width. The label gets what remains
    // less a gap and is the one cut with an ellipsis; Max(0) stops a negative width when the value
    // fills the line.
    int vw = Math.Min(w, T.W(value, T.Small) + T.P(4));
    T.Txt(g, label, T.Small, new Rectangle(x, y, Math.Max(0, w - vw - T.P(8)), T.P(20)),
      T.Faint, OneLine);
    T.Txt(g, value, T.Small, new Rectangle(x + w - vw, y, vw, T.P(20)), T.Text, OneLineRight);
  }

  /// <summary>One usage block: a title, the spend, and the token counters behind it.</summary>
  private static void Stats(Graphics g, string title, Dictionary<string, object> s,
    int x, int y, int w)
  {
    // A null block shows only its title and a dash.
    T.Txt(g, title, T.Tiny, new Rectangle(x, y, w, T.P(16)), T.Faint, OneLine);
    if (s == null)
    {
      T.Txt(g, "-", T.Big, new Rectangle(x, y + T.P(18), w, T.P(32)), T.Faint, OneLine);
      return;
    }
    // Rows sit at offsets 18, 54, 76 and 98 (in T.P units), all inside the 130 that OnPaint
    // advances for this block.
    T.Txt(g, Melvatec.Usd(Melvatec.Num(s, "usedUsd")), T.Big,
      new Rectangle(x, y + T.P(18), w, T.P(32)), T.Text, OneLine);
    Line(g, L.T("Tokens"), L.F("{0} in / {1} out",
      Melvatec.Tok(Melvatec.Num(s, "inputTokens")), Melvatec.Tok(Melvatec.Num(s, "outputTokens"))),
      x, y + T.P(54), w);
    Line(g, L.T("Cache"), Melvatec.Tok(Melvatec.Num(s, "cacheReadTokens")) + " / "
      + Melvatec.Tok(Melvatec.Num(s, "cacheWriteTokens")), x, y + T.P(76), w);
    Line(g, L.T("Requests"), ((long)Melvatec.Num(s, "requests")).ToString(Melvatec.Inv), x, y + T.P(98), w);
  }

  protected override void OnPaint(PaintEventArgs e)
  {
    Graphics g = e.Graphics;
    // Clearing to Under fills the area outside the rounded card corners. The card is inset so its
    // right and bottom edges stay inside the client area.
    g.Clear(Under);
    T.Smooth(g);
    T.Begin(g, Width);
    RectangleF card = new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f);
    T.Fill(g, card, T.P(14), T.Elev);
    T.Stroke(g, card, T.P(14), T.Border);
    int pad = T.P(22), x = pad, w = Width - pad * 2;
    int y = T.P(18);
    T.Txt(g, L.T("Live usage"), T.H2, new Rectangle(x, y, w, T.P(26)), T.Text, OneLine);

    // Live marker on the right.
    string status; Color sc;
    // Precedence: a note first, then no data, then a positive replying count, otherwise Live with
    // the time of the last Show.
    if (Note != null) { status = Note; sc = T.Warn; }
    else if (Data == null) { status = L.T("Connecting..."); sc = T.Faint; }
    else if (Melvatec.Num(Data, "replying") > 0) { status = L.T("Claude is replying..."); sc = T.Accent; }
    else { status = L.T("Live") + "  " + updated.ToString("HH:mm:ss", Melvatec.Inv); sc = T.Ok; }
    // The measured width puts the status flush right and the dot 10 (in T.P units) to its left. In
    // the Live state only the dot uses the Ok colour, and the text is drawn dim.
    int sw = T.W(status, T.Small);
    T.Txt(g, status, T.Small, new Rectangle(x + w - sw - T.P(2), y, sw + T.P(2), T.P(26)),
      sc == T.Ok ? T.Dim : sc, OneLineRight);
    int dotS = T.P(8);
    using (SolidBrush db = new SolidBrush(sc))
      g.FillEllipse(db, x + w - sw - T.P(10) - dotS, y + (T.P(26) - dotS) / 2f, dotS, dotS);
    y += T.P(42);

    Dictionary<string, object> d = Data;
    if (d == null)
    {
      T.Txt(g, L.T("Waiting for the Melvatec server..."), T.Body,
        new Rectangle(x, y, w, T.P(24)), T.Faint, OneLine);
      return;
    }

    bool daily = Daily(d), balance = Balance(d);
    // -1 marks a bar that was not drawn, so it can never meet the 80 or 100 thresholds in the
    // notice chain below.
    double pin = -1, pout = -1, ptoday = -1, pbalance = -1;
    DateTime renews = NextRenewal(d);
    if (daily)
    {
      double budget = Melvatec.Num(d, "dailyUsd"), used = TodayUsed(d);
      // Left is derived from TodayUsed rather than read from the server, so it returns to the full
      // amount once the reset moment has passed.
      ptoday = Budget(g, x, y, w, L.T("Today"), used, budget, budget - used, 4, true);
      y += T.P(64);
      T.Txt(g, L.T("Renews"), T.Bold, new Rectangle(x, y, w / 3, T.P(20)), T.Text, OneLine);
      T.Txt(g, L.F("in {0}", Until(renews)), T.Small,
        new Rectangle(x + w / 3, y, w - w / 3, T.P(20)), T.Dim, OneLineRight);
      string drop = Drop(d);
      T.Txt(g, drop != null
        ? L.F("Every day at 00:00 UTC ({0} your time).", renews.ToString("HH:mm", Melvatec.Inv)) + " " + drop
        : L.F("Every day at 00:00 UTC ({0} your time). Unused allowance does not carry over.",
            renews.ToString("HH:mm", Melvatec.Inv)),
        T.Small, new Rectangle(x, y + T.P(24), w, T.P(36)), T.Faint, Wrapped);
      y += T.P(66);
    }
    else if (balance)
    {
      double total = Melvatec.Num(d, "totalUsd");
      // The balance bar uses usedUsd against totalUsd, with leftTotalUsd as the remainder.
      pbalance = Budget(g, x, y, w, L.T("Balance"), Melvatec.Num(d, "usedUsd"), total,
        Melvatec.Num(d, "leftTotalUsd"), 4, true);
      y += T.P(64);
      T.Txt(g, L.T("Pay as you go"), T.Bold, new Rectangle(x, y, w / 2, T.P(20)), T.Text, OneLine);
      T.Txt(g, L.T("No daily limit"), T.Small, new Rectangle(x + w / 2, y, w - w / 2, T.P(20)), T.Dim, OneLineRight);
      T.Txt(g, L.T("Use it at your own pace. Top it up any time with Renew; unused balance stays on the passcode."),
        T.Small, new Rectangle(x, y + T.P(24), w, T.P(36)), T.Faint, Wrapped);
      y += T.P(66);
    }
    else
    {
      // Input is priced at 4 and output at 20 for the token estimates. For example, $10 of output
      // left shows about 500,000 tokens.
      pin = Budget(g, x, y, w, L.T("Input"), Melvatec.Num(d, "usedInUsd"),
        Melvatec.Num(d, "budgetInUsd"), Melvatec.Num(d, "leftInUsd"), 4, false);
      y += T.P(64);
      pout = Budget(g, x, y, w, L.T("Output"), Melvatec.Num(d, "usedOutUsd"),
        Melvatec.Num(d, "budgetOutUsd"), Melvatec.Num(d, "leftOutUsd"), 20, false);
      y += T.P(66);
    }

    // Paused / depleted notice.
    string note = null; Color nc = T.Warn;
    // Only the first match is shown, in this order: revocation, a timed pause, an admin pause,
    // used-up in the order today, balance, input, output, then strikes, then the 80 percent
    // warnings. When input and output are tied, the input warning is chosen.
    double wait = Policy.PausedUntil(d);
    if (Policy.Revoked(d))
    { note = L.T("Passcode revoked for repeated usage-policy violations. No refund is issued."); nc = T.Danger; }
    else if (wait > 0)
    { note = Policy.PausedText(wait) + ". " + Policy.Next(d); nc = T.Danger; }
    else if (Melvatec.Get(d, "paused") is true)
      note = L.T("Paused by the admin. Requests wait until it is resumed.");
    else if (ptoday >= 100)
    { note = L.F("Today's allowance is used up. It renews at {0} (00:00 UTC).",
        renews.ToString("HH:mm", Melvatec.Inv)); nc = T.Danger; }
    else if (pbalance >= 100)
    { note = L.T("The balance is used up. Top it up with Renew."); nc = T.Danger; }
    else if (pin >= 100)
    { note = L.T("Input allowance used up. Buy a new passcode at melvatec.space."); nc = T.Danger; }
    else if (pout >= 100)
    { note = L.T("Output allowance used up. Buy a new passcode at melvatec.space."); nc = T.Danger; }
    else if (Policy.Strikes(d) > 0) note = Policy.StrikesText(d) + ". " + Policy.Next(d);
    else if (ptoday >= 80) note = L.T("Over 80% of today's allowance is used.");
    else if (pbalance >= 80) note = L.T("Over 80% of the balance is used.");
    else if (pin >= 80 || pout >= 80) note = pin >= pout
        ? L.T("Over 80% of the input budget is used.")
        : L.T("Over 80% of the output budget is used.");
    // Without a notice, the default height still reserves the same gap, so the figures below keep
    // their place.
    int nh = T.P(32);
    if (note != null)
    {
      int tw = w - T.P(24);
      // Measured with the same width and flags used for drawing, so the box fits the wrapped
      // lines. The text is then centred vertically by (nh - th) / 2.
      int th = TextRenderer.MeasureText(g, note, T.Small, new Size(tw, 0), Wrapped).Height;
      nh = Math.Max(nh, th + T.P(14));
      RectangleF nr = new RectangleF(x, y, w, nh);
      T.Fill(g, nr, T.P(8), T.Mix(nc, T.Elev, 0.86f));
      T.Stroke(g, nr, T.P(8), T.Mix(nc, T.Elev, 0.6f));
      T.Txt(g, note, T.Small, new Rectangle(x + T.P(12), y + (nh - th) / 2, tw, th), nc, Wrapped);
    }
    y += nh + T.P(12);

    // When a tall note leaves too little room above the footer, pull the figures up by at most
    // 20 pixels.
    int shift = Math.Max(0, Math.Min(T.P(20), y + T.P(193) - (Height - T.P(30))));
    // The shift comes out of the gaps: first the one below the figures, then the one above
    // them, then the one below the second rule.
    int below = Math.Min(shift, T.P(10));
    // In T.P units, an overflow of 15 takes 10 from below and 5 from above, and 20 takes 10, 6 and
    // 4. Since the shift is capped at 20, underRule never exceeds 4.
    int above = Math.Min(shift - below, T.P(6));
    int underRule = shift - below - above;
    // First rule, above the two usage columns.
    using (Pen p = new Pen(T.Border)) g.DrawLine(p, x, y, x + w, y);
    y += T.P(14) - above;

    // This session and all sessions side by side.
    int colw = (w - T.P(24)) / 2, x2 = x + colw + T.P(24);
    Dictionary<string, object> session = Melvatec.Obj(Melvatec.Get(d, "session"));
    Stats(g, session != null ? L.T("THIS SESSION") + "  -  "
      + L.F("since {0}", Melvatec.When(Melvatec.Num(session, "startedAt")).ToString("HH:mm", Melvatec.Inv))
      : L.T("THIS SESSION"),
      session, x, y, colw);
    Stats(g, L.T("ALL SESSIONS"), d, x2, y, colw);
    // Moves past the 130-high stat blocks, less the gap taken by the shift.
    y += T.P(130) - below;

    using (Pen p = new Pen(T.Border)) g.DrawLine(p, x, y, x + w, y);
    // Session and passcode facts sit below the second rule, in the same two columns.
    y += T.P(12) - underRule;
    T.Txt(g, L.T("SESSION"), T.Tiny, new Rectangle(x, y, colw, T.P(16)), T.Faint, OneLine);
    T.Txt(g, L.T("Ends after 24 h unused"), T.Small,
      new Rectangle(x, y + T.P(17), colw, T.P(20)), T.Text, OneLine);
    T.Txt(g, L.T("PASSCODE"), T.Tiny, new Rectangle(x2, y, colw, T.P(16)), T.Faint, OneLine);
    T.Txt(g, Melvatec.Has(d, "codeExpiresAt")
      ? L.F("Expires {0}", L.Date(Melvatec.When(Melvatec.Num(d, "codeExpiresAt")), true))
      : L.T("Never expires"), T.Small,
      new Rectangle(x2, y + T.P(17), colw, T.P(20)), T.Text, OneLine);

    // The pricing line is pinned to the bottom edge regardless of y, which is why the shift above
    // keeps the content clear of it. Its wording follows the same three modes as the spoken text.
    T.Txt(g, daily ? L.T("Opus 5.5  -  $4 / 1M input, $20 / 1M output, all from the daily allowance")
      : balance ? L.T("Opus 5.5  -  $4 / 1M input, $20 / 1M output, all from the balance")
      : L.T("Opus 5.5  -  $4 / 1M input, $20 / 1M output, cache billed as input"),
      T.Tiny, new Rectangle(x, Height - T.P(34), w, T.P(18)), T.Faint, OneLine);
  }
}
