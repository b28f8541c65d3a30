/*
 * Builds two owner-drawn Windows Forms panels: a sign-in page with saved entries and a passcode
 * field, and a main page with a launcher card, header buttons and a policy block. Each panel adds
 * its child controls in its constructor, places them by hand in OnLayout and keeps rectangles
 * there that OnPaint later reads to draw headings, dividers and status text, so layout has to run
 * before those areas paint. Callers push state in through setters such as SetSaved, SetStatus,
 * SetBusy, SetPolicy and SetRecent, which store a value and then re-layout or invalidate. Relabel
 * re-reads every translated caption and lays the page out again, so it can be called any time L.T
 * may return different text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

// ───────────────────────── pages ─────────────────────────

class LoginPage : Panel {
  public readonly RowList SavedList = new RowList { MaxRows = 3, RowH = 50 };
  public readonly Field Pass = new Field("", true);
  public readonly Check Remember = new Check("", true);
  public readonly Btn Connect = new Btn("", Btn.Kind.Primary);
  public readonly Btn Lang = L.Button();
  public readonly Btn Buy = new Btn("", Btn.Kind.Ghost) { Glyph = "\uE7BF" };
  /// <summary>
  /// An empty status means OnPaint draws no status text at all.
  /// </summary>
  string status = "";
  Color statusColor = T.Dim;
  /// <summary>
  /// OnPaint measures and draws the status with these same flags, so the measured height matches
  /// the wrapped text that is drawn.
  /// </summary>
  const TextFormatFlags StatusFlags = TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding;
  /// <summary>
  /// Drives both the layout and the painting of the saved section, and is kept in step with
  /// SavedList.Visible by SetSaved.
  /// </summary>
  bool hasSaved;
  /// <summary>
  /// Filled in by OnLayout and only read by OnPaint; they stay empty until the first layout.
  /// </summary>
  Rectangle logoR, titleR, subR, savedR, divR, statusR;

  public LoginPage() {
    BackColor = T.Bg;
    SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw
      | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
    Controls.Add(SavedList);
    Controls.Add(Pass);
    Controls.Add(Remember);
    Controls.Add(Connect);
    Controls.Add(Lang);
    Controls.Add(Buy);
    // Runs after the children are added because it ends with PerformLayout, which positions them.
    Relabel();
    // Clears the highlighted row when focus leaves the list, so no selection lingers once the list
    // loses focus.
    SavedList.LostFocus += (s, e) => { SavedList.Selected = -1; SavedList.Invalidate(); };
  }
  public void SetSaved(List<RowList.Item> items) {
    SavedList.Set(items);
    // An empty list hides the whole saved section and removes its height from the layout total.
    hasSaved = items.Count > 0;
    SavedList.Visible = hasSaved;
    PerformLayout(); Invalidate();
  }
  public void Relabel() {
    Pass.SetCue(L.T("Passcode"));
    Remember.Text = L.T("Remember on this PC");
    // The caption follows Connect.Enabled, so relabelling while busy keeps the in-progress wording
    // instead of resetting it.
    Connect.Text = Connect.Enabled ? L.T("Connect") : L.T("Connecting...");
    SavedList.AccessibleName = L.T("Saved passcodes");
    Buy.Text = L.T("Buy a passcode");
    L.Label(Lang);
    PerformLayout(); Invalidate();
  }
  public void SetStatus(string s, Color c) { status = s ?? ""; statusColor = c; Invalidate(); }
  public void SetBusy(bool busy) {
    Connect.Enabled = !busy; SavedList.Enabled = !busy; Buy.Enabled = !busy;
    Pass.Box.ReadOnly = busy; Remember.Enabled = !busy;
    Connect.Text = busy ? L.T("Connecting...") : L.T("Connect");
    Cursor = busy ? Cursors.AppStarting : Cursors.Default;
  }
  /// <summary>
  /// Reserves room for two lines of T.Small text, with T.P(22) as the minimum; for example, if a
  /// line is 15 px and T.P(22) is 22, the row is 30 px.
  /// </summary>
  static int StatusHeight() {
    return Math.Max(T.P(22), 2 * TextRenderer.MeasureText("Ag", T.Small, Size.Empty,
      TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding).Height);
  }
  protected override void OnLayout(LayoutEventArgs e) {
    base.OnLayout(e);
    int w = T.P(370), x = (ClientSize.Width - w) / 2;
    int sh = StatusHeight();
    var gapTop = T.P(22); var gap = gapTop;
    // Total content height: 68+36+22 for logo, title and subtitle, the gap, 22+14+32 plus the list
    // height for the saved block, 54+40+52 for field, checkbox and button, then the status row.
    int need = T.P(126) + gap + (hasSaved ? T.P(68) + SavedList.Wanted : 0) + T.P(146) + sh;
    // Takes up to T.P(12) out of the gap when the content plus a T.P(8) margin above and below
    // overflows; e.g. need 600 in a 610-high panel gives 600+16-610 = 6, so the gap shrinks by 6.
    int shift = Math.Max(0, Math.Min(T.P(12), need + 2 * T.P(8) - ClientSize.Height));
    gap -= shift; need -= shift;
    // Centres the stack vertically but never starts higher than T.P(8).
    int y = Math.Max(T.P(8), (ClientSize.Height - need) / 2);
    logoR = new Rectangle(x + (w - T.P(56)) / 2, y, T.P(56), T.P(56)); y += T.P(68);
    titleR = new Rectangle(x, y, w, T.P(36)); y += T.P(36);
    subR = new Rectangle(x, y, w, T.P(22)); y += T.P(22) + gap;
    if (hasSaved) {
      savedR = new Rectangle(x, y, w, T.P(16)); y += T.P(22);
      SavedList.SetBounds(x, y, w, SavedList.Wanted); y += SavedList.Wanted + T.P(14);
      divR = new Rectangle(x, y, w, T.P(18)); y += T.P(32);
    }
    Pass.SetBounds(x, y, w, T.P(42)); y += T.P(54);
    Remember.SetBounds(x, y, Remember.Wanted, T.P(22)); y += T.P(40);
    Connect.SetBounds(x, y, w, T.P(42)); y += T.P(52);
    // The status area is T.P(60) wider than the column on each side, so long messages wrap less.
    statusR = new Rectangle(x - T.P(60), y, w + T.P(120), sh);

    var bw = L.ButtonWidth(Lang);
    Lang.SetBounds(ClientSize.Width - T.P(14) - bw, T.P(12), bw, T.P(32));
    Buy.SetBounds(T.P(14), T.P(12), T.W(Buy.Text, Buy.Font) + T.P(46), T.P(32));
    // Called last, after every SetBounds, so it sees the final positions.
    if (hasSaved) T.Mirror(this, SavedList);
    T.Mirror(this, Pass, Remember, Connect, Lang, Buy);
  }
  protected override void OnPaint(PaintEventArgs e) {
    base.OnPaint(e);
    var g = e.Graphics; T.Smooth(g); T.Begin(g, Width);
    T.Img(g, T.Logo(logoR.Width), logoR.Location);
    T.Txt(g, "Melvatec Code", T.Title, titleR, T.Text,
      TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
    T.Txt(g, L.F("Version {0}", "1.0.6"), T.Tiny,
      new Rectangle(0, ClientSize.Height - T.P(30), ClientSize.Width, T.P(20)), T.Faint,
      TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
    T.Txt(g, L.T("Claude Code on your Melvatec passcode"), T.Body, subR, T.Dim,
      TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
    if (hasSaved) {
      T.Txt(g, L.T("SAVED PASSCODES"), T.Tiny, savedR, T.Faint,
        TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
      T.Txt(g, L.T("Right-click to rename"), T.Tiny, savedR, T.Faint,
        TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.Right | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
      var word = L.T("or enter a passcode");
      var wordW = T.W(word, T.Small);
      int mid = divR.Y + divR.Height / 2;
      using (var pen = new Pen(T.Border)) {
        // Each divider line stops T.P(12) short of the centred word; with a 370-wide row and a
        // 130-wide word, the left line ends at X+108 and the right one starts at X+262.
        g.DrawLine(pen, divR.X, mid, divR.X + (divR.Width - wordW) / 2 - T.P(12), mid);
        g.DrawLine(pen, divR.X + (divR.Width + wordW) / 2 + T.P(12), mid, divR.Right, mid);
      }
      T.Txt(g, word, T.Small, divR, T.Faint,
        TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
    }
    if (status != "") {
      // The status height is capped at statusR's height; text that fits in T.P(22) is centred in
      // that first row, taller text starts at the top.
      int h = Math.Min(statusR.Height, TextRenderer.MeasureText(g, status, T.Small,
        new Size(statusR.Width, 0), StatusFlags).Height);
      int sy = h <= T.P(22) ? statusR.Y + (T.P(22) - h) / 2 : statusR.Y;
      T.Txt(g, status, T.Small, new Rectangle(statusR.X, sy, statusR.Width, statusR.Bottom - sy), statusColor, StatusFlags);
    }
  }
}

class HomePage : Panel {
  /// <summary>
  /// Only Relabel reads this, so Relabel has to run before a change shows on the Open button.
  /// </summary>
  public bool ClaudeMissing;
  /// <summary>
  /// Stays null until SetPolicy; painting then shows a placeholder line instead of a Policy status.
  /// </summary>
  Dictionary<string, object> policy;
  Rectangle policyR;
  public void SetPolicy(Dictionary<string, object> d) {
    policy = d;
    // Repaints only the policy block of the card, not the whole launcher.
    Launcher.Invalidate(policyR);
  }
  public void TickPolicy() {
    // Repaints only while Policy reports strikes or a pause for the current data; otherwise the
    // call does nothing.
    if (policy != null &&
        (Policy.Strikes(policy) > 0 || Policy.PausedUntil(policy) > 0))
      Launcher.Invalidate(policyR);
  }

  public readonly Btn SignOut = new Btn("", Btn.Kind.Secondary);
  public readonly Check OnTop = new Check("", false);
  public readonly Btn Lang = L.Button();
  public readonly Btn History = new Btn("", Btn.Kind.Secondary) { Glyph = "\uE9D2" };
  public readonly Btn Renew = new Btn("", Btn.Kind.Secondary) { Glyph = "\uE7BF" };
  public readonly Card Launcher = new Card();
  public readonly Field Folder = new Field("", false);
  public readonly Btn Browse = new Btn("", Btn.Kind.Secondary);
  public readonly RowList Recent = new RowList { MaxRows = 3, RowH = 46, PathSub = true };
  public readonly Btn Open = new Btn("", Btn.Kind.Primary) { Glyph = "\uE756" };
  /// <summary>
  /// Hidden at first; its VisibleChanged handler re-lays out the page because the policy block sits
  /// above Install when it is visible and above Open when it is not.
  /// </summary>
  public readonly Btn Install = new Btn("", Btn.Kind.Ghost) { Visible = false };
  public readonly UsageView Usage = new UsageView();
  const TextFormatFlags StatusFlags = TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding;
  string user = "";
  string status = "";
  Color statusColor = T.Dim;
  // `Busy` mirrors the state SetBusy last applied, and `refocus` remembers
  // which launcher control had focus when a launch locked them.
  public bool Busy { get; private set; }
  Control refocus;
  /// <summary>
  /// The status row height from the last layout; SetStatus compares against it to decide whether a
  /// full layout is needed.
  /// </summary>
  int statusH;

  public HomePage() {
    BackColor = T.Bg;
    SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw
      | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
    Launcher.Controls.Add(Folder);
    Launcher.Controls.Add(Browse);
    Launcher.Controls.Add(Recent);
    Launcher.Controls.Add(Install);
    Launcher.Controls.Add(Open);
    Launcher.Paint += PaintCard;
    Controls.Add(Launcher);
    Controls.Add(Usage);
    Controls.Add(OnTop);
    Controls.Add(SignOut);
    Controls.Add(Lang);
    Controls.Add(History);
    Controls.Add(Renew);
    Install.VisibleChanged += (s, e) => { PerformLayout(); };
    Relabel();
  }
  public void Relabel() {
    SignOut.Text = L.T("Sign out");
    OnTop.Text = L.T("Keep on top");
    History.Text = L.T("History");
    Renew.Text = L.T("Renew");
    History.AccessibleName = History.Text;
    Renew.AccessibleName = Renew.Text;
    Folder.SetCue(L.T("Choose a folder, or paste its path"));
    Browse.Text = L.T("Browse");
    // The caption depends on ClaudeMissing.
    Open.Text = ClaudeMissing ? L.T("Locate Claude Code...") : L.T("Open Claude Code");
    Install.Text = L.T("How to install Claude Code");
    Recent.AccessibleName = L.T("Recent folders");
    L.Label(Lang);
    PerformLayout(); Invalidate(); Launcher.Invalidate(); Usage.Invalidate();
  }
  public void SetUser(string label) { user = label ?? ""; Invalidate(); }
  public void SetStatus(string s, Color c) {
    status = s ?? ""; statusColor = c;
    // The row grows while a message is showing; only re-measure the layout
    // when its height actually changes.
    if (StatusHeight(Launcher.Width - 2 * T.P(22)) != statusH) PerformLayout();
    Launcher.Invalidate();
  }
  int StatusHeight(int width) {
    // With no message, or no width to measure against, the row keeps its minimum height T.P(22).
    if (status == "" || width <= 0) return T.P(22);
    int line, two;
    line = TextRenderer.MeasureText("Ag", T.Small, Size.Empty, TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding).Height;
    two = TextRenderer.MeasureText(status, T.Small, new Size(width, 0), StatusFlags).Height;
    // The wrapped height plus T.P(2), capped at three lines and floored at T.P(22); e.g. with 15
    // px lines and a two-line message of 30 px: min(47, 32) = 32.
    return Math.Max(T.P(22), Math.Min(3 * line + T.P(2), two + T.P(2)));
  }
  public void SetRecent(List<RowList.Item> items) { Recent.Set(items); PerformLayout(); Launcher.Invalidate(); }
  public void SetBusy(bool busy) {
    // Repeated calls return early; without this, a second busy call would find the controls
    // already disabled and overwrite refocus with null.
    if (busy == Busy) return;
    Busy = busy;
    if (busy) {
      // Only the Launcher's own controls are locked; remember which of them
      // had focus so it can get it back afterwards.
      refocus = Open.Focused ? Open : Browse.Focused ? Browse
        : Recent.Focused ? (Control)Recent : null;
    }
    // Folder is made read-only rather than disabled, so the folder box is not among the disabled
    // controls.
    Open.Enabled = !busy; Browse.Enabled = !busy; Recent.Enabled = !busy;
    Folder.Box.ReadOnly = busy;
    Cursor = Launcher.Cursor = busy ? Cursors.AppStarting : Cursors.Default;
    // Focus goes back only if the user has not moved into the folder box meanwhile and the
    // remembered control can take focus.
    if (!busy && refocus != null && !Folder.Box.Focused && refocus.CanFocus)
      refocus.Focus();
    // Cleared on every unlock so a later launch starts with no stale target.
    if (!busy) refocus = null;
  }

  protected override void OnLayout(LayoutEventArgs e) {
    base.OnLayout(e);
    int pw = ClientSize.Width, ph = ClientSize.Height;
    int pad = T.P(24), top = T.P(78);
    // The Sign out button is at least T.P(96) wide.
    int signW = Math.Max(T.P(96), T.W(SignOut.Text, T.Bold) + T.P(32));
    var lw = L.ButtonWidth(Lang);
    SignOut.SetBounds(pw - pad - signW, T.P(22), signW, T.P(34));
    // The header row is built right to left, each control placed relative to the left edge of the
    // one before it.
    Lang.SetBounds(SignOut.Left - T.P(10) - lw, T.P(23), lw, T.P(32));
    OnTop.SetBounds(Lang.Left - T.P(14) - OnTop.Wanted, T.P(28), OnTop.Wanted, T.P(22));
    int histW = T.W(History.Text, T.Bold) + T.P(52), renW = T.W(Renew.Text, T.Bold) + T.P(52);
    var navRight = OnTop.Left - T.P(18);
    // Both buttons become icon-only when their labelled widths plus a T.P(10) gap would leave less
    // than T.P(318) left of navRight.
    History.IconOnly = Renew.IconOnly = histW + T.P(10) + renW > navRight - T.P(318);
    if (History.IconOnly) histW = renW = T.P(40);
    History.SetBounds(navRight - histW, T.P(22), histW, T.P(34));
    Renew.SetBounds(History.Left - T.P(10) - renW, T.P(22), renW, T.P(34));
    int gap = T.P(16);
    // The card takes 9/20 of the free width, clamped to T.P(360)..T.P(620); e.g. a 1200 px panel
    // with pad 24 and gap 16 gives (1200-48-16)*9/20 = 511.
    int cardW = Math.Max(T.P(360), Math.Min(T.P(620), (pw - 2 * pad - gap) * 9 / 20));
    Launcher.SetBounds(pad, top, cardW, ph - top - pad);
    // The usage view gets whatever width the card leaves.
    Usage.SetBounds(pad + cardW + gap, top, pw - 2 * pad - cardW - gap, ph - top - pad);

    int ix = T.P(22), iw = cardW - 2 * ix, ch = Launcher.Height;
    int bw = Math.Max(T.P(90), T.W(Browse.Text, T.Bold) + T.P(28));
    // Computed before Open is placed because Open sits directly above the status row at the bottom
    // of the card.
    statusH = StatusHeight(iw);
    Folder.SetBounds(ix, T.P(104), iw - bw - T.P(8), T.P(42));
    Browse.SetBounds(ix + iw - bw, T.P(104), bw, T.P(42));
    // Open is anchored to the card's bottom: card height minus the T.P(22) margin, the status row
    // and T.P(8).
    Open.SetBounds(ix, ch - ix - statusH - T.P(8) - T.P(46), iw, T.P(46));
    Install.SetBounds(ix, Open.Top - T.P(36), iw, T.P(28));
    // Policy block first - the recent list is sized to what fits above it.
    var rule = TextRenderer.MeasureText(Policy.Rule, T.Tiny,
      new Size(iw, 0), TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
    int polH = rule.Height, pulH = T.P(21) + polH;
    policyR = new Rectangle(ix, (Install.Visible ? Install.Top : Open.Top) - T.P(10) - pulH, iw, pulH);
    // Fits as many rows as the space between T.P(184) and T.P(8) above the policy block allows;
    // one Gap is added because n rows have only n-1 gaps. E.g. 170 px free, rows 46, gap 8:
    // (170+8)/54 = 3 (integer division).
    Recent.SetMaxRows((policyR.Top - T.P(8) - T.P(184) + T.P(Recent.Gap))
      / (T.P(Recent.RowH) + T.P(Recent.Gap)));
    // Rows start at T.P(184), under the RECENT heading that PaintCard draws at T.P(164).
    Recent.SetBounds(ix, T.P(184), iw, Recent.Wanted);

    T.Mirror(this, SignOut, Lang, OnTop, History, Renew, Launcher, Usage);
    T.Mirror(Launcher, Folder, Browse, Open, Install, Recent);
    Launcher.Invalidate();
  }
  protected override void OnPaint(PaintEventArgs e) {
    base.OnPaint(e);
    var g = e.Graphics; T.Smooth(g); T.Begin(g, Width);
    T.Img(g, T.Logo(T.P(38)), new Point(T.P(24), T.P(20)));
    T.Txt(g, "Melvatec Code", T.H2, new Rectangle(T.P(74), T.P(16), T.P(300), T.P(26)), T.Text,
      TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
    // The version text starts T.P(10) after the measured width of the title.
    var verX = T.P(74) + T.W("Melvatec Code", T.H2) + T.P(10);
    T.Txt(g, L.F("Version {0}", "1.0.6"), T.Tiny,
      new Rectangle(verX, T.P(16), T.P(120), T.P(26)), T.Faint,
      TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
    var d = T.P(7);
    // A small dot of diameter T.P(7), centred vertically in the T.P(18) row of the connection
    // line.
    using (var b = new SolidBrush(T.Ok)) g.FillEllipse(b, T.P(75), T.P(46) + (T.P(18) - d) / 2f, d, d);
    // In right-to-left mode Renew's left edge is measured from the right side; this sets how wide
    // the connection text may be before it meets the buttons.
    int left = T.Rtl ? Width - Renew.Right : Renew.Left;
    T.Txt(g, user != "" ? L.F("Connected as \"{0}\"", user) : L.T("Connected"), T.Small,
      new Rectangle(T.P(88), T.P(46), Math.Min(T.P(320), left - T.P(12) - T.P(88)), T.P(18)),
      T.Dim,
      TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
  }
  void PaintCard(object sender, PaintEventArgs e) {
    var g = e.Graphics; T.Begin(g, Launcher.Width);
    int ix = T.P(22), cw = Launcher.Width - 2 * ix;
    T.Txt(g, L.T("Open Claude Code"), T.H2, new Rectangle(ix, T.P(20), cw, T.P(26)), T.Text,
      TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
    T.Txt(g, L.T("It opens in its own window, working in this folder."), T.Small,
      new Rectangle(ix, T.P(48), cw, T.P(18)), T.Dim,
      TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
    T.Txt(g, L.T("FOLDER"), T.Tiny, new Rectangle(ix, T.P(84), cw, T.P(16)), T.Faint,
      TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
    T.Txt(g, L.T("RECENT"), T.Tiny, new Rectangle(ix, T.P(164), cw, T.P(16)), T.Faint,
      TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
    // The placeholder is drawn where the first recent row would start.
    if (Recent.Items.Count == 0)
      T.Txt(g, L.T("Folders you open will show up here."), T.Small,
        new Rectangle(ix, T.P(184), cw, T.P(20)), T.Faint,
        TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
    // Policy status and rule, between the recent rows and the launch button;
    // policyR stays empty (no paint) until the first layout.
    if (policyR.Height > 0) {
      Color sc = T.Dim;
      // A Policy status is used only when Policy.Known accepts the data; otherwise the placeholder
      // is shown and sc stays T.Dim.
      string state = policy != null && Policy.Known(policy)
        ? Policy.Status(policy, out sc) : L.T("Policy strikes: -");
      T.Txt(g, state, T.Small, new Rectangle(policyR.X, policyR.Y, policyR.Width, T.P(18)),
        sc, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
      // The rule text goes under the status line, in the height that OnLayout measured for it with
      // the same width.
      T.Txt(g, Policy.Rule, T.Tiny, new Rectangle(policyR.X, policyR.Y + T.P(21),
        policyR.Width, policyR.Height - T.P(21)), T.Faint,
        TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
    }
    if (status != "") {
      int sh = Math.Max(T.P(22), statusH);
      // As on the sign-in page: the text height is capped at the row height, and a message shorter
      // than T.P(22) is centred in a T.P(22) band at the bottom of the card.
      int tallText = Math.Min(sh, TextRenderer.MeasureText(g, status, T.Small,
        new Size(cw, 0), StatusFlags).Height);
      int sy = Launcher.Height - ix - sh + (tallText < T.P(22) ? (T.P(22) - tallText) / 2 : 0);
      T.Txt(g, status, T.Small, new Rectangle(ix, sy, cw, Launcher.Height - ix - sy), statusColor, StatusFlags);
    }
  }
}
