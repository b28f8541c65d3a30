using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Xunit;

/// <summary>Buying and renewing a passcode (BuyForm) against the stand-in's checkout.</summary>
public class BuyTests
{
    /// <summary>
    /// Each test starts with no saved order and the full 30-minute order time, because
    /// KeptOrderThatEndedReturnsToPlans cuts Ui.Stub.OrderMs to 300 ms on the same stub server.
    /// </summary>
    public BuyTests() { Melvatec.ClearOrder(); Ui.Stub.OrderMs = 30 * 60 * 1000; }

    // ---- helpers: BuyForm keeps its state private; these read what its pages paint ----

    // Opens the window the way the app does (a click on its button), runs `act` inside the modal loop,
    // closes the window if `act` left it open, and rethrows what failed in there.
    static void Open(Btn button, Action<BuyForm> act)
    {
        Exception err = null;
        // act runs inside the window's modal loop, so a failure there is caught and kept, then
        // rethrown once PerformClick returns. The window is closed only if act left it visible.
        Ui.OnDialog<BuyForm>(f => { try { act(f); } catch (Exception e) { err = e; } if (f.Visible) f.Close(); });
        button.PerformClick();
        // The caught exception stays as InnerException, so its stack trace is kept.
        if (err != null) throw new Exception("in the Buy window: " + err.Message, err);
    }

    static string Step(BuyForm f) => Ui.Get<object>(f, "step").ToString();
    static string Note(BuyForm f) => Ui.Get<string>(f, "note");
    static Field Name(BuyForm f) => Ui.Get<Field>(f, "name");
    static Btn Ok(BuyForm f) => Ui.Get<Btn>(f, "ok");
    static Dictionary<string, object> Order(BuyForm f) => Ui.Get<Dictionary<string, object>>(f, "order");
    static RowList Rows(BuyForm f) => Ui.Get<RowList>(f, "plans");
    static string Id(object plan) => Melvatec.Str((Dictionary<string, object>)plan, "id");
    static string[] Ids(BuyForm f) => Rows(f).Items.Select(it => Id(it.Tag)).ToArray();
    /// <summary>
    /// Waits until the form's planList field is set.
    /// </summary>
    static void Loaded(BuyForm f) => Ui.Until(() => Ui.Get<object>(f, "planList") != null);

    // A row picked as a user (or a screen reader) picks it.
    static void Pick(BuyForm f, string id) => Rows(f).AccessibilityObject.GetChild(Array.IndexOf(Ids(f), id)).DoDefaultAction();

    /// <summary>
    /// received is the total that has arrived, not an increment. Paying "4" and then "10" on a $10
    /// order completes it on the second call.
    /// </summary>
    static void Pay(Dictionary<string, object> order, string received) =>
        Ui.Call("POST", "/stub/orders/" + Melvatec.Str(order, "id") + "/pay", new Dictionary<string, object> { ["received"] = received });

