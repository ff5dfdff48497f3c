/*
 * Data holder that pairs a count, kept as a string, with a list of strings.
 */
using System;
using System.Collections.Generic;

namespace FenlaTo.Model
{
    public class Flags
    {
        public string Count { get; set; }
        public List<string> FlagList { get; set; }
    }
}
