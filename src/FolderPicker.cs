using System;
using System.Windows.Forms;

/// <summary>The folder dialog: plain WinForms, so it works on Windows and under Mono alike.</summary>
static class FolderPicker {
    /// <summary>The folder chosen, starting in <paramref name="start"/>; null when cancelled.</summary>
    public static string Pick(IntPtr owner, string title, string start) {
        using (var d = new FolderBrowserDialog { Description = title, SelectedPath = start ?? "", ShowNewFolderButton = true })
            return d.ShowDialog(Control.FromHandle(owner)) == DialogResult.OK && d.SelectedPath != "" ? d.SelectedPath : null;
    }
}
