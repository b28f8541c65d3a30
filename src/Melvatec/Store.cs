using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

/// <summary>What stays on this PC: saved passcodes, recent folders, and where Claude Code is.</summary>
static partial class Melvatec {
    public class Saved { public string Name, Secret; public long LastUsed; }

    // Named, so two copies of the app editing at once take turns as well as two threads of one.
    static readonly Mutex SavedLock = new Mutex(false, "MelvatecCode.Saved");
    const int RecentMax = 8;
    static bool Win { get { return Environment.OSVersion.Platform == PlatformID.Win32NT; } }

    public static List<Saved> LoadSaved() {
        return ((ReadFile("saved.json") as object[]) ?? new object[0]).Select(Obj).Where(d => Str(d, "Secret") != null)
            .Select(d => new Saved { Name = Str(d, "Name") ?? "", Secret = Str(d, "Secret"), LastUsed = (long)Num(d, "LastUsed") }).ToList();
    }

    /// <summary>Loads, edits and writes back (only when <paramref name="edit"/> returns true) under one lock; throws when it can't write.</summary>
    public static void EditSaved(Func<List<Saved>, bool> edit) {
        try { SavedLock.WaitOne(); } catch (AbandonedMutexException) { }   // its holder died; WriteFile never leaves half a file
        try { var l = LoadSaved(); if (edit(l)) WriteFile("saved.json", l); }
        finally { SavedLock.ReleaseMutex(); }
    }

    // Only this user account can read the secret back (Windows data protection; Mono keeps its own per-user key).
    public static string Protect(string s) {
        return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(s), null, DataProtectionScope.CurrentUser));
    }
    public static string Unprotect(string s) {
        try { return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(s), null, DataProtectionScope.CurrentUser)); }
        catch { return null; }
    }

    /// <summary>"Name", else "Name 2", "Name 3"... : no other entry than <paramref name="except"/> may have it.</summary>
    public static string UniqueName(List<Saved> list, string name, Saved except) {
        name = name.Trim(); var n = name;
        for (int i = 2; list.Any(s => s != except && string.Equals(s.Name, n, StringComparison.OrdinalIgnoreCase)); i++) n = name + " " + i;
        return n;
    }

    public static List<string> LoadRecent() {
        var a = ReadFile("recent.json") as object[];
        return a == null ? new List<string>() : a.OfType<string>().ToList();
    }
    // A list that can't be written is only a convenience lost: it must not fail a launch or a click.
    public static void SaveRecent(IEnumerable<string> folders) {
        try { WriteFile("recent.json", folders.Take(RecentMax).ToList()); } catch { }
    }
    public static void AddRecent(string folder) {
        SaveRecent(new[] { folder }.Concat(LoadRecent().Where(f => !f.Equals(folder, StringComparison.OrdinalIgnoreCase))));
    }

    /// <summary>The remembered Claude Code, else the first on PATH or in the places its installers use; null if none.</summary>
    public static string FindClaude() {
        var known = ReadFile("claude.json") as string;
        if (known != null && File.Exists(known)) return known;
        var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        var dirs = (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator).Concat(new[] {
            Path.Combine(home, ".local", "bin"),                    // the native installer
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "npm"),   // npm -g on Windows
            Path.Combine(home, ".claude", "local") });              // Claude Code's own local install
        // Off Windows npm links it as plain "claude".
        var names = Win ? new[] { "claude.exe", "claude.cmd" } : new[] { "claude", "claude.exe" };
        foreach (var d in dirs) foreach (var n in names) {
            try { var f = Path.Combine(d.Trim().Trim('"'), n); if (d.Trim() != "" && File.Exists(f)) return f; } catch { }
        }
        return null;
    }

    /// <summary><paramref name="file"/> if it is Claude Code (its --version says so), else null.</summary>
    public static string ClaudeAt(string file) {
        try {
            var psi = Cmd(file) ? new ProcessStartInfo("cmd.exe", "/c \"\"" + file + "\" --version\"") : new ProcessStartInfo(file, "--version");
            psi.UseShellExecute = false; psi.CreateNoWindow = true; psi.RedirectStandardOutput = true; psi.RedirectStandardInput = true;
            using (var p = Process.Start(psi)) {
                var o = p.StandardOutput.ReadToEndAsync();
                if (!p.WaitForExit(15000)) { try { p.Kill(); } catch { } return null; }   // not a program that answers --version
                return o.Result.Contains("Claude Code") ? file : null;
            }
        } catch { return null; }
    }

    public static void RememberClaude(string path) { try { WriteFile("claude.json", path); } catch { } }

    static bool Cmd(string f) { return f.EndsWith(".cmd", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".bat", StringComparison.OrdinalIgnoreCase); }

    /// <summary>
    /// Starts Claude Code in its own window, working in <paramref name="folder"/>, talking to this server with the
    /// session's token as its key. Those go through a settings file of this launch only; the caller deletes it with
    /// <see cref="DeleteLaunchFile"/> when Claude Code exits.
    /// </summary>
    public static Process StartClaude(string path, string folder, string token, out string settingsFile) {
        settingsFile = null;
        // The key goes through apiKeyHelper: ANTHROPIC_API_KEY would make Claude Code ask the user to approve
        // every new session's key.
        var n = "launch-" + Guid.NewGuid().ToString("N") + ".json";
        WriteFile(n, new Dictionary<string, object> { { "apiKeyHelper", "echo " + token },
            { "env", new Dictionary<string, string> { { "ANTHROPIC_BASE_URL", Server + "/app/code" } } } });
        var f = settingsFile = Path.Combine(Dir, n);
        var args = "--settings \"" + f + "\"";
        // Windows: a console program gets a console window of its own. Elsewhere an xterm stands for it; xterm
        // itself always exits 0, so a shell around it hands back Claude Code's own exit code (through fd 3).
        var psi = !Win ? new ProcessStartInfo("sh", "-c 'r=$(xterm -T \"Claude Code\" -bg black -fg white -e sh -c \"\\\"\\$@\\\" 3>&-; echo \\$? >&3\" sh \"$@\" 3>&1 >/dev/null); exit ${r:-$?}' sh \"" + path + "\" " + args)
                : Cmd(path) ? new ProcessStartInfo("cmd.exe", "/c \"\"" + path + "\" " + args + "\"")
                : new ProcessStartInfo(path, args);
        psi.UseShellExecute = false; psi.CreateNoWindow = false; psi.WorkingDirectory = folder;
        // A key of the user's own would win over apiKeyHelper and be sent to this server.
        psi.EnvironmentVariables.Remove("ANTHROPIC_API_KEY"); psi.EnvironmentVariables.Remove("ANTHROPIC_AUTH_TOKEN");
        try { return Process.Start(psi); }
        catch { DeleteLaunchFile(f); throw; }
    }

    public static void DeleteLaunchFile(string file) { try { if (file != null) File.Delete(file); } catch { } }
}
