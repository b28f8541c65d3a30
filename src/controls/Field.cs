using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>A rounded text box: a borderless TextBox inside a painted frame, with a grey cue while empty.</summary>
class Field : Painted {
    public readonly TextBox Box = new CueBox { BorderStyle = BorderStyle.None, BackColor = T.Elev2, ForeColor = T.Text, Font = T.Body };

    public Field(string text, bool password) {
        Box.Text = text; Box.UseSystemPasswordChar = password;
        SetStyle(ControlStyles.Selectable, false); TabStop = false; Cursor = Cursors.IBeam;
        Box.GotFocus += (s, e) => Invalidate();
        Box.LostFocus += (s, e) => Invalidate();
        Controls.Add(Box);
    }
    public override string Text { get { return Box.Text; } set { Box.Text = value; } }
    /// <summary>The hint shown while the box is empty (also the box's accessible name); fields typed into follow the language's direction.</summary>
    public void SetCue(string cue) {
        ((CueBox)Box).Cue = cue; Box.AccessibleName = cue;
        Box.RightToLeft = T.Rtl ? RightToLeft.Yes : RightToLeft.No;
        Box.Invalidate();
    }

    protected override void OnLayout(LayoutEventArgs e) {
        base.OnLayout(e);
        int x = T.P(12);
        Box.SetBounds(x, (Height - Box.Height) / 2, Math.Max(0, Width - 2 * x), Box.Height);
    }
    protected override void OnMouseDown(MouseEventArgs e) { Box.Focus(); base.OnMouseDown(e); }
    protected override void OnPaint(PaintEventArgs e) {
        Graphics g = e.Graphics; g.Clear(Under); T.Smooth(g);
        RectangleF r = new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f);
        T.Fill(g, r, T.P(9), T.Elev2);
        T.Stroke(g, r, T.P(9), Box.Focused && !Box.ReadOnly ? T.Accent : T.Border);
    }

    // EM_SETCUEBANNER does nothing on Mono, so the cue is drawn over the box after it paints.
    class CueBox : TextBox {
        public string Cue;
        protected override void WndProc(ref Message m) {
            base.WndProc(ref m);
            if (m.Msg != 0x0F || string.IsNullOrEmpty(Cue) || TextLength > 0) return;   // WM_PAINT
            using (Graphics g = CreateGraphics())
                TextRenderer.DrawText(g, Cue, Font, new Rectangle(1, 0, ClientSize.Width - 2, ClientSize.Height), T.Faint, BackColor,
                    TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding
                    | (RightToLeft == RightToLeft.Yes ? TextFormatFlags.Right | TextFormatFlags.RightToLeft : 0));
        }
        protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); if (TextLength == 0) Invalidate(); }
    }
}
