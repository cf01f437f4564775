/*
 * Holds one trading session's open and close times.
 */
using System;

namespace VolCurveManager.Models
{
    public class TradingTimeInfo
    {
        public DateTime OpenTime { get; set; }

        public DateTime CloseTime { get; set; }
    }
}