    static Dictionary<string, object> Json(string s) => (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(s);

    // An order made by the test's own call and left open on this PC, as a closed window leaves it.
    static Dictionary<string, object> Kept(string plan)
    {
        // A new GUID key on every call is needed because the checkout answers a repeated key with
        // the order it already holds.
        var o = Json(Ui.Call("POST", "/app/code/checkout/orders?qr=png", new Dictionary<string, object> { ["plan"] = plan, ["name"] = "Kept", ["key"] = Guid.NewGuid().ToString() }));
        Melvatec.SaveOrder(new Dictionary<string, object> { ["id"] = o["id"], ["name"] = "Kept", ["label"] = "", ["renew"] = false });
        return o;
    }

    // The user's key press or click, through the control's own handler.
    static void Input(Control c, string handler, EventArgs e) =>
        c.GetType().GetMethod(handler, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(c, new object[] { e });

    /// <summary>
    /// GetField gives null for an unknown name, so a misspelt field ends in a
    /// NullReferenceException.
    /// </summary>
    static void Set(object o, string field, object v) =>
        o.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(o, v);

    // ---- jobs ----

    [Fact]
    public void BuyPaysSavesAndUsesTheNewPasscode()
    {
        using (var m = Ui.Main())
        {
            var login = Ui.All<LoginPage>(m).Single();
            string pass = null;
            Open(login.Buy, f =>
            {
                Loaded(f);
                // Daily tiers one per row; the balance steps share the last row (on $25); the budget plan is for renewals only.
                Assert.Equal(new[] { "day-5", "day-15", "day-40", "payg-25" }, Ids(f));
                Assert.Equal(new[] { "payg-10", "payg-25", "payg-50", "payg-100" }, Ui.Get<List<Dictionary<string, object>>>(f, "balances").Select(Id));
                Assert.Equal(0, Rows(f).Selected);
                // The slider (needs the real Steps): keys and the mouse move the row's plan; the sold-out step is marked.
                var slider = Ui.Get<Steps>(f, "slider");
                Assert.True(slider.Visible);
                // The slider walks the balances list, so index 1 is payg-25. Right moves it to
                // index 2, payg-50, which becomes the plan of row 3.
                Assert.Equal(1, slider.Index);
                Input(slider, "OnKeyDown", new KeyEventArgs(Keys.Right));
                Assert.Equal("payg-50", Id(Rows(f).Items[3].Tag));
                Assert.Equal(3, Rows(f).Selected);
                // End jumps to the last step, payg-100.
                Input(slider, "OnKeyDown", new KeyEventArgs(Keys.End));
                Assert.Equal("$100  ·  " + L.T("Sold out"), slider.Value);
                Assert.Equal(T.Warn, slider.ValueColor);
                Name(f).Text = "Laptop";
                Ok(f).PerformClick();
                Assert.Equal(L.T("This plan is sold out."), Note(f));
                // x = 0 lands on the first step, payg-10. Both down and up are sent, as a click
                // sends them.
                Input(slider, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 0, 30, 0));
                Input(slider, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 0, 30, 0));
                Assert.Equal("payg-10", Id(Rows(f).Items[3].Tag));
                Assert.Equal("", Note(f));
                Ok(f).PerformClick();
                Ui.Until(() => Step(f) == "Pay");
                var o = Order(f);
                Assert.Equal("10", Melvatec.Str(o, "amount"));
                Assert.Equal(Melvatec.Str(o, "address"), Ui.Get<Field>(f, "addr").Text);
                // The deadline should be about 30 minutes ahead, since the constructor set
                // OrderMs. The range allows up to a minute for the time taken so far.
                Assert.InRange(Ui.Get<long>(f, "deadline") - Melvatec.NowMs(), 29 * 60000, 30 * 60000);
                Assert.True(Ui.Get<Btn>(f, "copyAddr").Visible && Ui.Get<Btn>(f, "copyAmount").Visible);
                Assert.Equal(L.T("Cancel order"), Ui.Get<Btn>(f, "cancel").Text);
                Assert.Equal(Melvatec.Str(o, "id"), Melvatec.Str(Melvatec.LoadOrder(), "id"));

                Pay(o, "4");                                     // the page polls and shows the part that arrived
                Ui.Until(() => Melvatec.Str(Order(f), "received") == "4");
                Assert.Equal("Pay", Step(f));
                // "10" brings the total up to the $10 amount, so the stub marks the order ready
                // and issues a passcode.
                Pay(o, "10");
                Ui.Until(() => Step(f) == "Done");
                pass = Ui.Get<string>(f, "passcode");
                Assert.Equal(pass, Ui.Get<Field>(f, "code").Text);
                Assert.Equal(L.T("Use it"), Ok(f).Text);
                Ok(f).PerformClick();
            });
            // The stub's passcodes are "MC-" followed by 20 upper-case hex characters.
            Assert.StartsWith("MC-", pass);
            // "Use it" signs in with it; the stand-in's sign-in refuses every passcode.
            Ui.Until(() => Ui.Get<string>(Ui.All<LoginPage>(m).Single(), "status") == L.T("Passcode not accepted. Check the code; it may have expired or been revoked."));
            // Saved on this PC under its name (needs the saved-passcode store), and the order is done with.
            Assert.Contains(Melvatec.LoadSaved(), s => s.Name == "Laptop" && Melvatec.Unprotect(s.Secret) == pass);
            Assert.Null(Melvatec.LoadOrder());
        }
    }

