using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using VPN.common;

namespace VPN.Tests
{
    // The provider's API on a loopback port: RC4 and Base64 bodies both ways, as the program
    // speaks them. The handler gets the request's path and JSON and returns the reply's JSON.
    public sealed class LoopbackApi : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public LoopbackApi(Func<string, string, string> handler)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Address = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
            probe.Stop();
            listener.Prefixes.Add(Address + "/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    string request = Rc4Helper.Decrypt(new StreamReader(context.Request.InputStream).ReadToEnd());
                    byte[] reply = Encoding.UTF8.GetBytes(Rc4Helper.Encrypt(handler(context.Request.Url.AbsolutePath, request)));
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                }
            });
        }

        public string Address { get; }

        // Nothing listens here: a request to it fails at once.
        public static string DeadAddress => "http://127.0.0.1:1";

        public void Dispose()
        {
            listener.Close();
        }
    }
}
