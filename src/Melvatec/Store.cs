// SKELETON: the local store and Claude Code.
using System;
using System.Collections.Generic;
using System.Diagnostics;

static partial class Melvatec {
    public class Saved { public string Name, Secret; public long LastUsed; }
    public static List<Saved> LoadSaved() { return new List<Saved>(); }
    public static void EditSaved(Func<List<Saved>, bool> edit) { }
    public static string Protect(string s) { return s; }
    public static string Unprotect(string s) { return s; }
    public static string UniqueName(List<Saved> list, string name, Saved except) { return name; }
    public static List<string> LoadRecent() { return new List<string>(); }
    public static void SaveRecent(IEnumerable<string> folders) { }
    public static void AddRecent(string folder) { }
    public static string FindClaude() { return null; }
    public static string ClaudeAt(string file) { return null; }
    public static void RememberClaude(string path) { }
    public static Process StartClaude(string path, string folder, string token, out string settingsFile) { settingsFile = null; return null; }
    public static void DeleteLaunchFile(string file) { }
}