    [Fact]
    public void CancelAsksFirstAndAClosedOrderComesBack()
    {
        using (var m = Ui.Main())
        {
            var buy = Ui.All<LoginPage>(m).Single().Buy;
            string id = null;
            Open(buy, f =>
            {
                Loaded(f);
                Name(f).Text = "Desk";
                Ok(f).PerformClick();
                Ui.Until(() => Step(f) == "Pay");
                var asked = false;
                // The handler is registered before the click that opens the dialog, as in Open. It
                // confirms through the dialog's own "Cancel order" button.
                Ui.OnDialog<Dlg>(d => { asked = true; Ui.All<Btn>(d).Single(b => b.Text == L.T("Cancel order")).PerformClick(); });
                Ui.Get<Btn>(f, "cancel").PerformClick();
                Assert.True(asked);
                Assert.Equal(DialogResult.None, f.DialogResult); // back to the plans: the window stays open
                Ui.Until(() => Step(f) == "Plans");
                Loaded(f);
                Assert.Equal(L.T("Order cancelled."), Note(f));
                Assert.Null(Melvatec.LoadOrder());
                Pick(f, "day-15");
                Ok(f).PerformClick();
                Ui.Until(() => Step(f) == "Pay");
                id = Melvatec.Str(Order(f), "id");
                Ok(f).PerformClick();                            // "Close": the order stays open
            });
            Open(buy, f =>
            {
                // The order left open by "Close" is still saved, so the new window opens on the
                // pay page.
                Assert.Equal("Pay", Step(f));
                Ui.Until(() => Order(f) != null);
                Assert.Equal(id, Melvatec.Str(Order(f), "id"));
                Assert.Equal("Desk", Ui.Get<string>(f, "orderName"));
                Assert.Equal("", Note(f));                      // not "Loading your order..." over the pay page's hint
            });
        }
    }

    [Fact]
    public void RenewOffersItsOwnKindAndFetchesUsageOnceRenewed()
    {
        using (var m = Ui.Main())
        {
            // dailyUsd together with a codeExpiresAt value makes a daily passcode. The theory
            // below shows such a passcode is offered only the day plans.
            var snap = new Dictionary<string, object> { ["dailyUsd"] = 15, ["usedTodayUsd"] = 2, ["codeExpiresAt"] = Melvatec.NowMs() + 86400000 };
            Ui.Enter(m, Ui.Session("tok-renew", snap));
            Set(m, "passcode", "MC-OLD");                       // as DoLogin keeps it after a sign-in
            Set(m, "label", "Desk");
            var renew = Ui.All<HomePage>(m).Single().Renew;
            Open(renew, f =>
            {
                Loaded(f);
                Assert.Equal(new[] { "day-5", "day-15", "day-40" }, Ids(f));
                Assert.False(Name(f).Visible);
                Ui.Get<Btn>(f, "other").PerformClick();         // "Buy a new passcode instead"
                Loaded(f);
                Assert.Equal(new[] { "day-5", "day-15", "day-40", "payg-25" }, Ids(f));
                Assert.True(Name(f).Visible);
            });
            Open(renew, f =>
            {
                Loaded(f);
                Pick(f, "day-40");
                Ok(f).PerformClick();
                Ui.Until(() => Step(f) == "Pay");
                Assert.True(Ui.Get<bool>(f, "orderRenew"));
                // Written past the stream, so only a fresh fetch of the usage finds it.
                Ui.Get<Dictionary<string, Dictionary<string, object>>>(Ui.Stub, "sessions")["tok-renew"]["dailyUsd"] = 55;
                // This must be at least day-40's price, or the order stays waiting and the step
                // never reaches Done.
                Pay(Order(f), "189");
                Ui.Until(() => Step(f) == "Done");
                Assert.True(f.Renewed);
                // For a renew order the stub sends "renewed" instead of a passcode.
                Assert.Null(Ui.Get<string>(f, "passcode"));
                Ok(f).PerformClick();
            });
            Ui.Until(() => Melvatec.Num(Ui.All<HomePage>(m).Single().Usage.Data, "dailyUsd") == 55, 3000);
            Assert.Null(Melvatec.LoadOrder());
        }
    }

