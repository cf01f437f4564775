/*
 * Code-behind for a WPF view that shows a SciChart chart and hands all logic to its view model.
 * The lifecycle calls (Initial, GetSetting, SetSetting, Dispose) are forwarded to that view model.
 * Wheel zoom and pan events become new index ranges written to its VisibleRange, and a
 * zoom-extents request runs its OneDayCommand. Mouse hover and click positions are hit-tested
 * against each series and passed on as series values or a clicked time. The view model is captured
 * once in the constructor, and the variety code and key stored by Initial serve only as a prefix
 * for log lines.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Puzzle.Predefine.Domains;
using SciChart.Charting.Model.ChartData;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using VolCurveManager.Enums;
using VolCurveManager.ViewModels;

namespace VolCurveManager.Views
{
    /// <summary>
    /// ATMVolatilityGraphView.xaml 的交互逻辑
    /// </summary>
    public partial class ATMVolatilityGraphView : UserControl
    {
        #region Define
        /// <summary>
        /// ViewModel
        /// </summary>
        private ATMVolatilityGraphViewModel m_objViewModel;

        /// <summary>
        /// Stays empty until Initial runs, so earlier log lines carry the prefix "[-0]".
        /// </summary>
        private string m_strVarietyNameCode = "";
        private int m_iUniKey = 0;
        #endregion

        #region UI初始化
        public ATMVolatilityGraphView()
        {
            InitializeComponent();

            // DataContext is read only once, here. If it is not an ATMVolatilityGraphViewModel,
            // the as-cast leaves the field null and every later forwarding call throws
            // NullReferenceException.
            m_objViewModel = this.DataContext as ATMVolatilityGraphViewModel;
            // The named modifiers exist only after InitializeComponent, so these handlers must be
            // attached after it.
            mouseWheelZoomModifier.OnZoom += OnZoom;
            mouseWheelZoomModifier.OnPan += OnPan;
            zoomExtentsModifier.OnUserZoomExtents += OnUserZoomExtents;
        }
        #endregion

        #region Export Method
        /// <summary>
        /// Stores the code and key for log prefixes before initializing the view model with the
        /// same arguments.
        /// </summary>
        public void Initial(ClassTypeInfo objInfo, int iUniKey)
        {
            m_strVarietyNameCode = objInfo.Code;
            m_iUniKey = iUniKey;
            m_objViewModel.Initial(objInfo, iUniKey);
        }

        public DataObject GetSetting()
        {
            return m_objViewModel.GetSetting();
        }

        public void SetSetting(DataObject objData)
        {
            m_objViewModel.SetSetting(objData);
        }

        public void Dispose(bool bIsWidgetClose)
        {
            m_objViewModel.Dispose(bIsWidgetClose);
        }
        #endregion

        #region Chart
        /// <summary>
        /// 縮放: 保留右端, 左端內縮或外擴十分之一
        /// </summary>
        private bool OnZoom(ChartDirection enumDirection)
        {
            IRange objRange = m_objViewModel.VisibleRange;
            // The cast truncates fractional bounds to whole indexes.
            int iMin = (int)objRange.Min;
            int iMax = (int)objRange.Max;
            // The step is a tenth of the visible width, but at least 1. For example, 20..120 gives
            // a step of 10, while 0..5 gives 5/10 = 0, raised to 1.
            int iStep = Math.Max(1, (iMax - iMin) / 10);
            // Only the left end moves; the right end stays at iMax. In the example above, ZoomIn
            // gives 30..120 and ZoomOut gives 10..120. Zooming in stops one index short of iMax:
            // for 118..120 the result is Min(119, 119) = 119. Zooming out stops at 0.
            iMin = enumDirection == ChartDirection.ZoomIn ? Math.Min(iMin + iStep, iMax - 1) : Math.Max(0, iMin - iStep);
            m_objViewModel.VisibleRange = RangeFactory.NewRange(typeof(IndexRange), iMin, iMax);
            return true;
        }

        /// <summary>
        /// 平移: 左右移動十分之一
        /// </summary>
        private bool OnPan(ChartDirection enumDirection)
        {
            IRange objRange = m_objViewModel.VisibleRange;
            int iMin = (int)objRange.Min;
            int iMax = (int)objRange.Max;
            // Uses the same tenth-of-width step as OnZoom, so 0..100 pans by 10.
            int iStep = Math.Max(1, (iMax - iMin) / 10);
            if (enumDirection == ChartDirection.PanLeft)
            {
                // A left pan moves by at most iMin so the start never goes below index 0. For
                // example, 3..53 gives a step of 5, limited to 3, so the new range is 0..50. Only
                // the left pan is clamped here.
                iStep = -Math.Min(iStep, iMin);
            }
            // Both ends move by the same step, so the visible width does not change.
            m_objViewModel.VisibleRange = RangeFactory.NewRange(typeof(IndexRange), iMin + iStep, iMax + iStep);
            return true;
        }

        private void OnUserZoomExtents()
        {
            // A zoom-extents request is answered by running OneDayCommand with a null parameter.
            m_objViewModel.OneDayCommand.Execute(null);
        }

        private void sciChart_MouseEnter(object sender, MouseEventArgs e)
        {
            m_objViewModel.SciChartMouseEnter();
        }

        private void sciChart_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                var pt = e.GetPosition(this.sciChart.GridLinesPanel);
                // ToList iterates a copy of the series collection rather than the live one.
                foreach (IRenderableSeries series in sciChart.RenderableSeries.ToList())
                {
                    HitTestInfo hitTestInfo = series.VerticalSliceHitTest(pt, false);
                    SeriesInfo seriesInfo = series.GetSeriesInfo(hitTestInfo);
                    // Every series that is hit, visible and has a Y value reports to the view
                    // model, not just the first. A Y value that is not a boxed double makes the
                    // cast throw; the catch below logs it.
                    if (hitTestInfo.IsVerticalHit && seriesInfo.IsVisible && seriesInfo.YValue != null)
                    {
                        m_objViewModel.SciChartMouseMove(seriesInfo.SeriesName, (double)seriesInfo.YValue);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        private void sciChart_MouseLeave(object sender, MouseEventArgs e)
        {
            m_objViewModel.SciChartMouseLeave();
        }

        private void sciChart_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var pt = e.GetPosition(this.sciChart.GridLinesPanel);
                foreach (IRenderableSeries series in sciChart.RenderableSeries.ToList())
                {
                    HitTestInfo hitTestInfo = series.VerticalSliceHitTest(pt, false);
                    // Only the first series hit with a DateTime X value is reported, and the
                    // return ends the loop. A hit whose X value is not a DateTime is skipped.
                    if (hitTestInfo.IsVerticalHit && hitTestInfo.XValue is DateTime objTime)
                    {
                        m_objViewModel.OnChartClick(objTime);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        private void sciChart_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Setting Handled to true in ContextMenuOpening stops WPF from opening the menu, so
            // the view model's CanOpenMenu decides whether it appears.
            e.Handled = !m_objViewModel.CanOpenMenu();
        }
        #endregion

        private void WriteLog(string strMsg = "", bool bIsException = false, [CallerMemberName] string strCallerName = "")
        {
            // CallerMemberName fills in the calling method, so a line from the mouse-move handler
            // reads like "[ABC-3][ATMVolatilityGraphView]sciChart_MouseMove() ...".
            VolCurveManagerModule.WriteLog($"[{m_strVarietyNameCode}-{m_iUniKey}][ATMVolatilityGraphView]{strCallerName}() {strMsg}", bIsException);
        }
    }
}
