/*
 * Data holder for a service's name, image and Flags set, filled through either constructor or the
 * property setters.
 */
using System;

namespace FenlaTo.Model
{
    public class ServiceItem
    {
        public string Name { get; set; }
        public string Image { get; set; }
        public Flags Flags { get; set; }

        public ServiceItem()
        {
        }

        public ServiceItem(string name, string image,Flags flags)
        {
            Name = name;
            Image = image;
            this.Flags = flags;
        }
    }
}
