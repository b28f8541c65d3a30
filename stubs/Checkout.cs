// SKELETON: the checkout part of the stand-in (see StubServer.cs).
using System.Net;

public partial class StubServer
{
    bool Checkout(HttpListenerContext c, string path) { return false; }
}
