using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Microsoft.Win32;

namespace VPN
{
    // Fetches the servers an account may use from the provider's list service and writes a
    // phone-book entry for each protocol a server offers.
    public static class GALDANOListHelper
    {
        public static int nextAppVersion = 0;
        static readonly string DefaultListUrl = "https://portal.example/reseller/getlist.php";
        static readonly string[] Protocols = { "PPTP", "L2TP", "SSTP" };

        // The service answers with the next app version on the first line, then one server a
        // line: Country;PPTP;L2TP;SSTP;Status;L2TPipsec;Ip;IPmask;Demo;Servername.
        public static void GetUSAIPVPNS(string login, string password, string resellerId)
        {
            string[] lines;
            try
            {
                using (WebClient client = new WebClient())
                {
                    NameValueCollection form = new NameValueCollection { { "login", login }, { "password", password }, { "reseller", resellerId } };
                    lines = Encoding.UTF8.GetString(client.UploadValues(ListUrl(), form)).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            catch (WebException)
            {
                // The service can't be reached: the list stays as it was.
                return;
            }

            nextAppVersion = int.Parse(lines[0]);
            SerialGALDANOHelper.EnableList.Clear();
            StringBuilder phoneBook = new StringBuilder();
            foreach (string[] f in lines.Skip(1).Select(l => l.Split(';')))
            {
                GALDANOInfoEntity server = new GALDANOInfoEntity
                {
                    Country = f[0], PPTP = f[1], L2TP = f[2], SSTP = f[3], Status = f[4],
                    L2TPipsec = f[5], Ip = f[6], IPmask = f[7], Demo = f[8], Servername = f[9]
                };
                SerialGALDANOHelper.EnableList[server.Servername] = server;
                for (int i = 0; i < Protocols.Length; i++)
                {
                    if (f[i + 1] == "1")
                    {
                        phoneBook.AppendFormat("[{0} {1}]\r\nType=2\r\nPhoneNumber={2}\r\n\r\n", Protocols[i], server.Country, server.Ip);
                    }
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Form1.PBKPath));
            File.WriteAllText(Form1.PBKPath, phoneBook.ToString());
        }

        static string ListUrl()
        {
            return Registry.CurrentUser.CreateSubKey(Form1.RegRoot).GetValue("listurl", DefaultListUrl).ToString();
        }
    }
}
