/*
 * A hand-painted button that also acts as a form's IButtonControl. Clicks arrive through
 * PerformClick in three ways: a left press that began on the button and is released inside it,
 * Enter on key down, or Space on key up. PerformClick does nothing when the button is disabled or
 * hidden. The hover and down flags drive the face that OnPaint picks for each Kind. Access
 * presents the button to screen readers as a push button whose default action clicks it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>The app's button: a rounded face of one of four kinds, an optional glyph before the text.
/// A form takes it as AcceptButton / CancelButton.</summary>
class Btn : Painted, IButtonControl {
    public enum Kind { Primary, Secondary, Ghost, Danger }
    Kind style; string glyph; bool iconOnly, hover, down;
    public Kind Style { get { return style; } set { style = value; Invalidate(); } }
    public string Glyph { get { return glyph; } set { glyph = value; Invalidate(); } }
    /// <summary>Glyph only; the text stays the accessible name.</summary>
    public bool IconOnly { get { return iconOnly; } set { iconOnly = value; Invalidate(); } }
    // Kept, not applied: the callers close their forms in Click, and a CancelButton given Cancel by its form may
    // later become BuyForm's "Cancel order", which must not close the window.
    public DialogResult DialogResult { get; set; }

    public Btn(string text, Kind kind) {
        Text = text; style = kind; Font = T.Bold; Cursor = Cursors.Hand;
        SetStyle(ControlStyles.StandardClick | ControlStyles.StandardDoubleClick, false);   // clicks come from OnMouseUp
    }
    /// <summary>
    /// Left empty: the face never changes to mark a default button.
    /// </summary>
    public void NotifyDefault(bool value) { }
    public void PerformClick() { if (Enabled && Visible) OnClick(EventArgs.Empty); }

    protected override void OnTextChanged(EventArgs e) { Invalidate(); base.OnTextChanged(e); }
    /// <summary>
    /// Clearing down here means a press in progress when the button is disabled can no longer click
    /// on release.
    /// </summary>
    protected override void OnEnabledChanged(EventArgs e) { hover = down = false; Invalidate(); base.OnEnabledChanged(e); }
    protected override void OnGotFocus(EventArgs e) { Invalidate(); base.OnGotFocus(e); }
    /// <summary>
    /// Losing focus while Space is held clears down, so the later key up does not click.
    /// </summary>
    protected override void OnLostFocus(EventArgs e) { down = false; Invalidate(); base.OnLostFocus(e); }
    protected override void OnMouseEnter(EventArgs e) { hover = true; Invalidate(); base.OnMouseEnter(e); }
    protected override void OnMouseLeave(EventArgs e) { hover = false; Invalidate(); base.OnMouseLeave(e); }
    protected override void OnMouseDown(MouseEventArgs e) {
        if (e.Button == MouseButtons.Left) { down = true; Focus(); Invalidate(); }
        base.OnMouseDown(e);
    }
    protected override void OnMouseUp(MouseEventArgs e) {
        // down is read before it is cleared. A click needs the press to have started on this
        // button and the release to land inside it, so dragging off the button cancels the click.
        bool was = down; down = false; Invalidate();
        base.OnMouseUp(e);
        if (was && e.Button == MouseButtons.Left && ClientRectangle.Contains(e.Location)) PerformClick();
    }
    // Enter and Space click the focused button itself (Mono's form would send Enter to AcceptButton).
    protected override bool IsInputKey(Keys k) { return k == Keys.Enter || k == Keys.Space || base.IsInputKey(k); }
    protected override void OnKeyDown(KeyEventArgs e) {
        // Space works like a standard button, pressing on key down and clicking on release. Enter
        // clicks at once, and SuppressKeyPress keeps its KeyPress from reaching the form.
        if (e.KeyCode == Keys.Space) { down = true; Invalidate(); e.Handled = true; }
        else if (e.KeyCode == Keys.Enter) { e.Handled = e.SuppressKeyPress = true; PerformClick(); }
        base.OnKeyDown(e);
    }
    protected override void OnKeyUp(KeyEventArgs e) {
        if (e.KeyCode == Keys.Space && down) { down = false; Invalidate(); e.Handled = true; PerformClick(); }
        base.OnKeyUp(e);
    }

    protected override void OnPaint(PaintEventArgs e) {
        // Clearing to Under before the rounded face is drawn gives the corners outside the radius
        // that colour.
        Graphics g = e.Graphics; g.Clear(Under); T.Smooth(g); T.Begin(g, Width);
        // The half-pixel inset puts a one-pixel stroke on whole pixels, inside the control's
        // bounds.
        RectangleF r = new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f);
        float rad = T.P(8);
        // Hover and press count only while the button is enabled, so a disabled button never
        // changes its face.
        bool on = Enabled, hov = on && hover, pr = on && down;
        Color fg;
        if (style == Kind.Primary && on) {
            using (Brush b = T.Grad(r, hov ? 0.12f : 0f)) T.Fill(g, r, rad, b);
            // A translucent black layer (alpha 40) over the gradient is the pressed look.
            if (pr) T.Fill(g, r, rad, Color.FromArgb(40, 0, 0, 0));
            fg = Color.White;
        } else if (style == Kind.Danger && on) {
            T.Fill(g, r, rad, pr ? T.Mix(T.Danger, Color.Black, 0.15f) : hov ? T.Mix(T.Danger, Color.White, 0.12f) : T.Danger);
            fg = Color.White;
        } else if (style == Kind.Ghost) {
            if (hov || pr) T.Fill(g, r, rad, pr ? T.Elev2 : T.Surface);
            fg = !on ? T.Faint : hov ? T.Text : T.Dim;
        } else {                                  // Secondary, and the muted face of a disabled Primary / Danger
            T.Fill(g, r, rad, !on ? T.Mix(T.Elev2, Under, 0.5f) : pr ? T.Elev2 : hov ? T.Surface : T.Elev2);
            T.Stroke(g, r, rad, hov ? T.Mix(T.Border, T.Text, 0.15f) : T.Border);
            fg = on ? T.Text : T.Faint;
        }
        // The focus ring sits 1.5 inside the edge, with a radius one smaller so it follows the
        // curve.
        if (Focused && ShowFocusCues) T.Stroke(g, new RectangleF(r.X + 1.5f, r.Y + 1.5f, r.Width - 3, r.Height - 3), rad - 1, T.Mix(T.Accent, Color.White, 0.4f));

        const TextFormatFlags one = TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding;
        bool hasGlyph = !string.IsNullOrEmpty(glyph);
        // IconOnly without a glyph falls through and draws the text as usual.
        if (iconOnly && hasGlyph) { T.Txt(g, glyph, T.Glyph, ClientRectangle, fg, one | TextFormatFlags.HorizontalCenter); return; }
        // The text width is capped at what remains after the glyph and padding. For example, with
        // T.P leaving values unchanged, Width 120, glyph space 24 and text measuring 100, tw
        // becomes 80 and x becomes 8, and the ellipsis trims the text to fit.
        int gw = hasGlyph ? T.P(16) + T.P(8) : 0, tw = Math.Min(T.W(Text, Font), Width - gw - T.P(16));
        int x = (Width - gw - tw) / 2;
        if (hasGlyph) T.Txt(g, glyph, T.Glyph, new Rectangle(x, 0, T.P(16), Height), fg, one | TextFormatFlags.HorizontalCenter);
        T.Txt(g, Text, Font, new Rectangle(x + gw, 0, tw + 1, Height), fg, one | TextFormatFlags.EndEllipsis);
    }

    protected override AccessibleObject CreateAccessibilityInstance() { return new Access(this); }
    class Access : ControlAccessibleObject {
        readonly Btn b;
        public Access(Btn b) : base(b) { this.b = b; }
        /// <summary>
        /// When no AccessibleName is set, the visible text is used, which is how an icon-only
        /// button still gets a name.
        /// </summary>
        public override string Name { get { return b.AccessibleName ?? b.Text; } set { b.AccessibleName = value; } }
        public override AccessibleRole Role { get { return AccessibleRole.PushButton; } }
        public override string DefaultAction { get { return L.T("Press"); } }
        /// <summary>
        /// The default action goes through PerformClick, so it honours Enabled and Visible the same
        /// way a click does.
        /// </summary>
        public override void DoDefaultAction() { b.PerformClick(); }
    }
}
