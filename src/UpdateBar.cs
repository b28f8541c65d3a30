// SKELETON
using System.Drawing;
using System.Windows.Forms;

class UpdateBar : Panel {
    public readonly Btn UpdateBtn = new Btn("", Btn.Kind.Primary), Notes = new Btn("", Btn.Kind.Ghost), Later = new Btn("", Btn.Kind.Ghost);
    public UpdateBar() { Visible = false; }
    public void Set(string text, Color color, string glyph, bool showButton, string buttonText) { }
    public void ShowNotes() { }
    public void Relabel() { }
}
