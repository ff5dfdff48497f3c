/*
 * Plain data holder for one server entry. Its fields are grouped by the kind of service that uses
 * them, plus a server type and a flag image that any entry can carry.
 */
using System.Windows;

namespace FenlaTo.Model
{
    public class ServersItem 
    {
        
        /*******************OPEN VPN */
       
        public string Name { get; set; } 
        public string Flag { get; set; }
        public string Cdn { get; set; }
      

        /********************************/

        /*     CISCO SERVICE      */
        public string Address { get; set; }
      


        /***************************/

        /*     PROXI SERVICE      */
        public string FingerPrint { get; set; }
        /***************************/

        
        public string ServerType { get; set; }
        public string FlagImage { get; set; }

        public ServersItem()
        {
        }

        /// <summary>
        /// Sets every property from the arguments. serverType comes first, before name, so
        /// positional callers must follow this order.
        /// </summary>
        public ServersItem(string serverType,string name, string flag, string cdn, string address, string fingerPrint, string flagImage)
        {
            ServerType = serverType;
            Name = name;
            Flag = flag;
            Cdn = cdn;
            Address = address;
            FingerPrint = fingerPrint;
            FlagImage = flagImage;
        }
    }

   
}
