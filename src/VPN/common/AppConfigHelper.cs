/*
 * Stores string settings as a flat JSON object in app_config.json in the program's base directory.
 * Each GetVal and SetVal reads the whole file again, and SetVal rewrites it under the same lock,
 * so two writers in this process don't drop each other's keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace VPN.common
{
    // Settings kept between runs, in a JSON file beside the program.
    public static class AppConfigHelper
    {
        private static readonly string configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app_config.json");
        private static readonly object fileLock = new object();

        public static string GetVal(string key, string defaultValue)
        {
            // A missing file or key gives defaultValue.
            return Read().TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void SetVal(string key, string value)
        {
            lock (fileLock)
            {
                // Read takes fileLock again; a Monitor lock can be re-entered by the thread that
                // holds it, so this does not deadlock.
                var values = Read();
                values[key] = value;
                File.WriteAllText(configFile, JsonConvert.SerializeObject(values));
            }
        }

        private static Dictionary<string, string> Read()
        {
            lock (fileLock)
            {
                if (!File.Exists(configFile))
                {
                    return new Dictionary<string, string>();
                }
                // A file holding JSON null deserializes to null and is replaced by an empty
                // dictionary.
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(configFile)) ?? new Dictionary<string, string>();
            }
        }
    }
}
