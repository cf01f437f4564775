/*
 * Describes one chart history update: the selection mode, the selected month, the months to
 * display, and a time.
 */
using System;
using System.Collections.Generic;
using VolCurveManager.Enums;

namespace VolCurveManager.Models
{
    public class ChartHistoryUpdateArgs
    {
        public SelectionMode Mode { get; set; }

        public string SelectedMonth { get; set; }

        public List<string> DisplayMonth { get; set; }

        public DateTime Time { get; set; }
    }
}