    // ---- rules ----

    // A passcode is renewed only with plans of its own kind; "payg-25" stands for the balance row.
    [Theory]
    [InlineData("{dailyUsd: 15, codeExpiresAt: 1}", "day-5 day-15 day-40")]
    [InlineData("{totalUsd: 25, usedUsd: 3}", "payg-25")]
    [InlineData("{budgetInUsd: 25, budgetOutUsd: 25}", "budget-50")]
    [InlineData("{dailyUsd: 15}", "")]                          // a daily passcode without its end date
    [InlineData("{budgetInUsd: 25}", "")]                       // half a budget
    [InlineData("{totalUsd: 25, budgetInUsd: 5, budgetOutUsd: 5}", "")]
    public void RenewalOffersOnlyPlansThatFit(string usage, string ids)
    {
        // A form given a passcode, a label and a usage opens for renewal. The last three rows show
        // that incomplete or mixed usage gives no plans, the note, and a disabled OK.
        using (var f = new BuyForm("MC-OLD", "Desk", Json(usage)))
        {
            f.Show();
            Loaded(f);
            Assert.Equal(ids, string.Join(" ", Ids(f)));
            Assert.Equal(ids == "" ? L.T("This passcode can't be renewed in the app. Buy a new passcode instead.") : "", Note(f));
            Assert.Equal(ids != "", Ok(f).Enabled);
        }
    }

    [Fact]
    public void NameIsCheckedBeforeAnOrderIsMade()
    {
        // Null passcode, label and usage open the form for a new purchase.
        using (var f = new BuyForm(null, null, null))
        {
            f.Show();
            Loaded(f);
            // Empty and blank names get the "Enter a name" note. A slash, angle brackets or 41
            // characters get the character-rule note. The step stays on Plans each time, and no
            // order is saved.
            foreach (var bad in new[] { "", "   ", "a/b", "<b>", new string('a', 41) })
            {
                Name(f).Text = bad;
                Ok(f).PerformClick();
                Assert.Equal(bad.Trim() == "" ? L.T("Enter a name for the passcode, so you can tell it apart.")
                                              : L.T("Use 1 to 40 letters, numbers, spaces, dots, dashes or underscores."), Note(f));
                Assert.Equal("Plans", Step(f));
            }
            Assert.Null(Melvatec.LoadOrder());
            // The name is trimmed and inner runs of spaces become one, so "  Été   box_2.b-c " is
            // saved as "Été box_2.b-c". Accented letters pass the character rule.
            Name(f).Text = "  Été   box_2.b-c ";
            Ok(f).PerformClick();
            Ui.Until(() => Step(f) == "Pay");
            Assert.Equal("Été box_2.b-c", Melvatec.Str(Melvatec.LoadOrder(), "name"));
        }
    }

