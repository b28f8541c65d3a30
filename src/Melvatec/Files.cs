using System;
using System.IO;

static partial class Melvatec {
    /// <summary>The app's folder, where L keeps lang.txt.</summary>
    public static string Dir { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Melvatec"); } }

    /// <summary>A JSON file in <see cref="Dir"/>, or null when it is missing or unreadable.</summary>
    static object ReadFile(string name) {
        try { var f = Path.Combine(Dir, name); return File.Exists(f) ? Ser.DeserializeObject(File.ReadAllText(f)) : null; }
        catch { return null; }
    }

    /// <summary>Writes through a temporary file, so a crash never leaves half a file; throws when it can't.</summary>
    static void WriteFile(string name, object value) {
        Directory.CreateDirectory(Dir);
        var f = Path.Combine(Dir, name); var tmp = f + ".tmp";
        File.WriteAllText(tmp, Ser.Serialize(value));
        if (File.Exists(f)) File.Replace(tmp, f, null); else File.Move(tmp, f);
    }
}
