/*
 * Names a line and gives its color and thickness; the color is a Color, not a brush.
 */
using System.Windows.Media;

namespace VolCurveManager.Models
{
    /// <summary>
    /// 線條資訊
    /// </summary>
    class LineInfo
    {
        public string Name { get; set; }

        public Color LineColor { get; set; }

        public int LineThickness { get; set; }
    }
}
