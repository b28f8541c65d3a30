// SKELETON
using System;
using System.Windows.Forms;

class Btn : Control, IButtonControl {
    public enum Kind { Primary, Secondary, Ghost, Danger }
    public Kind Style;
    public string Glyph;
    public bool IconOnly;
    public Btn(string text, Kind kind) { Text = text; Style = kind; }
    public DialogResult DialogResult { get; set; }
    public void NotifyDefault(bool value) { }
    public void PerformClick() { OnClick(EventArgs.Empty); }
}
