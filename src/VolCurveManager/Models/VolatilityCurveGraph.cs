/*
 * Holds the volatility curve chart's selector items, series and annotations, plus the strike axis
 * label provider.
 */
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System.Collections.ObjectModel;
using VolCurveManager.Providers;
using VolCurveManager.ViewModels;

namespace VolCurveManager.Models
{
    public class VolatilityCurveGraph
    {
        public ObservableCollection<ChartLineControlViewModel> SelectorItem { get; set; }

        public ObservableCollection<LineRenderableSeriesViewModel> ChartSeries { get; set; }

        public ObservableCollection<AxisMarkerAnnotationViewModel> Annotations { get; set; }

        /// <summary>
        /// Labels only the strikes in its map, so the map must be filled before the chart draws
        /// labels.
        /// </summary>
        public StrikeAxisLabelProvider StrikeAxisLabelProvider { get; set; }
    }
}
