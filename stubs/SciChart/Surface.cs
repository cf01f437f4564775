// Stand-in for SciChart's surface, axes, renderable series and chart modifiers
// (SciChart.Charting.Visuals.*, SciChart.Charting.ChartModifiers). SciChart is a renderer: this
// surface draws nothing. It holds the bound series, maps data to its own size the way a zoomed-to-
// extents chart would, answers hit tests from the series' own points (reading each under its
// SyncRoot), and hands mouse input to its modifiers, holding the mouse while the left button is down.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.ChartData;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Utility.Mouse;
using SciChart.Data.Model;
using SciChart.Charting.Visuals;

namespace SciChart.Charting.Visuals
{
    public class SciChartSurface : Control
    {
        public static readonly DependencyProperty SeriesSourceProperty = DependencyProperty.Register(nameof(SeriesSource), typeof(IEnumerable), typeof(SciChartSurface));
        public static readonly DependencyProperty AnnotationSourceProperty = DependencyProperty.Register(nameof(AnnotationSource), typeof(IEnumerable), typeof(SciChartSurface));
        public static readonly DependencyProperty XAxisProperty = DependencyProperty.Register(nameof(XAxis), typeof(AxisBase), typeof(SciChartSurface), new PropertyMetadata(OnPartChanged));
        public static readonly DependencyProperty YAxisProperty = DependencyProperty.Register(nameof(YAxis), typeof(AxisBase), typeof(SciChartSurface), new PropertyMetadata(OnPartChanged));
        public static readonly DependencyProperty ChartModifierProperty = DependencyProperty.Register(nameof(ChartModifier), typeof(ChartModifierBase), typeof(SciChartSurface), new PropertyMetadata(OnPartChanged));

        /// <summary>The series view models (LineRenderableSeriesViewModel) to chart.</summary>
        public IEnumerable SeriesSource
        {
            get { return (IEnumerable)GetValue(SeriesSourceProperty); }
            set { SetValue(SeriesSourceProperty, value); }
        }

        /// <summary>The annotation view models; a renderer would draw them.</summary>
        public IEnumerable AnnotationSource
        {
            get { return (IEnumerable)GetValue(AnnotationSourceProperty); }
            set { SetValue(AnnotationSourceProperty, value); }
        }

        public AxisBase XAxis
        {
            get { return (AxisBase)GetValue(XAxisProperty); }
            set { SetValue(XAxisProperty, value); }
        }

        public AxisBase YAxis
        {
            get { return (AxisBase)GetValue(YAxisProperty); }
            set { SetValue(YAxisProperty, value); }
        }

        public ChartModifierBase ChartModifier
        {
            get { return (ChartModifierBase)GetValue(ChartModifierProperty); }
            set { SetValue(ChartModifierProperty, value); }
        }

        /// <summary>
        /// Returns the surface itself, whereas SciChart gives a separate panel that holds the grid
        /// lines.
        /// </summary>
        public FrameworkElement GridLinesPanel => this;

        /// <summary>
        /// Each read builds new FastLineRenderableSeries wrappers, and only for the
        /// LineRenderableSeriesViewModel items of SeriesSource. SciChart keeps one RenderableSeries
        /// collection whose members persist.
        /// </summary>
        public IEnumerable<IRenderableSeries> RenderableSeries =>
            (SeriesSource ?? new object[0]).OfType<LineRenderableSeriesViewModel>().Select(objViewModel => new FastLineRenderableSeries(this, objViewModel));

        private IEnumerable<ChartModifierBase> Modifiers =>
            ChartModifier is ModifierGroup objGroup ? objGroup.ChildModifiers : (IEnumerable<ChartModifierBase>)(ChartModifier == null ? new ChartModifierBase[0] : new[] { ChartModifier });

        public void ZoomExtents()
        {
            XAxis?.ZoomExtents();
            YAxis?.ZoomExtents();
        }

