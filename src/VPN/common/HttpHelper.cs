/*
 * Shared helpers for the request classes: the common request fields, the encrypt and decrypt
 * wrappers around Rc4Helper, and storing a user reply in AppConfig.User. Also a Unix-seconds clock
 * and a wait loop that keeps the UI pumping.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using VPN.model;

namespace VPN.common
{
    public class HttpHelper
    {
        /// <summary>
        /// Built fresh on each call, so the timestamp is the moment of the call; callers add their
        /// own keys to the returned dictionary.
        /// </summary>
        public static Dictionary<string, object> BaseParams()
        {
            return new Dictionary<string, object>
            {
                { "brand_id", AppConfig.brand_id },
                { "spread_id", AppConfig.spread_id },
                { "type", "1" },
                { "channel", AppConfig.channel },
                { "version", AppConfig.appversion },
                { "macid", FenlaTo.Helpers.DeviceIDHelper.GetDeviceID() },
                { "lang", AppConfig.lang },
                { "timestamp", GetTS() }
            };
        }

        public static void SetUser(string info, MainWindow mainWindow = null)
        {
            // Null or empty info leaves AppConfig.User as it was, and so does any parse or
            // conversion error, which the empty catch swallows.
            if (!string.IsNullOrEmpty(info))
            {
                try
                {
                    var jObj = JObject.Parse(info);
                    // The user object is replaced whole; Token and UserStr both take the reply's
                    // token field.
                    AppConfig.User = new ZALDELIAUser
                    {
                        Name = jObj.Value<string>("username"),
                        VipTime = jObj.Value<string>("vip_time_"),
                        VipTimeHour = jObj.Value<string>("left_time_pc"),
                        Token = jObj.Value<string>("token"),
                        Received = jObj.Value<int>("received"),
                        TimeLeft = jObj.Value<int>("left_time"),
                        UserType = jObj.Value<string>("usertype"),
                        NeedBind = jObj.Value<int>("need_bind"),
                        UUID = jObj.Value<string>("uuid"),
                        UserStr = jObj.Value<string>("token")
                    };

                    SetReceive(mainWindow);
                }
                catch (Exception)
                {
                }
            }
        }

        public static void SetReceive(MainWindow mainWindow = null)
        {
        }

        public static string EncryptParamsForString(string args)
        {
            // Empty input skips encryption and returns an empty string, so an empty body is sent
            // as is.
            if (string.IsNullOrEmpty(args))
            {
                return "";
            }
            return Rc4Helper.Encrypt(args);
        }

        public static string DecryptResult(string result)
        {
            if (string.IsNullOrEmpty(result))
            {
                return string.Empty;
            }
            return Rc4Helper.Decrypt(result);
        }

        public static string GetTS()
        {
            // Whole seconds since the Unix epoch in UTC, with the fraction cut off: 90.7 seconds
            // after the epoch gives 90.
            long timestamp = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            return timestamp.ToString();
        }

        public static void Delay(int milliSecond)
        {
            // Spins until milliSecond ticks of Environment.TickCount have passed, calling
            // DispatcherHelper.DoEvents on each pass; zero or a negative value returns at once.
            int start = Environment.TickCount;
            while (Math.Abs(Environment.TickCount - start) < milliSecond)
            {
                DispatcherHelper.DoEvents();
            }
        }
    }
}
