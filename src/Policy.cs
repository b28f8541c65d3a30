// SKELETON
using System.Collections.Generic;
using System.Drawing;

static class Policy {
    public static bool Known(Dictionary<string, object> d) { return false; }
    public static bool Revoked(Dictionary<string, object> d) { return false; }
    public static double PausedUntil(Dictionary<string, object> d) { return 0; }
    public static int Strikes(Dictionary<string, object> d) { return 0; }
    public static int Max(Dictionary<string, object> d) { return 3; }
    public static string RevokedText { get { return ""; } }
    public static string PausedText(double until) { return ""; }
    public static string StrikesText(Dictionary<string, object> d) { return ""; }
    public static string Status(Dictionary<string, object> d, out Color c) { c = T.Dim; return ""; }
    public static string Next(Dictionary<string, object> d) { return ""; }
    public static string Rule { get { return ""; } }
}