        private static void OnPartChanged(DependencyObject objSender, DependencyPropertyChangedEventArgs e)
        {
            SciChartSurface objSurface = (SciChartSurface)objSender;
            if (e.OldValue != null)
            {
                objSurface.RemoveLogicalChild(e.OldValue);
            }
            if (e.NewValue is AxisBase objAxis)
            {
                objAxis.ParentSurface = objSurface;
                objAxis.IsXAxis = e.Property == XAxisProperty;
            }
            if (e.NewValue != null)
            {
                objSurface.AddLogicalChild(e.NewValue);
            }
        }

        /// <summary>A transparent face, so that the surface takes the mouse.</summary>
        protected override void OnRender(DrawingContext objContext)
        {
            objContext.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
        }

        /// <summary>Takes the mouse until the button is released, so that a drag ends even outside the surface.</summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            CaptureMouse();
            if (e.ClickCount == 2)
                NotifyModifiers(e, 0, (objModifier, objArgs) => objModifier.OnModifierDoubleClick(objArgs));
            else
                NotifyModifiers(e, 0, (objModifier, objArgs) => objModifier.OnModifierMouseDown(objArgs));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            NotifyModifiers(e, 0, (objModifier, objArgs) => objModifier.OnModifierMouseMove(objArgs));
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            ReleaseMouseCapture();
            NotifyModifiers(e, 0, (objModifier, objArgs) => objModifier.OnModifierMouseUp(objArgs));
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            NotifyModifiers(e, e.Delta, (objModifier, objArgs) => objModifier.OnModifierMouseWheel(objArgs));
        }

        private void NotifyModifiers(MouseEventArgs e, int iDelta, Action<ChartModifierBase, ModifierMouseArgs> objHook)
        {
            MouseModifier enumModifier = (Keyboard.Modifiers & ModifierKeys.Control) != 0 ? MouseModifier.Ctrl : MouseModifier.None;
            ModifierMouseArgs objArgs = new ModifierMouseArgs(e.GetPosition(this), enumModifier, iDelta);
            // Every modifier gets every event, and ParentSurface is set on each call. There is no
            // IsEnabled or handled-event filtering of the kind SciChart's modifiers have.
            foreach (ChartModifierBase objModifier in Modifiers)
            {
                objModifier.ParentSurface = this;
                objHook(objModifier, objArgs);
            }
        }
    }
}

