/*
 * Shows a window of at most MaxRows item cards out of Items, with scroll as the index of the top
 * visible row, Selected as the highlighted one and hover as the row under the mouse. Row(i) turns
 * an index into a rectangle relative to scroll, and painting, hit-testing and the accessibility
 * objects all go through it; in right-to-left layouts Logical mirrors the pointer and Screen
 * mirrors rectangles to match the mirrored drawing. Keyboard, mouse and accessibility actions
 * funnel into SelectItem, which keeps the selection inside the window and raises accessibility
 * events, and report actions through the Pick, Remove and Menu events. Set replaces the list and
 * resets this state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// A vertical, windowed list of item cards — like the search results list.
/// At most <see cref="MaxRows"/> rows are shown at once; when there are more items
/// an inset scrollbar appears on the right and the mouse wheel scrolls the list.
/// </summary>
class RowList : Painted {
    public class Item { public string Title, Sub, Glyph; public object Tag; }
    public List<Item> Items = new List<Item>();
    public bool PathSub;     // render the sub-line as a file path (middle-truncated)

    public int MaxRows = 3;
    /// <summary>
    /// -1 means nothing is highlighted; Set resets to it and SelectItem clamps it into range.
    /// </summary>
    public int Selected = -1;
    public float RowH = 48, Gap = 6;
    public event Action<Item> Pick, Remove;
    public event Action<Item, Point> Menu;

    /// <summary>
    /// scroll is the index of the first visible row, kept between 0 and Items.Count - MaxRows; Gen
    /// goes up by one on every Set.
    /// </summary>
    internal int scroll, Gen;
    private int hover = -1;
    private bool hoverX;

    // UI Automation event ids
    private const int ElementSelectedEvent = 20012, FocusChangedEvent = 20005;

    public RowList() { TabStop = true; }

    /// <summary>Height needed for the rows shown at once.</summary>
    public int Wanted {
        get {
            // Example: 5 items with MaxRows 3 give n = 3, so three row heights plus two gaps; an
            // empty list needs no height.
            int n = Math.Min(Items.Count, MaxRows);
            return n == 0 ? 0 : n * T.P(RowH) + (n - 1) * T.P(Gap);
        }
    }

    public void Set(List<Item> items) {
        // The new list starts unscrolled with nothing hovered or selected, and the control's
        // height is set from Wanted.
        Items = items; scroll = 0; hover = -1; Selected = -1; Gen++;
        Height = Wanted; Invalidate();
        AccessibilityNotifyClients(AccessibleEvents.Reorder, -1);
        if (Uia != null) UiaApi.ChildrenChanged(Uia);
    }
    /// <summary>
    /// Clamps scroll for the new window size: with 10 items, scroll 7 and n = 5, scroll becomes 5;
    /// when all items fit, the upper bound goes negative and scroll becomes 0.
    /// </summary>
    public void SetMaxRows(int n) { MaxRows = Math.Max(1, n); scroll = Math.Max(0, Math.Min(scroll, Items.Count - MaxRows)); }

    internal Rectangle Row(int i) {
        // While a scrollbar is shown the rows are narrowed by T.P(10) so they do not run under the
        // bar drawn at the right edge.
        int sw = Items.Count > MaxRows ? T.P(10) : 0;
        // Rows above scroll get a negative Y and rows past the window fall below the control; with
        // scroll 2, row 3 starts one row height plus one gap down.
        return new Rectangle(0, (i - scroll) * (T.P(RowH) + T.P(Gap)), Width - sw - 1, T.P(RowH));
    }

    internal void SelectItem(int i) {
        if (Items.Count == 0) return;
        Selected = Math.Max(0, Math.Min(i, Items.Count - 1));
        // Moves the window just enough to show the selection: 10 items, MaxRows 3, scroll 0,
        // selecting 4 sets scroll to 2 so rows 2 to 4 show.
        if (Selected < scroll) scroll = Selected;
        if (Selected >= scroll + MaxRows) scroll = Selected - MaxRows + 1;
        Invalidate();
        AccessibilityNotifyClients(AccessibleEvents.Selection, Selected);
        UiaItemEvents();
    }
    private void UiaItemEvents() {
        var p = Uia as ListProvider;
        if (p == null || Selected < 0 || Selected >= Items.Count) return;
        ListItemProvider i = p.Item(Selected);
        UiaApi.Raise(i, ElementSelectedEvent);
        // Focus change is only announced while the list itself has keyboard focus.
        if (Focused) UiaApi.Raise(i, FocusChangedEvent);
    }

    internal void ActivateSelected() { if (Enabled && Selected >= 0 && Selected < Items.Count && Pick != null) Pick(Items[Selected]); }

    /// <summary>
    /// Claiming these keys makes them reach OnKeyDown instead of being used for dialog navigation,
    /// such as the arrows moving focus to another control.
    /// </summary>
    protected override bool IsInputKey(Keys keyData) {
        switch (keyData & Keys.KeyCode) {
            case Keys.Up: case Keys.Down: case Keys.Enter: case Keys.Space:
            case Keys.Delete: case Keys.Apps: case Keys.F2: return true;
            default: return base.IsInputKey(keyData);
        }
    }
    protected override void OnGotFocus(EventArgs e) {
        // Entering the list with no valid selection highlights the first row; otherwise the
        // existing selection is announced again for UI Automation.
        if (Selected < 0 || Selected >= Items.Count) { if (Items.Count > 0) SelectItem(0); }
        else UiaItemEvents();
        Invalidate(); base.OnGotFocus(e);
    }
    protected override UiaProvider CreateUiaProvider() { return new ListProvider(this); }
    protected override void OnLostFocus(EventArgs e) { Invalidate(); base.OnLostFocus(e); }
    protected override void OnKeyDown(KeyEventArgs e) {
        if (!Enabled || Items.Count == 0) { base.OnKeyDown(e); return; }
        // s falls back to row 0 when the selection is missing or stale, so Enter or Space then
        // selects and picks the top row.
        int s = Selected < 0 || Selected >= Items.Count ? 0 : Selected;
        // Nothing highlighted (a Set while focused): the first arrow or Delete only highlights the top row.
        if (s != Selected && (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Delete)) { SelectItem(0); e.Handled = e.SuppressKeyPress = true; return; }
        if (e.KeyCode == Keys.Up) SelectItem(s - 1);
        else if (e.KeyCode == Keys.Down) SelectItem(s + 1);
        else if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Space) { SelectItem(s); ActivateSelected(); }
        else if (e.KeyCode == Keys.Delete) { if (Remove != null) Remove(Items[s]); }
        else if (e.KeyCode == Keys.Apps || e.KeyCode == Keys.F2 || (e.Shift && e.KeyCode == Keys.F10)) {
            SelectItem(s);
            // The menu anchor is the row's bottom-left corner, or bottom-right in right-to-left,
            // in client coordinates after mirroring.
            if (Menu != null) { Rectangle r = Screen(Row(s)); Menu(Items[s], new Point(T.Rtl ? r.Right : r.Left, r.Bottom)); }
        } else { base.OnKeyDown(e); return; }
        // Every branch that reaches here consumed the key, so it is not passed on.
        e.Handled = e.SuppressKeyPress = true;
    }

    // ---- Accessibility: a list of rows -----------------------------------
    protected override AccessibleObject CreateAccessibilityInstance() { return new ListAccess(this); }

    class ListAccess : ControlAccessibleObject {
        readonly RowList owner;
        public ListAccess(RowList owner) : base(owner) { this.owner = owner; }
        public override AccessibleRole Role { get { return AccessibleRole.List; } }
        public override int GetChildCount() { return owner.Items.Count; }
        /// <summary>
        /// A new row object is built on each request; out-of-range indexes give null.
        /// </summary>
        public override AccessibleObject GetChild(int index) { return index < 0 || index >= owner.Items.Count ? null : new RowAccess(owner, index); }
    }
    class RowAccess : AccessibleObject {
        readonly RowList owner; readonly int index;
        public RowAccess(RowList owner, int index) { this.owner = owner; this.index = index; }
        public override AccessibleObject Parent { get { return owner.AccessibilityObject; } }
        // The title alone is usually not enough to tell rows apart (“Padding” vs “Padding”).
        public override string Name { get {
            // The list may have been replaced by a shorter one since this object was made, so a
            // stale index gives an empty name.
            if (index >= owner.Items.Count) return "";
            return owner.Items[index].Title + (string.IsNullOrEmpty(owner.Items[index].Sub) ? "" : ". " + owner.Items[index].Sub);
        } set { } }
        public override AccessibleRole Role { get { return AccessibleRole.ListItem; } }
        /// <summary>
        /// The row rectangle, mirrored for right-to-left, then converted to screen coordinates.
        /// </summary>
        public override Rectangle Bounds { get { return owner.RectangleToScreen(owner.Screen(owner.Row(index))); } }
        public override AccessibleStates State {
            get {
                var s = AccessibleStates.Focusable | AccessibleStates.Selectable;
                if (!owner.Enabled) s |= AccessibleStates.Unavailable;
                // Rows outside the scrolled window are reported as offscreen.
                if (index < owner.scroll || index >= owner.scroll + owner.MaxRows) s |= AccessibleStates.Offscreen;
                if (index == owner.Selected) { s |= AccessibleStates.Selected; if (owner.Focused) s |= AccessibleStates.Focused; }
                return s;
            }
        }
        public override string DefaultAction { get { return L.T("Open"); } }
        /// <summary>
        /// Selecting from assistive technology also moves keyboard focus to the list; the default
        /// action below selects the row and raises Pick.
        /// </summary>
        public override void Select(AccessibleSelection flags) { owner.SelectItem(index); owner.Focus(); }
        public override void DoDefaultAction() { owner.SelectItem(index); owner.ActivateSelected(); }
    }

    /// <summary>
    /// The remove button: a T.P(28) square placed T.P(10) in from the row's right edge and centred
    /// vertically.
    /// </summary>
    private Rectangle X(Rectangle r) { int w = T.P(28); return new Rectangle(r.Right - w - T.P(10), r.Y + (r.Height - w) / 2, w, w); }
    /// <summary>In RTL the control mirrors everything that's drawn,
    /// so hit-testing has to mirror the pointer the same way to find rows under it.</summary>
    Point Logical(Point p) { return T.Rtl ? new Point(Width - 1 - p.X, p.Y) : p; }
    /// <summary>
    /// Example: Width 300 and a row spanning X 0 to 290 maps to X 10, so the row hugs the right
    /// edge instead.
    /// </summary>
    internal Rectangle Screen(Rectangle r) { return T.Rtl ? new Rectangle(Width - r.Right, r.Y, r.Width, r.Height) : r; }

    protected override void OnPaint(PaintEventArgs e) {
        Graphics g = e.Graphics; g.Clear(Under); T.Smooth(g); T.Begin(g, Width);
        // Only the visible window is painted; last stops at the end of the list when fewer items
        // remain than the window holds.
        int last = Math.Min(Items.Count, scroll + MaxRows);
        for (int i = scroll; i < last; i++) {
            Item it = Items[i]; Rectangle r = Row(i);
            bool hov = i == hover && Enabled;
            RectangleF rf = new RectangleF(r.X + 0.5f, r.Y + 0.5f, r.Width - 1, r.Height - 1);
            T.Fill(g, rf, T.P(10), hov ? T.Surface : T.Elev2);
            T.Stroke(g, rf, T.P(10), i == Selected ? T.Accent : (hov ? T.Mix(T.Border, T.Text, 0.15f) : T.Border));
            // A second, lighter outline one and a half pixels inside marks keyboard focus, drawn
            // only while the form is showing focus cues.
            if (i == Selected && Focused && ShowFocusCues) T.Stroke(g, new RectangleF(rf.X + 1.5f, rf.Y + 1.5f, rf.Width - 3, rf.Height - 3), T.P(10) - 1, T.Mix(T.Accent, Color.White, 0.4f));

            int tx = r.X + T.P(14);
            if (it.Glyph != null) {
                Rectangle ig = new Rectangle(tx, r.Y + (r.Height - T.P(30)) / 2, T.P(30), T.P(30));
                T.Fill(g, ig, T.P(8), T.Mix(T.Accent, T.Elev2, 0.82f));
                T.Txt(g, it.Glyph, T.Glyph, ig, T.Accent, TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
                // Text starts after the 30-wide glyph tile plus a 12 gap.
                tx += T.P(42);
            }
            // Right limit for text; T.P(32) is kept free for the remove button whenever a Remove
            // handler exists, hovered or not, so the text width does not change on hover.
            int tw = r.Right - T.P(12) - (Remove != null ? T.P(32) : 0);
            if (string.IsNullOrEmpty(it.Sub)) {
                T.Txt(g, it.Title, T.Bold, new Rectangle(tx, r.Y, tw - tx, r.Height), T.Text, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            } else {
                // Title (20) and sub-line (18) form a 38-high block centred in the row.
                int ty = r.Y + (r.Height - T.P(38)) / 2;
                T.Txt(g, it.Title, T.Bold, new Rectangle(tx, ty, tw - tx, T.P(20)), T.Text, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
                // A path keeps its filename visible
                T.Txt(g, it.Sub, T.Small, new Rectangle(tx, ty + T.P(20), tw - tx, T.P(18)), T.Faint, PathSub ? TextFormatFlags.PathEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding : TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            }
            // The remove glyph appears only on the hovered row, with a tinted backdrop when the
            // pointer is on the button itself.
            if (hov && Remove != null) {
                Rectangle x = X(r);
                if (hoverX) T.Fill(g, x, T.P(7), T.Mix(T.Danger, T.Surface, 0.8f));
                T.Txt(g, "\uE711", T.GlyphSmall, x, hoverX ? T.Danger : T.Dim, TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            }
        }

        // An inset scrollbar when there are more items than fit.
        if (Items.Count > MaxRows) {
            // Thumb length is the visible share of the items and its position the share of the
            // scroll range: 10 items with MaxRows 3 give a thumb 0.3 of the height, at the top for
            // scroll 0 and at the bottom for scroll 7.
            float vh = Height, th = vh * MaxRows / Items.Count, y = (vh - th) * scroll / (Items.Count - MaxRows);
            T.Fill(g, new RectangleF(Width - T.P(4), 0, T.P(4), vh), T.P(2), T.Elev2);
            T.Fill(g, new RectangleF(Width - T.P(4), y, T.P(4), th), T.P(2), T.Border);
        }
        // A disabled list gets a translucent wash of the background colour over everything drawn.
        if (!Enabled) using (SolidBrush m = new SolidBrush(Color.FromArgb(120, Under))) g.FillRectangle(m, ClientRectangle);
    }

    protected override void OnMouseMove(MouseEventArgs e) {
        // Hit-testing uses the mirrored pointer so it matches the mirrored drawing; h stays -1
        // over the gaps between rows.
        int h = -1; bool hx = false; Point p = Logical(e.Location);
        int last = Math.Min(Items.Count, scroll + MaxRows);
        for (int i = scroll; i < last; i++) { Rectangle r = Row(i); if (r.Contains(p)) { h = i; hx = Remove != null && X(Row(i)).Contains(p); } }
        // Repaints only when the hovered row or the remove-button state changes.
        if (h != hover || hx != hoverX) { hover = h; hoverX = hx; Invalidate(); }
        Cursor = h >= 0 ? Cursors.Hand : Cursors.Default;
        base.OnMouseMove(e);
    }
    protected override void OnMouseLeave(EventArgs e) { hover = -1; hoverX = false; Invalidate(); base.OnMouseLeave(e); }
    protected override void OnMouseUp(MouseEventArgs e) {
        base.OnMouseUp(e);
        // Acts on the row found by the last mouse move rather than on a fresh hit test of the
        // release point.
        if (!Enabled || hover < 0 || hover >= Items.Count) return;
        Item it = Items[hover];
        if (e.Button == MouseButtons.Left) { if (hoverX) { if (Remove != null) Remove(it); } else if (Pick != null) Pick(it); }
        else if (e.Button == MouseButtons.Right) { if (Menu != null) Menu(it, e.Location); }
    }

    // The wheel moves the list one row per notch when there are more items than fit.
    protected override void OnMouseWheel(MouseEventArgs e) {
        base.OnMouseWheel(e);
        if (Items.Count <= MaxRows) return;
        // One row per wheel event whatever the delta size: a positive delta (wheel up) decreases
        // scroll, clamped to 0 through Items.Count - MaxRows.
        scroll = Math.Max(0, Math.Min(Items.Count - MaxRows, scroll - Math.Sign(e.Delta)));
        // Rows have moved under the pointer, so hover is cleared until the next mouse move finds
        // the new row.
        hover = -1; Invalidate();
    }
}
