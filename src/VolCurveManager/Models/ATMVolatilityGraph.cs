/*
 * Holds the state of the ATM volatility chart: the selected period, display modes, loading flag,
 * visible index range, the series, selector and annotation collections, and the axis label
 * providers.
 */
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;
using System.Collections.ObjectModel;
using VolCurveManager.Providers;
using VolCurveManager.ViewModels;

namespace VolCurveManager.Models
{
    public class ATMVolatilityGraph
    {
        public int ChartPeriod { get; set; }

        public bool IsPercentageMode { get; set; }

        public bool IsOneDayMode { get; set; }

        public bool IsLoading { get; set; }

        /// <summary>
        /// An index range, so it counts points by position rather than by time.
        /// </summary>
        public IndexRange VisibleRange { get; set; }

        public ObservableCollection<LineRenderableSeriesViewModel> ChartSeries { get; set; }

        public ObservableCollection<ChartLineControlViewModel> SelectorItem { get; set; }

        public ObservableCollection<AxisMarkerAnnotationViewModel> Annotations { get; set; }

        public CategoryDateTimeAxisLabelProvider XAxisLabelProvider { get; set; }

        /// <summary>
        /// Declared as the base label provider, so either the percentage or the raw formatter shown
        /// here can be assigned.
        /// </summary>
        public LabelProviderBase YAxisLabelProvider { get; set; }
    }
}
