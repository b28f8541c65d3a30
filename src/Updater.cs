// SKELETON
using System;
using System.Collections.Generic;
using System.Threading;

static class Updater {
    public class Info { public Version Version; public string Url, Sha256; public long Size; public List<string> Notes; }
    public class RestartFailed : Exception { }
    public class ExeMissing : Exception { public string Backup; }
    public static readonly Version Current = new Version(1, 0, 6);
    public static string ExePath { get { return System.Windows.Forms.Application.ExecutablePath; } }
    public static Info Check() { return null; }
    public static List<string> NotesFor(Info info) { return null; }
    public static bool CanReplace() { return false; }
    public static void OpenUrl(string url) { }
    public static string Download(Info info, Action<int> percent, CancellationToken ct) { return null; }
    public static void Install(string file, Version current) { }
    public static void CleanUp() { }
    public static string UpdatedFrom() { return null; }
    public static void RefreshIcon(string path) { }
}
