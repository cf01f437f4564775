/*
 * A SciChart volatility curve control that forwards settings and life-cycle calls to its view
 * model. For each series, it reports the curve value under the mouse, and NaN where there is none
 * or when the mouse leaves. Initial links the chart's point-edit modifier to this view and its
 * view model, and gives it the key. The view model can ask for a zoom-to-fit through its
 * ZoomExtents event, which is run on this control's dispatcher.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using SciChart.Charting.Model.DataSeries;
using Puzzle.Interfaces.Infrastructure;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Model.ChartData;
using SciChart.Data.Model;
using VolCurveManager.Utilities;
using Puzzle.Predefine.Domains;
using VolCurveManager.ViewModels;
using SciChart.Core.Extensions;
using TCoreAPI;
using SciChart.Charting.ChartModifiers;
using System.Runtime.CompilerServices;

namespace VolCurveManager.Views
{
    /// <summary>
    /// VolatilityCurveGraphView.xaml 的交互逻辑
    /// </summary>
    public partial class VolatilityCurveGraphView : UserControl
    {
        #region Define        

        /// <summary>
        /// ViewModel
        /// </summary>
        private VolatilityCurveGraphViewModel m_objViewModel;

        /// <summary>
        /// Used, together with m_iUniKey, only to prefix log lines.
        /// </summary>
        private string m_strVarietyNameCode = "";
        private int m_iUniKey = 0;

        #endregion

        #region UI初始化
        /// <summary>
        /// 初始化
        /// </summary>
        public VolatilityCurveGraphView()
        {
            InitializeComponent();



            m_objViewModel = this.DataContext as VolatilityCurveGraphViewModel;
            // Lets the view model ask for a zoom-to-fit without referring to the chart itself.
            m_objViewModel.ZoomExtents += OnZoomExtents;

        }

        #endregion

        #region Export Method
        public void Initial(ClassTypeInfo objInfo,int iUniKey)
        {

            m_strVarietyNameCode = objInfo.Code;
            m_iUniKey = iUniKey;
            // The modifier gets both the view and view model before the view model is initialised
            // with this view.
            simpleDataPointEditModifier.m_objView = this;
            simpleDataPointEditModifier.m_objViewModel = m_objViewModel;
            simpleDataPointEditModifier.SetHashCode(iUniKey);
            m_objViewModel.Initial(objInfo, this,m_iUniKey);
        }

        private void sciChart_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Get the mouse coordinates relative to the sciChart View
                var pt = e.GetPosition(this.sciChart.GridLinesPanel);

                // Hit test performs a HitTest at the mouse location. For XyRenderableSeries, this returns the nearest data point within
                // a few pixels. (Use this instead of performing raw coordinate transform calculations)

                foreach (IRenderableSeries series in sciChart.RenderableSeries.ToList())
                {
                    // The second argument is false. Each series is then queried at the mouse X
                    // position.
                    HitTestInfo hitTestInfo = series.VerticalSliceHitTest(pt, false);

                    SeriesInfo seriesInfo = series.GetSeriesInfo(hitTestInfo);
                    double dbYValue = double.NaN;
                    // A series that is hidden, or has no point under the slice, is reported with
                    // NaN. The view model is still told about every series.
                    if (hitTestInfo.IsVerticalHit && seriesInfo.IsVisible)
                    {
                        if (seriesInfo.YValue != null)
                        {
                            // YValue is compared with null first, so the cast runs only when a
                            // value exists.
                            dbYValue = (double)seriesInfo.YValue;
                        }

                        m_objViewModel.SciChartMouseMove(seriesInfo.SeriesName, dbYValue);
                    }
                    else
                    {
                        m_objViewModel.SciChartMouseMove(seriesInfo.SeriesName, double.NaN);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        private void OnZoomExtents()
        {
            // Queued on the dispatcher, so the zoom runs on the UI thread whichever thread raised
            // the event.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                sciChart.ZoomExtents();
            }));

        }
        public DataObject GetSetting()
        {
            return m_objViewModel.GetSetting();
        }

        public void SetSetting(DataObject objData)
        {
            m_objViewModel.SetSetting(objData);
        }
        /// <summary>
        /// The modifier is disposed whether or not the widget is closing. Only the view model
        /// receives the flag.
        /// </summary>
        public void Dispose(bool bIsWidgetClose)
        {
            m_objViewModel.Dispose(bIsWidgetClose);
            simpleDataPointEditModifier.Dispose();
        }
        #endregion

        private void sciChart_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                // Lets the view model clear the values that mouse moves reported.
                m_objViewModel.SciChartMouseLeave();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Log lines are prefixed with the code, key, class name and calling method.
        /// </summary>
        private void WriteLog(string strMsg = "", bool bIsException = false, [CallerMemberName] string strCallerName = "")
        {
            VolCurveManagerModule.WriteLog($"[{m_strVarietyNameCode}-{m_iUniKey}][VolatilityCurveGraphView]{strCallerName}() {strMsg}", bIsException);
        }
    }
}
