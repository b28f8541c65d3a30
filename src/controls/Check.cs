// SKELETON
using System;
using System.Windows.Forms;

class Check : Control {
    public bool Checked;
    public event EventHandler Changed;
    public int Wanted { get { return 0; } }
    public Check(string text, bool isChecked) { Text = text; Checked = isChecked; }
}
