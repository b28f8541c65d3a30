// SKELETON
using System.Windows.Forms;

class Field : Control {
    public readonly TextBox Box = new TextBox();
    public Field(string text, bool password) { }
    public override string Text { get { return Box.Text; } set { Box.Text = value; } }
    public void SetCue(string cue) { }
}
