/*
 * A hand-painted notice strip with a glyph, a message, an update button, a notes button and a hide
 * button. Set replaces the message, colour and glyph and decides whether the update button shows.
 * It also hides the notes button every time, so ShowNotes has to come after Set. OnLayout fills
 * the right side first and gives the text whatever width is left. OnPaint then draws into the
 * rectangles that OnLayout worked out.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>The notice strip above the pages: update on offer, progress, result. Hidden until MainForm shows it.</summary>
class UpdateBar : Panel {
    /// <summary>
    /// Later shows only its glyph; Relabel gives it a Text that also serves as its accessible name.
    /// </summary>
    public readonly Btn UpdateBtn = new Btn("", Btn.Kind.Primary), Notes = new Btn("", Btn.Kind.Ghost),
        Later = new Btn("", Btn.Kind.Ghost) { Glyph = "\uE711", IconOnly = true };
    string text = "", glyph;
    Color color = T.Text;
    bool showBtn, showNotes;                            // Visible reads false while the bar itself is hidden
    Rectangle glyphR, textR;

    public UpdateBar() {
        Visible = false;
        BackColor = T.Elev;
        Height = T.P(52);
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        Controls.Add(Notes);
        Controls.Add(UpdateBtn);
        Controls.Add(Later);
        Relabel();
        // buttonText is null here, so UpdateBtn keeps its empty text until a later Set supplies
        // one.
        Set("", T.Text, null, false, null);
    }

    /// <summary>
    /// A null buttonText keeps the update button's previous label, so a progress message can reuse
    /// it.
    /// </summary>
    public void Set(string text, Color color, string glyph, bool showButton, string buttonText) {
        this.text = text ?? ""; this.color = color; this.glyph = glyph;
        AccessibleName = this.text;                     // the text is painted; screen readers get it here
        UpdateBtn.Visible = showBtn = showButton;
        if (buttonText != null) UpdateBtn.Text = buttonText;
        Notes.Visible = showNotes = false;
        PerformLayout(); Invalidate();
    }

    public void ShowNotes() { Notes.Visible = showNotes = true; PerformLayout(); }

    public void Relabel() {
        Notes.Text = L.T("What's new");
        Later.Text = Later.AccessibleName = L.T("Hide this notice");
        PerformLayout(); Invalidate();
    }

    protected override void OnLayout(LayoutEventArgs e) {
        base.OnLayout(e);
        // Buttons are placed right to left from the hide button, each step moving x further left.
        // For example, at a scale where T.P leaves values unchanged, with Height 52 and Width 600:
        // y is 9, Later sits at 550, and an update label 80 wide gets 112 (above the minimum of
        // 96), which puts UpdateBtn at 428.
        int pad = T.P(16), h = T.P(34), y = (Height - h) / 2;
        int x = Width - pad - h;
        Later.SetBounds(x, y, h, h);
        if (showBtn) {
            int w = Math.Max(T.P(96), T.W(UpdateBtn.Text, T.Bold) + T.P(32));
            UpdateBtn.SetBounds(x -= T.P(10) + w, y, w, h);
        }
        if (showNotes) {
            int w = T.W(Notes.Text, T.Bold) + T.P(28);
            Notes.SetBounds(x -= T.P(6) + w, y, w, h);
        }
        glyphR = new Rectangle(pad, 0, glyph != null ? T.P(22) : 0, Height);
        int tx = glyphR.Right + (glyph != null ? T.P(10) : 0);
        // The text ends 12 before the leftmost visible button; Math.Max keeps the width from going
        // negative on a narrow bar.
        textR = new Rectangle(tx, T.P(4), Math.Max(0, x - T.P(12) - tx), Height - T.P(8));
        T.Mirror(this, UpdateBtn, Notes, Later);
    }

    protected override void OnPaint(PaintEventArgs e) {
        base.OnPaint(e);
        var g = e.Graphics; T.Smooth(g); T.Begin(g, Width);
        using (var pen = new Pen(T.Border)) g.DrawLine(pen, 0, Height - 1, Width, Height - 1);
        if (glyph != null)
            T.Txt(g, glyph, T.Glyph, glyphR, color, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.NoPadding);
        // Long messages (a failure and its reason) wrap onto a second line rather than run under the buttons.
        const TextFormatFlags f = TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding;
        // The measured height is capped at the text area, so a long message ends in an ellipsis
        // instead of spilling over the edge, and the text block is centred vertically.
        int th = Math.Min(textR.Height, TextRenderer.MeasureText(text, T.Body, new Size(textR.Width, 0), f).Height);
        T.Txt(g, text, T.Body, new Rectangle(textR.X, (Height - th) / 2, textR.Width, th), color, f);
    }
}
