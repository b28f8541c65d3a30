/*
 * Shows a modal prompt or confirmation and hands back the choice: Ask waits on ShowDialog and
 * returns the trimmed input on OK, an empty string on OK when there is no input field, and null
 * for any other result. The constructor stacks the message, the optional input and the button row
 * with a running y, then sizes the client area from where y ends. A message too tall for the
 * screen goes into a fixed-height scrolling panel instead of a plain label.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>A small styled text prompt / confirm (our MessageBox lookalike)</summary>
class Dlg : Form {
    private Field input;

    public static string Ask(IWin32Window owner, string title, string message, string inputValue, string ok, string cancel, bool danger = false) {
        // The text is read inside the using block, before the form is disposed.
        using (Dlg d = new Dlg(owner, title, message, inputValue, ok, cancel, danger))
            return d.ShowDialog(owner) == DialogResult.OK ? (d.input != null ? d.input.Text.Trim() : "") : null;
    }

    private Dlg(IWin32Window owner, string title, string message, string inputValue, string ok, string cancel, bool danger) {
        Text = title; AutoScaleMode = AutoScaleMode.None;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = MinimizeBox = false; ShowInTaskbar = false; ShowIcon = false;
        BackColor = T.Bg; Font = T.Body;
        StartPosition = FormStartPosition.CenterParent;

        int W = T.P(430), pad = T.P(24);
        // A long paste or message scrolled past the client area and pushed the buttons off-screen (and
        // PerformLayout recentred the oversized dialog). Measure the text; past a sane height it moves
        // into a fixed-height scrollable viewport and the dialog stays where it belongs.
        Size tS = TextRenderer.MeasureText(message, T.Body, new Size(W - 2 * pad, 0),
            TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix);
        // The owner's screen when the owner is a control with a handle, otherwise the screen under
        // the mouse; if either lookup throws, the primary screen is used.
        Rectangle wa;
        try {
            Control parent = owner as Control;
            wa = parent != null && parent.IsHandleCreated ? Screen.FromControl(parent).WorkingArea
                                                          : Screen.FromPoint(Cursor.Position).WorkingArea;
        } catch { wa = Screen.PrimaryScreen.WorkingArea; }
        int chrome = SystemInformation.CaptionHeight + 2 * SystemInformation.FixedFrameBorderSize.Height + T.P(8);
        // Vertical space stacked around the message, matching the layout below: top pad, the gap
        // under the text, 40 + 18 for the input field when present, the 38-high button row and the
        // bottom pad.
        int extras = pad + T.P(16) + (inputValue != null ? T.P(58) : 0) + T.P(38) + pad;
        // The text may take 80% of the working-area height less chrome and extras, but never less
        // than T.P(80); a 1000-pixel working area allows 800 minus both.
        int maxText = Math.Max(T.P(80), wa.Height * 8 / 10 - chrome - extras);
        int textH = tS.Height + T.P(4);
        if (T.Rtl) RightToLeft = RightToLeft.Yes;

        Label lb; Control text;
        if (textH <= maxText) {
            lb = new Label { Text = message, ForeColor = T.Text, BackColor = T.Bg, Font = T.Body,
                             AutoSize = false, UseMnemonic = false, Bounds = new Rectangle(pad, pad, W - 2 * pad, textH) };
            text = lb;
        } else {
            // Measure at the width the label will actually have once the vertical bar appears, or the last line is clipped.
            int tw = W - 2 * pad - SystemInformation.VerticalScrollBarWidth - T.P(4);
            int th = TextRenderer.MeasureText(message, T.Body, new Size(tw, 0),
                TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix).Height + T.P(4);
            lb = new Label { Text = message, ForeColor = T.Text, BackColor = T.Bg, Font = T.Body,
                             AutoSize = false, UseMnemonic = false, Bounds = new Rectangle(0, 0, tw, th) };
            // The panel is only maxText tall while its label is th tall, so AutoScroll shows the
            // vertical bar and the buttons keep their place below it.
            Panel v = new Panel { AutoScroll = true, BackColor = T.Bg, Bounds = new Rectangle(pad, pad, W - 2 * pad, maxText) };
            v.Controls.Add(lb);
            text = v;
        }
        Controls.Add(text);
        int y = text.Bottom + T.P(16);

        if (inputValue != null) {
            input = new Field("", false) { Bounds = new Rectangle(pad, y, W - 2 * pad, T.P(40)) };
            input.Box.MaxLength = 60;
            input.Text = inputValue;
            Controls.Add(input);
            y += T.P(40) + T.P(18);
        }

        Btn okb = new Btn(ok, danger ? Btn.Kind.Danger : Btn.Kind.Primary);
        // At least T.P(96) wide, otherwise the caption width plus T.P(36).
        int bw = Math.Max(T.P(96), T.W(ok, T.Bold) + T.P(36));
        okb.Bounds = new Rectangle(W - pad - bw, y, bw, T.P(38));
        okb.Click += delegate { DialogResult = DialogResult.OK; Close(); };
        AcceptButton = okb;
        if (cancel != null) {
            Btn cb = new Btn(cancel, Btn.Kind.Secondary);
            int cw = Math.Max(T.P(96), T.W(cancel, T.Bold) + T.P(36));
            cb.Bounds = new Rectangle(okb.Left - T.P(10) - cw, y, cw, T.P(38));
            cb.Click += delegate { DialogResult = DialogResult.Cancel; Close(); };
            CancelButton = cb;
            Controls.Add(cb);
        } else CancelButton = okb;
        Controls.Add(okb);

        ClientSize = new Size(W, y + T.P(38) + pad);
        foreach (Control c in Controls) if (c is Btn) T.Mirror(this, c);
        // With no active form to centre on, the dialog centres on the screen instead.
        if (ActiveForm == null) StartPosition = FormStartPosition.CenterScreen;
    }

    protected override void OnHandleCreated(EventArgs e) { base.OnHandleCreated(e); T.DarkTitle(Handle); }
    /// <summary>
    /// Runs once the dialog is visible so focus can land; selecting all lets typing replace the
    /// prefilled value.
    /// </summary>
    protected override void OnShown(EventArgs e) { base.OnShown(e); if (input != null) { input.Box.Focus(); input.Box.SelectAll(); } }
}
