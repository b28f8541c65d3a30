// SKELETON: the update part of the stand-in (see StubServer.cs).
using System.Net;

public partial class StubServer
{
    bool Update(HttpListenerContext c, string path) { return false; }
}
