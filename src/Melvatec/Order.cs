// SKELETON: the open order, kept on this PC (BuyForm).
using System.Collections.Generic;

static partial class Melvatec {
    public static Dictionary<string, object> LoadOrder() { return null; }
    public static void SaveOrder(Dictionary<string, object> order) { }
    public static void ClearOrder() { }
}
