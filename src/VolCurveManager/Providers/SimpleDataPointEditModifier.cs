/*
 * Lets the user drag the points of the chart's User curve up and down while an edit is on, then
 * either send the edited curve or put the old points back. SetHashCode subscribes to three
 * event-platform channels named with the view's key. IsEdit switches editing on or off and, when
 * editing starts, keeps a copy of the points. EditOK builds a JSON "Curve" request that maps each
 * point's option symbol to its IV and hands it to the greeks service. EditCancel refills the
 * series from the copy. Mouse down picks the nearest point within 10 pixels, mouse move rewrites
 * its Y and mouse up lets it go.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Interfaces.Infrastructure;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Core.Utility.Mouse;
using VolCurveManager.Enums;
using VolCurveManager.Utilities;
using VolCurveManager.ViewModels;
using VolCurveManager.Views;

namespace VolCurveManager.Providers
{
    /// <summary>
    /// 編輯 User 線點位: 編輯中可上下拖曳點位, 確認送出曲線, 取消回復點位
    /// </summary>
    public class SimpleDataPointEditModifier : ChartModifierBase
    {
        #region Define
        public VolatilityCurveGraphView m_objView;
        /// <summary>
        /// The view model supplies the chart series, the curve symbol and the strike-to-symbol map,
        /// and the edit handlers write its isEditingPoint flag, so it must be set before any edit
        /// event arrives.
        /// </summary>
        public VolatilityCurveGraphViewModel m_objViewModel;

        /// <summary>
        /// 點選點位的距離(像素)
        /// </summary>
        private const double m_dPickDistance = 10;
        /// <summary>
        /// The view's key: it names the three channels and prefixes every log line.
        /// </summary>
        private int m_iUniKey;
        /// <summary>
        /// Mouse down picks a point only while this is true.
        /// </summary>
        private bool m_bIsEdit = false;
        /// <summary>
        /// Index of the point being dragged, or -1 when none is; it is reset on mouse up and on
        /// every IsEdit message.
        /// </summary>
        private int m_iDragIndex = -1;
        /// <summary>
        /// The User series' points as they were when the edit started; EditCancel puts them back.
        /// </summary>
        private List<double> m_arrOriginalX = new List<double>();
        private List<double> m_arrOriginalY = new List<double>();
        private IEventPlatform m_objIsEditEventPlatform;
        private IEventPlatform m_objEditOKEventPlatform;
        private IEventPlatform m_objEditCancelEventPlatform;
        #endregion

        #region Public
        public void SetHashCode(int iUniKey)
        {
            m_iUniKey = iUniKey;
            // Channels are per key, so key 42 listens on VolCurveManager.IsEdit-42 and several
            // widgets can edit independently.
            m_objIsEditEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.IsEdit-{iUniKey}");
            m_objIsEditEventPlatform.Subscribe(OnIsEdit);
            m_objEditOKEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.EditOK-{iUniKey}");
            m_objEditOKEventPlatform.Subscribe(OnEditOK);
            m_objEditCancelEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.EditCancel-{iUniKey}");
            m_objEditCancelEventPlatform.Subscribe(OnEditCancel);
        }

        public void Dispose()
        {
            // The null-conditional calls let Dispose run before SetHashCode has.
            m_objIsEditEventPlatform?.Unsubscribe(OnIsEdit);
            m_objEditOKEventPlatform?.Unsubscribe(OnEditOK);
            m_objEditCancelEventPlatform?.Unsubscribe(OnEditCancel);
        }
        #endregion

        #region Mouse
        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            try
            {
                XyDataSeries<double, double> objSeries = GetUserSeries();
                if (!m_bIsEdit || objSeries == null)
                {
                    return;
                }
                // The search starts at the pick distance, so only points within 10 pixels qualify,
                // and with <= a later point at the same distance wins. When no point qualifies,
                // m_iDragIndex keeps its value, which is -1 after a mouse up.
                double dBest = m_dPickDistance;
                for (int i = 0; i < objSeries.Count; i++)
                {
                    // Both values are mapped through the axes, so the distance is in pixels: a
                    // point 6 pixels to the right and 8 down is 10 away and is still picked.
                    double dX = ParentSurface.XAxis.GetCoordinate(objSeries.XValues[i]) - e.MousePoint.X;
                    double dY = ParentSurface.YAxis.GetCoordinate(objSeries.YValues[i]) - e.MousePoint.Y;
                    double dDistance = Math.Sqrt(dX * dX + dY * dY);
                    if (dDistance <= dBest)
                    {
                        dBest = dDistance;
                        m_iDragIndex = i;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            try
            {
                XyDataSeries<double, double> objSeries = GetUserSeries();
                // The Count check guards against an index taken before the series shrank, for
                // instance when a cancel restored fewer points.
                if (m_iDragIndex != -1 && objSeries != null && m_iDragIndex < objSeries.Count)
                {
                    // Only Y moves. The point's X, its strike, stays, and EditOK relies on that
                    // strike to find the point's symbol.
                    objSeries.Update(m_iDragIndex, ParentSurface.YAxis.GetDataValue(e.MousePoint.Y));
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            // Releasing any button ends the drag.
            m_iDragIndex = -1;
        }
        #endregion

        #region Event Platform
        private void OnIsEdit(object obj)
        {
            try
            {
                // 只在開始編輯時記住原點位
                bool bIsStart = (bool)obj && !m_bIsEdit;
                m_bIsEdit = (bool)obj;
                m_iDragIndex = -1;
                WriteLog($"IsEdit:{m_bIsEdit}");
                if (!bIsStart)
                {
                    return;
                }
                m_objViewModel.isEditingPoint = true;
                XyDataSeries<double, double> objSeries = GetUserSeries();
                // ToList copies the values, so dragging does not change the saved points.
                m_arrOriginalX = objSeries == null ? new List<double>() : objSeries.XValues.ToList();
                m_arrOriginalY = objSeries == null ? new List<double>() : objSeries.YValues.ToList();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        private void OnEditOK(object obj)
        {
            try
            {
                XyDataSeries<double, double> objSeries = GetUserSeries();
                if (objSeries == null)
                {
                    return;
                }
                // The map is keyed by strike, so if two points share a strike, the later Y is
                // kept.
                Dictionary<double, double> mapEditIV = new Dictionary<double, double>();
                var data = new JObject();
                data["RequestFunc"] = "Curve";
                data["Sub"] = m_objViewModel.GetCurveSymbol();
                for (int i = 0; i < objSeries.Count; i++)
                {
                    double dStrike = objSeries.XValues[i];
                    mapEditIV[dStrike] = objSeries.YValues[i];
                    string strSymbol;
                    // The point at the G underlying's price is sent under the underlying's own
                    // symbol. The match uses exact double equality.
                    if (dStrike == m_objViewModel.m_Underlying_G_price)
                    {
                        strSymbol = m_objViewModel.m_Underlying_G;
                    }
                    else if (!m_objViewModel.dict_price_symbol.TryGetValue((decimal)dStrike, out strSymbol))
                    {
                        WriteLog($"cannot find symbol of strike:{dStrike}");
                        continue;
                    }
                    // Each point that is sent becomes a JSON property named by its symbol and
                    // holding its IV, next to RequestFunc and Sub.
                    data[strSymbol] = objSeries.YValues[i];
                }
                m_objViewModel.RecordEditIV(mapEditIV);
                // Formatting.None writes the JSON on one line with no indentation.
                var value = data.ToString(Formatting.None);
                VolCurveManagerModule.m_objGreekServices.SetCustomGreekSetting(value);
                WriteLog($"SetCustomGreeksSetting {value}");
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
            finally
            {
                // This runs on every path, including the early return when the series is missing,
                // so the flag is cleared whether or not the request was sent.
                m_objViewModel.isEditingPoint = false;
            }
        }

        /// <summary>
        /// Cancel restores the points but does not end editing; m_bIsEdit changes only through
        /// IsEdit.
        /// </summary>
        private void OnEditCancel(object obj)
        {
            try
            {
                XyDataSeries<double, double> objSeries = GetUserSeries();
                if (objSeries != null)
                {
                    // Clear followed by Append rebuilds the series from the copy taken when
                    // editing started.
                    objSeries.Clear();
                    objSeries.Append(m_arrOriginalX, m_arrOriginalY);
                }
                WriteLog($"restore {m_arrOriginalX.Count} points");
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
            finally
            {
                m_objViewModel.isEditingPoint = false;
            }
        }
        #endregion

        /// <summary>
        /// User 線的資料
        /// </summary>
        private XyDataSeries<double, double> GetUserSeries()
        {
            // The series is found by the User legend's name. The result is null when the view
            // model is missing, when no series has that name, or when its data is not an
            // XyDataSeries of doubles.
            string strName = GlobalFunction.LegendTypeToString(Legend.User);
            LineRenderableSeriesViewModel objLine = m_objViewModel?.ChartSeries.FirstOrDefault(objItem => objItem.DataSeries?.SeriesName == strName);
            return objLine?.DataSeries as XyDataSeries<double, double>;
        }

        private void WriteLog(string strMsg = "", bool bIsException = false, [CallerMemberName] string strCallerName = "")
        {
            VolCurveManagerModule.WriteLog($"[{m_iUniKey}][SimpleDataPointEditModifier]{strCallerName}() {strMsg}", bIsException);
        }
    }
}
