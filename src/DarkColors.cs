/*
 * Supplies menu and tool strip colors from the shared T palette, so dropdowns draw with its
 * surfaces and borders instead of the default professional colors.
 */
using System.Drawing;
using System.Windows.Forms;

class DarkColors : ProfessionalColorTable {
    public override Color ToolStripDropDownBackground { get { return T.Elev2; } }
    // A solid surface fill marks the selected item.
    public override Color MenuBorder { get { return T.Border; } }
    public override Color MenuItemBorder { get { return T.Border; } }
    /// <summary>
    /// The plain, begin and end selected colors are the same, so the highlight is flat rather than
    /// a gradient.
    /// </summary>
    public override Color MenuItemSelected { get { return T.Surface; } }
    public override Color MenuItemSelectedGradientBegin { get { return T.Surface; } }
    public override Color MenuItemSelectedGradientEnd { get { return T.Surface; } }
    public override Color ImageMarginGradientBegin { get { return T.Elev2; } }
    public override Color ImageMarginGradientMiddle { get { return T.Elev2; } }
    public override Color ImageMarginGradientEnd { get { return T.Elev2; } }
    public override Color SeparatorDark { get { return T.Border; } }
    public override Color SeparatorLight { get { return T.Elev2; } }
}
