/*
 * Draws a check box on a painted base: a rounded box that is filled with a tick when on, the text
 * beside it and a focus ring when focused. A left click, a Space key-up or the accessibility
 * default action all go through Toggle, which flips the state, repaints, notifies accessibility
 * clients and raises Changed. Setting Checked from code only repaints. Hover, focus, text and
 * enabled changes just trigger a repaint, and OnPaint reads those flags.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

/// <summary>A check box: a rounded box, its tick and the text; a click or Space toggles it.</summary>
class Check : Painted {
    bool on, hover;
    /// <summary>Set by code: no Changed (only the user's toggle raises it).</summary>
    public bool Checked { get { return on; } set { on = value; Invalidate(); } }
    public event EventHandler Changed;
    /// <summary>Width it needs: box, gap and text.</summary>
    public int Wanted { get { return T.P(18) + T.P(8) + T.W(Text, Font) + T.P(2); } }

    public Check(string text, bool isChecked) {
        Text = text; on = isChecked; Font = T.Body; Cursor = Cursors.Hand;
        SetStyle(ControlStyles.StandardDoubleClick, false);   // every click toggles
    }
    void Toggle() {
        // Every toggle path goes through here, so a disabled control ignores clicks, Space and
        // accessibility actions alike.
        if (!Enabled) return;
        on = !on; Invalidate();
        // Child id -1 refers to the control itself, so screen readers re-read its Checked state.
        AccessibilityNotifyClients(AccessibleEvents.StateChange, -1);
        if (Changed != null) Changed(this, EventArgs.Empty);
    }
    /// <summary>
    /// A click that is not a mouse event, such as one raised from code, always toggles. Mouse
    /// clicks toggle only with the left button. Focus is taken first so the focus ring can be
    /// drawn.
    /// </summary>
    protected override void OnClick(EventArgs e) { if (!(e is MouseEventArgs m) || m.Button == MouseButtons.Left) { Focus(); Toggle(); } base.OnClick(e); }
    protected override void OnKeyUp(KeyEventArgs e) { if (e.KeyCode == Keys.Space) { e.Handled = true; Toggle(); } base.OnKeyUp(e); }
    protected override void OnTextChanged(EventArgs e) { Invalidate(); base.OnTextChanged(e); }
    protected override void OnEnabledChanged(EventArgs e) { Invalidate(); base.OnEnabledChanged(e); }
    protected override void OnGotFocus(EventArgs e) { Invalidate(); base.OnGotFocus(e); }
    protected override void OnLostFocus(EventArgs e) { Invalidate(); base.OnLostFocus(e); }
    protected override void OnMouseEnter(EventArgs e) { hover = true; Invalidate(); base.OnMouseEnter(e); }
    protected override void OnMouseLeave(EventArgs e) { hover = false; Invalidate(); base.OnMouseLeave(e); }

    protected override void OnPaint(PaintEventArgs e) {
        Graphics g = e.Graphics; g.Clear(Under); T.Smooth(g); T.Begin(g, Width);
        int s = T.P(18);
        // The half-pixel offset and s-1 size keep a 1px stroke on whole pixels. The box is centred
        // vertically with integer division, so Height 24 and s 18 give a top of 3.5.
        RectangleF box = new RectangleF(0.5f, (Height - s) / 2 + 0.5f, s - 1, s - 1);
        if (on) {
            T.Fill(g, box, T.P(5), Enabled ? (hover ? T.Mix(T.Accent, Color.White, 0.12f) : T.Accent) : T.Mix(T.Accent, Under, 0.55f));
            // The pen width never drops below 1.5 at small scales.
            using (var p = new Pen(Enabled ? Color.White : T.Mix(Color.White, Under, 0.4f), Math.Max(1.5f, T.S * 2)) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round })
                g.DrawLines(p, new[] { new PointF(box.X + s * 0.25f, box.Y + s * 0.52f), new PointF(box.X + s * 0.43f, box.Y + s * 0.7f), new PointF(box.X + s * 0.76f, box.Y + s * 0.32f) });
        } else {
            T.Fill(g, box, T.P(5), T.Elev2);
            T.Stroke(g, box, T.P(5), Enabled && hover ? T.Mix(T.Border, T.Text, 0.3f) : T.Border);
        }
        // The ring sits 2px outside the box, with a larger radius so its corners follow the box.
        if (Focused && ShowFocusCues) T.Stroke(g, new RectangleF(box.X - 2, box.Y - 2, box.Width + 4, box.Height + 4), T.P(7), T.Mix(T.Accent, Color.White, 0.4f));
        // The text starts after the box and gap. Its width is clamped to 0 when the control is
        // narrower than the box.
        T.Txt(g, Text, Font, new Rectangle(s + T.P(8), 0, Math.Max(0, Width - s - T.P(8)), Height), Enabled ? T.Text : T.Faint,
            TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
    }

    protected override AccessibleObject CreateAccessibilityInstance() { return new Access(this); }
    class Access : ControlAccessibleObject {
        readonly Check c;
        public Access(Check c) : base(c) { this.c = c; }
        public override string Name { get { return c.AccessibleName ?? c.Text; } set { c.AccessibleName = value; } }
        public override AccessibleRole Role { get { return AccessibleRole.CheckButton; } }
        public override AccessibleStates State { get { return base.State | (c.on ? AccessibleStates.Checked : 0); } }
        public override string DefaultAction { get { return L.T("Toggle"); } }
        public override void DoDefaultAction() { c.Toggle(); }
    }
}
