using System.Collections.ObjectModel;

namespace VolCurveManager.Models
{
    /// <summary>
    /// Toolbar state: the stock-split display and control flags, and a month list.
    /// </summary>
    public class VCMToolbar
    {
        public bool IsDisplayStockSplit { get; set; }

        public bool IsVisibleStockSplitControl { get; set; }

        public ObservableCollection<object> MonthList { get; set; }
    }
}
