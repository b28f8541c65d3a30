/*
 * Keeps the interface language and turns English interface text into French or Arabic. Load picks
 * a code at start-up from a saved file in the roaming application-data folder, then from the
 * system UI language, then English. Set switches the language at run time, saves the code and
 * raises Changed. Both go through Apply, which fills Lang, Culture and global::T.Rtl; T, F, Date,
 * Site, Server and the language button read that state. Translations come from one table keyed by
 * the English phrase, and F, Span and Server build their sentences on top of that lookup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

// Interface language. English is the default, French and Arabic are full translations.
// Every string shown to the user goes through T(), with the English phrase as its key,
// so an untranslated string simply stays English instead of breaking. F() translates
// the English phrase and formats the result invariantly, which keeps numbers in the
// sentence language-neutral while the wording translates.
static class L
{
    /// <summary>
    /// Codes and Names are parallel arrays: Names[i] is the caption for Codes[i], and Button and
    /// Label index one array by a position found in the other, so both must keep the same length
    /// and order. The order here is also the order of the language menu. T reads column 0 of a
    /// translation row for "fr" and column 1 for any other non-English code, so a further code
    /// added here would read the Arabic column.
    /// </summary>
    public static readonly string[] Codes = { "en", "fr", "ar" };
    /// <summary>
    /// Each name is written in its own language and never passes through T, so the captions read
    /// the same whatever language is active.
    /// </summary>
    public static readonly string[] Names = { "English", "Français", "العربية" };

    /// <summary>
    /// Path of the one-line settings file that holds a two-letter code; Load reads it and Set
    /// writes it. Inside this class the field name hides System.IO.File, which is why the file
    /// calls below spell out System.IO.File in full.
    /// </summary>
    private static readonly string File = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Melvatec\lang.txt");

    /// <summary>
    /// Current language code. It is "en" until Load or Set runs, so T returns its input unchanged
    /// before then. Apply is the writer in this class. Label indexes Names with it, so it has to
    /// stay one of Codes.
    /// </summary>
    public static string Lang = "en";
    /// <summary>
    /// Date is the only reader of Culture, using it for French or Arabic month names. F formats
    /// with the invariant culture instead, so a number such as 1.5 stays "1.5" in a French sentence
    /// instead of becoming "1,5".
    /// </summary>
    public static CultureInfo Culture = CultureInfo.InvariantCulture;
    /// <summary>
    /// Set raises this after the language changes; Load never does. Handlers run synchronously on
    /// the thread that called Set, after the new code has been saved.
    /// </summary>
    public static event Action Changed;

    /// <summary>
    /// Picks the start-up language in three steps, each accepted only if it is one of Codes: the
    /// saved file, the system UI language, then English. For example, a file holding "fr" and a
    /// line break trims to "fr" and wins. With no file and a German system, code goes from null to
    /// "de", both are rejected, and the result is "en". No Changed event is raised.
    /// </summary>
    public static void Load()
    {
        // Null stands for "nothing saved". Array.IndexOf finds no null in Codes and returns -1, so
        // a missing or unreadable file falls through to the system language.
        string code = null;
        // Any failure to read the file, such as access denied or a locked file, is swallowed and
        // leaves code null, so a damaged setting falls back instead of throwing out of Load. Trim
        // removes surrounding spaces and line breaks, but case is kept, so "FR" is rejected.
        try { if (System.IO.File.Exists(File)) code = System.IO.File.ReadAllText(File).Trim(); } catch { }
        if (Array.IndexOf(Codes, code) < 0)
            code = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        // The membership test is repeated because the system language may be one this table does
        // not cover; anything outside Codes ends in English.
        Apply(Array.IndexOf(Codes, code) < 0 ? "en" : code);
    }

    /// <summary>
    /// Sets the in-memory state without saving or notifying. Load calls it directly at start-up,
    /// and Set calls it before saving and raising Changed. Lang is written first, so T switches
    /// even if building the culture below fails.
    /// </summary>
    private static void Apply(string code)
    {
        Lang = code;
        try
        {
            // French uses fr-FR and Arabic uses ar-EG for the month names in Date. English keeps
            // the invariant culture, which Date uses for English anyway. The CultureInfo
            // constructor throws when a culture is not available on the machine. The catch then
            // falls back to the invariant culture, so Date still works, with English month names,
            // while the rest of the text stays translated.
            Culture = code == "fr" ? new CultureInfo("fr-FR")
                    : code == "ar" ? new CultureInfo("ar-EG")
                    : CultureInfo.InvariantCulture;
        }
        catch { Culture = CultureInfo.InvariantCulture; }
        // The flag on T is true for Arabic alone and false for the other two codes. Button reads
        // it each time its menu opens.
        global::T.Rtl = code == "ar";
    }

    /// <summary>
    /// Switches the language at run time. Unknown codes and the current code return at once, so
    /// Set("de") and a repeated Set("fr") neither save nor raise Changed. Otherwise the new code is
    /// applied first, then written, then announced.
    /// </summary>
    public static void Set(string code)
    {
        if (Array.IndexOf(Codes, code) < 0 || code == Lang) return;
        // Applying before the write means a failed save still switches the language for this run;
        // only the next Load would miss it.
        Apply(code);
        try
        {
            // WriteAllText does not create missing folders, so the settings folder is created
            // first. CreateDirectory returns normally when the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(File));
            System.IO.File.WriteAllText(File, code);
        }
        catch { }
        // Changed fires only after Lang, Culture and the file are all updated, so a handler that
        // calls T or Date sees the new language. The null check skips the call when nothing has
        // subscribed.
        if (Changed != null) Changed();
    }

    /// <summary>
    /// Looks up the English phrase by exact, case-sensitive key. Any difference, even a trailing
    /// space or a different placeholder number, misses and returns the English text. For example,
    /// with Lang "fr", T("Close") finds the row {"Fermer", ...} and returns "Fermer", while
    /// T("close") returns "close". A null argument returns null.
    /// </summary>
    public static string T(string en)
    {
        string[] row;
        // English is checked first, so in English the table is never consulted. The null check
        // comes before TryGetValue because a Dictionary throws on a null key.
        if (Lang == "en" || en == null || !Dict.TryGetValue(en, out row)) return en;
        // Column 0 holds French and column 1 Arabic. Every code that reaches this line other than
        // "fr" reads column 1.
        return row[Lang == "fr" ? 0 : 1];
    }

    /// <summary>
    /// Translates the format string first and fills it afterwards, so the placeholders travel with
    /// the translated wording. For example, in French F("{0} of {1} days used", 3, 30) looks up
    /// "{0} jours utilisés sur {1}" and yields "3 jours utilisés sur 30". A translation may leave
    /// out a placeholder, since unused arguments are ignored. A placeholder index beyond the passed
    /// arguments makes string.Format throw FormatException.
    /// </summary>
    public static string F(string en, params object[] args)
    {
        // Formatting is invariant in every language, so numeric arguments keep a dot as decimal
        // separator. Anything that should follow local conventions has to arrive already
        // formatted, as the string from Date does.
        return string.Format(CultureInfo.InvariantCulture, T(en), args);
    }

    /// <summary>
    /// Turns a minute count into "N min" or "H h M min" text in the current language. Integer
    /// division and remainder split the hours: 125 gives "2 h 5 min", 60 gives "1 h 0 min" and 59
    /// gives "59 min". There is no day unit, so 1500 minutes reads "25 h 0 min".
    /// </summary>
    public static string Span(int mins)
    {
        // Values below one, including zero and negatives, are raised to 1, so a time that has just
        // run out reads "1 min" rather than "0 min".
        mins = Math.Max(1, mins);
        // Under an hour the hours part is left out entirely.
        if (mins < 60) return F("{0} min", mins);
        // The minute part is shown even when it is 0.
        return F("{0} h {1} min", mins / 60, mins % 60);
    }

    /// <summary>
    /// English dates use the invariant culture with an abbreviated month. French uses its own
    /// abbreviated month names and Arabic the full month name, both taken from Culture. When the
    /// time is asked for, it is always 24-hour HH:mm from the invariant culture.
    /// </summary>
    public static string Date(DateTime t, bool withTime)
    {
        // English skips Culture altogether, so its output does not depend on whether the French or
        // Arabic culture could be created.
        if (Lang == "en")
            return t.ToString(withTime ? "d MMM yyyy HH:mm" : "d MMM yyyy", CultureInfo.InvariantCulture);
        // Lang is "fr" or "ar" here, and any code other than "fr" gets the full-month pattern. If
        // Culture fell back to the invariant culture, the month names come out in English.
        string d = t.ToString(Lang == "fr" ? "d MMM yyyy" : "d MMMM yyyy", Culture);
        // Without the time, the localized date is returned alone.
        if (!withTime) return d;
        // Non-English text joins date and time with a word between them, " à " in French, instead
        // of the single space in the English pattern.
        return d + (Lang == "fr" ? " à " : " الساعة ") + t.ToString("HH:mm", CultureInfo.InvariantCulture);
    }

    // Site URLs carry a language prefix that must match the app.
    public static string Site(string url)
    {
        // Only absolute addresses that start with the site's own base, compared ordinally and
        // case-sensitively, are rewritten. English, null and addresses on other hosts come back
        // unchanged. In English, an address that already carries a fr/ or ar/ prefix is also
        // returned as is.
        if (Lang == "en" || url == null || !url.StartsWith("https://melvatec.space/", StringComparison.Ordinal))
            return url;
        // rest is the path after the base, which is where the language prefix sits.
        string rest = url.Substring("https://melvatec.space/".Length);
        // An existing prefix is dropped so the active one can replace it. Both prefixes are three
        // characters long, hence Substring(3). For example, the base plus "ar/buy" in French
        // becomes the base plus "fr/buy", and so does the base plus "buy".
        if (rest.StartsWith("fr/") || rest.StartsWith("ar/")) rest = rest.Substring(3);
        // The current code goes right after the base, so with Lang "ar" the path "buy" turns into
        // "ar/buy".
        return "https://melvatec.space/" + Lang + "/" + rest;
    }

    /// <summary>
    /// This server message carries a clock time and a minute count, so its text varies and cannot
    /// be a table key. The pattern is anchored at both ends with dots and parentheses escaped, so
    /// the whole message has to match word for word. Group 1 captures the HH:MM time and group 2
    /// the minutes.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex Pause =
        new System.Text.RegularExpressions.Regex(
            @"^This passcode is paused for 1 hour after repeated usage-policy refusals\. It resumes at (\d\d:\d\d) UTC \(in (\d+) min\)\.$");

    /// <summary>
    /// Translates a message that arrived as English text. In English, or for null, it returns the
    /// input. The pause message is rebuilt from its parts. Anything else goes through T, so a
    /// message with no table entry stays English.
    /// </summary>
    public static string Server(string msg)
    {
        if (msg == null || Lang == "en") return msg;
        // The pattern is tried before the table lookup because the variable parts keep the pause
        // message from ever matching a key.
        var m = Pause.Match(msg);
        if (m.Success)
        {
            int n;
            // The minutes are rendered again through Span so the unit translates. With Lang "fr",
            // a message resuming at 14:30 in 45 minutes becomes the French sentence ending "Il
            // reprend à 14:30 UTC (dans 45 min)." NumberStyles.None allows digits only. A digit
            // run too long for an int fails TryParse, and the English message is returned
            // unchanged.
            return int.TryParse(m.Groups[2].Value, NumberStyles.None, CultureInfo.InvariantCulture, out n)
                ? F("This passcode is paused for 1 hour after repeated usage-policy refusals. It resumes at {0} UTC (in {1}).",
                    m.Groups[1].Value, Span(n))
                : msg;
        }
        return T(msg);
    }

    // A globe button showing the language name; its menu switches the language.
    public static Btn Button()
    {
        // The button starts with empty text; Label, called before returning, sets the caption from
        // the current language.
        var b = new Btn("", Btn.Kind.Ghost) { Glyph = "\uE774" };
        // One menu is built per button and reused on every click. ShowCheckMargin makes room for
        // the tick that marks the current language, and the image margin is hidden because the
        // items carry no images.
        var menu = new ContextMenuStrip
        {
            Renderer = new ToolStripProfessionalRenderer(new DarkColors()),
            ShowImageMargin = false, ShowCheckMargin = true,
            Font = global::T.Body,
        };
        // Items are added in Codes order and nothing else is added, so menu.Items[i] stays paired
        // with Codes[i] for the click handler below. Captions come from Names and are not
        // translated.
        for (int i = 0; i < Codes.Length; i++)
        {
            // The code is copied into a variable declared inside the loop so each Click delegate
            // captures its own value. Capturing i would give every delegate the one shared loop
            // variable, which equals Codes.Length once the loop ends and would index past the
            // array.
            string code = Codes[i];
            // Padding comes from global::T.P(4) and the text colour from global::T.Text. Both are
            // fixed when the item is built, and the click handler does not refresh them.
            var it = new ToolStripMenuItem(Names[i])
                { ForeColor = global::T.Text, Padding = new Padding(global::T.P(4)) };
            // Choosing the language already active does nothing, because Set returns early for the
            // current code.
            it.Click += delegate { Set(code); };
            menu.Items.Add(it);
        }
        // The ticks and direction are refreshed on each open because the language can change
        // between clicks, through this menu or through another call to Set.
        b.Click += delegate
        {
            // Each item is cast back to ToolStripMenuItem by position. This holds because the loop
            // above added exactly one such item per code.
            for (int i = 0; i < Codes.Length; i++)
                ((ToolStripMenuItem)menu.Items[i]).Checked = Codes[i] == Lang;
            // The direction is read at click time, so a switch made after the button was built
            // takes effect the next time the menu opens.
            menu.RightToLeft = global::T.Rtl ? RightToLeft.Yes : RightToLeft.No;
            // The menu opens just below the button, at its left edge normally and at its right
            // edge (x equal to the button width) when the flag on T is set.
            menu.Show(b, new Point(global::T.Rtl ? b.Width : 0, b.Height));
        };
        // Button does not subscribe to Changed, so after a language switch the caption changes
        // only when Label is called again.
        Label(b);
        return b;
    }

    /// <summary>
    /// Shows the active language by its own name, with an accessible name built through F, for
    /// example "Language: English" in English and "Langue : Français" in French. Invalidate
    /// requests a repaint so the new caption appears. Lang has to be one of Codes, because an index
    /// of -1 would throw IndexOutOfRangeException.
    /// </summary>
    public static void Label(Btn b)
    {
        b.Text = Names[Array.IndexOf(Codes, Lang)];
        // The caption itself is never translated, but the accessible name wraps it in a translated
        // phrase.
        b.AccessibleName = F("Language: {0}", b.Text);
        b.Invalidate();
    }

    /// <summary>
    /// The width is computed from the button's current text and font, so it has to be taken after
    /// Label has set the caption. The result is global::T.W for that text plus global::T.P(46).
    /// </summary>
    public static int ButtonWidth(Btn b) { return global::T.W(b.Text, b.Font) + global::T.P(46); }

    /// <summary>
    /// Each key is the exact English text passed to T, F or Server, placeholders included. Each row
    /// holds two strings: French at index 0 and Arabic at index 1, and a shorter row would throw in
    /// T. Keys must be unique, because the initializer adds them one at a time and a repeated key
    /// throws while the type is initialized, leaving L unusable. Placeholder numbers in a
    /// translation must stay within the arguments its callers pass.
    /// </summary>
    static readonly Dictionary<string, string[]> Dict = new Dictionary<string, string[]> {
        { "Could not reach the network. Try again in a moment.",
          new[] { "Impossible de joindre le réseau. Réessayez dans un instant.",
                  "تعذّر الوصول إلى الشبكة. حاول مرة أخرى بعد قليل." } },
        { "Invalid request.", new[] { "Requête invalide.", "طلب غير صالح." } },
        { "Details were not recorded for this day.",
          new[] { "Les détails n'ont pas été enregistrés pour ce jour.",
                  "لم تُسجَّل التفاصيل لهذا اليوم." } },

        // Usage history window
        { "History", new[] { "Historique", "السجل" } },
        { "Usage history", new[] { "Historique d'utilisation", "سجل الاستخدام" } },
        { "{0} days", new[] { "{0} jours", "{0} يومًا" } },
        { "Close", new[] { "Fermer", "إغلاق" } },
        { "Loading...", new[] { "Chargement...", "جارٍ التحميل..." } },
        { "Couldn't load the history. Check your connection and try again.",
          new[] { "Impossible de charger l'historique. Vérifiez votre connexion et réessayez.",
                  "تعذّر تحميل السجل. تحقّق من اتصالك وحاول مرة أخرى." } },
        { "No usage in this period yet.",
          new[] { "Aucune utilisation sur cette période pour l'instant.",
                  "لا يوجد استخدام في هذه الفترة بعد." } },
        { "Spend per day for this passcode. Days run from 00:00 to 24:00 UTC.",
          new[] { "Dépenses par jour pour ce code d'accès. Les jours vont de 00:00 à 24:00 UTC.",
                  "الإنفاق اليومي لرمز المرور هذا. يبدأ اليوم من 00:00 إلى 24:00 بتوقيت UTC." } },
        { "TOTAL", new[] { "TOTAL", "الإجمالي" } },
        { "last {0} days", new[] { "{0} derniers jours", "آخر {0} يومًا" } },
        { "AVERAGE PER DAY", new[] { "MOYENNE PAR JOUR", "المتوسط اليومي" } },
        { "{0} of {1} days used", new[] { "{0} jours utilisés sur {1}", "{0} من {1} يومًا مستخدمة" } },
        { "BUSIEST DAY", new[] { "JOUR LE PLUS ACTIF", "أكثر يوم استخدامًا" } },
        { "REQUESTS", new[] { "REQUÊTES", "الطلبات" } },
        { "Hover a bar for details. Kept for {0} days.",
          new[] { "Survolez une barre pour les détails. Conservé {0} jours.",
                  "مرّر المؤشر على عمود لرؤية التفاصيل. يُحفظ لمدة {0} يومًا." } },
        { "Recorded from {0}. Kept for {1} days.",
          new[] { "Enregistré depuis le {0}. Conservé {1} jours.",
                  "مُسجّل منذ {0}. يُحفظ لمدة {1} يومًا." } },
        { "Daily allowance {0}", new[] { "Quota journalier {0}", "الحد اليومي {0}" } },
        { "{0} requests", new[] { "{0} requêtes", "{0} طلب" } },
        { "Tokens: {0} in, {1} out", new[] { "Jetons : {0} en entrée, {1} en sortie", "الرموز: {0} إدخال، {1} إخراج" } },
        { "Cache: {0} read, {1} written", new[] { "Cache : {0} lus, {1} écrits", "الكاش: {0} قراءة، {1} كتابة" } },
        { "Spend per day", new[] { "Dépenses par jour", "الإنفاق اليومي" } },
        { "Use the arrow keys to move between days.",
          new[] { "Utilisez les flèches pour passer d'un jour à l'autre.", "استخدم مفاتيح الأسهم للتنقل بين الأيام." } },

        // App
        { "Signed out.", new[] { "Déconnecté.", "تم تسجيل الخروج." } },
        { "Melvatec Code was updated to {0} (from {1}). Sign in again to continue.",
          new[] { "Melvatec Code a été mis à jour en {0} (depuis {1}). Reconnectez-vous pour continuer.",
                  "تم تحديث Melvatec Code إلى {0} (من {1}). سجّل الدخول مرة أخرى للمتابعة." } },
        { "Melvatec Code {0} is available. You have {1}.",
          new[] { "Melvatec Code {0} est disponible. Vous avez la {1}.",
                  "الإصدار {0} من Melvatec Code متاح. لديك الإصدار {1}." } },
        { "Update", new[] { "Mettre à jour", "تحديث" } },
        { "What's new", new[] { "Nouveautés", "ما الجديد" } },
        { "What's new in Melvatec Code {0}",
          new[] { "Nouveautés de Melvatec Code {0}", "ما الجديد في Melvatec Code {0}" } },
        { "Version {0}", new[] { "Version {0}", "الإصدار {0}" } },
        { "Melvatec Code was updated to {0}. Close it and start it again to use the new version.",
          new[] { "Melvatec Code a été mis à jour en {0}. Fermez-le et relancez-le pour utiliser la nouvelle version.",
                  "تم تحديث Melvatec Code إلى {0}. أغلقه وشغّله مرة أخرى لاستخدام الإصدار الجديد." } },
        { "The file is in use. Wait a moment and try again.",
          new[] { "Le fichier est en cours d’utilisation. Patientez un instant et réessayez.",
                  "الملف قيد الاستخدام. انتظر قليلًا ثم حاول مرة أخرى." } },
        { "Couldn't save the passcode on this PC. Copy it now and keep it safe.",
          new[] { "Impossible d’enregistrer le code d’accès sur ce PC. Copiez-le maintenant et gardez-le en lieu sûr.",
                  "تعذّر حفظ رمز المرور على هذا الكمبيوتر. انسخه الآن واحتفظ به في مكان آمن." } },
        { "Couldn't save the change on this PC. Try again.",
          new[] { "Impossible d’enregistrer la modification sur ce PC. Réessayez.",
                  "تعذّر حفظ التغيير على هذا الكمبيوتر. حاول مرة أخرى." } },
        { "Wait for the sign-in to finish, then click Update.",
          new[] { "Attendez la fin de la connexion, puis cliquez sur Mettre à jour.",
                  "انتظر انتهاء تسجيل الدخول، ثم اضغط على تحديث." } },
        { "Cancel", new[] { "Annuler", "إلغاء" } },
        { "Update Melvatec Code?", new[] { "Mettre à jour Melvatec Code ?", "تحديث Melvatec Code؟" } },
        { "Update Melvatec Code", new[] { "Mettre à jour Melvatec Code", "تحديث Melvatec Code" } },
        { "Melvatec Code can't update itself in this folder:",
          new[] { "Melvatec Code ne peut pas se mettre à jour dans ce dossier :",
                  "لا يستطيع Melvatec Code تحديث نفسه في هذا المجلد:" } },
        { "Your browser will download the new version. Close Melvatec Code, then use the new file instead of this one.",
          new[] { "Votre navigateur va télécharger la nouvelle version. Fermez Melvatec Code, puis utilisez le nouveau fichier à la place de celui-ci.",
                  "سيقوم متصفحك بتنزيل الإصدار الجديد. أغلق Melvatec Code، ثم استخدم الملف الجديد بدلًا من هذا الملف." } },
        { "Download", new[] { "Télécharger", "تنزيل" } },
        { "Downloading Melvatec Code {0}...",
          new[] { "Téléchargement de Melvatec Code {0}...", "جارٍ تنزيل Melvatec Code {0}..." } },
        { "Updating...", new[] { "Mise à jour...", "جارٍ التحديث..." } },
        { "Installing Melvatec Code {0}...",
          new[] { "Installation de Melvatec Code {0}...", "جارٍ تثبيت Melvatec Code {0}..." } },
        { "Update failed: {0} Nothing was changed.",
          new[] { "Échec de la mise à jour : {0} Rien n'a été modifié.",
                  "فشل التحديث: {0} لم يتم تغيير أي شيء." } },
        { "Try again", new[] { "Réessayer", "إعادة المحاولة" } },
        { "Last used {0}", new[] { "Dernière utilisation {0}", "آخر استخدام {0}" } },
        { "Not used yet", new[] { "Pas encore utilisé", "لم يُستخدم بعد" } },
        { "\"{0}\" cannot be read by this Windows account. Remove it and add it again.",
          new[] { "« {0} » ne peut pas être lu par ce compte Windows. Supprimez-le et ajoutez-le de nouveau.",
                  "لا يمكن لحساب Windows هذا قراءة «{0}». احذفه ثم أضفه من جديد." } },
        { "Enter your passcode.", new[] { "Saisissez votre code d'accès.", "أدخل رمز المرور." } },
        { "Connecting as \"{0}\"...", new[] { "Connexion en tant que « {0} »...", "جارٍ الاتصال باسم «{0}»..." } },
        { "Connecting...", new[] { "Connexion...", "جارٍ الاتصال..." } },
        { "\"{0}\" was not accepted.", new[] { "« {0} » n'a pas été accepté.", "لم يتم قبول «{0}»." } },
        { "Passcode not accepted", new[] { "Code d'accès refusé", "لم يتم قبول رمز المرور" } },
        { "\"{0}\" was not accepted. It may have expired, been revoked or changed.",
          new[] { "« {0} » n'a pas été accepté. Il a peut-être expiré, été révoqué ou modifié.",
                  "لم يتم قبول «{0}». ربما انتهت صلاحيته أو أُلغي أو تغيّر." } },
        { "Remove it from this PC?", new[] { "Le supprimer de ce PC ?", "هل تريد حذفه من هذا الكمبيوتر؟" } },
        { "Keep", new[] { "Garder", "الإبقاء عليه" } },
        { "Removed \"{0}\".", new[] { "« {0} » supprimé.", "تم حذف «{0}»." } },
        { "Passcode not accepted.", new[] { "Code d'accès refusé.", "لم يتم قبول رمز المرور." } },
        { "This passcode is paused by the admin. Try again once it is resumed.",
          new[] { "Ce code d'accès est suspendu par l'administrateur. Réessayez une fois qu'il sera réactivé.",
                  "رمز المرور هذا موقوف مؤقتًا من قِبل المسؤول. حاول مرة أخرى بعد استئنافه." } },
        { "Passcode revoked", new[] { "Code d'accès révoqué", "تم إلغاء رمز المرور" } },
        { "Passcode paused", new[] { "Code d'accès suspendu", "رمز المرور موقوف مؤقتًا" } },
        { "OK", new[] { "OK", "موافق" } },
        { "Too many attempts. Try again in 30 minutes.",
          new[] { "Trop de tentatives. Réessayez dans 30 minutes.", "محاولات كثيرة جدًا. حاول مرة أخرى بعد 30 دقيقة." } },
        { "Melvatec is temporarily unavailable. Please try again shortly.",
          new[] { "Melvatec est momentanément indisponible. Réessayez dans un instant.",
                  "Melvatec غير متاح مؤقتًا. يرجى المحاولة مرة أخرى بعد قليل." } },
        { "Melvatec returned an unexpected response. Please try again shortly.",
          new[] { "Melvatec a renvoyé une réponse inattendue. Réessayez dans un instant.",
                  "أرسل Melvatec ردًا غير متوقع. يرجى المحاولة مرة أخرى بعد قليل." } },
        { "Could not reach the Melvatec server. Check your internet connection.",
          new[] { "Impossible de joindre le serveur Melvatec. Vérifiez votre connexion internet.",
                  "تعذّر الوصول إلى خادم Melvatec. تحقّق من اتصالك بالإنترنت." } },
        { "Rename passcode", new[] { "Renommer le code d'accès", "إعادة تسمية رمز المرور" } },
        { "Name for this saved passcode:", new[] { "Nom de ce code d'accès enregistré :", "اسم رمز المرور المحفوظ هذا:" } },
        { "Save", new[] { "Enregistrer", "حفظ" } },
        { "Remove saved passcode", new[] { "Supprimer le code d'accès enregistré", "حذف رمز المرور المحفوظ" } },
        { "Remove \"{0}\" from this PC?",
          new[] { "Supprimer « {0} » de ce PC ?", "هل تريد حذف «{0}» من هذا الكمبيوتر؟" } },
        { "The passcode keeps working; you will just need to type it again.",
          new[] { "Le code d'accès reste valable ; il faudra simplement le saisir de nouveau.",
                  "سيظل رمز المرور صالحًا؛ ستحتاج فقط إلى كتابته مرة أخرى." } },
        { "Remove", new[] { "Supprimer", "حذف" } },
        { "Locate Claude Code...", new[] { "Trouver Claude Code...", "تحديد مكان Claude Code..." } },
        { "Open Claude Code", new[] { "Ouvrir Claude Code", "فتح Claude Code" } },
        { "Claude Code was not found on this PC.",
          new[] { "Claude Code est introuvable sur ce PC.", "لم يتم العثور على Claude Code على هذا الكمبيوتر." } },
        { "Claude Code is running in {0} window.",
          new[] { "Claude Code est ouvert dans {0} fenêtre.", "Claude Code يعمل في نافذة واحدة." } },
        { "Claude Code is running in {0} windows.",
          new[] { "Claude Code est ouvert dans {0} fenêtres.", "Claude Code يعمل في {0} نوافذ." } },
        { "That folder no longer exists. Removed it from Recent.",
          new[] { "Ce dossier n'existe plus. Il a été retiré des récents.", "هذا المجلد لم يعد موجودًا. تمت إزالته من الأخيرة." } },
        { "Choose the folder to open Claude Code in",
          new[] { "Choisissez le dossier où ouvrir Claude Code", "اختر المجلد الذي سيُفتح فيه Claude Code" } },
        { "Find Claude Code (claude.exe)",
          new[] { "Trouver Claude Code (claude.exe)", "البحث عن Claude Code \u200F(claude.exe)" } },
        { "Programs", new[] { "Programmes", "البرامج" } },
        { "That is not Claude Code. Choose claude.exe.",
          new[] { "Ce n'est pas Claude Code. Choisissez claude.exe.", "هذا ليس Claude Code. اختر claude.exe." } },
        { "Found Claude Code. Saved for next time.",
          new[] { "Claude Code trouvé. Enregistré pour la prochaine fois.", "تم العثور على Claude Code. تم حفظه للمرة القادمة." } },
        { "This passcode was revoked for usage-policy violations.",
          new[] { "Ce code d'accès a été révoqué pour non-respect des règles d'utilisation.",
                  "تم إلغاء رمز المرور هذا بسبب مخالفة سياسة الاستخدام." } },
        { "That folder does not exist.", new[] { "Ce dossier n'existe pas.", "هذا المجلد غير موجود." } },
        { "Network folders need claude.exe. Map the share to a drive letter first.",
          new[] { "Les dossiers réseau nécessitent claude.exe. Associez d'abord le partage à une lettre de lecteur.",
                  "تتطلّب مجلدات الشبكة claude.exe. اربط المشاركة بحرف محرك أقراص أولًا." } },
        { "Could not start Claude Code:", new[] { "Impossible de lancer Claude Code :", "تعذّر تشغيل Claude Code:" } },
        { "Claude Code closed right away (exit code {0}).",
          new[] { "Claude Code s'est fermé aussitôt (code de sortie {0}).", "أُغلق Claude Code فورًا (رمز الخروج {0})." } },
        { "Your session ended. Connect again to continue.",
          new[] { "Votre session est terminée. Reconnectez-vous pour continuer.", "انتهت جلستك. اتصل مرة أخرى للمتابعة." } },
        { "Reconnecting...", new[] { "Reconnexion...", "جارٍ إعادة الاتصال..." } },
        { "Passcode paused for 1 hour", new[] { "Code d'accès suspendu pendant 1 heure", "تم إيقاف رمز المرور لمدة ساعة" } },
        { "Another request was refused by the model's safety rules within 24 hours, so this passcode is paused.",
          new[] { "Une autre requête a été refusée par les règles de sécurité du modèle en moins de 24 heures : ce code d'accès est donc suspendu.",
                  "رُفض طلب آخر بموجب قواعد الأمان الخاصة بالنموذج خلال 24 ساعة، لذلك تم إيقاف رمز المرور هذا مؤقتًا." } },
        { "It resumes on its own.", new[] { "Il reprend tout seul.", "سيُستأنف تلقائيًا." } },
        { "One more refusal within 24 hours revokes this passcode permanently, with no refund.",
          new[] { "Un refus de plus en moins de 24 heures révoque définitivement ce code d'accès, sans remboursement.",
                  "رفض واحد آخر خلال 24 ساعة يلغي رمز المرور هذا نهائيًا، دون استرداد المبلغ." } },
        { "Usage-policy warning", new[] { "Avertissement : règles d'utilisation", "تحذير بشأن سياسة الاستخدام" } },
        { "A request was refused by the model's safety rules.",
          new[] { "Une requête a été refusée par les règles de sécurité du modèle.", "رُفض طلب بموجب قواعد الأمان الخاصة بالنموذج." } },
        { "A 2nd refusal within 24 hours pauses this passcode for 1 hour; a 3rd revokes it with no refund.",
          new[] { "Un 2e refus en moins de 24 heures suspend ce code d'accès pendant 1 heure ; un 3e le révoque, sans remboursement.",
                  "الرفض الثاني خلال 24 ساعة يوقف رمز المرور هذا لمدة ساعة؛ والثالث يلغيه دون استرداد المبلغ." } },
        { "Please wait for the connection attempt to finish.",
          new[] { "Veuillez attendre la fin de la tentative de connexion.", "يرجى الانتظار حتى تنتهي محاولة الاتصال." } },
        { "Quit Melvatec Code?", new[] { "Quitter Melvatec Code ?", "الخروج من Melvatec Code؟" } },
        { "Quit", new[] { "Quitter", "خروج" } },
        { "Claude Code is open in {0} window. It keeps working, but its usage is not shown here until you sign in again after the update.",
          new[] { "Claude Code est ouvert dans {0} fenêtre. Il continue de fonctionner, mais sa consommation ne s'affiche plus ici tant que vous ne vous reconnectez pas après la mise à jour.",
                  "Claude Code مفتوح في نافذة واحدة. سيستمر في العمل، لكن استهلاكه لن يظهر هنا حتى تسجّل الدخول مرة أخرى بعد التحديث." } },
        { "Claude Code is open in {0} windows. It keeps working, but its usage is not shown here until you sign in again after the update.",
          new[] { "Claude Code est ouvert dans {0} fenêtres. Il continue de fonctionner, mais sa consommation ne s'affiche plus ici tant que vous ne vous reconnectez pas après la mise à jour.",
                  "Claude Code مفتوح في {0} نوافذ. سيستمر في العمل، لكن استهلاكه لن يظهر هنا حتى تسجّل الدخول مرة أخرى بعد التحديث." } },
        { "Claude Code is still open in {0} window. It keeps working after you quit, but its usage will not be shown here.",
          new[] { "Claude Code est encore ouvert dans {0} fenêtre. Il continue de fonctionner après votre départ, mais sa consommation ne sera plus affichée ici.",
                  "لا يزال Claude Code مفتوحًا في نافذة واحدة. سيستمر في العمل بعد الخروج، لكن استهلاكه لن يظهر هنا." } },
        { "Claude Code is still open in {0} windows. It keeps working after you quit, but its usage will not be shown here.",
          new[] { "Claude Code est encore ouvert dans {0} fenêtres. Il continue de fonctionner après votre départ, mais sa consommation ne sera plus affichée ici.",
                  "لا يزال Claude Code مفتوحًا في {0} نوافذ. سيستمر في العمل بعد الخروج، لكن استهلاكه لن يظهر هنا." } },
        { "Something went wrong:", new[] { "Une erreur s'est produite :", "حدث خطأ ما:" } },
        { "today {0}", new[] { "aujourd'hui {0}", "اليوم {0}" } },
        { "yesterday {0}", new[] { "hier {0}", "أمس {0}" } },
        { "Use this folder", new[] { "Utiliser ce dossier", "استخدام هذا المجلد" } },
        { "Requests refused by the model's safety rules count as strikes: 2 in 24 h = 1-hour pause, 3 = passcode revoked, no refund.",
          new[] { "Les requêtes refusées par les règles de sécurité du modèle comptent comme des avertissements : 2 en 24 h = 1 heure de suspension, 3 = code révoqué, sans remboursement.",
                  "الطلبات التي ترفضها قواعد الأمان الخاصة بالنموذج تُحتسب مخالفات: 2 خلال 24 ساعة = إيقاف لمدة ساعة، 3 = إلغاء رمز المرور دون استرداد المبلغ." } },
        { "This passcode was revoked for repeated usage-policy violations. As stated in the terms, no refund is issued.",
          new[] { "Ce code d'accès a été révoqué pour des infractions répétées aux règles d'utilisation. Comme indiqué dans les conditions, aucun remboursement n'est accordé.",
                  "تم إلغاء رمز المرور هذا بسبب مخالفات متكررة لسياسة الاستخدام. وكما هو مذكور في الشروط، لا يتم استرداد المبلغ." } },
        { "Paused until {0} ({1} left)",
          new[] { "Suspendu jusqu'à {0} (encore {1})", "موقوف حتى {0} (متبقٍ {1})" } },
        { "Policy strikes: {0} of {1}", new[] { "Avertissements : {0} sur {1}", "المخالفات: {0} من {1}" } },
        { "(resets in {0})", new[] { "(remise à zéro dans {0})", "(تُصفَّر بعد {0})" } },
        { "Passcode revoked (usage-policy violations)",
          new[] { "Code d'accès révoqué (infractions aux règles d'utilisation)", "تم إلغاء رمز المرور (مخالفات سياسة الاستخدام)" } },
        { "One more refusal in 24 h = revoked, no refund.",
          new[] { "Un refus de plus en 24 h = révocation, sans remboursement.", "رفض واحد آخر خلال 24 ساعة = إلغاء دون استرداد المبلغ." } },
        { "A 2nd refusal in 24 h = 1-hour pause.",
          new[] { "Un 2e refus en 24 h = 1 heure de suspension.", "رفض ثانٍ خلال 24 ساعة = إيقاف لمدة ساعة." } },
        { "Today: {0} of {1} used. {2} left.",
          new[] { "Aujourd'hui : {0} utilisés sur {1}. Il reste {2}.", "اليوم: تم استخدام {0} من {1}. المتبقي {2}." } },
        { "Today's allowance is used up.", new[] { "Le quota du jour est épuisé.", "تم استهلاك رصيد اليوم بالكامل." } },
        { "At least 80 percent of today's allowance used.",
          new[] { "Au moins 80 % du quota du jour utilisé.", "تم استخدام 80 بالمئة على الأقل من رصيد اليوم." } },
        { "Renews at {0} your time, midnight UTC, in {1}.",
          new[] { "Renouvelé à {0} heure locale, minuit UTC, dans {1}.",
                  "يتجدّد عند {0} بتوقيتك، منتصف الليل UTC، بعد {1}." } },
        { "Not available.", new[] { "Non disponible.", "غير متاح." } },
        { "{0} used. {1} input tokens. {2} output tokens. {3} cache read tokens. {4} cache write tokens. {5} requests.",
          new[] { "{0} utilisés. {1} jetons en entrée. {2} jetons en sortie. {3} jetons lus en cache. {4} jetons écrits en cache. {5} requêtes.",
                  "تم استخدام {0}. {1} رموز إدخال. {2} رموز إخراج. {3} رموز قراءة من الذاكرة المؤقتة. {4} رموز كتابة في الذاكرة المؤقتة. {5} طلبات." } },
        { "Input", new[] { "Entrée", "الإدخال" } },
        { "Output", new[] { "Sortie", "الإخراج" } },
        { "{0}: {1} used, no limit.", new[] { "{0} : {1} utilisés, sans limite.", "{0}: تم استخدام {1}، بلا حد." } },
        { "{0}: {1} of {2} used. {3} left.", new[] { "{0} : {1} utilisés sur {2}. Il reste {3}.", "{0}: تم استخدام {1} من {2}. المتبقي {3}." } },
        { "Allowance used up. Buy a new passcode at melvatec.space.",
          new[] { "Quota épuisé. Achetez un nouveau code d'accès sur melvatec.space.",
                  "تم استهلاك الرصيد. اشترِ رمز مرور جديدًا من melvatec.space." } },
        { "At least 80 percent used.", new[] { "Au moins 80 % utilisés.", "تم استخدام 80 بالمئة على الأقل." } },
        { "Live usage", new[] { "Consommation en direct", "الاستهلاك المباشر" } },
        { "Connecting.", new[] { "Connexion.", "جارٍ الاتصال." } },
        { "Paused by the admin.", new[] { "Suspendu par l'administrateur.", "موقوف من قِبل المسؤول." } },
        { "Claude is replying.", new[] { "Claude répond.", "Claude يردّ." } },
        { "This session.", new[] { "Cette session.", "هذه الجلسة." } },
        { "Started {0}.", new[] { "Commencée à {0}.", "بدأت الساعة {0}." } },
        { "All sessions.", new[] { "Toutes les sessions.", "كل الجلسات." } },
        { "Session ends after 24 hours unused.", new[] { "La session se termine après 24 heures d'inactivité.",
                  "تنتهي الجلسة بعد 24 ساعة دون استخدام." } },
        { "Passcode expires {0}.", new[] { "Le code d'accès expire le {0}.", "تنتهي صلاحية رمز المرور في {0}." } },
        { "Passcode never expires.", new[] { "Le code d'accès n'expire jamais.", "رمز المرور لا تنتهي صلاحيته." } },
        { "Opus 5.5. 4 dollars per million input tokens; 20 dollars per million output tokens.",
          new[] { "Opus 5.5. 4 dollars par million de jetons en entrée ; 20 dollars par million de jetons en sortie.",
                  "Opus 5.5. أربعة دولارات لكل مليون رمز إدخال؛ عشرون دولارًا لكل مليون رمز إخراج." } },
        { "Input, cache and output all come out of the daily allowance.",
          new[] { "L'entrée, le cache et la sortie sont tous décomptés du quota quotidien.",
                  "الإدخال والذاكرة المؤقتة والإخراج كلها تُخصم من الرصيد اليومي." } },
        { "Cache billed as input.", new[] { "Cache facturé comme l'entrée.", "تُحتسب الذاكرة المؤقتة كإدخال." } },
        { "{0} used", new[] { "{0} utilisés", "تم استخدام {0}" } },
        { "No limit on this passcode",
          new[] { "Aucune limite sur ce code d'accès", "لا يوجد حد لرمز المرور هذا" } },
        { "{0} of {1}", new[] { "{0} sur {1}", "{0} من {1}" } },
        { "{0} left for input, cache and output",
          new[] { "Il reste {0} pour l'entrée, le cache et la sortie", "المتبقي {0} للإدخال والذاكرة المؤقتة والإخراج" } },
        { "{0} left", new[] { "Il reste {0}", "المتبقي {0}" } },
        { "~{0} tokens", new[] { "~{0} jetons", "~{0} رمز" } },
        { "Tokens", new[] { "Jetons E/S", "إدخال / إخراج" } },
        { "{0} in / {1} out", new[] { "{0} / {1}", "{0} / {1}" } },
        { "Cache", new[] { "Cache", "الكاش" } },
        { "Requests", new[] { "Requêtes", "الطلبات" } },
        { "Claude is replying...", new[] { "Claude répond...", "Claude يردّ..." } },
        { "Live", new[] { "En direct", "مباشر" } },
        { "Waiting for the Melvatec server...", new[] { "En attente du serveur Melvatec...", "في انتظار خادم Melvatec..." } },
        { "Today", new[] { "Aujourd'hui", "اليوم" } },
        { "Renews", new[] { "Renouvellement", "التجديد" } },
        { "in {0}", new[] { "dans {0}", "بعد {0}" } },
        { "Every day at 00:00 UTC ({0} your time).",
          new[] { "Chaque jour à 00:00 UTC ({0} heure locale).", "كل يوم عند 00:00 UTC ({0} بتوقيتك)." } },
        { "Drops to {0} a day on {1} (UTC).",
          new[] { "Passe à {0} par jour le {1} (UTC).", "ينخفض إلى {0} يوميًا في {1} (UTC)." } },
        { "Every day at 00:00 UTC ({0} your time). Unused allowance does not carry over.",
          new[] { "Chaque jour à 00:00 UTC ({0} heure locale). Le quota non utilisé n'est pas reporté.",
                  "كل يوم عند 00:00 UTC ({0} بتوقيتك). الرصيد غير المستخدم لا يُرحَّل." } },
        { "Passcode revoked for repeated usage-policy violations. No refund is issued.",
          new[] { "Code d'accès révoqué pour des infractions répétées aux règles d'utilisation. Aucun remboursement n'est accordé.",
                  "تم إلغاء رمز المرور بسبب مخالفات متكررة لسياسة الاستخدام. لا يتم استرداد المبلغ." } },
        { "Paused by the admin. Requests wait until it is resumed.",
          new[] { "Suspendu par l'administrateur. Les requêtes attendent sa réactivation.",
                  "موقوف من قِبل المسؤول. تنتظر الطلبات حتى يُستأنف." } },
        { "Today's allowance is used up. It renews at {0} (00:00 UTC).",
          new[] { "Le quota du jour est épuisé. Il se renouvelle à {0} (00:00 UTC).",
                  "تم استهلاك رصيد اليوم. يتجدّد عند {0} (00:00 UTC)." } },
        { "Input allowance used up. Buy a new passcode at melvatec.space.",
          new[] { "Quota d'entrée épuisé. Achetez un nouveau code d'accès sur melvatec.space.",
                  "تم استهلاك رصيد الإدخال. اشترِ رمز مرور جديدًا من melvatec.space." } },
        { "Output allowance used up. Buy a new passcode at melvatec.space.",
          new[] { "Quota de sortie épuisé. Achetez un nouveau code d'accès sur melvatec.space.",
                  "تم استهلاك رصيد الإخراج. اشترِ رمز مرور جديدًا من melvatec.space." } },
        { "Over 80% of today's allowance is used.", new[] { "Plus de 80 % du quota du jour est utilisé.", "تم استخدام أكثر من 80% من رصيد اليوم." } },
        { "Over 80% of the input budget is used.", new[] { "Plus de 80 % du budget d'entrée est utilisé.", "تم استخدام أكثر من 80% من ميزانية الإدخال." } },
        { "Over 80% of the output budget is used.", new[] { "Plus de 80 % du budget de sortie est utilisé.", "تم استخدام أكثر من 80% من ميزانية الإخراج." } },
        { "THIS SESSION", new[] { "EN COURS", "هذه الجلسة" } },
        { "since {0}", new[] { "depuis {0}", "منذ {0}" } },
        { "ALL SESSIONS", new[] { "TOUTES LES SESSIONS", "كل الجلسات" } },
        { "SESSION", new[] { "SESSION", "الجلسة" } },
        { "Ends after 24 h unused", new[] { "Fin : 24 h sans usage", "تنتهي بعد 24 ساعة خمول" } },
        { "PASSCODE", new[] { "CODE D'ACCÈS", "رمز المرور" } },
        { "Expires {0}", new[] { "Expire le {0}", "تنتهي في {0}" } },
        { "Never expires", new[] { "N'expire jamais", "لا تنتهي صلاحيته" } },
        { "Opus 5.5  -  $4 / 1M input, $20 / 1M output, all from the daily allowance",
          new[] { "Opus 5.5  -  4 $ / 1M entrée, 20 $ / 1M sortie, tout sur le quota", "النموذج Opus 5.5: إدخال 4$ وإخراج 20$ لكل مليون رمز، من الرصيد اليومي" } },
        { "Opus 5.5  -  $4 / 1M input, $20 / 1M output, cache billed as input",
          new[] { "Opus 5.5  -  4 $ / 1M entrée, 20 $ / 1M sortie, cache = entrée", "النموذج Opus 5.5: إدخال 4$ وإخراج 20$ لكل مليون رمز، الكاش كإدخال" } },
        { "Passcode", new[] { "Code d'accès", "رمز المرور" } },
        { "Remember on this PC", new[] { "Mémoriser sur ce PC", "التذكّر على هذا الكمبيوتر" } },
        { "Connect", new[] { "Se connecter", "اتصال" } },
        { "Saved passcodes", new[] { "Codes d'accès enregistrés", "رموز المرور المحفوظة" } },
        { "Claude Code on your Melvatec passcode", new[] { "Claude Code avec votre code d'accès Melvatec", "Claude Code برمز مرور Melvatec الخاص بك" } },
        { "SAVED PASSCODES", new[] { "CODES ENREGISTRÉS", "رموز المرور المحفوظة" } },
        { "Right-click to rename", new[] { "Clic droit pour renommer", "انقر بزر الفأرة الأيمن لإعادة التسمية" } },
        { "or enter a passcode", new[] { "ou saisissez un code d'accès", "أو أدخل رمز مرور" } },
        { "Sign out", new[] { "Se déconnecter", "تسجيل الخروج" } },
        { "Keep on top", new[] { "Toujours visible", "إبقاء في المقدمة" } },
        { "Choose a folder, or paste its path", new[] { "Choisissez un dossier ou collez son chemin", "اختر مجلدًا أو الصق مساره" } },
        { "Browse", new[] { "Parcourir", "استعراض" } },
        { "How to install Claude Code", new[] { "Comment installer Claude Code", "كيفية تثبيت Claude Code" } },
        { "Recent folders", new[] { "Dossiers récents", "المجلدات الأخيرة" } },
        { "Connected as \"{0}\"", new[] { "Connecté en tant que « {0} »", "متصل باسم «{0}»" } },
        { "Connected", new[] { "Connecté", "متصل" } },
        { "It opens in its own window, working in this folder.",
          new[] { "Il s'ouvre dans sa propre fenêtre, dans ce dossier.", "يُفتح في نافذته الخاصة ويعمل في هذا المجلد." } },
        { "FOLDER", new[] { "DOSSIER", "المجلد" } },
        { "RECENT", new[] { "RÉCENTS", "الأخيرة" } },
        { "Folders you open will show up here.", new[] { "Les dossiers que vous ouvrez apparaîtront ici.", "ستظهر هنا المجلدات التي تفتحها." } },
        { "Policy strikes: -", new[] { "Avertissements : -", "المخالفات: -" } },
        { "Hide this notice", new[] { "Masquer cet avis", "إخفاء هذا الإشعار" } },
        { "The download didn't finish. Check your connection.",
          new[] { "Le téléchargement n'a pas abouti. Vérifiez votre connexion.", "لم يكتمل التنزيل. تحقّق من اتصالك." } },
        { "Melvatec Code can't replace its file in this folder.",
          new[] { "Melvatec Code ne peut pas remplacer son fichier dans ce dossier.", "لا يستطيع Melvatec Code استبدال ملفه في هذا المجلد." } },
        { "Something went wrong.", new[] { "Une erreur s'est produite.", "حدث خطأ ما." } },
        { "The download is larger than announced.",
          new[] { "Le téléchargement est plus volumineux qu'annoncé.", "حجم التنزيل أكبر من المُعلن." } },
        { "The download is incomplete.", new[] { "Le téléchargement est incomplet.", "التنزيل غير مكتمل." } },
        { "The download failed its security check (SHA-256).",
          new[] { "Le téléchargement a échoué au contrôle de sécurité (SHA-256).", "فشل التنزيل في فحص الأمان (SHA-256)." } },
        { "The download is not the announced version.",
          new[] { "Le téléchargement n'est pas la version annoncée.", "التنزيل ليس الإصدار المُعلن." } },
        { "Rename...", new[] { "Renommer...", "إعادة التسمية..." } },
        { "Remove from this PC", new[] { "Supprimer de ce PC", "حذف من هذا الكمبيوتر" } },
        { "{0} h {1} min", new[] { "{0} h {1} min", "{0} س {1} د" } },
        { "{0} min", new[] { "{0} min", "{0} د" } },
        { "Too many attempts. Try again later.", new[] { "Trop de tentatives. Réessayez plus tard.", "محاولات كثيرة جدًا. حاول مرة أخرى لاحقًا." } },
        { "The service is unavailable right now. Try again in a minute.",
          new[] { "Le service est indisponible pour le moment. Réessayez dans une minute.",
                  "الخدمة غير متاحة حاليًا. حاول مرة أخرى بعد دقيقة." } },
        { "The service is unavailable right now.", new[] { "Le service est indisponible pour le moment.", "الخدمة غير متاحة حاليًا." } },
        { "This passcode has expired. Get a new passcode at melvatec.space.",
          new[] { "Ce code d'accès a expiré. Obtenez un nouveau code d'accès sur melvatec.space.",
                  "انتهت صلاحية رمز المرور هذا. احصل على رمز مرور جديد من melvatec.space." } },
        { "Passcode not accepted. Check the code; it may have expired or been revoked.",
          new[] { "Code d'accès refusé. Vérifiez le code ; il a peut-être expiré ou été révoqué.",
                  "لم يتم قبول رمز المرور. تحقّق من الرمز؛ ربما انتهت صلاحيته أو أُلغي." } },
        { "This passcode is paused by the admin.", new[] { "Ce code d'accès est suspendu par l'administrateur.", "رمز المرور هذا موقوف من قِبل المسؤول." } },
        { "This passcode is paused by the admin. Wait until it is resumed.",
          new[] { "Ce code d'accès est suspendu par l'administrateur. Attendez sa réactivation.",
                  "رمز المرور هذا موقوف من قِبل المسؤول. انتظر حتى يُستأنف." } },
        { "This passcode needs the latest Melvatec Code. Download it from melvatec.space.",
          new[] { "Ce code d'accès nécessite la dernière version de Melvatec Code. Téléchargez-la sur melvatec.space.",
                  "يتطلّب رمز المرور هذا أحدث إصدار من Melvatec Code. نزّله من melvatec.space." } },
        { "This version of Melvatec Code is out of date. Download the latest one from melvatec.space.",
          new[] { "Cette version de Melvatec Code est obsolète. Téléchargez la dernière sur melvatec.space.",
                  "هذا الإصدار من Melvatec Code قديم. نزّل أحدث إصدار من melvatec.space." } },
        { "This passcode is already in use on another device. Each passcode works on one device only.",
          new[] { "Ce code d'accès est déjà utilisé sur un autre appareil. Chaque code d'accès ne fonctionne que sur un seul appareil.",
                  "رمز المرور هذا مستخدم بالفعل على جهاز آخر. كل رمز مرور يعمل على جهاز واحد فقط." } },
        { "Melvatec Code is busy right now. Try again in a few minutes.",
          new[] { "Melvatec Code est très sollicité en ce moment. Réessayez dans quelques minutes.", "Melvatec Code مشغول حاليًا. حاول مرة أخرى بعد بضع دقائق." } },
        { "Something went wrong. Please try again.", new[] { "Une erreur s'est produite. Veuillez réessayer.", "حدث خطأ ما. يرجى المحاولة مرة أخرى." } },
        { "This passcode is paused for 1 hour after repeated usage-policy refusals. It resumes at {0} UTC (in {1}).",
          new[] { "Ce code d'accès est suspendu pendant 1 heure après des refus répétés liés aux règles d'utilisation. Il reprend à {0} UTC (dans {1}).",
                  "رمز المرور هذا موقوف لمدة ساعة بعد رفض متكرر بسبب سياسة الاستخدام. سيُستأنف عند {0} UTC (بعد {1})." } },

        // Checkout + renewal
        { "Buy a passcode", new[] { "Acheter un code d'accès", "شراء رمز مرور" } },
        { "Renew", new[] { "Renouveler", "تجديد" } },
        { "Renew passcode", new[] { "Renouveler le code d'accès", "تجديد رمز المرور" } },
        { "Pay with USDT", new[] { "Payer en USDT", "الدفع بعملة USDT" } },
        { "Name for the passcode", new[] { "Nom du code d'accès", "اسم رمز المرور" } },
        { "Buy a new passcode instead", new[] { "Acheter plutôt un nouveau code", "شراء رمز مرور جديد بدلًا من ذلك" } },
        { "Copy", new[] { "Copier", "نسخ" } },
        { "Copy amount", new[] { "Copier le montant", "نسخ المبلغ" } },
        { "Plans", new[] { "Formules", "الباقات" } },
        { "Address", new[] { "Adresse", "العنوان" } },
        { "Continue", new[] { "Continuer", "متابعة" } },
        { "Cancel order", new[] { "Annuler la commande", "إلغاء الطلب" } },
        { "Use it", new[] { "L'utiliser", "استخدامه" } },
        { "This plan is sold out.", new[] { "Cette formule est épuisée.", "نفدت هذه الباقة." } },
        { "Copied.", new[] { "Copié.", "تم النسخ." } },
        { "Couldn't copy. Select the text and copy it instead.",
          new[] { "Copie impossible. Sélectionnez le texte et copiez-le.", "تعذّر النسخ. حدّد النص وانسخه يدويًا." } },
        { "Could not reach melvatec.space. Check your internet connection.",
          new[] { "Impossible de joindre melvatec.space. Vérifiez votre connexion Internet.",
                  "تعذّر الوصول إلى melvatec.space. تحقّق من اتصالك بالإنترنت." } },
        { "Loading your order...", new[] { "Chargement de votre commande...", "جارٍ تحميل طلبك..." } },
        { "Loading plans...", new[] { "Chargement des formules...", "جارٍ تحميل الباقات..." } },
        { "Checkout is not available right now. Try again in a minute.",
          new[] { "Le paiement n'est pas disponible pour le moment. Réessayez dans une minute.",
                  "الدفع غير متاح حاليًا. حاول مرة أخرى بعد دقيقة." } },
        { "This passcode can't be renewed in the app. Buy a new passcode instead.",
          new[] { "Ce code d'accès ne peut pas être renouvelé dans l'application. Achetez plutôt un nouveau code.",
                  "لا يمكن تجديد رمز المرور هذا من التطبيق. اشترِ رمز مرور جديدًا بدلًا من ذلك." } },
        { "No plans are available right now.", new[] { "Aucune formule n'est disponible pour le moment.", "لا توجد باقات متاحة حاليًا." } },
        { "All plans are sold out right now.", new[] { "Toutes les formules sont épuisées pour le moment.", "نفدت جميع الباقات حاليًا." } },
        { "Best value", new[] { "Meilleur rapport", "أفضل قيمة" } },
        { "Sold out", new[] { "Épuisé", "نفدت" } },
        { "Adds {0} a day for {1} days", new[] { "Ajoute {0} par jour pendant {1} jours", "يضيف {0} يوميًا لمدة {1} يومًا" } },
        { "{0} a day for {1} days", new[] { "{0} par jour pendant {1} jours", "{0} يوميًا لمدة {1} يومًا" } },
        { "Adds {0} input and {1} output budget", new[] { "Ajoute {0} de budget d'entrée et {1} de budget de sortie", "يضيف {0} لميزانية الإدخال و{1} لميزانية الإخراج" } },
        { "{0} input and {1} output budget, never expires", new[] { "{0} de budget d'entrée et {1} de sortie, sans expiration", "{0} لميزانية الإدخال و{1} لميزانية الإخراج، بلا انتهاء صلاحية" } },
        { "Cancel this order?", new[] { "Annuler cette commande ?", "إلغاء هذا الطلب؟" } },
        { "Don't cancel if you already sent the payment: it would not be matched to this order.",
          new[] { "N'annulez pas si vous avez déjà envoyé le paiement : il ne serait pas associé à cette commande.",
                  "لا تُلغِ الطلب إذا كنت قد أرسلت الدفعة بالفعل: لن تُطابَق مع هذا الطلب." } },
        { "Keep order", new[] { "Garder la commande", "الإبقاء على الطلب" } },
        { "Choose a plan.", new[] { "Choisissez une formule.", "اختر باقة." } },
        { "Enter a name for the passcode, so you can tell it apart.",
          new[] { "Saisissez un nom pour le code d'accès, afin de le reconnaître.",
                  "أدخل اسمًا لرمز المرور لتمييزه." } },
        { "Use 1 to 40 letters, numbers, spaces, dots, dashes or underscores.",
          new[] { "Utilisez de 1 à 40 lettres, chiffres, espaces, points, tirets ou tirets bas.",
                  "استخدم من 1 إلى 40 حرفًا أو رقمًا أو مسافة أو نقطة أو شرطة أو شرطة سفلية." } },
        { "Creating your order...", new[] { "Création de votre commande...", "جارٍ إنشاء طلبك..." } },
        { "Your last order is no longer available.", new[] { "Votre dernière commande n'est plus disponible.", "طلبك الأخير لم يعد متاحًا." } },
        { "Order cancelled.", new[] { "Commande annulée.", "تم إلغاء الطلب." } },
        { "The order closed with {0} USDT received, short of the full amount. Contact support at melvatec.space with the order address: {1}",
          new[] { "La commande s'est fermée avec {0} USDT reçus, en dessous du montant total. Contactez le support sur melvatec.space avec l'adresse de la commande : {1}",
                  "أُغلق الطلب بعد استلام {0} USDT، وهو أقل من المبلغ الكامل. تواصل مع الدعم عبر melvatec.space مع ذكر عنوان الطلب: {1}" } },
        { "The order expired before a payment arrived.",
          new[] { "La commande a expiré avant l'arrivée d'un paiement.", "انتهت صلاحية الطلب قبل وصول أي دفعة." } },
        { "Renew \"{0}\"", new[] { "Renouveler « {0} »", "تجديد «{0}»" } },
        { "Adds the plan's daily allowance for 30 days from payment, on top of what you have. Pay in USDT (BEP20).",
          new[] { "Ajoute l'allocation quotidienne de la formule pendant 30 jours à partir du paiement, en plus de la vôtre. Payez en USDT (BEP20).",
                  "يضيف الحد اليومي للباقة لمدة 30 يومًا من الدفع، فوق ما لديك. ادفع بعملة USDT على شبكة BEP20." } },
        { "Adds budget to this passcode once the payment arrives. Pay in USDT on BNB Smart Chain (BEP20).",
          new[] { "Ajoute du budget à ce code d'accès dès l'arrivée du paiement. Payez en USDT sur BNB Smart Chain (BEP20).",
                  "يضيف ميزانية إلى رمز المرور هذا فور وصول الدفعة. ادفع بعملة USDT على شبكة BNB Smart Chain (BEP20)." } },
        { "Pay in USDT on BNB Smart Chain (BEP20). The passcode works on one device and is saved on this PC.",
          new[] { "Payez en USDT sur BNB Smart Chain (BEP20). Le code d'accès fonctionne sur un seul appareil et est enregistré sur ce PC.",
                  "ادفع بعملة USDT على شبكة BNB Smart Chain (BEP20). يعمل رمز المرور على جهاز واحد ويُحفظ على هذا الكمبيوتر." } },
        { "CHOOSE A PLAN", new[] { "CHOISISSEZ UNE FORMULE", "اختر باقة" } },
        { "NAME", new[] { "NOM", "الاسم" } },
        { "Pay {0} USDT", new[] { "Payer {0} USDT", "ادفع {0} USDT" } },
        { "{0} plan, renewing \"{1}\"", new[] { "Formule {0}, renouvellement de « {1} »", "باقة {0}، تجديد «{1}»" } },
        { "{0} plan, new passcode \"{1}\"", new[] { "Formule {0}, nouveau code « {1} »", "باقة {0}، رمز مرور جديد «{1}»" } },
        { "AMOUNT", new[] { "MONTANT", "المبلغ" } },
        { "NETWORK", new[] { "RÉSEAU", "الشبكة" } },
        { "TIME LEFT", new[] { "TEMPS RESTANT", "الوقت المتبقي" } },
        { "ADDRESS", new[] { "ADRESSE", "العنوان" } },
        { "Payment received. Confirming on the network...", new[] { "Paiement reçu. Confirmation sur le réseau...", "تم استلام الدفعة. جارٍ التأكيد على الشبكة..." } },
        { "Time is up. Checking for a last payment...", new[] { "Le temps est écoulé. Recherche d'un dernier paiement...", "انتهى الوقت. جارٍ التحقق من وصول دفعة أخيرة..." } },
        { "Received {0} of {1} USDT. Send the remaining {2} USDT to the same address.",
          new[] { "{0} USDT reçus sur {1}. Envoyez les {2} USDT restants à la même adresse.",
                  "تم استلام {0} من {1} USDT. أرسل المبلغ المتبقي {2} USDT إلى العنوان نفسه." } },
        { "Waiting for your payment...", new[] { "En attente de votre paiement...", "في انتظار دفعتك..." } },
        { "Send exactly this amount of USDT on BNB Smart Chain (BEP20). Other tokens or networks can't be recovered.",
          new[] { "Envoyez exactement ce montant en USDT sur BNB Smart Chain (BEP20). Les autres jetons ou réseaux ne peuvent pas être récupérés.",
                  "أرسل هذا المبلغ بالضبط بعملة USDT على شبكة BNB Smart Chain (BEP20). لا يمكن استرداد العملات أو الشبكات الأخرى." } },
        { "You can close this window: the order stays open, and Melvatec Code shows it again next time.",
          new[] { "Vous pouvez fermer cette fenêtre : la commande reste ouverte et Melvatec Code l'affichera à nouveau.",
                  "يمكنك إغلاق هذه النافذة: يبقى الطلب مفتوحًا وسيعرضه Melvatec Code مجددًا في المرة القادمة." } },
        { "Passcode renewed", new[] { "Code d'accès renouvelé", "تم تجديد رمز المرور" } },
        { "Not renewed", new[] { "Non renouvelé", "لم يتم التجديد" } },
        { "This passcode was revoked for usage-policy violations, so nothing was added. No refund is issued.",
          new[] { "Ce code d'accès a été révoqué pour violations de la politique d'utilisation : rien n'a été ajouté. Aucun remboursement n'est effectué.",
                  "أُلغي رمز المرور هذا بسبب مخالفات سياسة الاستخدام، لذلك لم يُضف شيء. لا يُصدر أي استرداد." } },
        { "The passcode could not be renewed, so a new one was issued for this plan.",
          new[] { "Le code d'accès n'a pas pu être renouvelé : un nouveau code a été émis pour cette formule.", "تعذّر تجديد رمز المرور، لذلك صدر رمز جديد لهذه الباقة." } },
        { "Your passcode is ready", new[] { "Votre code d'accès est prêt", "رمز المرور الخاص بك جاهز" } },
        { "Payment complete", new[] { "Paiement terminé", "اكتمل الدفع" } },
        { "The {0} plan was added to \"{1}\".", new[] { "La formule {0} a été ajoutée à « {1} ».", "أُضيفت باقة {0} إلى «{1}»." } },
        { "Saved on this PC as \"{0}\". It works on one device only.",
          new[] { "Enregistré sur ce PC sous « {0} ». Il ne fonctionne que sur un seul appareil.",
                  "حُفظ على هذا الكمبيوتر باسم «{0}». يعمل على جهاز واحد فقط." } },
        { "The passcode is no longer shown here. Contact support at melvatec.space.",
          new[] { "Le code d'accès n'est plus affiché ici. Contactez le support sur melvatec.space.",
                  "لم يعد رمز المرور معروضًا هنا. تواصل مع الدعم عبر melvatec.space." } },
        { "Keep a copy somewhere safe too.", new[] { "Gardez-en aussi une copie en lieu sûr.", "احتفظ بنسخة منه في مكان آمن أيضًا." } },
        { "It works on one device only.", new[] { "Il ne fonctionne que sur un seul appareil.", "يعمل على جهاز واحد فقط." } },
        { "Copied. It is removed from the clipboard in 1 minute.",
          new[] { "Copié. Il sera retiré du presse-papiers dans 1 minute.", "تم النسخ. سيُزال من الحافظة بعد دقيقة واحدة." } },
        { "Cancelling...", new[] { "Annulation...", "جارٍ الإلغاء..." } },

        // Main window
        { "Melvatec Code ran into a problem and has to close:", new[] { "Melvatec Code a rencontré un problème et doit se fermer :", "واجه Melvatec Code مشكلة ويجب إغلاقه:" } },
        { "Language: {0}", new[] { "Langue : {0}", "اللغة: {0}" } },
        { "Press", new[] { "Appuyer", "اضغط" } },
        { "Toggle", new[] { "Basculer", "تبديل" } },
        { "Open", new[] { "Ouvrir", "فتح" } },
        { "Melvatec Code {0} is ready. It installs when you close the purchase window.",
          new[] { "Melvatec Code {0} est prêt. Il s'installera à la fermeture de la fenêtre d'achat.",
                  "Melvatec Code {0} جاهز. سيُثبَّت عند إغلاق نافذة الشراء." } },
        { "Update failed, and Melvatec Code's file could not be put back.",
          new[] { "La mise à jour a échoué et le fichier de Melvatec Code n'a pas pu être remis en place.",
                  "فشل التحديث وتعذّرت استعادة ملف Melvatec Code." } },
        { "Update failed", new[] { "Échec de la mise à jour", "فشل التحديث" } },
        { "The update failed, and Melvatec Code's file could not be put back. The previous version is saved as:",
          new[] { "La mise à jour a échoué et le fichier de Melvatec Code n'a pas pu être remis en place. La version précédente est enregistrée ici :",
                  "فشل التحديث وتعذّرت استعادة ملف Melvatec Code. الإصدار السابق محفوظ باسم:" } },
        { "Rename that file to \"{0}\" to use Melvatec Code again.",
          new[] { "Renommez ce fichier en « {0} » pour utiliser à nouveau Melvatec Code.",
                  "أعد تسمية هذا الملف إلى «{0}» لاستخدام Melvatec Code مجددًا." } },
        { "The server no longer accepts this session. The passcode may be paused or revoked.",
          new[] { "Le serveur n'accepte plus cette session. Le code d'accès est peut-être suspendu ou révoqué.",
                  "لم يعد الخادم يقبل هذه الجلسة. ربما أُوقف رمز المرور أو أُلغي." } },

        // Server error messages, translated by their English text.
        { "Checkout is not available right now.",
          new[] { "Le paiement n'est pas disponible pour le moment.", "الدفع غير متاح حاليًا." } },
        { "Checkout is busy. Try again in a few minutes.",
          new[] { "Le paiement est très sollicité. Réessayez dans quelques minutes.", "الدفع مشغول حاليًا. حاول مرة أخرى بعد بضع دقائق." } },
        { "Checkout is busy. Try again later.",
          new[] { "Le paiement est très sollicité. Réessayez plus tard.", "الدفع مشغول حاليًا. حاول مرة أخرى لاحقًا." } },
        { "You already have open orders. Pay or cancel them first.",
          new[] { "Vous avez déjà des commandes ouvertes. Payez-les ou annulez-les d'abord.", "لديك طلبات مفتوحة بالفعل. ادفعها أو ألغِها أولًا." } },
        { "Too many orders. Try again later.",
          new[] { "Trop de commandes. Réessayez plus tard.", "طلبات كثيرة جدًا. حاول مرة أخرى لاحقًا." } },
        { "This passcode can't be renewed. It may have expired or been revoked.",
          new[] { "Ce code d'accès ne peut pas être renouvelé. Il a peut-être expiré ou été révoqué.",
                  "لا يمكن تجديد رمز المرور هذا. ربما انتهت صلاحيته أو أُلغي." } },
        { "This passcode was revoked for usage-policy violations and can't be renewed.",
          new[] { "Ce code d'accès a été révoqué pour violation des règles d'utilisation et ne peut pas être renouvelé.",
                  "أُلغي رمز المرور هذا بسبب مخالفات سياسة الاستخدام ولا يمكن تجديده." } },
        { "This passcode is paused by the admin and can't be renewed right now.",
          new[] { "Ce code d'accès est suspendu par l'administrateur et ne peut pas être renouvelé pour le moment.",
                  "رمز المرور هذا موقوف من قِبل المسؤول ولا يمكن تجديده حاليًا." } },
        { "Top up a pay-as-you-go passcode with a pay-as-you-go amount.",
          new[] { "Rechargez un code à l'usage avec un montant à l'usage.", "اشحن رمز الدفع حسب الاستخدام بمبلغ دفع حسب الاستخدام." } },
        { "Adds {0} to the balance, usable for 12 months",
          new[] { "Ajoute {0} au solde, utilisable 12 mois", "يضيف {0} إلى الرصيد، صالح لمدة 12 شهرًا" } },
        { "{0} balance, use it any time for 12 months",
          new[] { "Solde de {0}, à utiliser quand vous voulez pendant 12 mois", "رصيد {0}، استخدمه متى شئت لمدة 12 شهرًا" } },
        { "Adds the amount to this passcode's balance once the payment arrives. Pay in USDT (BEP20).",
          new[] { "Ajoute le montant au solde de ce code d'accès dès réception du paiement. Paiement en USDT (BEP20).",
                  "يُضاف المبلغ إلى رصيد رمز المرور هذا فور وصول الدفعة. الدفع بـ USDT \u200F(BEP20)." } },
        { "Balance: {0} of {1} used. {2} left.",
          new[] { "Solde : {0} utilisés sur {1}. Il reste {2}.", "الرصيد: تم استخدام {0} من {1}. المتبقي {2}." } },
        { "The balance is used up. Top it up with Renew.",
          new[] { "Le solde est épuisé. Rechargez-le avec Renouveler.", "نفد الرصيد. اشحنه عبر زر تجديد." } },
        { "At least 80 percent of the balance used.",
          new[] { "Au moins 80 % du solde utilisé.", "تم استخدام 80 بالمئة على الأقل من الرصيد." } },
        { "Input, cache and output all come out of the balance.",
          new[] { "L'entrée, le cache et la sortie sont tous décomptés du solde.", "الإدخال والذاكرة المؤقتة والإخراج كلها تُخصم من الرصيد." } },
        { "Balance", new[] { "Solde", "الرصيد" } },
        { "Choose your balance", new[] { "Choisissez votre solde", "اختر رصيدك" } },
        { "Pay as you go", new[] { "Paiement à l'usage", "الدفع حسب الاستخدام" } },
        { "No daily limit", new[] { "Sans limite quotidienne", "بلا حد يومي" } },
        { "Use it at your own pace. Top it up any time with Renew; unused balance stays on the passcode.",
          new[] { "Utilisez-le à votre rythme. Rechargez-le quand vous voulez avec Renouveler ; le solde non utilisé reste sur le code.",
                  "استخدمه على راحتك. اشحنه متى شئت عبر زر تجديد؛ يبقى الرصيد غير المستخدم على رمز المرور." } },
        { "Over 80% of the balance is used.", new[] { "Plus de 80 % du solde est utilisé.", "تم استخدام أكثر من 80% من الرصيد." } },
        { "Opus 5.5  -  $4 / 1M input, $20 / 1M output, all from the balance",
          new[] { "Opus 5.5  -  4 $ / 1M entrée, 20 $ / 1M sortie, tout sur le solde", "النموذج Opus 5.5: إدخال 4$ وإخراج 20$ لكل مليون رمز، من الرصيد" } },
        { "Top up a monthly passcode with a monthly plan.",
          new[] { "Rechargez un code mensuel avec une formule mensuelle.", "اشحن رمز المرور الشهري بباقة شهرية." } },
        { "This passcode already has as much time as it can hold. Renew it later.",
          new[] { "Ce code d'accès a déjà le maximum de temps possible. Renouvelez-le plus tard.",
                  "رمز المرور هذا لديه أقصى مدة ممكنة بالفعل. جدّده لاحقًا." } },
        { "Top up this passcode with a plan that has input and output budgets.",
          new[] { "Rechargez ce code d'accès avec une formule comprenant des budgets d'entrée et de sortie.",
                  "اشحن رمز المرور هذا بباقة تتضمن ميزانيتي إدخال وإخراج." } },
        { "Could not create the order. Try again in a moment.",
          new[] { "Impossible de créer la commande. Réessayez dans un instant.", "تعذّر إنشاء الطلب. حاول مرة أخرى بعد لحظة." } },
        { "A payment was already detected, so this order cannot be cancelled.",
          new[] { "Un paiement a déjà été détecté : cette commande ne peut pas être annulée.", "تم رصد دفعة بالفعل، لذا لا يمكن إلغاء هذا الطلب." } },
        { "This order is being checked. Try again in a moment.",
          new[] { "Cette commande est en cours de vérification. Réessayez dans un instant.", "يجري التحقق من هذا الطلب. حاول مرة أخرى بعد لحظة." } },
        { "Could not cancel the order.", new[] { "Impossible d'annuler la commande.", "تعذّر إلغاء الطلب." } },
        { "Order not found.", new[] { "Commande introuvable.", "الطلب غير موجود." } },
        { "Could not read the order.", new[] { "Impossible de lire la commande.", "تعذّرت قراءة الطلب." } },
    };
}
