// Stand-in for SciChart's view models, ranges, markers, label providers and mouse arguments
// (SciChart.Charting.Model.*, SciChart.Data.Model, SciChart.Core.*, ...): plain holders of what
// VolCurveManager sets and reads; SciChart is a renderer, so nothing here draws.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PointMarkers;

[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals")]
[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.Axes")]
[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.ChartModifiers")]

namespace SciChart.Charting
{
    public enum ActionType
    {
        Zoom,
        Pan
    }
}

namespace SciChart.Charting.Model.ChartSeries
{
    public class LineRenderableSeriesViewModel
    {
        public IDataSeries DataSeries { get; set; }

        public BasePointMarker PointMarker { get; set; }

        public Color Stroke { get; set; }

        public int StrokeThickness { get; set; } = 1;

        public bool IsVisible { get; set; } = true;
    }

    public class AxisMarkerAnnotationViewModel
    {
        public Brush Background { get; set; }

        public Brush Foreground { get; set; }

        public bool IsHidden { get; set; }

        public IComparable Y1 { get; set; }
    }
}

namespace SciChart.Charting.Model.ChartData
{
    public class SeriesInfo
    {
        public string SeriesName { get; set; }

        public bool IsVisible { get; set; }

        public IComparable XValue { get; set; }

        public IComparable YValue { get; set; }
    }
}

namespace SciChart.Charting.Visuals.PointMarkers
{
    public abstract class BasePointMarker : FrameworkElement
    {
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(nameof(Stroke), typeof(Color), typeof(BasePointMarker));

        public Color Stroke
        {
            get { return (Color)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }
    }

    public class EllipsePointMarker : BasePointMarker
    {
        public Color Fill { get; set; }
    }

    public class SpritePointMarker : BasePointMarker
    {
        public ControlTemplate PointMarkerTemplate { get; set; }
    }
}

namespace SciChart.Charting.Visuals.Axes.LabelProviders
{
    public abstract class LabelProviderBase
    {
        public virtual string FormatLabel(IComparable dataValue)
        {
            return dataValue?.ToString() ?? string.Empty;
        }

        public virtual string FormatCursorLabel(IComparable dataValue)
        {
            return FormatLabel(dataValue);
        }
    }
}

namespace SciChart.Data.Model
{
    public interface IRange
    {
        IComparable Min { get; set; }

        IComparable Max { get; set; }
    }

    /// <summary>A range of point indexes, as a category axis shows them.</summary>
    public class IndexRange : IRange
    {
        public IndexRange(int iMin, int iMax)
        {
            Min = iMin;
            Max = iMax;
        }

        public int Min { get; set; }

        public int Max { get; set; }

        IComparable IRange.Min
        {
            get { return Min; }
            set { Min = Convert.ToInt32(value); }
        }

        IComparable IRange.Max
        {
            get { return Max; }
            set { Max = Convert.ToInt32(value); }
        }
    }

    public static class RangeFactory
    {
        public static IRange NewRange(Type objRangeType, IComparable min, IComparable max)
        {
            // Only IndexRange is built here and any other range type throws NotSupportedException,
            // whereas SciChart's RangeFactory also builds its other range types, such as
            // DoubleRange.
            if (objRangeType != typeof(IndexRange))
            {
                throw new NotSupportedException(objRangeType.Name);
            }
            return new IndexRange(Convert.ToInt32(min), Convert.ToInt32(max));
        }
    }
}

namespace SciChart.Core.Extensions
{
    public static class DoubleExtensions
    {
        public static bool IsNaN(this double dValue)
        {
            return double.IsNaN(dValue);
        }
    }
}

namespace SciChart.Core.Utility.Mouse
{
    public enum MouseModifier
    {
        None,
        Ctrl
    }

    /// <summary>
    /// These arguments carry only the position, the Ctrl state and the wheel delta, whereas
    /// SciChart's ModifierMouseArgs also carries the mouse buttons and whether the surface is the
    /// master.
    /// </summary>
    public class ModifierMouseArgs
    {
        public ModifierMouseArgs(Point objMousePoint, MouseModifier enumModifier, int iDelta)
        {
            MousePoint = objMousePoint;
            Modifier = enumModifier;
            Delta = iDelta;
        }

        /// <summary>The mouse position relative to the surface.</summary>
        public Point MousePoint { get; }

        public MouseModifier Modifier { get; set; }

        public int Delta { get; }
    }
}
