// SKELETON
using System;

static class FolderPicker {
    public static string Pick(IntPtr owner, string title, string start) { return null; }
}