    // How a kept order can end while the window is away: each lands back on the plans with its line.
    [Theory]
    [InlineData("expired", "The order expired before a payment arrived.")]
    [InlineData("partial", "The order closed with {0} USDT received, short of the full amount. Contact support at melvatec.space with the order address: {1}")]
    [InlineData("cancelled", "Order cancelled.")]
    [InlineData("gone", "Your last order is no longer available.")]
    public void KeptOrderThatEndedReturnsToPlans(string how, string line)
    {
        // With 300 ms orders, the 400 ms pump below lets the expired and partial cases run out.
        // The other cases keep the 30 minutes.
        Ui.Stub.OrderMs = how == "expired" || how == "partial" ? 300 : Ui.Stub.OrderMs;
        var o = Kept("day-5");
        // "10" must stay below day-5's price, or this order would turn ready instead of closing
        // short.
        if (how == "partial") Pay(o, "10");
        if (how == "cancelled") Ui.Call("POST", "/app/code/checkout/orders/" + o["id"] + "/cancel", new Dictionary<string, object>());
        // The stub answers an id it does not hold with 404.
        if (how == "gone") Melvatec.SaveOrder(new Dictionary<string, object> { ["id"] = "gone", ["name"] = "Kept" });
        // 400 ms outlasts the 300 ms order time, so the stub's next view of the order reports it
        // expired.
        Ui.Pump(400);
        using (var f = new BuyForm(null, null, null))
        {
            f.Show();
            Loaded(f);
            // Each case gets the same arguments; only the partial line uses {0} (the received
            // total) and {1} (the order address).
            Assert.Equal(L.F(line, "10", o["address"]), Note(f));
            Assert.Null(Melvatec.LoadOrder());
        }
    }

    [Fact]
    public void PartlyPaidOrderCannotBeCancelled()
    {
        var o = Kept("day-5");
        // Any received amount above zero makes the stub refuse a cancel with 409. "10" is short of
        // the price, so the order is still waiting.
        Pay(o, "10");
        using (var f = new BuyForm(null, null, null))
        {
            f.Show();
            Ui.Until(() => Order(f) != null);
            Ui.OnDialog<Dlg>(d => Ui.All<Btn>(d).Single(b => b.Text == L.T("Cancel order")).PerformClick());
            Ui.Get<Btn>(f, "cancel").PerformClick();
            // This waits until the cancel request has come back, not just until it was sent.
            Ui.Until(() => !Ui.Get<bool>(f, "cancelling") && Ui.Get<Btn>(f, "cancel").Enabled);
            Assert.Equal(L.T("A payment was already detected, so this order cannot be cancelled."), Note(f));
            Assert.Equal("Pay", Step(f));
            Assert.Equal(Melvatec.Str(o, "id"), Melvatec.Str(Melvatec.LoadOrder(), "id"));
        }
    }

    [Fact]
    public void ACancelWaitingOnThePollOfAGoneOrderLeavesCloseWorking()
    {
        // The stub does not know this id, so once it is released the first poll gets 404.
        Melvatec.SaveOrder(new Dictionary<string, object> { ["id"] = "gone", ["name"] = "Kept" });
        // The stub serves every order call under lock(gate). Holding that same monitor keeps the
        // form's first poll unanswered while cancel is clicked.
        var gate = Ui.Get<object>(Ui.Stub, "gate");
        System.Threading.Monitor.Enter(gate);                          // the window's first poll waits on the stand-in
        var held = true;
        try
        {
            using (var f = new BuyForm(null, null, null))
            {
                f.Show();
                Ui.OnDialog<Dlg>(d => Ui.All<Btn>(d).Single(b => b.Text == L.T("Cancel order")).PerformClick());
                Ui.Get<Btn>(f, "cancel").PerformClick();
                // The poll is still outstanding here, so the cancel is held as pending.
                Assert.True(Ui.Get<bool>(f, "cancelPending"));
                // held records whether the lock is still taken. The finally block must not call
                // Monitor.Exit twice, since exiting a monitor this thread no longer holds throws
                // SynchronizationLockException.
                System.Threading.Monitor.Exit(gate); held = false;
                Ui.Until(() => Step(f) == "Plans");
                Loaded(f);
                Assert.Equal(L.T("Your last order is no longer available."), Note(f));
                // The pending cancel, resolved by the poll's 404, must not leave the button
                // disabled.
                Assert.True(Ui.Get<Btn>(f, "cancel").Enabled);
            }
        }
        finally { if (held) System.Threading.Monitor.Exit(gate); }
    }
}