namespace SciChart.Charting.Visuals.Axes
{
    public abstract class AxisBase : FrameworkElement
    {
        public static readonly DependencyProperty LabelProviderProperty = DependencyProperty.Register(nameof(LabelProvider), typeof(LabelProviderBase), typeof(AxisBase));
        public static readonly DependencyProperty VisibleRangeProperty = DependencyProperty.Register(nameof(VisibleRange), typeof(IRange), typeof(AxisBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public LabelProviderBase LabelProvider
        {
            get { return (LabelProviderBase)GetValue(LabelProviderProperty); }
            set { SetValue(LabelProviderProperty, value); }
        }

        public IRange VisibleRange
        {
            get { return (IRange)GetValue(VisibleRangeProperty); }
            set { SetValue(VisibleRangeProperty, value); }
        }

        public SciChartSurface ParentSurface { get; internal set; }

        public bool IsXAxis { get; internal set; }

        /// <summary>The pixel of a data value along this axis.</summary>
        public double GetCoordinate(double dValue)
        {
            GetRange(out double dMin, out double dMax);
            double dRatio = dMax > dMin ? (dValue - dMin) / (dMax - dMin) : 0.5;
            // The whole surface counts as the plot area, with no room taken by axes or padding,
            // whereas SciChart maps values within the area between its axes.
            return IsXAxis ? dRatio * ParentSurface.ActualWidth : (1 - dRatio) * ParentSurface.ActualHeight;
        }

        /// <summary>The data value at a pixel along this axis.</summary>
        public double GetDataValue(double dPixel)
        {
            GetRange(out double dMin, out double dMax);
            double dLength = IsXAxis ? ParentSurface.ActualWidth : ParentSurface.ActualHeight;
            double dRatio = dLength > 0 ? dPixel / dLength : 0;
            return dMin + (IsXAxis ? dRatio : 1 - dRatio) * (dMax - dMin);
        }

        /// <summary>Where this axis places point i of a series.</summary>
        public abstract double GetXValue(IDataSeries objSeries, int i);

        public abstract void ZoomExtents();

        protected abstract void GetRange(out double dMin, out double dMax);

        /// <summary>The visible series' values along this axis.</summary>
        protected IEnumerable<double> SeriesValues()
        {
            List<double> arrValue = new List<double>();
            foreach (LineRenderableSeriesViewModel objSeries in (ParentSurface.SeriesSource ?? new object[0]).OfType<LineRenderableSeriesViewModel>())
            {
                IDataSeries objData = objSeries.DataSeries;
                if (!objSeries.IsVisible || objData == null)
                    continue;
                lock (objData.SyncRoot)
                {
                    for (int i = 0; i < objData.Count; i++)
                    {
                        double dValue = IsXAxis ? GetXValue(objData, i) : Convert.ToDouble(objData.YValues[i]);
                        if (!double.IsNaN(dValue))
                            arrValue.Add(dValue);
                    }
                }
            }
            return arrValue;
        }
    }

    public class NumericAxis : AxisBase
    {
        private double m_dMin;
        private double m_dMax;

        public override double GetXValue(IDataSeries objSeries, int i) => Convert.ToDouble(objSeries.XValues[i]);

        /// <summary>
        /// ZoomExtents stores the data's min and max in private fields and leaves VisibleRange
        /// untouched. GetRange reads those fields and recomputes them while max does not exceed
        /// min. In SciChart, a NumericAxis maps values through its VisibleRange.
        /// </summary>
        public override void ZoomExtents()
        {
            List<double> arrValue = SeriesValues().ToList();
            m_dMin = arrValue.Count > 0 ? arrValue.Min() : 0;
            m_dMax = arrValue.Count > 0 ? arrValue.Max() : 0;
        }

        protected override void GetRange(out double dMin, out double dMax)
        {
            if (m_dMax <= m_dMin)
                ZoomExtents();
            dMin = m_dMin;
            dMax = m_dMax;
        }
    }

    /// <summary>An axis of point indexes (each point a category), labelled with their times.</summary>
    public class CategoryDateTimeAxis : AxisBase
    {
        public override double GetXValue(IDataSeries objSeries, int i) => i;

        public override void ZoomExtents()
        {
            VisibleRange = new IndexRange(0, Math.Max(0, (int)SeriesValues().DefaultIfEmpty(0).Max()));
        }

        protected override void GetRange(out double dMin, out double dMax)
        {
            IndexRange objRange = VisibleRange as IndexRange ?? new IndexRange(0, 0);
            dMin = objRange.Min;
            dMax = objRange.Max;
        }
    }
}

namespace SciChart.Charting.Visuals.RenderableSeries
{
    public struct HitTestInfo
    {
        public bool IsVerticalHit { get; set; }

        public int DataSeriesIndex { get; set; }

        public IComparable XValue { get; set; }

        public IComparable YValue { get; set; }
    }

    public interface IRenderableSeries
    {
        HitTestInfo VerticalSliceHitTest(Point objPoint, bool bInterpolate);

        SeriesInfo GetSeriesInfo(HitTestInfo objHitTestInfo);
    }

    /// <summary>The surface's series for one bound LineRenderableSeriesViewModel.</summary>
    public class FastLineRenderableSeries : IRenderableSeries
    {
        private readonly SciChartSurface m_objSurface;
        private readonly LineRenderableSeriesViewModel m_objViewModel;

