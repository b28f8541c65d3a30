/*
 * Paints a rounded, bordered box in its own BackColor, clearing the corners outside the curve to
 * the parent's color.
 */
using System.Drawing;
using System.Windows.Forms;

/// <summary>Rounded panel that matches its parent's background (content boxes)</summary>
class Card : Panel {
    public Card() {
        BackColor = T.Elev;
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
    }
    protected override void OnPaintBackground(PaintEventArgs e) {
        Graphics g = e.Graphics;
        g.Clear(Parent != null ? Parent.BackColor : T.Bg);
        T.Smooth(g);
        // A half-pixel inset keeps the one-pixel border crisp and inside the control's bounds.
        RectangleF r = new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f);
        T.Fill(g, r, T.P(14), BackColor);
        T.Stroke(g, r, T.P(14), T.Border);
    }
}
