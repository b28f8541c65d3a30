using System;
using System.Collections.Generic;
using System.Drawing;

/// <summary>
/// The usage-policy block of a snapshot, d["policy"] = {strikes, max, pausedUntil, windowEndsAt, revoked}
/// (times in ms since 1970): refusals by the model's safety rules count as strikes within a 24-hour
/// window; the 2nd pauses the passcode for an hour, the last (max) revokes it.
/// </summary>
static class Policy {
    static Dictionary<string, object> P(Dictionary<string, object> d) { return Melvatec.Obj(Melvatec.Get(d, "policy")); }
    // Minutes from now to a time in ms, rounded up so "1 min" shows until it has really passed.
    static int Left(double ms) { return (int)Math.Ceiling((ms - Melvatec.NowMs()) / 60000); }

    public static bool Known(Dictionary<string, object> d) { return P(d) != null; }
    public static bool Revoked(Dictionary<string, object> d) { return Melvatec.Get(P(d), "revoked") is true; }
    /// <summary>The pause's end, or 0 when there is none or it has passed.</summary>
    public static double PausedUntil(Dictionary<string, object> d) {
        double t = Melvatec.Num(P(d), "pausedUntil");
        return t > Melvatec.NowMs() ? t : 0;
    }
    /// <summary>Strikes in the running window; once the window has ended they no longer count.</summary>
    public static int Strikes(Dictionary<string, object> d) {
        var p = P(d); double end = Melvatec.Num(p, "windowEndsAt");
        return end > 0 && end <= Melvatec.NowMs() ? 0 : (int)Melvatec.Num(p, "strikes");
    }
    public static int Max(Dictionary<string, object> d) { int m = (int)Melvatec.Num(P(d), "max"); return m > 0 ? m : 3; }

    public static string RevokedText { get { return L.T("This passcode was revoked for repeated usage-policy violations. As stated in the terms, no refund is issued."); } }
    public static string PausedText(double until) {
        return L.F("Paused until {0} ({1} left)", Melvatec.When(until).ToString("HH:mm", Melvatec.Inv), L.Span(Left(until)));
    }
    public static string StrikesText(Dictionary<string, object> d) {
        double end = Melvatec.Num(P(d), "windowEndsAt");
        string s = L.F("Policy strikes: {0} of {1}", Strikes(d), Max(d));
        return Strikes(d) > 0 && end > Melvatec.NowMs() ? s + " " + L.F("(resets in {0})", L.Span(Left(end))) : s;
    }
    /// <summary>The one-line state: revoked, paused, or the strike count (warned once there is one).</summary>
    public static string Status(Dictionary<string, object> d, out Color c) {
        double until = PausedUntil(d);
        if (Revoked(d)) { c = T.Danger; return L.T("Passcode revoked (usage-policy violations)"); }
        if (until > 0) { c = T.Danger; return PausedText(until); }
        c = Strikes(d) > 0 ? T.Warn : T.Dim;
        return StrikesText(d);
    }
    /// <summary>What the next refusal does: a pause, or (paused or one short of max) revocation.</summary>
    public static string Next(Dictionary<string, object> d) {
        return PausedUntil(d) > 0 || Strikes(d) >= Max(d) - 1
            ? L.T("One more refusal in 24 h = revoked, no refund.") : L.T("A 2nd refusal in 24 h = 1-hour pause.");
    }
    public static string Rule { get { return L.T("Requests refused by the model's safety rules count as strikes: 2 in 24 h = 1-hour pause, 3 = passcode revoked, no refund."); } }
}
