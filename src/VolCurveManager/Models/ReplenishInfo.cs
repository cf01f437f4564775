/*
 * Stores the last time and the last IV value for a series.
 */
using System;

namespace VolCurveManager.Models
{
    internal class ReplenishInfo
    {
        public DateTime LastTime { get; set; }

        public double LastIV { get; set; }
    }
}
