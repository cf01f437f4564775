/*
 * Per-line display settings for a chart: brush, name, thickness, and visibility.
 */
using System.Windows.Media;

namespace VolCurveManager.Models
{
    public class ChartLineControl
    {
        public SolidColorBrush LineColor { get; set; }

        public string Name { get; set; }

        public int LineThickness { get; set; }

        public bool IsLineVisible { get; set; }
    }
}
