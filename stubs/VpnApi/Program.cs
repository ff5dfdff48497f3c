// Stand-in for the provider's API, which can't be had. It answers VPN's requests from vpnapi.txt
// beside it, in the program's own protocol (RC4 and Base64 bodies both ways, through VPN's
// Rc4Helper, and {code, data, message} replies with code 0 on success): the API's addresses and
// links, the update offer, account and guest sign-in, the user's time left, the lines, the
// free-time claim and the xray configuration of a line. A second port on loopback answers "OK"
// to the program's server probe.
// Usage: VpnApi http://127.0.0.1:8766
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using VPN.common;

namespace VpnApi
{
    static class Program
    {
        private const int LocalPort = 10808;
        private static readonly string[] Keys = { "upgrade", "login", "user_info", "line_list", "receive", "connect_info" };
        private static readonly List<Account> accounts = new List<Account>();
        private static string[][] data;
        private static string address;
        private static int probePort;

        private class Account
        {
            public string Name, Password, UserType, Device;
            public string Token = Guid.NewGuid().ToString("N");
            public long Seconds;
            public int Received;
            public DateTime Since = DateTime.UtcNow;
            public long Left => Math.Max(0, Seconds - (long)(DateTime.UtcNow - Since).TotalSeconds);
        }

        static void Main(string[] args)
        {
            address = args[0].TrimEnd('/');
            data = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "vpnapi.txt")).Where(l => l.Length > 0 && !l.StartsWith("#")).Select(l => l.Split(';')).ToArray();
            foreach (string[] f in Rows("account"))
            {
                accounts.Add(new Account { Name = f[1], Password = f[2], UserType = "1", Seconds = long.Parse(f[3]) });
            }
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            probePort = ((IPEndPoint)probe.LocalEndpoint).Port;
            Task.Run(() =>
            {
                while (true)
                {
                    using TcpClient client = probe.AcceptTcpClient();
                    client.GetStream().Write(Encoding.ASCII.GetBytes("OK"));
                }
            });
            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            WebApplication app = builder.Build();
            app.MapPost("/api/{key}", async (string key, HttpRequest request) =>
            {
                JObject sent = JObject.Parse(Rc4Helper.Decrypt(await new StreamReader(request.Body).ReadToEndAsync()));
                JObject reply;
                lock (accounts)
                {
                    reply = Answer(key, sent);
                }
                Console.WriteLine(key + ": " + ((int)reply["code"] == 0 ? "ok" : reply["message"]));
                return Rc4Helper.Encrypt(reply.ToString());
            });
            Console.WriteLine("VPN API stand-in on " + address + ", probe port " + probePort);
            app.Run(address);
        }

        private static IEnumerable<string[]> Rows(string kind) => data.Where(f => f[0] == kind);

        private static JObject Ok(JToken answer) => new JObject { ["code"] = 0, ["data"] = answer, ["message"] = "" };

        private static JObject Refuse(string message) => new JObject { ["code"] = 1, ["message"] = message };

        private static JObject Answer(string key, JObject request)
        {
            Account user = accounts.FirstOrDefault(a => a.Token == (string)request["token"]);
            if (key != "geturl" && !Keys.Contains(key))
            {
                return Refuse("Unknown request");
            }
            if (key == "geturl")
            {
                JObject path = new JObject { ["link"] = new JObject(Rows("link").Select(f => new JProperty(f[1], f[2]))) };
                foreach (string k in Keys)
                {
                    path[k] = new JObject { ["url"] = "/api/" + k };
                }
                return Ok(new JObject { ["domain"] = new JArray(address), ["path"] = path });
            }
            if (key == "upgrade")
            {
                string[] newest = Rows("version").First();
                return Ok(Version.Parse(newest[1]) > Version.Parse((string)request["version"])
                    ? new JObject { ["up"] = 1, ["summary"] = newest[2], ["down_load_url"] = newest[3], ["force"] = newest[4] }
                    : new JObject { ["up"] = 0 });
            }
            if (key == "login" && request["username"] == null)
            {
                string device = (string)request["macid"];
                user = accounts.FirstOrDefault(a => a.UserType == "0" && a.Device == device);
                if (user == null)
                {
                    user = new Account { Name = "guest-" + device.Substring(0, Math.Min(6, device.Length)), UserType = "0", Device = device };
                    accounts.Add(user);
                }
                return Ok(UserInfo(user));
            }
            if (key == "login")
            {
                user = accounts.FirstOrDefault(a => a.UserType == "1" && a.Name == (string)request["username"]);
                return user != null && user.Password == (string)request["password"] ? Ok(UserInfo(user)) : Refuse("Wrong username or password");
            }
            if (key == "line_list")
            {
                return Ok(new JArray(Rows("line").Select(f => new JObject
                {
                    ["id"] = f[1], ["flag"] = f[2], ["title"] = f[3], ["is_free"] = int.Parse(f[4]),
                    ["usable"] = int.Parse(f[5]), ["summary"] = f[6], ["ping"] = f[7]
                })));
            }
            if (user == null)
            {
                return Refuse("Please sign in again");
            }
            if (key == "user_info")
            {
                return Ok(UserInfo(user));
            }
            if (key == "receive")
            {
                if (user.Received == 1)
                {
                    return Refuse("The free time has already been claimed");
                }
                user.Seconds += long.Parse(Rows("free").First()[1]);
                user.Received = 1;
                return Ok(UserInfo(user));
            }
            return ConnectInfo(user, request);
        }

        private static JObject UserInfo(Account user)
        {
            long left = user.Left;
            return new JObject
            {
                ["token"] = user.Token, ["uuid"] = user.Token, ["username"] = user.Name, ["usertype"] = user.UserType,
                ["left_time"] = left, ["left_time_pc"] = $"{left / 3600}h {left % 3600 / 60}m",
                ["vip_time_"] = DateTime.Now.AddSeconds(left).ToString("yyyy-MM-dd HH:mm"), ["received"] = user.Received, ["need_bind"] = 0
            };
        }

        // A member line needs time left, else type "1" (the program offers free time). Otherwise the
        // first of the line's servers not yet ignored goes into an xray configuration, whose SOCKS
        // port the program points the system proxy at.
        private static JObject ConnectInfo(Account user, JObject request)
        {
            string[] line = Rows("line").FirstOrDefault(f => f[1] == (string)request["line_id"]);
            if (line == null)
            {
                return Refuse("This line does not exist");
            }
            if (line[4] == "0" && user.Left == 0)
            {
                return Ok(new JObject { ["type"] = "1" });
            }
            List<string> ignored = ((string)request["ignore_server_ids"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
            string[] server = Rows("server").FirstOrDefault(f => f[2] == line[1] && !ignored.Contains(f[1]));
            if (server == null)
            {
                return Refuse("No server of this line answers");
            }
            ignored.Add(server[1]);
            JArray rules = new JArray();
            if ((string)request["mode"] == "1")
            {
                foreach (string[] rule in Rows("rule"))
                {
                    rules.Add(new JObject { ["type"] = "field", [rule[1]] = new JArray(rule[2].Split(',')), ["outboundTag"] = "direct" });
                }
            }
            JObject config = new JObject
            {
                ["log"] = new JObject { ["loglevel"] = "warning" },
                ["inbounds"] = new JArray(new JObject
                {
                    ["tag"] = "socks", ["listen"] = "127.0.0.1", ["port"] = LocalPort, ["protocol"] = "socks",
                    ["settings"] = new JObject { ["udp"] = true }
                }),
                ["outbounds"] = new JArray(
                    new JObject
                    {
                        ["tag"] = "proxy", ["protocol"] = "vmess",
                        ["settings"] = new JObject { ["vnext"] = new JArray(new JObject
                        {
                            ["address"] = server[3], ["port"] = int.Parse(server[4]), ["users"] = new JArray(new JObject { ["id"] = server[5], ["security"] = "auto" })
                        }) }
                    },
                    new JObject { ["tag"] = "direct", ["protocol"] = "freedom" }),
                ["routing"] = new JObject { ["domainStrategy"] = "AsIs", ["rules"] = rules }
            };
            return Ok(new JObject
            {
                ["config"] = new JObject { ["config"] = config, ["local_port"] = LocalPort },
                ["test"] = new JObject { ["server_ip"] = IPAddress.Loopback.ToString(), ["server_port"] = probePort, ["connectTimeout"] = 3000 },
                ["ignore_server_ids"] = string.Join(",", ignored)
            });
        }
    }
}
