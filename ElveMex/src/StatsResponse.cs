/*
 * Holds a stats reply: identifying strings, an optional power value, and Consumo entries keyed by
 * string.
 */
using System;
using System.Collections.Generic;

namespace ElveMex
{
    public class StatsResponse
    {

        public string reference { get; set; }
        /// <summary>
        /// Stays null when no power is given, so null differs from a real 0.
        /// </summary>
        public Nullable<int> power { get; set; }
        public string rate { get; set; }
        public string serial { get; set; }
        public string mode { get; set; }
        public Dictionary<string, Consumo> data { get; set; }
    }

}
