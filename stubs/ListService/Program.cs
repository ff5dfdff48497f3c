// Stand-in for the provider's server-list service. It answers a POST of login, password and
// reseller with the next app version and the servers that account may use, from a data file:
// a wrong password gets no servers, the demo account gets the Demo servers only.
// Usage: ListService.exe http://127.0.0.1:8765/ listservice.txt
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace ListService
{
    static class Program
    {
        static void Main(string[] args)
        {
            string[][] data = File.ReadAllLines(args[1]).Where(l => l.Length > 0 && !l.StartsWith("#")).Select(l => l.Split(';')).ToArray();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("List service on " + args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                byte[] reply = Encoding.UTF8.GetBytes(Answer(data, HttpUtility.ParseQueryString(body)));
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }

        static string Answer(string[][] data, System.Collections.Specialized.NameValueCollection form)
        {
            string login = form["login"];
            bool known = data.Any(f => f[0] == "account" && f[1] == login && f[2] == form["password"]);
            IEnumerable<string[]> servers = data.Where(f => f[0] == "server" && known && (login != "demo" || f[9] == "1"));
            StringBuilder answer = new StringBuilder(data.First(f => f[0] == "version")[1] + "\n");
            foreach (string[] server in servers)
            {
                answer.Append(string.Join(";", server.Skip(1)) + "\n");
            }
            Console.WriteLine(login + ": " + servers.Count() + " servers");
            return answer.ToString();
        }
    }
}