        public FastLineRenderableSeries(SciChartSurface objSurface, LineRenderableSeriesViewModel objViewModel)
        {
            m_objSurface = objSurface;
            m_objViewModel = objViewModel;
        }

        /// <summary>The point nearest the X under the mouse; a vertical hit when that X lies within the series.</summary>
        public HitTestInfo VerticalSliceHitTest(Point objPoint, bool bInterpolate)
        {
            // bInterpolate is ignored and Y is the nearest point's own value, whereas SciChart
            // interpolates Y between points when it is true. The nearest X is found in data units,
            // with no pixel radius.
            HitTestInfo objInfo = new HitTestInfo { DataSeriesIndex = -1 };
            IDataSeries objData = m_objViewModel.DataSeries;
            AxisBase objXAxis = m_objSurface.XAxis;
            if (objData == null || objXAxis == null)
                return objInfo;
            double dX = objXAxis.GetDataValue(objPoint.X);
            double dFirst = double.MaxValue, dLast = double.MinValue, dBest = double.MaxValue;
            lock (objData.SyncRoot)
            {
                if (objData.Count == 0)
                    return objInfo;
                for (int i = 0; i < objData.Count; i++)
                {
                    double dValue = objXAxis.GetXValue(objData, i);
                    dFirst = Math.Min(dFirst, dValue);
                    dLast = Math.Max(dLast, dValue);
                    if (Math.Abs(dValue - dX) < dBest)
                    {
                        dBest = Math.Abs(dValue - dX);
                        objInfo.DataSeriesIndex = i;
                    }
                }
                objInfo.IsVerticalHit = dFirst <= dX && dX <= dLast;
                objInfo.XValue = (IComparable)objData.XValues[objInfo.DataSeriesIndex];
                objInfo.YValue = (IComparable)objData.YValues[objInfo.DataSeriesIndex];
            }
            return objInfo;
        }

        public SeriesInfo GetSeriesInfo(HitTestInfo objHitTestInfo)
        {
            return new SeriesInfo
            {
                SeriesName = m_objViewModel.DataSeries?.SeriesName,
                IsVisible = m_objViewModel.IsVisible,
                XValue = objHitTestInfo.XValue,
                YValue = objHitTestInfo.YValue
            };
        }
    }
}

namespace SciChart.Charting.ChartModifiers
{
    /// <summary>A chart modifier: the surface hands it the mouse input.</summary>
    public abstract class ChartModifierBase : FrameworkElement
    {
        public SciChartSurface ParentSurface { get; internal set; }

        public virtual void OnModifierMouseDown(ModifierMouseArgs e)
        {
        }

        public virtual void OnModifierMouseMove(ModifierMouseArgs e)
        {
        }

        public virtual void OnModifierMouseUp(ModifierMouseArgs e)
        {
        }

        public virtual void OnModifierMouseWheel(ModifierMouseArgs e)
        {
        }

        public virtual void OnModifierDoubleClick(ModifierMouseArgs e)
        {
        }
    }

    [ContentProperty(nameof(ChildModifiers))]
    public class ModifierGroup : ChartModifierBase
    {
        public ObservableCollection<ChartModifierBase> ChildModifiers { get; } = new ObservableCollection<ChartModifierBase>();
    }

    /// <summary>Wheel zoom: a renderer's own zoom, which this stand-in does not draw.</summary>
    public class MouseWheelZoomModifier : ChartModifierBase
    {
        /// <summary>
        /// No wheel hook is overridden, so the wheel changes no range for either ActionType,
        /// whereas SciChart's modifier zooms or pans the axes.
        /// </summary>
        public ActionType ActionType { get; set; }
    }

    public class ZoomExtentsModifier : ChartModifierBase
    {
        public override void OnModifierDoubleClick(ModifierMouseArgs e)
        {
            ParentSurface?.ZoomExtents();
        }
    }
}
