using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>A slider over a few stops (the pay-as-you-go balances): a head and the value on top,
/// the track with its stops and thumb, the end values under it. Only the user's moves raise Changed.</summary>
class Steps : Painted {
    bool active = true, drag;
    int count, index;
    string value;
    public event Action Changed;
    public string Head, MinText, MaxText;
    public Color ValueColor = T.Accent;
    /// <summary>Drawn muted while another plan is chosen.</summary>
    public bool Active { get { return active; } set { active = value; Invalidate(); } }
    public string Value { get { return value; } set { this.value = value; Invalidate(); AccessibilityNotifyClients(AccessibleEvents.ValueChange, -1); } }
    public int Index { get { return index; } }

    public Steps() { TabStop = true; AccessibleRole = AccessibleRole.Slider; }
    public void SetCount(int count, int index) { this.count = Math.Max(0, count); this.index = Math.Max(0, Math.Min(count - 1, index)); Invalidate(); }

    void MoveTo(int i) {
        i = Math.Max(0, Math.Min(count - 1, i));
        if (count == 0 || i == index) return;
        index = i; Invalidate();
        if (Changed != null) Changed();
    }
    int Inset { get { return T.P(10); } }
    int Span { get { return Math.Max(1, Width - 2 * Inset); } }
    float X(int i) { return Inset + (count < 2 ? 0 : Span * i / (float)(count - 1)); }
    // The track is drawn mirrored in RTL; the pointer is mirrored the same way.
    int At(int x) { if (T.Rtl) x = Width - x; return count < 2 ? 0 : (int)Math.Round((x - Inset) * (count - 1) / (float)Span); }

    protected override void OnMouseDown(MouseEventArgs e) {
        Focus();
        if (e.Button == MouseButtons.Left) { drag = true; MoveTo(At(e.X)); }
        base.OnMouseDown(e);
    }
    protected override void OnMouseMove(MouseEventArgs e) { if (drag) MoveTo(At(e.X)); base.OnMouseMove(e); }
    protected override void OnMouseUp(MouseEventArgs e) { drag = false; base.OnMouseUp(e); }
    protected override bool IsInputKey(Keys k) { return k == Keys.Left || k == Keys.Right || k == Keys.Home || k == Keys.End || base.IsInputKey(k); }
    protected override void OnKeyDown(KeyEventArgs e) {
        int step = T.Rtl ? -1 : 1;
        if (e.KeyCode == Keys.Left) MoveTo(index - step); else if (e.KeyCode == Keys.Right) MoveTo(index + step);
        else if (e.KeyCode == Keys.Home) MoveTo(0); else if (e.KeyCode == Keys.End) MoveTo(count - 1);
        base.OnKeyDown(e);
    }
    protected override void OnGotFocus(EventArgs e) { Invalidate(); base.OnGotFocus(e); }
    protected override void OnLostFocus(EventArgs e) { Invalidate(); base.OnLostFocus(e); }

    protected override void OnPaint(PaintEventArgs e) {
        Graphics g = e.Graphics; g.Clear(Under); T.Smooth(g); T.Begin(g, Width);
        const TextFormatFlags one = TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding;
        Color acc = active ? ValueColor : T.Mix(ValueColor, Under, 0.55f);
        int vw = Math.Min(Width / 2, T.W(value, T.Bold) + T.P(4));
        T.Txt(g, Head, T.Small, new Rectangle(0, 0, Width - vw - T.P(8), T.P(20)), active ? T.Dim : T.Faint, one);
        T.Txt(g, value, T.Bold, new Rectangle(Width - vw, 0, vw, T.P(20)), acc, one | TextFormatFlags.Right);

        float y = T.P(36), th = T.P(4);
        T.Fill(g, new RectangleF(Inset, y - th / 2, Span, th), th / 2, T.Surface);
        if (count > 0) {
            T.Fill(g, new RectangleF(Inset, y - th / 2, X(index) - Inset, th), th / 2, acc);
            float d = T.P(6);
            for (int i = 0; i < count; i++)
                T.Fill(g, new RectangleF(X(i) - d / 2, y - d / 2, d, d), d / 2, i <= index ? acc : T.Border);
            float t = T.P(18);
            RectangleF thumb = new RectangleF(X(index) - t / 2, y - t / 2, t, t);
            T.Fill(g, thumb, t / 2, active ? Color.White : T.Dim);
            T.Stroke(g, thumb, t / 2, acc);
            if (Focused && ShowFocusCues) T.Stroke(g, new RectangleF(thumb.X - 3, thumb.Y - 3, t + 6, t + 6), t / 2 + 3, T.Mix(T.Accent, Color.White, 0.4f));
        }
        T.Txt(g, MinText, T.Tiny, new Rectangle(0, T.P(50), Width / 2, T.P(18)), T.Faint, one);
        T.Txt(g, MaxText, T.Tiny, new Rectangle(Width / 2, T.P(50), Width - Width / 2, T.P(18)), T.Faint, one | TextFormatFlags.Right);
    }

    protected override AccessibleObject CreateAccessibilityInstance() { return new Access(this); }
    class Access : ControlAccessibleObject {
        readonly Steps s;
        public Access(Steps s) : base(s) { this.s = s; }
        public override AccessibleRole Role { get { return AccessibleRole.Slider; } }
        public override string Value { get { return s.value; } set { } }
    }
}
