/*
 * Runs a three-step dialog that buys or renews a passcode paid in USDT. Plans are fetched and
 * shown as rows, with balance amounts folded into one row driven by a slider. An order is then
 * created under a reusable attempt key and polled every four seconds until the server reports it
 * ready or expired. A generation counter (gen) is bumped by loading plans, creating, cancelling
 * and closing, and every awaited reply checks it, so a reply for an older generation is dropped.
 * The order id is stored as soon as the server returns it and cleared once the order finishes,
 * which lets the constructor resume at the Pay step.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

/// Buy or renew a regular passcode with USDT through melvatec.space.
///   step 1: pick a plan, name the passcode
///   step 2: show the address and QR, pay, watch the order on its own
///   step 3: show the passcode, save it on this PC
/// The window can be closed at any step: the order lives on the server and
/// comes back the next time the app opens.
internal class BuyForm : Form {
    /// <summary>
    /// Selects which controls Go shows and which Paint method runs. Orders move Plans, then Pay,
    /// then Done, but expiry, cancellation or a vanished order send the form back to Plans.
    /// </summary>
    private enum Step { Plans, Pay, Done }

    /// <summary>
    /// Starts at Plans; the constructor switches to Pay when a stored order exists.
    /// </summary>
    private Step step = Step.Plans;

    // Renewing an existing passcode instead of buying a new one. Null means a
    // new passcode is being bought.
    private string renewPass;
    /// <summary>
    /// Display name of the passcode being renewed; it appears in the Plans heading and is stored as
    /// the order's label.
    /// </summary>
    private string renewLabel;
    /// <summary>
    /// Random key sent with the order request and reused while the attempt stays the same; cleared
    /// after a successful create so the next purchase gets a fresh one.
    /// </summary>
    private string orderKey;
    /// <summary>
    /// The plan id, typed name and renewal target that orderKey was made for, joined by newlines.
    /// </summary>
    private string orderKeyFor;
    /// <summary>
    /// Usage figures of the passcode being renewed; Fits and the Plans subtitle read its dailyUsd,
    /// totalUsd and budget values to tell what kind of passcode it is.
    /// </summary>
    private readonly Dictionary<string, object> usage;

    /// <summary>
    /// Set only when the user presses Use it on a newly issued passcode, for the caller to read
    /// after an OK result.
    /// </summary>
    public string UsePasscode;
    /// <summary>
    /// True once a renewal comes back renewed; stays false when the renewal was refused.
    /// </summary>
    public bool Renewed;

    /// <summary>
    /// Every plan with an id from the last load; null while loading or after a failure, which makes
    /// OkClick retry the load.
    /// </summary>
    private List<Dictionary<string, object>> planList;
    /// <summary>
    /// Last order body from the server, null until the first reply; painting and layout read its
    /// amount, address, status and received fields.
    /// </summary>
    private Dictionary<string, object> order;
    private string orderId;
    private string orderName;
    private string orderLabel;
    private string passcode;
    /// <summary>
    /// Whether the current order renews a passcode; ShowOrder can change it when the server
    /// answers.
    /// </summary>
    private bool orderRenew;
    /// <summary>
    /// True when a renewal came back ready with refused set to "revoked"; PaintDone then shows the
    /// refusal.
    /// </summary>
    private bool refused;
    /// <summary>
    /// True while a request is awaited; poll ticks skip then, and a confirmed cancel is deferred
    /// until the reply lands.
    /// </summary>
    private bool loading;
    /// <summary>
    /// Set when the user confirmed a cancel while a poll was in flight; RunPendingCancel consumes
    /// it after that poll lands.
    /// </summary>
    private bool cancelPending;
    private bool cancelling;
    /// <summary>
    /// Name under which the passcode was saved on this PC, or null when saving failed.
    /// </summary>
    private string savedName;
    /// <summary>
    /// True when the passcode could not be saved, so the stored order is kept for it to show again.
    /// </summary>
    private bool keptOrder;

    /// <summary>
    /// Static so the one-minute clipboard wipe still fires after the form that copied the secret
    /// has closed.
    /// </summary>
    private static Timer clipTimer;
    private static string clipText;

    private readonly RowList plans = new RowList { MaxRows = 4, RowH = 56f };
    private readonly Steps slider = new Steps();
    private readonly Field name = new Field("", false);
    private readonly Field addr = new Field("", false);
    private readonly Field code = new Field("", false);
    private readonly Btn ok = new Btn("", Btn.Kind.Primary);
    private readonly Btn cancel = new Btn("", Btn.Kind.Secondary);
    private readonly Btn other = new Btn("", Btn.Kind.Ghost);
    private readonly Btn copyAddr = new Btn("", Btn.Kind.Secondary) { Glyph = "\uE8C8" };
    private readonly Btn copyAmount = new Btn("", Btn.Kind.Secondary) { Glyph = "\uE8C8", IconOnly = true };
    private readonly Btn copyCode = new Btn("", Btn.Kind.Secondary) { Glyph = "\uE8C8" };
    private readonly ToolTip tip = new ToolTip();
    private string note = "";
    private Color noteColor = T.Dim;
    /// <summary>
    /// Runs only while the step is Pay; Go starts and stops it.
    /// </summary>
    private readonly Timer poll = new Timer { Interval = 4000 };
    /// <summary>
    /// Repaints once a second during Pay so the countdown moves.
    /// </summary>
    private readonly Timer tick = new Timer { Interval = 1000 };
    /// <summary>
    /// Balance plans sorted by totalUsd ascending; the slider's index points into this list.
    /// </summary>
    private List<Dictionary<string, object>> balances;
    /// <summary>
    /// The single pay-as-you-go row; its Tag is swapped to whichever balance step the slider picks.
    /// </summary>
    private RowList.Item payg;

    public BuyForm(string renewPass, string renewLabel, Dictionary<string, object> usage)
    {
        this.renewPass = renewPass;
        this.renewLabel = renewLabel;
        this.usage = usage;
        AutoScaleMode = AutoScaleMode.None;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        DoubleBuffered = true;
        MaximizeBox = MinimizeBox = false;
        ShowInTaskbar = ShowIcon = false;
        BackColor = T.Bg;
        Font = T.Body;
        StartPosition = FormStartPosition.CenterParent;
        if (T.Rtl) RightToLeft = RightToLeft.Yes;
        ClientSize = new Size(T.P(540f), T.P(560f));

        // Addresses, URLs and the passcode read LTR even on an RTL form.
        addr.Box.RightToLeft = code.Box.RightToLeft = RightToLeft.No;
        addr.Box.ReadOnly = code.Box.ReadOnly = true;
        // Same upper bound as the NameOk pattern.
        name.Box.MaxLength = 40;

        Controls.Add(plans);
        Controls.Add(slider);
        Controls.Add(name);
        Controls.Add(addr);
        Controls.Add(code);
        Controls.Add(copyAddr);
        Controls.Add(copyAmount);
        Controls.Add(copyCode);
        Controls.Add(other);
        Controls.Add(cancel);
        Controls.Add(ok);

        // A sold-out row can still be selected; only the note warns, and Create refuses it later.
        // The slider is highlighted only when the picked row is the pay-as-you-go row.
        plans.Pick += it =>
        {
            plans.Selected = plans.Items.IndexOf(it);
            plans.Invalidate();
            slider.Active = it == payg;
            if (SoldOut(Plan(it)))
            {
                Note(L.T("This plan is sold out."), T.Warn);
                return;
            }
            Note("", T.Dim);
        };
        slider.Changed += SliderMoved;
        ok.Click += (s, e) => OkClick();
        cancel.Click += (s, e) => CancelClick();
        other.Click += (s, e) => { this.renewPass = null; LoadPlans("", T.Dim); };   // the field: the parameter shadows it here
        copyAddr.Click += (s, e) => Copy(Melvatec.Str(order, "address"));
        copyAmount.Click += (s, e) => Copy(Melvatec.Str(order, "amount"));
        copyCode.Click += (s, e) => Copy(passcode, true);
        // Skipping while loading keeps two requests from being in flight at once.
        poll.Tick += (s, e) => { if (step == Step.Pay && !loading) Fetch(); };
        tick.Tick += (s, e) => { if (step == Step.Pay) Invalidate(); };
        tick.Start();

        // A stored order is resumed: its fields are restored, Pay is shown at once with a loading
        // note, and the first Fetch fills in the rest. Plans are not loaded in this case.
        var had = Melvatec.LoadOrder();
        if (had != null && !string.IsNullOrEmpty(Melvatec.Str(had, "id")))
        {
            orderId = Melvatec.Str(had, "id");
            orderName = Melvatec.Str(had, "name");
            orderLabel = Melvatec.Str(had, "label");
            orderRenew = Melvatec.Get(had, "renew") is true;
            Go(Step.Pay);
            Note(L.T("Loading your order..."), T.Dim);
            Fetch();
            return;
        }
        LoadPlans("", T.Dim);
    }

    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        T.DarkTitle(Handle);
    }

    /// <summary>
    /// Bumping gen makes any await still pending return without touching the disposed controls. The
    /// static clipboard timer is left running, so a copied passcode is still wiped.
    /// </summary>
    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        gen++;
        poll.Stop();
        tick.Stop();
        poll.Dispose();
        tick.Dispose();
        tip.Dispose();
        if (qr != null) qr.Dispose();
        base.OnFormClosed(e);
    }

    // ----- Plans -----

    private bool Renewing { get { return renewPass != null; } }

    private static Dictionary<string, object> Plan(RowList.Item it)
    {
        return it == null ? null : it.Tag as Dictionary<string, object>;
    }

    /// <summary>
    /// Null becomes empty; the note is drawn in OnPaint, not held in a control, so the form is
    /// invalidated.
    /// </summary>
    private void Note(string s, Color c) { note = s ?? ""; noteColor = c; Invalidate(); }

    // ----- Clipboard -----

    private void Copy(string s, bool secret = false)
    {
        if (string.IsNullOrEmpty(s)) return;
        try
        {
            // Kept out of the clipboard history, cloud clipboard and monitors.
            var data = new DataObject();
            data.SetData(DataFormats.UnicodeText, s);
            data.SetData("CanIncludeInClipboardHistory", new MemoryStream(BitConverter.GetBytes(0)));
            data.SetData("CanUploadToCloudClipboard", new MemoryStream(BitConverter.GetBytes(0)));
            data.SetData("ExcludeClipboardContentFromMonitorProcessing", new MemoryStream(new byte[0]));
            Clipboard.SetDataObject(data, true);
            if (secret) ClearClipboardLater(s);
            Note(secret ? L.T("Copied. It is removed from the clipboard in 1 minute.") : L.T("Copied."), T.Ok);
        }
        catch
        {
            Note(L.T("Couldn't copy. Select the text and copy it instead."), T.Warn);
        }
    }

    /// <summary>
    /// Only the latest secret is remembered. Copying again restarts the countdown, so the wipe runs
    /// one minute after the last copy. The timer is created on the first call and reused
    /// afterwards.
    /// </summary>
    private static void ClearClipboardLater(string s)
    {
        clipText = s;
        if (clipTimer == null)
        {
            clipTimer = new Timer { Interval = 60000 };
            clipTimer.Tick += (o, e) => { clipTimer.Stop(); ForgetClipboard(); };
        }
        clipTimer.Stop();
        clipTimer.Start();
    }

    // Clears the clipboard only if it still holds the copied secret.
    public static void ForgetClipboard()
    {
        // The remembered text is taken and cleared first, so a second call does nothing. It is
        // compared before clearing, so anything the user copied since is left alone. Clipboard
        // errors are ignored.
        var was = clipText;
        clipText = null;
        if (clipTimer != null) clipTimer.Stop();
        if (was == null) return;
        try
        {
            if (Clipboard.ContainsText(TextDataFormat.UnicodeText) && Clipboard.GetText(TextDataFormat.UnicodeText) == was)
                Clipboard.Clear();
        }
        catch { }
    }

    /// <summary>
    /// Status 0 means no reply at all. A server message is shown next, and anything else gets the
    /// generic text.
    /// </summary>
    private static string Error(Melvatec.ApiResult r)
    {
        if (r.Status == 0) return L.T("Could not reach melvatec.space. Check your internet connection.");
        if (r.Error != null) return L.Server(r.Error);
        return L.T("Something went wrong. Please try again.");
    }

    // ----- Steps -----

    private void Go(Step s)
    {
        step = s;
        var atPlans = s == Step.Plans;
        var atPay = s == Step.Pay;
        var done = s == Step.Done;
        var savedCode = done && !orderRenew && passcode != null;
        plans.Visible = atPlans;
        slider.Visible = atPlans && balances != null && balances.Count > 0;
        name.Visible = atPlans && !Renewing;
        var withName = atPlans && !Renewing;
        FitHeight(T.P(withName ? 660f : 560f));
        other.Visible = atPlans && Renewing;
        addr.Visible = copyAddr.Visible = copyAmount.Visible = atPay;
        code.Visible = copyCode.Visible = savedCode;
        cancel.Visible = !done || savedCode;
        if (atPay) poll.Start(); else poll.Stop();
        Relabel();
    }

    /// <summary>
    /// Picks the captions and the Enter and Esc buttons for the step. At Plans, Continue turns into
    /// Try again after a failed load. At Pay, both ok and Esc only close the window and Enter does
    /// nothing. At Done, ok is Use it for a saved passcode and Close otherwise. Layout runs last
    /// because button widths follow their text.
    /// </summary>
    private void Relabel()
    {
        Text = step == Step.Plans ? (Renewing ? L.T("Renew passcode") : L.T("Buy a passcode"))
             : step == Step.Pay ? L.T("Pay with USDT") : L.T("Melvatec Code");
        name.SetCue(L.T("Name for the passcode"));
        other.Text = L.T("Buy a new passcode instead");
        copyAddr.Text = copyCode.Text = L.T("Copy");
        copyAmount.Text = L.T("Copy amount");
        copyAmount.AccessibleName = copyAmount.Text;
        tip.SetToolTip(copyAmount, copyAmount.Text);
        plans.AccessibleName = L.T("Plans");
        addr.SetCue(L.T("Address"));
        code.SetCue(L.T("Passcode"));
        var savedCode = step == Step.Done && !orderRenew && passcode != null;
        if (step == Step.Plans)
        {
            ok.Text = planList == null && !loading ? L.T("Try again") : L.T("Continue");
            ok.Style = Btn.Kind.Primary;
            cancel.Text = L.T("Close");
            AcceptButton = ok;
            CancelButton = cancel;
        }
        else if (step == Step.Pay)
        {
            ok.Text = L.T("Close");
            ok.Style = Btn.Kind.Secondary;
            cancel.Text = cancelPending || cancelling ? L.T("Cancelling...") : L.T("Cancel order");
            AcceptButton = null;
            CancelButton = ok;
        }
        else if (savedCode)
        {
            ok.Text = L.T("Use it");
            ok.Style = Btn.Kind.Primary;
            cancel.Text = L.T("Close");
            AcceptButton = ok;
            CancelButton = cancel;
        }
        else
        {
            ok.Text = L.T("Close");
            ok.Style = Btn.Kind.Primary;
            AcceptButton = ok;
            CancelButton = ok;
        }
        ok.Invalidate();
        PerformLayout();
        Invalidate();
    }

    // A passcode may only be renewed with a plan of its own kind: daily,
    // balance or budget.
    private bool Fits(Dictionary<string, object> p)
    {
        // Without a renewal every plan fits. A balance passcode (totalUsd 10, no daily, no
        // budgets) accepts only plans with totalUsd > 0. A daily one with codeExpiresAt accepts
        // only daily plans. A budget one needs both budgets set and no daily or total, and then
        // only plans with neither. Any other mix fits no plan, which empties the list.
        if (!Renewing) return true;
        var daily = Melvatec.Num(usage, "dailyUsd");
        var dailyPlan = Melvatec.Num(p, "dailyUsd");
        var total = Melvatec.Num(usage, "totalUsd");
        var totalPlan = Melvatec.Num(p, "totalUsd");
        var budget = Melvatec.Num(usage, "budgetInUsd");
        var budgetOut = Melvatec.Num(usage, "budgetOutUsd");
        if (total > 0 && daily <= 0 && budget <= 0 && budgetOut <= 0) return totalPlan > 0;
        if (daily > 0 && Melvatec.Has(usage, "codeExpiresAt")) return dailyPlan > 0;
        return daily <= 0 && total <= 0 && budget > 0 && budgetOut > 0
            && dailyPlan <= 0 && totalPlan <= 0;
    }

    private const TextFormatFlags Wrap = TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding;
    private const TextFormatFlags WrapC = TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding;
    private const TextFormatFlags LineC = TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding;

    /// <summary>
    /// Changes only the client height. When the form is already shown, it moves up by half the
    /// growth (a 100 px growth moves it 50 px up) to stay centred, but never above the top of the
    /// screen's working area.
    /// </summary>
    private void FitHeight(int h)
    {
        var diff = h - ClientSize.Height;
        if (diff == 0) return;
        ClientSize = new Size(ClientSize.Width, h);
        if (Visible) Top = Math.Max(Screen.FromControl(this).WorkingArea.Top, Top - diff / 2);
    }

    /// <summary>
    /// Drops trailing zeros and shows at most two decimals in the Inv culture, so 25 gives "$25".
    /// </summary>
    private static string Whole(double v) { return "$" + v.ToString("0.##", Melvatec.Inv); }

    /// <summary>
    /// A plan with both totalUsd and dailyUsd set is not a balance plan.
    /// </summary>
    private static bool IsBalance(Dictionary<string, object> p) { return Melvatec.Num(p, "totalUsd") > 0 && Melvatec.Num(p, "dailyUsd") <= 0; }

    /// <summary>
    /// The slider's value line: the dollar amount, then the price in USDT, or "Sold out" instead of
    /// the price.
    /// </summary>
    private string StepText(Dictionary<string, object> p)
    {
        return Whole(Melvatec.Num(p, "totalUsd")) + "  ·  "
            + (SoldOut(p) ? L.T("Sold out") : Melvatec.Str(p, "price") + " USDT");
    }

    /// <summary>
    /// The payg row is reused: its Tag, title and subtitle switch to the chosen step, so Create
    /// reads the step through the selected row. Moving the slider also selects that row.
    /// Out-of-range indexes or a missing row are ignored.
    /// </summary>
    private void SliderMoved()
    {
        if (payg == null || balances == null || slider.Index < 0 || slider.Index >= balances.Count) return;
        var p = balances[slider.Index];
        payg.Tag = p;
        payg.Title = PlanTitle(p);
        payg.Sub = PlanSub(p);
        slider.Value = StepText(p);
        slider.ValueColor = SoldOut(p) ? T.Warn : T.Accent;
        slider.Active = true;
        plans.SelectItem(plans.Items.IndexOf(payg));
        if (step == Step.Plans && !loading) Note(SoldOut(p) ? L.T("This plan is sold out.") : "", SoldOut(p) ? T.Warn : T.Dim);
    }

    /// <summary>
    /// Clears any order state and the list, shows Plans with Continue disabled, then fetches the
    /// plans off the UI thread. The gen snapshot drops the result if another load, create, cancel
    /// or close happened meanwhile. msg is shown only when plans loaded and something is
    /// selectable; otherwise a warning replaces it.
    /// </summary>
    private async void LoadPlans(string msg, Color c)
    {
        gen++;
        var mine = gen;
        plans.Enabled = true;
        name.Box.ReadOnly = false;
        Cursor = Cursors.Default;
        orderId = null;
        order = null;
        passcode = null;
        planList = null;
        loading = true;
        balances = null;
        payg = null;
        plans.Set(new List<RowList.Item>());
        Go(Step.Plans);
        ok.Enabled = false;
        Note(L.T("Loading plans..."), T.Dim);

        var r = await Task.Run(delegate { return Melvatec.Api("GET", "/plans?v=2", null); });
        if (mine != gen || IsDisposed) return;
        loading = false;
        ok.Enabled = true;

        // A 200 reply without a plans list is treated as a 502, so Error gives the generic text
        // rather than the offline one.
        var list = r.Status == 200 ? Melvatec.Get(r.Body, "plans") as System.Collections.IEnumerable : null;
        if (list == null)
        {
            // planList is still null and loading is now false, so Relabel turns ok into Try again.
            Relabel();
            Note(Error(r.Status == 200 ? new Melvatec.ApiResult { Status = 502 } : r), T.Danger);
            return;
        }

        // Daily tiers are listed one per row (other kinds only when renewing);
        // balance plans are gathered into the pay-as-you-go row.
        planList = list.Cast<object>().Select(Melvatec.Obj).Where(p => p != null && Melvatec.Str(p, "id") != null).ToList();
        // Not renewing, plans that are neither daily nor balance (budget ones) get no row.
        // Renewing, Fits has already narrowed the list to the passcode's own kind.
        var all = planList.Where(Fits).ToList();
        var items = all.Where(p => !IsBalance(p) && (Renewing || Melvatec.Num(p, "dailyUsd") > 0)).Select(p =>
        {
            var daily = Melvatec.Num(p, "dailyUsd") > 0;
            return new RowList.Item
            {
                Title = PlanTitle(p),
                Sub = PlanSub(p),
                Glyph = daily ? "\uE787" : "\uE8C7",
                Tag = p
            };
        }).ToList();
        // Ascending order lets the slider ends read the first and last entries as the minimum and
        // maximum.
        balances = all.Where(IsBalance).OrderBy(p => Melvatec.Num(p, "totalUsd")).ToList();
        if (balances.Count > 0)
        {
            // The balance steps share one row at the end. The default step is
            // $25 when it is on sale, otherwise the smallest one on sale.
            var big = balances.FindIndex(p => Melvatec.Num(p, "totalUsd") == 25 && !SoldOut(p));
            // With steps 10, 25 and 50 and the 25 sold out, the first search gives -1 and the
            // second picks index 0 (the 10). If every step is sold out, both searches give -1 and
            // Max falls back to index 0.
            if (big < 0) big = Math.Max(0, balances.FindIndex(p => !SoldOut(p)));
            payg = new RowList.Item { Glyph = "\uE825", Tag = balances[big] };
            payg.Title = PlanTitle(balances[big]);
            payg.Sub = PlanSub(balances[big]);
            items.Add(payg);
            slider.Head = L.T("Choose your balance");
            slider.MinText = Whole(Melvatec.Num(balances[0], "totalUsd"));
            slider.MaxText = Whole(Melvatec.Num(balances[balances.Count - 1], "totalUsd"));
            slider.AccessibleName = L.T("Pay as you go");
            slider.SetCount(balances.Count, big);
            slider.Value = StepText(balances[big]);
            slider.ValueColor = SoldOut(balances[big]) ? T.Warn : T.Accent;
        }
        plans.Set(items);
        // -1 when every row is sold out, which leaves nothing selected and disables Continue
        // below.
        var first = items.FindIndex(it => !SoldOut(Plan(it)));
        plans.Selected = first;
        plans.Invalidate();
        slider.Active = first >= 0 && items[first] == payg;
        Go(Step.Plans);
        // A missing checkout flag counts as open; only an explicit false disables Continue.
        var checkout = Melvatec.Get(r.Body, "checkout") is not false;
        if (!checkout)
        {
            ok.Enabled = false;
            Note(L.T("Checkout is not available right now. Try again in a minute."), T.Warn);
        }
        else if (items.Count == 0)
        {
            ok.Enabled = false;
            Note(Renewing ? L.T("This passcode can't be renewed in the app. Buy a new passcode instead.")
                          : L.T("No plans are available right now."), T.Warn);
        }
        else if (first < 0)
        {
            ok.Enabled = false;
            Note(L.T("All plans are sold out right now."), T.Warn);
        }
        else Note(msg, c);
        // Focus goes to the name field for a new purchase and to the list when renewing.
        if (step == Step.Plans) { if (name.Visible) name.Box.Focus(); else plans.Focus(); }
    }

    private static bool SoldOut(Dictionary<string, object> p)
    {
        // Only a boolean true counts; a missing value or a value of any other type means the plan
        // is on sale.
        return Melvatec.Get(p, "soldOut") is true;
    }

    private string PlanTitle(Dictionary<string, object> p)
    {
        // Example: "Pay as you go  -  20 USDT  -  Best value" for a balance plan flagged best.
        var t = (IsBalance(p) ? L.T("Pay as you go") : Melvatec.Str(p, "name")) + "  -  " + Melvatec.Str(p, "price") + " USDT";
        if (Melvatec.Get(p, "best") is true) t += "  -  " + L.T("Best value");
        return t;
    }

    private string PlanSub(Dictionary<string, object> p)
    {
        if (SoldOut(p)) return L.T("Sold out");
        var daily = Melvatec.Num(p, "dailyUsd");
        // A missing or zero day count shows as 1.
        var days = (int)Math.Max(1, Melvatec.Num(p, "days"));
        var total = Melvatec.Num(p, "totalUsd");
        // Checked in this order, so a plan with both totalUsd and dailyUsd is described by its
        // balance.
        if (total > 0)
            return Renewing ? L.F("Adds {0} to the balance, usable for 12 months", Melvatec.Usd(total))
                            : L.F("{0} balance, use it any time for 12 months", Melvatec.Usd(total));
        if (daily > 0)
            return Renewing ? L.F("Adds {0} a day for {1} days", Melvatec.Usd(daily), days)
                            : L.F("{0} a day for {1} days", Melvatec.Usd(daily), days);
        var ibudget = Melvatec.Usd(Melvatec.Num(p, "budgetInUsd"));
        var obudget = Melvatec.Usd(Melvatec.Num(p, "budgetOutUsd"));
        return Renewing ? L.F("Adds {0} input and {1} output budget", ibudget, obudget)
                        : L.F("{0} input and {1} output budget, never expires", ibudget, obudget);
    }

    /// <summary>
    /// At Done, both Use it and Close return OK, but only a newly issued passcode is handed back
    /// through UsePasscode.
    /// </summary>
    private void OkClick()
    {
        if (step == Step.Plans)
        {
            // The plans failed to load: the button retries instead.
            if (planList == null) { if (!loading) LoadPlans("", T.Dim); return; }
            Create();
            return;
        }
        if (step == Step.Pay) { Close(); return; }
        if (!orderRenew && passcode != null) UsePasscode = passcode;
        DialogResult = DialogResult.OK;
        Close();
    }

    private void CancelClick()
    {
        if (step != Step.Pay) { Close(); return; }
        // Ignores repeat presses while a cancel is queued or running.
        if (orderId == null || cancelPending || cancelling) return;
        // Cancelling is final: confirm first.
        if (Dlg.Ask(this, L.T("Cancel this order?"), L.T("Don't cancel if you already sent the payment: it would not be matched to this order."),
                    null, L.T("Cancel order"), L.T("Keep order"), true) == null) return;
        // A poll response can land while the dialog is open and replace the
        // page. Do not cancel an order the window is no longer showing.
        if (IsDisposed || step != Step.Pay || orderId == null) return;
        // A poll is reading the order right now. Cancelling mid-read would
        // race with the response, so asking waits for it to land.
        if (loading) { cancelPending = true; cancel.Enabled = false; Relabel(); return; }
        CancelOrder();
    }

    /// <summary>
    /// Runs after each Fetch that reaches the end. If the order has left Pay meanwhile (it became
    /// ready or expired), the queued cancel is dropped and the button is restored.
    /// </summary>
    private void RunPendingCancel()
    {
        if (!cancelPending) return;
        cancelPending = false;
        if (step == Step.Pay && orderId != null && !IsDisposed) CancelOrder();
        else { cancel.Enabled = true; Relabel(); }
    }

    // ----- Creating the order -----

    private Bitmap qr;
    /// <summary>
    /// The last QR source decoded into qr; an unchanged string skips decoding on every poll.
    /// </summary>
    private string qrSrc;
    /// <summary>
    /// Epoch milliseconds at which the order closes, recomputed from expiresIn on each reply.
    /// </summary>
    private long deadline;
    /// <summary>
    /// Bumped by LoadPlans, Create, CancelOrder and closing; each await compares its snapshot to
    /// discard stale replies.
    /// </summary>
    private int gen;
    /// <summary>
    /// Letters and digits of any script, plus space, dot, underscore and dash, 1 to 40 characters,
    /// checked after trimming and collapsing whitespace.
    /// </summary>
    private static readonly Regex NameOk = new Regex(@"^[\p{L}\p{N} ._-]{1,40}$");

    private async void Create()
    {
        var item = plans.Selected >= 0 && plans.Selected < plans.Items.Count
            ? plans.Items[plans.Selected] : null;
        var plan = Plan(item);
        if (plan == null) { Note(L.T("Choose a plan."), T.Warn); plans.Focus(); return; }
        if (SoldOut(plan)) { Note(L.T("This plan is sold out."), T.Warn); return; }
        // For example "  my   laptop " becomes "my laptop" before it is checked.
        var typed = Regex.Replace(name.Text.Trim(), @"\s+", " ");
        if (!Renewing && !NameOk.IsMatch(typed))
        {
            Note(typed == "" ? L.T("Enter a name for the passcode, so you can tell it apart.")
                             : L.T("Use 1 to 40 letters, numbers, spaces, dots, dashes or underscores."), T.Warn);
            name.Box.Focus();
            return;
        }

        gen++;
        var mine = gen;
        loading = true;
        ok.Enabled = false;
        other.Enabled = false;
        plans.Enabled = false;
        name.Box.ReadOnly = true;
        Cursor = Cursors.AppStarting;
        Note(L.T("Creating your order..."), T.Dim);
        // Renewals send a fixed name plus the target passcode; new purchases send the typed name.
        var body = new Dictionary<string, object> { { "plan", Melvatec.Str(plan, "id") }, { "name", Renewing ? "Renewal" : typed } };
        if (Renewing) body["renew"] = renewPass;
        // The key covers the whole attempt: the plan, the renewal target and
        // the typed name. A retry that went through before a lost response is
        // answered with its order again, and typing a different name starts a
        // new attempt instead of reusing the old key.
        var attemptKey = Melvatec.Str(plan, "id") + "\n" + typed + "\n" + (renewPass ?? "");
        // The same plan, name and target keep the old key, for example after a timeout. Any change
        // makes a new key of 32 hex digits.
        if (orderKey == null || orderKeyFor != attemptKey)
        {
            orderKey = Guid.NewGuid().ToString("N");
            orderKeyFor = attemptKey;
        }
        body["key"] = orderKey;
        // Taken on the UI thread for the save inside the background task.
        var renewing = Renewing;
        var rename = renewing ? renewLabel : typed;
        var label = renewLabel;
        // Up to three tries, two seconds apart, on network errors and on
        // server errors without a message. The key above makes a retry safe
        // even if an earlier try did go through.
        var r = await Task.Run(delegate
        {
            Melvatec.ApiResult res = null;
            for (var attempt = 0; attempt < 3; attempt++)
            {
                res = Melvatec.Api("POST", "/orders?qr=png", body);
                // Stops after the third try, on any status from 1 to 499, or on a 5xx that carries
                // a message. Only status 0 and message-less 5xx are retried, 2 s apart.
                if (attempt + 1 >= 3 || (res.Status != 0 && (res.Status < 500 || res.Error != null))) break;
                System.Threading.Thread.Sleep(2000);
            }
            // Kept right away, before any reply is read, so an order the
            // server made is still found when reopening the app.
            if (res.Status == 200 && Melvatec.Str(res.Body, "id") != null)
                Melvatec.SaveOrder(new Dictionary<string, object> { { "id", Melvatec.Str(res.Body, "id") }, { "name", rename ?? "" }, { "label", label ?? "" }, { "renew", renewing } });
            return res;
        });
        // A close or a newer request has taken over; this reply is dropped.
        if (mine != gen || IsDisposed) return;
        loading = false;
        ok.Enabled = true;
        other.Enabled = true;
        plans.Enabled = true;
        name.Box.ReadOnly = false;
        Cursor = Cursors.Default;
        // The key is kept on failure, so pressing Continue again with the same choices reuses it.
        if (r.Status != 200 || Melvatec.Str(r.Body, "id") == null)
        {
            Note(Error(r), T.Danger);
            return;
        }
        orderKey = null;
        orderId = Melvatec.Str(r.Body, "id");
        orderRenew = renewing;
        orderName = rename;
        orderLabel = label;
        Note("", T.Dim);
        ShowOrder(r.Body);
    }

    // ----- Polling the order -----

    private async void Fetch()
    {
        if (orderId == null) return;
        var mine = gen;
        loading = true;
        var id = orderId;
        var r = await Task.Run(delegate { return Melvatec.Api("GET", "/orders/" + Uri.EscapeDataString(id) + "?qr=png", null); });
        if (mine != gen || IsDisposed) return;
        loading = false;
        // A 404 with a message means the order is gone. A 404 without one falls through to the
        // failure branch and is polled again.
        if (r.Status == 404 && r.Error != null)
        {
            // The server dropped it (deleted, or past its retention).
            cancelPending = false; cancel.Enabled = true;
            Melvatec.ClearOrder();
            LoadPlans(L.T("Your last order is no longer available."), T.Warn);
            return;
        }
        // The last order stays on screen and failedPoll switches the status line to Reconnecting.
        // A note appears only when nothing has loaded yet.
        if (r.Status != 200 || r.Body == null)
        {
            failedPoll = true;
            if (order == null) Note(Error(r), T.Warn);
            Invalidate();
        }
        else
        {
            failedPoll = false;
            if (order == null) Note("", T.Dim);          // the order has loaded: "Loading your order..." is done
            ShowOrder(r.Body);
        }
        RunPendingCancel();
    }

    private bool failedPoll;

    /// <summary>
    /// Bumps gen so a poll already in flight is discarded. A 404 with a message is treated as
    /// already cancelled. Otherwise the reply goes through ShowOrder, where an expired order
    /// flagged cancelled returns to the plans.
    /// </summary>
    private async void CancelOrder()
    {
        gen++;
        var mine = gen;
        loading = true;
        cancelling = true;
        cancel.Enabled = false;
        Relabel();
        var id = orderId;
        var r = await Task.Run(delegate { return Melvatec.Api("POST", "/orders/" + Uri.EscapeDataString(id) + "/cancel", null); });
        if (mine != gen || IsDisposed) return;
        loading = false;
        cancelling = false;
        cancel.Enabled = true;
        Relabel();
        if (r.Status == 404 && r.Error != null)
        {
            Melvatec.ClearOrder();
            LoadPlans(L.T("Order cancelled."), T.Dim);
            return;
        }
        if (r.Status != 200 || r.Body == null)
        {
            Note(Error(r), T.Danger);
            return;
        }
        ShowOrder(r.Body);
    }

    /// <summary>
    /// Branches on status: "ready" goes to Done, "expired" returns to the plans with a reason, and
    /// any other status shows or refreshes the Pay step.
    /// </summary>
    private void ShowOrder(Dictionary<string, object> o)
    {
        order = o;
        var st = Melvatec.Str(o, "status");
        if (st == "ready")
        {
            var wasRenew = orderRenew || Melvatec.Get(o, "renew") is true;
            // Only a renewal can be refused, and only when refused is "revoked".
            refused = wasRenew && Melvatec.Str(o, "refused") == "revoked";
            keptOrder = false;
            savedName = null;
            // A renewal that came back neither renewed nor refused is handled as a new passcode;
            // the note below explains that one was issued.
            if (wasRenew && (Melvatec.Get(o, "renewed") is true || refused))
            {
                // A renewal changes a passcode the user already has: it is
                // told that, not handed a new passcode to save.
                orderRenew = true;
                Renewed = !refused;
            }
            else
            {
                orderRenew = false;
                passcode = Melvatec.Str(o, "passcode");
                if (passcode != null)
                {
                    // SaveOnPc returns null on failure, which sets keptOrder so the stored order
                    // is not cleared and shows again next time.
                    savedName = SaveOnPc(passcode, orderName);
                    keptOrder = savedName == null;
                    code.Text = passcode;
                }
            }
            if (!keptOrder) Melvatec.ClearOrder();
            Go(Step.Done);
            if (keptOrder)
                Note(L.T("Couldn't save the passcode on this PC. Copy it now and keep it safe."), T.Warn);
            else
                Note(wasRenew && !orderRenew && passcode != null
                   ? L.T("The passcode could not be renewed, so a new one was issued for this plan.") : "", T.Dim);
            if (ok.CanFocus) ok.Focus();
            return;
        }
        if (st == "expired")
        {
            Melvatec.ClearOrder();
            // A missing or unparsable amount counts as 0, so the order is reported as expired
            // without payment.
            var recv = Melvatec.Str(o, "received") ?? "0";
            double got;
            double.TryParse(recv, System.Globalization.NumberStyles.Float, Melvatec.Inv, out got);
            if (Melvatec.Get(o, "cancelled") is true) LoadPlans(L.T("Order cancelled."), T.Dim);
            else if (got > 0) LoadPlans(L.F("The order closed with {0} USDT received, short of the full amount. Contact support at melvatec.space with the order address: {1}", recv, Melvatec.Str(o, "address")), T.Warn);
            else LoadPlans(L.T("The order expired before a payment arrived."), T.Dim);
            return;
        }

        // For example, expiresIn 900000 gives a countdown starting at 15:00.
        deadline = Melvatec.NowMs() + (long)Melvatec.Num(o, "expiresIn");
        var src = Melvatec.Str(o, "qrPng");
        if (src != null && src != qrSrc)
        {
            qrSrc = src;
            if (qr != null) { qr.Dispose(); qr = null; }
            try
            {
                // Drawn scaled exactly (nearest neighbour, so the QR stays
                // sharp at any DPI).
                var comma = src.IndexOf(',');
                var bytes = Convert.FromBase64String(src.Substring(comma + 1));
                using (var stream = new MemoryStream(bytes))
                using (var img = Image.FromStream(stream))
                {
                    var w = QrSize;
                    qr = new Bitmap(w, w);
                    using (var g = Graphics.FromImage(qr))
                    {
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                        g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                        g.DrawImage(img, 0, 0, w, w);
                    }
                }
            }
            catch { qr = null; }
        }
        addr.Text = Melvatec.Str(o, "address") ?? "";
        // The first reply switches to Pay; later ones only relayout, because the amount's width
        // places the copy button.
        if (step != Step.Pay) Go(Step.Pay);
        else { PerformLayout(); Invalidate(); }
    }

    /// <summary>
    /// When a saved entry already holds this passcode, its name is reused and the callback returns
    /// false, so nothing is added. Otherwise the passcode is added under a unique name built from
    /// the label, or from a fixed default for a blank label. Returns that name, or null when
    /// anything throws.
    /// </summary>
    private static string SaveOnPc(string pass, string label)
    {
        try
        {
            string used = null;
            Melvatec.EditSaved(saved =>
            {
                var existing = saved.FirstOrDefault(s => Melvatec.Unprotect(s.Secret) == pass);
                if (existing != null) { used = existing.Name; return false; }
                used = Melvatec.UniqueName(saved, string.IsNullOrWhiteSpace(label) ? "Melvatec" : label.Trim(), null);
                saved.Add(new Melvatec.Saved { Name = used, Secret = Melvatec.Protect(pass), LastUsed = 0 });
                return true;
            });
            return used;
        }
        catch { return null; }
    }

    // ----- Layout -----

    private int Pad { get { return T.P(24f); } }
    private int QrSize { get { return T.P(184f); } }

    /// <summary>
    /// Buttons sit at the bottom right. At Pay, cancel moves to the left edge. The other button is
    /// capped to the room left of cancel. The plans, slider and name field stack from the top, and
    /// the Pay controls use fixed rows beside and below the QR square.
    /// </summary>
    protected override void OnLayout(LayoutEventArgs e)
    {
        base.OnLayout(e);
        if (ok == null || other == null) return;   // partial course-layout pass before the controls exist
        var w = ClientSize.Width; var h = ClientSize.Height;
        var p = Pad;
        var bh = T.P(38f);
        var by = h - p - bh;
        // Text width plus padding, never below the minimum width.
        var bw = Math.Max(T.P(96f), T.W(ok.Text, T.Bold) + T.P(36f));
        var cw = Math.Max(T.P(96f), T.W(cancel.Text, T.Bold) + T.P(36f));
        ok.SetBounds(w - p - bw, by, bw, bh);
        cancel.SetBounds(step == Step.Pay ? p : ok.Left - T.P(10f) - cw, by, cw, bh);
        var obw = T.W(other.Text, other.Font) + T.P(42f);
        other.SetBounds(p - T.P(8f), by, Math.Min(obw, cancel.Left - p), bh);
        plans.SetBounds(p, T.P(128f), w - 2 * p, plans.Wanted);
        slider.SetBounds(p, plans.Top + plans.Wanted + T.P(14f), w - 2 * p, T.P(72f));
        name.SetBounds(p, NameTop + T.P(22f), w - 2 * p, T.P(42f));

        int leftOf = p + QrSize + T.P(22f);
        var right = w - p;
        var amtw = T.W((Melvatec.Str(order, "amount") ?? "") + " USDT", T.Big);
        // Placed just after the amount text but never past the right margin.
        copyAmount.SetBounds(Math.Min(right - T.P(36f), leftOf + amtw + T.P(10f)), T.P(110f), T.P(36f), T.P(32f));

        var copyW = T.W(copyAddr.Text, T.Bold) + T.P(54f);
        addr.SetBounds(p, T.P(314f), w - 2 * p - copyW - T.P(8f), T.P(42f));
        copyAddr.SetBounds(right - copyW, T.P(314f), copyW, T.P(42f));
        code.SetBounds(p, T.P(236f), w - 2 * p - copyW - T.P(8f), T.P(42f));
        copyCode.SetBounds(right - copyW, T.P(236f), copyW, T.P(42f));
        T.Mirror(this, ok, cancel, other, plans, slider, name, copyAmount, addr, copyAddr, code, copyCode);
    }

    /// <summary>
    /// Below the slider when it shows, else at a fixed top.
    /// </summary>
    private int NameTop { get { return slider.Visible ? T.P(128f) + plans.Wanted + T.P(104f) : T.P(388f); } }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        var g = e.Graphics;
        T.Smooth(g);
        T.Begin(g, ClientSize.Width);
        var w = ClientSize.Width;
        var p = Pad;
        var cw = w - 2 * p;
        if (step == Step.Plans) PaintPlans(g, p, cw);
        else if (step == Step.Pay) PaintPay(g, p, cw);
        else PaintDone(g, p, cw);
    }

    /// <summary>
    /// An empty note paints nothing.
    /// </summary>
    private void NoteAt(Graphics g, Rectangle r, TextFormatFlags fl)
    {
        if (note == "") return;
        // Clamped to the space, so a long note never paints past it.
        var h = Math.Min(r.Height, TextRenderer.MeasureText(g, note, T.Small, new Size(r.Width, 0), fl).Height);
        T.Txt(g, note, T.Small, new Rectangle(r.X, r.Y, r.Width, h + 1), noteColor, fl);
    }

    private void PaintPlans(Graphics g, int p, int w)
    {
        T.Txt(g, Renewing ? L.F("Renew \"{0}\"", renewLabel ?? "") : L.T("Buy a passcode"),
              T.H2, new Rectangle(p, T.P(22f), w, T.P(30f)), T.Text);
        var sub = Renewing
            ? (Melvatec.Num(usage, "dailyUsd") > 0 ? L.T("Adds the plan's daily allowance for 30 days from payment, on top of what you have. Pay in USDT (BEP20).")
              : Melvatec.Num(usage, "totalUsd") > 0 ? L.T("Adds the amount to this passcode's balance once the payment arrives. Pay in USDT (BEP20).")
              : L.T("Adds budget to this passcode once the payment arrives. Pay in USDT on BNB Smart Chain (BEP20)."))
            : L.T("Pay in USDT on BNB Smart Chain (BEP20). The passcode works on one device and is saved on this PC.");
        T.Txt(g, sub, T.Small, new Rectangle(p, T.P(58f), w, T.P(44f)), T.Dim, Wrap);
        T.Txt(g, L.T("CHOOSE A PLAN"), T.Tiny, new Rectangle(p, T.P(106f), w, T.P(16f)), T.Faint);
        if (!Renewing) T.Txt(g, L.T("NAME"), T.Tiny, new Rectangle(p, NameTop, w, T.P(16f)), T.Faint);

        // When renewing, the note goes below the slider or list; for a new purchase it goes below
        // the name field.
        var noteTop = Renewing ? (slider.Visible ? slider.Bottom : plans.Bottom) + T.P(16f) : NameTop + T.P(76f);
        NoteAt(g, new Rectangle(p, noteTop, w, ok.Top - T.P(8f) - noteTop), Wrap);
    }

    private void PaintPay(Graphics g, int p, int w)
    {
        var amount = Melvatec.Str(order, "amount") ?? "-";
        T.Txt(g, order == null ? L.T("Pay with USDT") : L.F("Pay {0} USDT", amount),
              T.H2, new Rectangle(p, T.P(22f), w, T.P(30f)), T.Text);
        if (order != null)
        {
            var name = Melvatec.Str(order, "planName") ?? "";
            var what = orderRenew ? L.F("{0} plan, renewing \"{1}\"", name, orderLabel ?? "")
                                  : L.F("{0} plan, new passcode \"{1}\"", name, orderName ?? "");
            T.Txt(g, what, T.Small, new Rectangle(p, T.P(56f), w, T.P(20f)), T.Dim);
        }

        int q = QrSize;
        var qrRect = new Rectangle(p, T.P(92f), q, q);
        T.Fill(g, qrRect, T.P(10f), Color.White);
        if (qr != null) T.Img(g, qr, qrRect.Location);
        else T.Txt(g, order == null ? L.T("Loading...") : "", T.Small, qrRect, T.Faint, LineC);

        int right = ClientSize.Width - p;
        int leftOf = qrRect.Right + T.P(22f);
        int lw = right - leftOf;
        T.Txt(g, L.T("AMOUNT"), T.Tiny, new Rectangle(leftOf, T.P(92f), lw, T.P(16f)), T.Faint);
        // The width stops short of the copy button and is never negative; CopyAmountLeft measures
        // from the right edge in RTL.
        T.Txt(g, amount + " USDT", T.Big, new Rectangle(leftOf, T.P(110f), Math.Max(0, CopyAmountLeft() - leftOf), T.P(32f)), T.Text);
        T.Txt(g, L.T("NETWORK"), T.Tiny, new Rectangle(leftOf, T.P(152f), lw, T.P(16f)), T.Faint);
        T.Txt(g, "BNB Smart Chain (BEP20)", T.Small, new Rectangle(leftOf, T.P(170f), lw, T.P(20f)), T.Text);
        T.Txt(g, L.T("TIME LEFT"), T.Tiny, new Rectangle(leftOf, T.P(204f), lw, T.P(16f)), T.Faint);
        // Never below zero. For example 125000 ms left shows "2:05", and under 120000 ms the
        // colour turns to a warning.
        var left = Math.Max(0L, deadline - Melvatec.NowMs());
        var ts = order != null ? string.Format(Melvatec.Inv, "{0}:{1:00}", left / 60000, (left / 1000) % 60) : "-";
        T.Txt(g, ts, T.Big, new Rectangle(leftOf, T.P(222f), lw, T.P(32f)), left < 120000 && order != null ? T.Warn : T.Text);

        T.Txt(g, L.T("ADDRESS"), T.Tiny, new Rectangle(p, T.P(294f), w, T.P(16f)), T.Faint);

        var st = Melvatec.Str(order, "status");
        var recv = Melvatec.Str(order, "received") ?? "0";
        double got, want;
        double.TryParse(recv, System.Globalization.NumberStyles.Float, Melvatec.Inv, out got);
        double.TryParse(amount, System.Globalization.NumberStyles.Float, Melvatec.Inv, out want);
        string words;
        Color c;
        // Checked in order: no order yet, a failed poll, confirming, closing, a partial payment,
        // then waiting. For example, amount 50 and received 20 ask for the remaining 30.
        if (order == null)
        {
            words = "";
            c = T.Dim;
        }
        else if (failedPoll) { words = L.T("Reconnecting..."); c = T.Warn; }
        else if (st == "confirming") { words = L.T("Payment received. Confirming on the network..."); c = T.Ok; }
        else if (Melvatec.Get(order, "closing") is true) { words = L.T("Time is up. Checking for a last payment..."); c = T.Dim; }
        else if (got > 0) { words = L.F("Received {0} of {1} USDT. Send the remaining {2} USDT to the same address.", Fmt(got), amount, Fmt(Math.Max(0, want - got))); c = T.Warn; }
        else { words = L.T("Waiting for your payment..."); c = T.Accent; }
        T.Txt(g, words, T.Bold, new Rectangle(p, T.P(368f), w, T.P(42f)), c, Wrap);
        T.Txt(g, L.T("Send exactly this amount of USDT on BNB Smart Chain (BEP20). Other tokens or networks can't be recovered."), T.Tiny,
              new Rectangle(p, T.P(414f), w, T.P(34f)), T.Faint, Wrap);

        // The note replaces the default hint whenever it is set.
        var hint = note != "" ? note : L.T("You can close this window: the order stays open, and Melvatec Code shows it again next time.");
        var hintColor = note != "" ? noteColor : T.Dim;
        T.Txt(g, hint, T.Small, new Rectangle(p, T.P(452f), w, ok.Top - T.P(8f) - T.P(452f)), hintColor, Wrap);
    }

    private int CopyAmountLeft()
    {
        return T.Rtl ? ClientSize.Width - copyAmount.Right - T.P(6f) : copyAmount.Left - T.P(6f);
    }

    /// <summary>
    /// Up to six decimals, trailing zeros dropped: 30 gives "30", 0.1234567 gives "0.123457".
    /// </summary>
    private static string Fmt(double v) { return v.ToString("0.######", Melvatec.Inv); }

    private void PaintDone(Graphics g, int p, int w)
    {
        // A renewal, or a ready order without a passcode, counts as nothing to save.
        var savedCode = !orderRenew && passcode != null;
        var d = T.P(64f);
        var disc = new Rectangle((ClientSize.Width - d) / 2, T.P(36f), d, d);
        Color c = refused ? T.Danger : T.Ok;
        T.Fill(g, disc, T.P(32f), T.Mix(c, T.Bg, 0.75f));
        using (var f = new Font(T.Glyph.FontFamily, T.Glyph.Size * 2f))
            T.Txt(g, refused ? "\uE711" : "\uE73E", f, disc, c, LineC);
        // Refused wins over renewed, which wins over a saved passcode; anything else is a payment
        // with no passcode shown.
        string head = refused ? L.T("Not renewed") : orderRenew ? L.T("Passcode renewed")
                       : savedCode ? L.T("Your passcode is ready") : L.T("Payment complete");
        T.Txt(g, head, T.H2, new Rectangle(p, T.P(116f), w, T.P(30f)), T.Text, LineC);
        var text = refused ? L.T("This passcode was revoked for usage-policy violations, so nothing was added. No refund is issued.")
            : orderRenew ? L.F("The {0} plan was added to \"{1}\".", Melvatec.Str(order, "planName") ?? "", orderLabel ?? "")
            : savedCode && !keptOrder ? L.F("Saved on this PC as \"{0}\". It works on one device only.", savedName ?? "")
            : savedCode ? L.T("It works on one device only.")
            : L.T("The passcode is no longer shown here. Contact support at melvatec.space.");
        T.Txt(g, text, T.Small, new Rectangle(p, T.P(156f), w, T.P(44f)), T.Dim, WrapC);
        if (savedCode) T.Txt(g, L.T("Keep a copy somewhere safe too."), T.Tiny,
                             new Rectangle(p, T.P(288f), w, T.P(18f)), T.Faint);
        NoteAt(g, new Rectangle(p, T.P(316f), w, T.P(40f)), WrapC);
    }
}
