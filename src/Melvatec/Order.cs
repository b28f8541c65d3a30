// The open order, kept on this PC (BuyForm): it lives on the server, so only what finds it again is kept.
using System.Collections.Generic;
using System.IO;

static partial class Melvatec {
    const string OrderFile = "order.json";

    /// <summary>The open order {id, name, label, renew}, or null when there is none.</summary>
    public static Dictionary<string, object> LoadOrder() { return Obj(ReadFile(OrderFile)); }
    // Never throws: the order is on the server either way; unsaved, it just won't come back on its own.
    public static void SaveOrder(Dictionary<string, object> order) { try { WriteFile(OrderFile, order); } catch { } }
    public static void ClearOrder() { try { File.Delete(Path.Combine(Dir, OrderFile)); } catch { } }
}
