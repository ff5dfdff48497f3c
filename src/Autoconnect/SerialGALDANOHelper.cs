/*
 * Keeps the server list in memory as a dictionary keyed by server name and stores it as XML beside
 * the phone book. The dictionary is loaded when the class is first used, GALDANOListHelper clears
 * and refills it, and Save writes its values back.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace VPN
{
    // The server list the account may use, kept beside the phone book between runs.
    public static class SerialGALDANOHelper
    {
        /// <summary>
        /// Same path as the phone book with the extension swapped, so a phone book at vpn.pbk gives
        /// vpn.xml.
        /// </summary>
        static readonly string ListPath = Path.ChangeExtension(Form1.PBKPath, "xml");
        static readonly XmlSerializer Serializer = new XmlSerializer(typeof(List<GALDANOInfoEntity>));

        /// <summary>
        /// Static initializers run in textual order, so ListPath and Serializer are already set
        /// when Load runs here; moving this field above them would hand Load nulls.
        /// </summary>
        public static Dictionary<string, GALDANOInfoEntity> EnableList = Load();

        public static void Save()
        {
            using (StreamWriter writer = new StreamWriter(ListPath))
            {
                Serializer.Serialize(writer, EnableList.Values.ToList());
            }
        }

        static Dictionary<string, GALDANOInfoEntity> Load()
        {
            if (!File.Exists(ListPath))
            {
                return new Dictionary<string, GALDANOInfoEntity>();
            }
            using (StreamReader reader = new StreamReader(ListPath))
            {
                // ToDictionary throws on a null or repeated Servername, so such a file fails to
                // load.
                return ((List<GALDANOInfoEntity>)Serializer.Deserialize(reader)).ToDictionary(s => s.Servername);
            }
        }
    }
}
