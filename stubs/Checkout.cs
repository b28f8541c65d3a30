// The checkout part of the stand-in: the plan catalogue (plans.json beside the program) and orders.
// It is billing: an order stays "waiting" until a test's own call pays it, or expires on time.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;

public partial class StubServer
{
    /// <summary>How long an order waits for its payment, in ms; in-process tests shorten it.</summary>
    public long OrderMs = 30 * 60 * 1000;

    class Order
    {
        public string Id, Key, Plan, PlanName, Renew, Amount, Received = "0", Passcode, Status = "waiting";
        public long Ends;
        public bool Cancelled;
    }

    readonly Dictionary<string, Order> orders = new Dictionary<string, Order>();
    // A blank QR: one white pixel, drawn scaled by the app.
    const string Qr = "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGP4DwABAQEAsTj2FAAAAABJRU5ErkJggg==";

    static List<Dictionary<string, object>> Plans()
    {
        var f = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plans.json");
        return ((object[])((Dictionary<string, object>)Ser.DeserializeObject(File.ReadAllText(f)))["plans"]).Cast<Dictionary<string, object>>().ToList();
    }

    static decimal Dec(string s) { decimal d; return decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out d) ? d : 0; }

    long Now() { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }

    // What the app reads; an unpaid order turns expired once its time is up (call under the gate).
    Dictionary<string, object> View(Order o)
    {
        if (o.Status == "waiting" && Now() >= o.Ends) o.Status = "expired";
        var v = new Dictionary<string, object> { { "id", o.Id }, { "status", o.Status }, { "amount", o.Amount }, { "address", "0x" + o.Id.Substring(0, 40) },
            { "qrPng", Qr }, { "expiresIn", Math.Max(0, o.Ends - Now()) }, { "received", o.Received }, { "planName", o.PlanName } };
        if (o.Renew != null) v["renew"] = true;
        if (o.Status == "ready") { if (o.Renew != null) v["renewed"] = true; else v["passcode"] = o.Passcode; }
        if (o.Cancelled) v["cancelled"] = true;
        return v;
    }

    bool Checkout(HttpListenerContext c, string path)
    {
        var m = c.Request.HttpMethod;
        var parts = path.Split('/');
        const string Base = "/app/code/checkout";
        if (m == "GET" && path == Base + "/plans") Json(c, 200, new Dictionary<string, object> { { "plans", Plans() } });
        else if (m == "POST" && path == Base + "/orders")
        {
            var b = Body(c);
            var plan = Plans().FirstOrDefault(p => b.ContainsKey("plan") && Equals(p["id"], b["plan"]) && !p.ContainsKey("soldOut"));
            var key = b.ContainsKey("key") ? b["key"] as string : null;
            var name = b.ContainsKey("name") ? b["name"] as string : null;
            if (plan == null || string.IsNullOrEmpty(key) || string.IsNullOrWhiteSpace(name)) { Error(c, 400, "Invalid request."); return true; }
            lock (gate)
            {
                // The same key answers the same order: a retry after a lost answer makes no second one.
                var o = orders.Values.FirstOrDefault(x => x.Key == key);
                if (o == null)
                {
                    var id = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
                    o = orders[id] = new Order { Id = id, Key = key, Plan = (string)plan["id"], PlanName = (string)plan["name"], Amount = (string)plan["price"],
                        Renew = b.ContainsKey("renew") ? b["renew"] as string : null, Ends = Now() + OrderMs };
                }
                Json(c, 200, View(o));
            }
        }
        else if (parts.Length >= 6 && path.StartsWith(Base + "/orders/") || m == "POST" && parts.Length == 5 && parts[1] == "stub" && parts[2] == "orders" && parts[4] == "pay")
        {
            var stub = parts[1] == "stub";
            var id = stub ? parts[3] : parts[5];
            var cancel = !stub && parts.Length == 7 && parts[6] == "cancel" && m == "POST";
            if (!stub && !cancel && (parts.Length != 6 || m != "GET")) return false;
            var b = m == "POST" ? Body(c) : null;
            lock (gate)
            {
                Order o;
                if (!orders.TryGetValue(id, out o)) { Error(c, 404, "Order not found."); return true; }
                View(o);
                if (stub)
                {
                    // The test's payment: what has arrived so far; the full amount completes the order.
                    o.Received = Convert.ToString(b["received"], CultureInfo.InvariantCulture);
                    if (o.Status == "waiting" && Dec(o.Received) >= Dec(o.Amount))
                    {
                        o.Status = "ready";
                        o.Passcode = "MC-" + Guid.NewGuid().ToString("N").Substring(0, 20).ToUpperInvariant();
                    }
                }
                else if (cancel)
                {
                    if (o.Status != "waiting") { Error(c, 409, "Could not cancel the order."); return true; }
                    if (Dec(o.Received) > 0) { Error(c, 409, "A payment was already detected, so this order cannot be cancelled."); return true; }
                    o.Status = "expired";
                    o.Cancelled = true;
                }
                Json(c, 200, View(o));
            }
        }
        else return false;
        return true;
    }
}
