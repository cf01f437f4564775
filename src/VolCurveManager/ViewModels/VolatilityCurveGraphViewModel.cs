/*
 * Draws an implied-volatility smile: one curve per displayed month plotted against strike, plus
 * six shared reference lines (mid, bid, ask, settle, user and historical). Initial wires the
 * quote-service callbacks, sorts the product's option symbols into per-month call and put lists,
 * and subscribes to event-platform channels named after the variety code and unique key, so
 * selection, snap, save and delete messages reach only this instance. A month selection rebuilds
 * the chart, picks strikes around the underlying's price and subscribes their Greeks; OnGreeksData
 * then turns each tick into points through DrawLine. Snapped, edited and saved IV sets live in
 * per-month strike-to-IV dictionaries, which GetSetting and SetSetting turn into a text form and
 * back. Quote callbacks and UI work touch the same dictionaries, and only the legend series map
 * and the history-tick cache are guarded by locks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Mvvm;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PointMarkers;
using VolCurveManager.Enums;
using VolCurveManager.Models;
using VolCurveManager.Providers;
using VolCurveManager.Utilities;
using VolCurveManager.Views;

namespace VolCurveManager.ViewModels
{
    /// <summary>
    /// 波動率微笑圖 - 折線
    /// </summary>
    public class VolatilityCurveGraphViewModel : BindableBase
    {
        #region Event
        /// <summary>
        /// 全部顯示
        /// </summary>
        public event Action ZoomExtents;
        #endregion

        #region Field
        /// <summary>
        /// 折線圖模型
        /// </summary>
        private VolatilityCurveGraph m_objModel = new VolatilityCurveGraph();
        /// <summary>
        /// 報價服務
        /// </summary>
        private Puzzle.Predefine.Interfaces.Services.Quote.IQuoteService m_objQuoteService = VolCurveManagerModule.m_objQuoteService;
        /// <summary>
        /// 目前月份參數
        /// </summary>
        private ChartHistoryUpdateArgs m_objCurrentArgs;
        /// <summary>
        /// 品種名稱-類型
        /// </summary>
        private string m_strVarietyNameCode = "";
        /// <summary>
        /// 唯一鍵
        /// </summary>
        private int m_iUniKey;
        /// <summary>
        /// 回復設定-隱藏折線
        /// </summary>
        private string m_strRestoreSettingHideLine = "";
        /// <summary>
        /// 查歷史時間
        /// </summary>
        private DateTime? m_dtQryTime;
        /// <summary>
        /// 是否顯示特別股
        /// </summary>
        private bool m_bIsDisplayStockSplit = false;
        /// <summary>
        /// 訂閱報價列表
        /// </summary>
        private List<string> m_arrSubQuote = new List<string>();
        /// <summary>
        /// 訂閱靜態資料列表
        /// </summary>
        private List<string> m_arrSubGreeks = new List<string>();
        /// <summary>
        /// 訂閱歷史列表
        /// </summary>
        private List<string> m_arrSubHistoryQuote = new List<string>();
        /// <summary>
        /// View
        /// </summary>
        private VolatilityCurveGraphView m_objView;
        /// <summary>
        /// (key: 月份; value: 成交價)
        /// </summary>
        private ConcurrentDictionary<string, decimal> m_mapTradingPrice = new ConcurrentDictionary<string, decimal>();
        /// <summary>
        /// (key: 月份; value: F商品)
        /// </summary>
        private Dictionary<string, string> m_mapUnderlyingF = new Dictionary<string, string>();
        /// <summary>
        /// (key: 月份; value: 標的物)
        /// </summary>
        private Dictionary<string, string> m_mapUnderlying = new Dictionary<string, string>();
        /// <summary>
        /// (key: 月份; value: Call 序號)
        /// </summary>
        private Dictionary<string, List<string>> m_mapCallSymbols = new Dictionary<string, List<string>>();
        /// <summary>
        /// (key: 月份; value: Put 序號)
        /// </summary>
        private Dictionary<string, List<string>> m_mapPutSymbols = new Dictionary<string, List<string>>();
        /// <summary>
        /// 圖表圖像(折線所有月份)
        /// </summary>
        private Dictionary<string, XyDataSeries<double, double>> m_mapDataSeriesAllMonth = new Dictionary<string, XyDataSeries<double, double>>();
        /// <summary>
        /// 圖表圖像
        /// </summary>
        private Dictionary<Legend, XyDataSeries<double, double>> m_mapDataSeriesMonth = new Dictionary<Legend, XyDataSeries<double, double>>();
        /// <summary>
        /// (key: 月份; value: X註解)
        /// </summary>
        private Dictionary<string, AxisMarkerAnnotationViewModel> m_mapAnnotationsByDate = new Dictionary<string, AxisMarkerAnnotationViewModel>();
        /// <summary>
        /// (key: 月份; value: Y註解)
        /// </summary>
        private Dictionary<string, AxisMarkerAnnotationViewModel> m_mapAnnotationsByStrike = new Dictionary<string, AxisMarkerAnnotationViewModel>();
        /// <summary>
        /// (key: 月份; value: (key: 履約價, value: 隱波))
        /// </summary>
        private Dictionary<string, Dictionary<double, double>> m_mapLastIVData = new Dictionary<string, Dictionary<double, double>>();
        /// <summary>
        /// (key: 月份; value: (key: 履約價, value: 隱波))
        /// </summary>
        private Dictionary<string, Dictionary<double, double>> m_mapSettleIVData = new Dictionary<string, Dictionary<double, double>>();
        /// <summary>
        /// (key: 月份; value: (key: 履約價, value: 隱波))
        /// </summary>
        private Dictionary<string, Dictionary<double, double>> m_mapHistoryIVData = new Dictionary<string, Dictionary<double, double>>();
        /// <summary>
        /// (key: 月份; value: (key: 履約價, value: 隱波))
        /// </summary>
        private Dictionary<string, Dictionary<double, double>> m_mapRecordIVData = new Dictionary<string, Dictionary<double, double>>();
        /// <summary>
        /// (key: 月份; value: (key: 履約價, value: 隱波))
        /// </summary>
        private Dictionary<string, Dictionary<double, double>> m_mapSaveIVData = new Dictionary<string, Dictionary<double, double>>();
        /// <summary>
        /// (key: 履約價; value: 特註)
        /// </summary>
        private Dictionary<decimal, string> m_mapStrikeSuffix = new Dictionary<decimal, string>();
        /// <summary>
        /// (key: 序號名稱; value: 歷史資料)
        /// </summary>
        private Dictionary<string, List<HistoryTickData>> m_mapHistoryTickData = new Dictionary<string, List<HistoryTickData>>();
        /// <summary>
        /// (key: 標的物名稱; value: 價格)
        /// </summary>
        private Dictionary<string, double> m_mapUnderlyingGPrice = new Dictionary<string, double>();
        /// <summary>
        /// (key: 標的物名稱; value: 前一日價格)
        /// </summary>
        private Dictionary<string, double> m_mapUnderlyingGYPrice = new Dictionary<string, double>();
        /// <summary>
        /// (key: 標的物名稱; value: 參考歷史價格隱波)
        /// </summary>
        private Dictionary<string, double> m_mapUnderlyingGYIV = new Dictionary<string, double>();
        /// <summary>
        /// (key: 標的物名稱; value: 標的物昨價隱波)
        /// </summary>
        private Dictionary<string, double> m_mapUnderlyingGYPIV = new Dictionary<string, double>();
        /// <summary>
        /// Strike-to-symbol map built in ProcessSelection from every subscribed symbol whose dot
        /// segments from index 6 on parse as a decimal. SnapIV and SnapSettleIV drop any live
        /// strike missing from its keys, and GetCurveSymbol reads an option symbol from its values.
        /// This class only adds to it, so it keeps the strikes of every month processed since
        /// construction.
        /// </summary>
        public Dictionary<decimal, string> dict_price_symbol = new Dictionary<decimal, string>();
        /// <summary>
        /// 是否正在編輯點位
        /// </summary>
        public bool isEditingPoint = false;
        /// <summary>
        /// 報價標的物
        /// </summary>
        public string m_Underlying_G = "";
        /// <summary>
        /// 標的物參考
        /// </summary>
        public double m_Underlying_G_price = 0;

        #region Event Platform
        /// <summary>
        /// 商品選擇事件
        /// </summary>
        private IEventPlatform m_objProductInfoSelectionChangedEventPlatform;
        /// <summary>
        /// 歷史資料跳轉事件
        /// </summary>
        private IEventPlatform m_objATMVolatilityGraphChartClickEventPlatform;
        /// <summary>
        /// 是否顯示特別股事件
        /// </summary>
        private IEventPlatform m_objToolbarIsDisplayStockSplitChangedEventPlatform;
        /// <summary>
        /// 抓取隱波事件
        /// </summary>
        private IEventPlatform m_objProductInfoSnapIVEventPlatform;
        /// <summary>
        /// 抓取結算隱波事件
        /// </summary>
        private IEventPlatform m_objProductInfoSnapSettleIVEventPlatform;
        /// <summary>
        /// 抓取歷史隱波事件
        /// </summary>
        private IEventPlatform m_objProductInfoSnapHistoryIVEventPlatform;
        /// <summary>
        /// 刪除隱波事件
        /// </summary>
        private IEventPlatform m_objProductInfoDeleteIVEventPlatform;
        /// <summary>
        /// 保存隱波事件
        /// </summary>
        private IEventPlatform m_objProductInfoSaveIVEventPlatform;
        /// <summary>
        /// 折線顏色更換
        /// </summary>
        private IEventPlatform m_objATMLineStyleChangedEventPlatform;
        /// <summary>
        /// 波動率微笑圖 - 折線顏色更換
        /// </summary>
        private IEventPlatform m_objVolatilityCurveGraphLineStyleChangedEventPlatform;
        #endregion

        #region Property
        /// <summary>
        /// Every rendered series: the six legend lines from CreateLine come first, followed by one
        /// line per displayed month from ProcessSelection. This setter and the ones below compare
        /// references, so assigning the same collection raises no change notification.
        /// </summary>
        public ObservableCollection<LineRenderableSeriesViewModel> ChartSeries
        {
            get { return m_objModel.ChartSeries; }
            set
            {
                if (m_objModel.ChartSeries == value)
                    return;
                m_objModel.ChartSeries = value;
                RaisePropertyChanged("ChartSeries");
            }
        }
        /// <summary>
        /// LineStyleSelector 選項
        /// </summary>
        public ObservableCollection<ChartLineControlViewModel> SelectorItem
        {
            get { return m_objModel.SelectorItem; }
            set
            {
                if (m_objModel.SelectorItem == value)
                    return;
                m_objModel.SelectorItem = value;
                RaisePropertyChanged("SelectorItem");
            }
        }
        /// <summary>
        /// 註解
        /// </summary>
        public ObservableCollection<AxisMarkerAnnotationViewModel> Annotations
        {
            get { return m_objModel.Annotations; }
            set
            {
                if (m_objModel.Annotations == value)
                    return;
                m_objModel.Annotations = value;
                RaisePropertyChanged("Annotations");
            }
        }
        /// <summary>
        /// 履約價提供者
        /// </summary>
        public StrikeAxisLabelProvider StrikeAxisLabelProvider
        {
            get { return m_objModel.StrikeAxisLabelProvider; }
            set
            {
                if (m_objModel.StrikeAxisLabelProvider == value)
                    return;
                m_objModel.StrikeAxisLabelProvider = value;
                RaisePropertyChanged("StrikeAxisLabelProvider");
            }
        }
        #endregion
        #endregion

        #region Public Method
        /// <summary>
        /// Creates the three bound collections before Initial runs, so the view's bindings and the
        /// Clear calls in ResetData have a collection to work on from the start.
        /// </summary>
        public VolatilityCurveGraphViewModel()
        {
            ChartSeries = new ObservableCollection<LineRenderableSeriesViewModel>();
            SelectorItem = new ObservableCollection<ChartLineControlViewModel>();
            Annotations = new ObservableCollection<AxisMarkerAnnotationViewModel>();
        }

        /// <summary>
        /// 期貨商品種類變更
        /// </summary>
        public void Initial(ClassTypeInfo objInfo, VolatilityCurveGraphView objView, int iUniKey)
        {
            // View, variety code and key are stored before the first WriteLog because its message
            // prefix is built from them; the view is needed later by CreateLine to look up marker
            // templates.
            m_objView = objView;
            m_strVarietyNameCode = objInfo.Code;
            m_iUniKey = iUniKey;
            WriteLog();

            // An empty symbol set returns before any quote handler or event channel is attached,
            // so the instance does not react to anything; the null checks on the event platforms
            // in Dispose cover this case.
            if (0 == objInfo.SymbolInfoHashSet.Count)
            {
                WriteLog("SymbolInfoHashSet is empty");
                return;
            }

            // The handlers are attached before InitialMonthSymbol because that call already
            // subscribes underlying quotes, and OnQuoteData must be listening to record their
            // prices.
            m_objQuoteService.OnGreeksData += OnGreeksData;
            m_objQuoteService.OnQuoteData += OnQuoteData;
            m_objQuoteService.OnHistoryTickData += OnHistoryTickData;

            // 初始化月份代號
            InitialMonthSymbol(objInfo);

            // Event
            m_objProductInfoSelectionChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(
                string.Format("VolCurveManager.ProductInfoSelectionChanged-{0}-{1}", m_strVarietyNameCode, m_iUniKey));
            // OnMonthUpdated receives ChartHistoryUpdateArgs from the product-info selection. The
            // channel name ends with the variety code and unique key, so two widgets showing the
            // same product do not hear each other's events.
            m_objProductInfoSelectionChangedEventPlatform.Subscribe(OnMonthUpdated);

            m_objATMVolatilityGraphChartClickEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(
                string.Format("VolCurveManager.ATMVolatilityGraphChartClick-{0}-{1}", m_strVarietyNameCode, m_iUniKey));
            // Clicks on the ATM graph go through DoMonthUpdated without replacing
            // m_objCurrentArgs, unlike the selection channel above.
            m_objATMVolatilityGraphChartClickEventPlatform.Subscribe(OnATMVolatilityGraphChartClick);

            m_objToolbarIsDisplayStockSplitChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(
                string.Format("VolCurveManager.ToolbarIsDisplayStockSplitChanged-{0}-{1}", m_strVarietyNameCode, m_iUniKey));
            m_objToolbarIsDisplayStockSplitChangedEventPlatform.Subscribe(IsDisplayStockSplitChanged);

            m_objProductInfoSnapIVEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(
                string.Format("VolCurveManager.ProductInfoSnapIV-{0}-{1}", m_strVarietyNameCode, m_iUniKey));
            // The snap, delete and save channels each carry a month; the handlers turn it into a
            // string with ToString and look it up in the per-month IV dictionaries.
            m_objProductInfoSnapIVEventPlatform.Subscribe(SnapIV);

            m_objProductInfoSnapSettleIVEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(
                string.Format("VolCurveManager.ProductInfoSnapSettleIV-{0}-{1}", m_strVarietyNameCode, m_iUniKey));
            m_objProductInfoSnapSettleIVEventPlatform.Subscribe(SnapSettleIV);

            m_objProductInfoSnapHistoryIVEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(
                string.Format("VolCurveManager.ProductInfoSnapHistoryIV-{0}-{1}", m_strVarietyNameCode, m_iUniKey));
            m_objProductInfoSnapHistoryIVEventPlatform.Subscribe(SnapHistoryIV);

            m_objProductInfoDeleteIVEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(
                string.Format("VolCurveManager.ProductInfoDeleteIV-{0}-{1}", m_strVarietyNameCode, m_iUniKey));
            m_objProductInfoDeleteIVEventPlatform.Subscribe(DeleteIV);

            m_objProductInfoSaveIVEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(
                string.Format("VolCurveManager.ProductInfoSaveIV-{0}-{1}", m_strVarietyNameCode, m_iUniKey));
            m_objProductInfoSaveIVEventPlatform.Subscribe(SaveIV);

            m_objATMLineStyleChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(
                string.Format("VolCurveManager.ATMLineStyleChanged-{0}-{1}", m_strVarietyNameCode, m_iUniKey));
            // Style changes published by the ATM graph arrive here and are matched against this
            // instance's selectors by line name.
            m_objATMLineStyleChangedEventPlatform.Subscribe(OnATMLineStyleChanged);

            // Fetched but not subscribed: this is the outgoing channel that
            // VolatilityCurveGraphColorChanged publishes on, which is why Dispose has nothing to
            // remove from it.
            m_objVolatilityCurveGraphLineStyleChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(
                string.Format("VolCurveManager.VolatilityCurveGraphLineStyleChanged-{0}-{1}", m_strVarietyNameCode, m_iUniKey));
        }

        /// <summary>
        /// 初始化月份代號
        /// </summary>
        private void InitialMonthSymbol(ClassTypeInfo objInfo)
        {
            // Builds the per-month lookup tables. A new month is detected only by comparing with
            // the previous symbol's display month, so the set has to yield each month's symbols
            // together; if a month came back after another one, its call and put lists would be
            // recreated and the earlier entries replaced.
            try
            {
                string strMonth = "";
                // Cleared so the strike labels reflect only this symbol set; the IV dictionaries
                // below are not cleared and keep data for months already present.
                m_mapStrikeSuffix.Clear();

                // 各月份
                foreach (SettlementSymbolInfo objSymbolInfo in objInfo.SymbolInfoHashSet)
                {
                    string strItemMonth = GlobalFunction.ConvertMonthToDisplay(objSymbolInfo.Month);
                    // A strike that does not parse as a decimal throws here; the catch at the end
                    // logs it, the remaining symbols are not read and the label provider is not
                    // replaced.
                    decimal dItemStrike = decimal.Parse(GlobalFunction.ParseTCoreSymbol(objSymbolInfo.Symbol).Strike);

                    // 初始化字典
                    if (strMonth != strItemMonth)
                    {
                        // The first symbol of each month fixes that month's underlying and
                        // F-underlying, which GetOTMSymbols and OnQuoteData later use to find a
                        // trading price.
                        string strItemUnderlying = TCoreAPI.Util.GetUnderlying(objSymbolInfo.Symbol);
                        strMonth = strItemMonth;
                        m_mapUnderlyingF[strMonth] = TCoreAPI.Util.GetUnderlying_F(objSymbolInfo.Symbol);
                        m_mapUnderlying[strMonth] = strItemUnderlying;
                        // Further down, the live, settle, save and history IV maps get an empty
                        // strike dictionary for every month, so their ContainsKey checks succeed
                        // later; m_mapRecordIVData gets no entry here and stays without one for a
                        // month until a snap or a restored setting fills it.
                        m_mapCallSymbols[strMonth] = new List<string>();
                        m_mapPutSymbols[strMonth] = new List<string>();

                        // After logging the mapping, the underlying quote is subscribed once per
                        // distinct symbol, then the option is filed as a call when its symbol
                        // contains ".C." and as a put otherwise. GetOTMSymbols pairs the two lists
                        // by index, so they must end up in the same strike order.
                        WriteLog("set " + strMonth + " -> " + m_mapUnderlyingF[strMonth] + " -> " + m_mapUnderlying[strMonth]);

                        // 訂閱標的物報價
                        if (!m_arrSubQuote.Contains(strItemUnderlying))
                            SubQuote(strItemUnderlying);
                    }

                    // 設定 Call 或 Put 序號
                    if (objSymbolInfo.Symbol.Contains(".C."))
                        m_mapCallSymbols[strMonth].Add(objSymbolInfo.Symbol);
                    else
                        m_mapPutSymbols[strMonth].Add(objSymbolInfo.Symbol);

                    #region 初始化(月份; (履約價; 隱波)) 字典
                    // 盤中
                    if (!m_mapLastIVData.ContainsKey(strMonth))
                        m_mapLastIVData[strMonth] = new Dictionary<double, double>();

                    // 結算
                    if (!m_mapSettleIVData.ContainsKey(strMonth))
                        m_mapSettleIVData[strMonth] = new Dictionary<double, double>();

                    // 存檔
                    if (!m_mapSaveIVData.ContainsKey(strMonth))
                        m_mapSaveIVData[strMonth] = new Dictionary<double, double>();

                    // 歷史
                    if (!m_mapHistoryIVData.ContainsKey(strMonth))
                        m_mapHistoryIVData[strMonth] = new Dictionary<double, double>();
                    #endregion

                    #region 初始化履約價註記或更新
                    // 履約價
                    if (!m_mapStrikeSuffix.ContainsKey(dItemStrike) || "" == m_mapStrikeSuffix[dItemStrike])
                        m_mapStrikeSuffix[dItemStrike] = TCoreAPI.Util.GetSingleInstrumentInfo("SetPRIADJ", objSymbolInfo.Symbol);
                    #endregion
                }

                // The suffix map holds one entry per strike, keeping the first non-empty SetPRIADJ
                // value found among that strike's symbols; the provider built from it formats the
                // strike axis.
                StrikeAxisLabelProvider = new StrikeAxisLabelProvider(m_mapStrikeSuffix);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 取得設定
        /// </summary>
        public DataObject GetSetting()
        {
            // Packs two strings into a DataObject. "RecordIV" joins months with '#', each written
            // as month, '&', then strike:iv pairs joined by ';': a save map {"M1": {100: 20.5,
            // 110: 19.8}} gives "M1&100:20.5;110:19.8". "HideLine" is the hidden series names
            // joined by ';'. Returns null if anything throws.
            try
            {
                DataObject objData = new DataObject();
                List<string> arrDataHideLine = new List<string>();
                List<string> arrDataRecordIV = new List<string>();

                // Hide Specify line segement
                arrDataHideLine = new List<string>(m_strRestoreSettingHideLine.Split(';'));

                // Starts from the restored hide list rather than an empty one, so a hidden name
                // whose series is not on the chart now is carried forward; visible series are
                // removed from it and newly hidden ones added. Splitting an empty restore string
                // yields one empty entry, which stays in the output.
                foreach (LineRenderableSeriesViewModel objItem in ChartSeries)
                {
                    if (objItem.IsVisible)
                    {
                        var iIndex = arrDataHideLine.IndexOf(objItem.DataSeries.SeriesName);
                        if (iIndex != -1)
                        {
                            arrDataHideLine.RemoveAt(iIndex);
                        }
                    }
                    else if (!arrDataHideLine.Contains(objItem.DataSeries.SeriesName))
                    {
                        arrDataHideLine.Add(objItem.DataSeries.SeriesName);
                    }
                }

                // 記錄 IV
                foreach (KeyValuePair<string, Dictionary<double, double>> kv in m_mapSaveIVData)
                {
                    // A null value comes from a month whose record was deleted and then saved or
                    // restored; that month is left out of the string.
                    if (null != kv.Value)
                    {
                        string value = kv.Key + @"&";
                        List<string> arrItem = new List<string>();
                        foreach (var item in kv.Value)
                        {
                            arrItem.Add($@"{item.Key}:{item.Value}");
                        }
                        value += string.Join(";", arrItem);
                        arrDataRecordIV.Add(value);
                    }
                }


                // These two keys are the ones SetSetting reads back; DoMonthUpdated feeds this
                // result straight into SetSetting.
                objData.SetData("RecordIV", string.Join("#", arrDataRecordIV));
                objData.SetData("HideLine", string.Join(";", arrDataHideLine));
                return objData;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }

            return null;
        }

        /// <summary>
        /// 設定
        /// </summary>
        public void SetSetting(DataObject objData)
        {
            // SetRecordIV runs right away, but the hide list is only stored; RestoreHideLine
            // applies it after ProcessSelection has created the selectors.
            try
            {
                string strRecordIV = objData.GetData("RecordIV").ToString();
                string strHideLine = objData.GetData("HideLine").ToString();

                m_strRestoreSettingHideLine = strHideLine;
                SetRecordIV(strRecordIV);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Hides every selector whose Name is in the stored list. GetSetting writes
        /// DataSeries.SeriesName, so a line only comes back hidden when its selector Name equals
        /// its series name.
        /// </summary>
        private void RestoreHideLine()
        {
            try
            {
                if (!string.IsNullOrEmpty(m_strRestoreSettingHideLine))
                {
                    List<string> arrHideLine = m_strRestoreSettingHideLine.Split(';').ToList();
                    foreach (var item in SelectorItem)
                    {
                        if (arrHideLine.Contains(item.Name))
                        {
                            item.SetLineVisible(false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Rebuilds per-month record data from the "RecordIV" text. Each '#' segment must contain
        /// '&amp;', or indexing [1] throws and the remaining months are skipped.
        /// </summary>
        private void SetRecordIV(string strRecordIV)
        {
            try
            {
                if (!string.IsNullOrEmpty(strRecordIV))
                {
                    string[] datas = strRecordIV.Split('#');
                    foreach (string strData in datas)
                    {
                        string key = strData.Split('&')[0];
                        string[] strData2 = strData.Split('&')[1].Split(';');

                        // An existing record dictionary is reused, so restored points are merged
                        // into it and replace values at the same strikes.
                        if (!m_mapRecordIVData.ContainsKey(key))
                            m_mapRecordIVData[key] = new Dictionary<double, double>();
                        Dictionary<double, double> mapDict = m_mapRecordIVData[key];
                        // From here the save map and the record map share one dictionary for the
                        // month: later in-place writes to the record show up in the saved setting
                        // until a snap or RecordEditIV puts a new dictionary in the record map.
                        // When DeleteIV has set the record to null, the saved entry becomes null
                        // as well and its points are dropped.
                        m_mapSaveIVData[key] = mapDict;
                        if (null == mapDict)
                            continue;

                        foreach (string strItemData2 in strData2)
                        {
                            // Empty pairs come from a trailing ';' or from a month written with no
                            // points.
                            if (strItemData2 == "")
                                continue;
                            // Each pair is "strike:iv"; a repeated strike keeps its last value.
                            mapDict[Convert.ToDouble(strItemData2.Split(':')[0])] = Convert.ToDouble(strItemData2.Split(':')[1]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 銷毀
        /// </summary>
        public void Dispose(bool bIsWidgetClose)
        {
            // ResetData goes first so Greek subscriptions are dropped and the chart is cleared on
            // the UI thread; then quote subscriptions and event channels are released, and the
            // history cache is cleared last, after the handler that fills it has been detached.
            try
            {
                // 重置
                ResetData();

                // 退訂報價
                UnsubAllQuote();

                // Remove Event
                if (null != m_objProductInfoSelectionChangedEventPlatform) m_objProductInfoSelectionChangedEventPlatform.Unsubscribe(OnMonthUpdated);
                // The null checks cover an Initial that returned early on an empty symbol set and
                // never fetched these platforms.
                if (null != m_objATMVolatilityGraphChartClickEventPlatform) m_objATMVolatilityGraphChartClickEventPlatform.Unsubscribe(OnATMVolatilityGraphChartClick);
                if (null != m_objToolbarIsDisplayStockSplitChangedEventPlatform) m_objToolbarIsDisplayStockSplitChangedEventPlatform.Unsubscribe(IsDisplayStockSplitChanged);
                if (null != m_objProductInfoSnapIVEventPlatform) m_objProductInfoSnapIVEventPlatform.Unsubscribe(SnapIV);
                if (null != m_objProductInfoSnapSettleIVEventPlatform) m_objProductInfoSnapSettleIVEventPlatform.Unsubscribe(SnapSettleIV);
                if (null != m_objProductInfoSnapHistoryIVEventPlatform) m_objProductInfoSnapHistoryIVEventPlatform.Unsubscribe(SnapHistoryIV);
                if (null != m_objProductInfoDeleteIVEventPlatform) m_objProductInfoDeleteIVEventPlatform.Unsubscribe(DeleteIV);
                if (null != m_objProductInfoSaveIVEventPlatform) m_objProductInfoSaveIVEventPlatform.Unsubscribe(SaveIV);
                if (null != m_objATMLineStyleChangedEventPlatform) m_objATMLineStyleChangedEventPlatform.Unsubscribe(OnATMLineStyleChanged);

                // 訂閱報價
                m_objQuoteService.OnGreeksData -= OnGreeksData;
                m_objQuoteService.OnQuoteData -= OnQuoteData;
                m_objQuoteService.OnHistoryTickData -= OnHistoryTickData;
                m_mapHistoryTickData.Clear();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        #region Event Method
        #region 外掛 Method
        /// <summary>
        /// 是否顯示特別股
        /// </summary>
        private void IsDisplayStockSplitChanged(object obj)
        {
            bool bIsDisplayStockSplit = (bool)obj;
            WriteLog(string.Format("IsDisplayStockSplit:{0}", bIsDisplayStockSplit));

            // The flag decides in ProcessStrikeCountSymbol whether stock-split strikes are listed.
            // Replaying the last month arguments rebuilds the chart with the new list; before any
            // selection only the flag is stored.
            m_bIsDisplayStockSplit = bIsDisplayStockSplit;

            if (null != m_objCurrentArgs)
                OnMonthUpdated(m_objCurrentArgs);
        }

        /// <summary>
        /// 抓隱波
        /// </summary>
        private void SnapIV(object obj)
        {
            // Copies the month's live IV (the CPIV values OnGreeksData stores per strike) into the
            // record map and draws it as the User line. When the underlying's live price and IV
            // are known, the live map itself is trimmed first, so that change also stays in
            // m_mapLastIVData.
            try
            {
                string strSelectedMonth = obj.ToString();

                if (m_mapLastIVData.ContainsKey(strSelectedMonth))
                {
                    Dictionary<double, double> mapSourceIV = m_mapLastIVData[strSelectedMonth];
                    Dictionary<double, double> mapTargetIV;

                    #region 標的物隱波修正
                    if (m_mapUnderlyingGPrice.ContainsKey(m_Underlying_G) && m_mapUnderlyingGYIV.ContainsKey(m_Underlying_G))
                    {
                        double dUnderlying_G_price = m_mapUnderlyingGPrice[m_Underlying_G];
                        double dUnderlying_G_IV = m_mapUnderlyingGYIV[m_Underlying_G];

                        m_Underlying_G_price = dUnderlying_G_price;

                        // The keys are copied to a list first because a dictionary cannot be
                        // changed while it is being enumerated.
                        var arrStrikes = mapSourceIV.Keys.ToList();

                        foreach (var key in arrStrikes)
                        {
                            // Keeps only strikes present in dict_price_symbol; an underlying point
                            // added by an earlier snap, say at 10012.5, is not a listed strike and
                            // is removed. The double key is cast to decimal, so 10050.0 becomes
                            // 10050 and matches the key written for that strike.
                            if (!(dict_price_symbol.Keys).Contains((decimal)key))
                            {
                                mapSourceIV.Remove(key);
                            }
                        }

                        // The underlying's live price becomes an extra strike carrying its IV:
                        // price 10012 with IV 18.3 adds (10012, 18.3). m_Underlying_G_price, set
                        // above, lets OnGreeksData move that point later.
                        mapSourceIV[dUnderlying_G_price] = dUnderlying_G_IV;

                    }
                    #endregion

                    // A copy, so later live ticks written to m_mapLastIVData do not move the
                    // recorded points.
                    mapTargetIV = m_mapLastIVData[strSelectedMonth].ToDictionary(entry => entry.Key, entry => entry.Value);

                    WriteLog("Month:" + strSelectedMonth);
                    // DeleteIV clears the User series, sets the month's record to null and sends
                    // the Unsub request; the new record is stored only afterwards, since DeleteIV
                    // would null it otherwise. DeleteIV needs a record entry for the month, so on
                    // a first snap it throws inside its own try and the clear and the request are
                    // skipped.
                    DeleteIV(strSelectedMonth);
                    m_mapRecordIVData[strSelectedMonth] = mapTargetIV;

                    // DrawStoreIV draws only while this month is the selected one.
                    DrawStoreIV(strSelectedMonth);
                }
                else
                {
                    WriteLog("cannot find Month:" + strSelectedMonth);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 抓隱波
        /// </summary>
        private void SnapSettleIV(object obj)
        {
            // Same steps as SnapIV for settlement IV: the source is m_mapSettleIVData (the pre-IV
            // values), and the extra underlying point uses the reference price from OnQuoteData
            // and the pre-IV worked out in OnGreeksData. With either missing, the settle curve is
            // copied untrimmed.
            try
            {
                string strSelectedMonth = obj.ToString();

                if (m_mapSettleIVData.ContainsKey(strSelectedMonth))
                {
                    Dictionary<double, double> mapSourceIV = m_mapSettleIVData[strSelectedMonth];
                    Dictionary<double, double> mapTargetIV;

                    #region 標的物隱波修正
                    if (m_mapUnderlyingGYPrice.ContainsKey(m_Underlying_G) && m_mapUnderlyingGYPIV.ContainsKey(m_Underlying_G))
                    {
                        double dUnderlying_G_price = m_mapUnderlyingGYPrice[m_Underlying_G];
                        double dUnderlying_G_IV = m_mapUnderlyingGYPIV[m_Underlying_G];

                        // This is the same field SnapIV sets, so whichever snap ran last decides
                        // where OnGreeksData draws the underlying's live User point.
                        m_Underlying_G_price = dUnderlying_G_price;

                        var arrStrikes = mapSourceIV.Keys.ToList();

                        foreach (var key in arrStrikes)
                        {
                            if (!(dict_price_symbol.Keys).Contains((decimal)key))
                            {
                                mapSourceIV.Remove(key);
                            }
                        }

                        mapSourceIV[dUnderlying_G_price] = dUnderlying_G_IV;
                    }
                    #endregion

                    mapTargetIV = m_mapSettleIVData[strSelectedMonth].ToDictionary(entry => entry.Key, entry => entry.Value);

                    WriteLog("Month:" + strSelectedMonth);
                    DeleteIV(strSelectedMonth);
                    m_mapRecordIVData[strSelectedMonth] = mapTargetIV;

                    DrawStoreIV(strSelectedMonth);
                }
                else
                {
                    WriteLog("cannot find Month:" + strSelectedMonth);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 抓隱波
        /// </summary>
        private void SnapHistoryIV(object obj)
        {
            // Copies the history IV gathered by ProcessHistoryTickData for the last queried time.
            // There is no underlying adjustment, and strikes whose tick had "-" carry NaN, which
            // DrawLine skips.
            try
            {
                string strSelectedMonth = obj.ToString();

                if (m_mapHistoryIVData.ContainsKey(strSelectedMonth))
                {
                    // Copy Data
                    var mapHistoryIV = m_mapHistoryIVData[strSelectedMonth].ToDictionary(entry => entry.Key, entry => entry.Value);

                    WriteLog("Month:" + strSelectedMonth);
                    DeleteIV(strSelectedMonth);
                    m_mapRecordIVData[strSelectedMonth] = mapHistoryIV;

                    DrawStoreIV(strSelectedMonth);
                }
                else
                {
                    WriteLog("cannot find Month:" + strSelectedMonth);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 繪製記錄的隱波
        /// </summary>
        private void DrawStoreIV(string strMonth)
        {
            // Draws the month's recorded points on the User line, one DrawLine per point, only
            // when the record is non-empty and the month is the one selected. It does not clear
            // the line first: callers rely on DeleteIV or ResetData having emptied it, and points
            // at existing strikes are updated in place.
            try
            {
                if (m_mapRecordIVData.ContainsKey(strMonth))
                {
                    Dictionary<double, double> mapRecordIV = m_mapRecordIVData[strMonth];
                    WriteLog("Month:" + strMonth);

                    if (null != mapRecordIV && mapRecordIV.Count > 0 && null != m_objCurrentArgs && m_objCurrentArgs.SelectedMonth == strMonth)
                    {
                        WriteLog(string.Format("Month:{0}, Count:{1}", strMonth, mapRecordIV.Count));
                        foreach (KeyValuePair<double, double> item in mapRecordIV)
                        {
                            // Each point goes through the sorted-insert path of DrawLine, so the
                            // record's enumeration order does not matter and the series still ends
                            // in ascending strike order; NaN values are skipped because bCanNull
                            // is false.
                            DrawLine(Legend.User, item.Key, item.Value, false);
                        }
                    }
                }
                else
                {
                    WriteLog("cannot find Month:" + strMonth);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 編輯後的點位成為選擇月份的記錄隱波
        /// </summary>
        public void RecordEditIV(Dictionary<double, double> mapEditIV)
        {
            try
            {
                // Stores the caller's dictionary itself, not a copy, as the selected month's
                // record. Nothing is redrawn or saved here; SaveIV has to run for the edit to
                // reach GetSetting.
                if (null != m_objCurrentArgs)
                    m_mapRecordIVData[m_objCurrentArgs.SelectedMonth] = mapEditIV;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 保存點位
        /// </summary>
        private void SaveIV(object obj)
        {
            try
            {
                // Puts the record dictionary object into the save map, so both maps share it; a
                // null record left by DeleteIV is saved as null and GetSetting then leaves the
                // month out.
                string strSelectedMonth = obj.ToString();

                if (m_mapRecordIVData.ContainsKey(strSelectedMonth))
                {
                    WriteLog("Month:" + strSelectedMonth);
                    m_mapSaveIVData[strSelectedMonth] = m_mapRecordIVData[strSelectedMonth];
                }
                else
                {
                    WriteLog("cannot find Month:" + strSelectedMonth);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 刪除隱波
        /// </summary>
        private void DeleteIV(object obj)
        {
            try
            {
                string strMonth = obj.ToString();
                // The indexer throws when the month has no record entry; the catch logs it and
                // nothing below runs.
                var mapRecordIV = m_mapRecordIVData[strMonth];

                // The User series is cleared only when the deleted month is the one on screen; the
                // lock is the one DrawLine takes while adding legend points.
                if (null != mapRecordIV && null != m_objCurrentArgs && m_objCurrentArgs.SelectedMonth == strMonth)
                {
                    lock (m_mapDataSeriesMonth)
                    {
                        if (m_mapDataSeriesMonth.ContainsKey(Legend.User))
                            m_mapDataSeriesMonth[Legend.User].Clear();
                    }
                }
                // Set to null rather than removed, so ContainsKey checks still pass while
                // OnGreeksData and DrawStoreIV see null and draw nothing for the month.
                m_mapRecordIVData[strMonth] = null;


                // Sends {"RequestFunc":"Curve","Unsub":prefix} to the Greek service with the
                // prefix from GetCurveSymbol; with no option symbol in dict_price_symbol the
                // prefix is empty.
                var data = new JObject();
                data["RequestFunc"] = "Curve";

                data["Unsub"] = GetCurveSymbol();
                var value = data.ToString(Formatting.None);
                VolCurveManagerModule.m_objGreekServices.SetCustomGreekSetting(value);
                VolCurveManagerModule.m_objCommonLogs.Debug(this, $@"[DeleteIV] SetCustomGreeksSetting {value}");
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 曲線設定的商品前綴 (選擇權序號前五段, 去除調整註記)
        /// </summary>
        public string GetCurveSymbol()
        {
            // Builds the prefix from the first value starting with "TC.O" in dict_price_symbol's
            // enumeration: its first five dot segments, with the SetPRIADJ text removed from the
            // fourth. For "TC.O.EX.ABX.M.C.100" with SetPRIADJ "X" the result is "TC.O.EX.AB.M".
            // Returns "" when no value matches.
            string symbol = "";
            foreach (var item in dict_price_symbol.Values)
            {
                if (item.StartsWith("TC.O"))
                {
                    var adj = TCoreAPI.Util.GetInstrumentInfo(item).SetPRIADJ;
                    var items = item.Split('.');
                    for (int i = 0; i <= 4; i++)
                    {
                        if (symbol.Length > 0)
                            symbol += ".";

                        if (i == 3 && !string.IsNullOrEmpty(adj))
                            symbol += items[i].Replace(adj, "");
                        else
                            symbol += items[i];
                    }
                    // The loop stops at the first match, so the other symbols do not affect the
                    // prefix.
                    break;
                }
            }
            return symbol;
        }

        #endregion
        /// <summary>
        /// 重置資料
        /// </summary>
        private void ResetData()
        {
            // Greek subscriptions are dropped before the series go, so later ticks for old symbols
            // fail the m_arrSubGreeks check in OnGreeksData. The chart collections are bound to
            // the view and are cleared through the dispatcher. The IV dictionaries, records and
            // dict_price_symbol are kept, which lets DrawStoreIV redraw a snapped month after the
            // rebuild.
            UnsubAllGreeks();

            Application.Current.Dispatcher.Invoke(() =>
            {
                ChartSeries.Clear();
                m_mapDataSeriesAllMonth.Clear();
                m_mapDataSeriesMonth.Clear();
                SelectorItem.Clear();
                m_mapAnnotationsByDate.Clear();
                m_mapAnnotationsByStrike.Clear();
                Annotations.Clear();
            });
        }

        /// <summary>
        /// 月份被更新
        /// </summary>
        private void OnMonthUpdated(object obj)
        {
            // A payload of another type becomes null, which DoMonthUpdated ignores, but it still
            // replaces the stored arguments, so live drawing and DrawStoreIV stop until a valid
            // selection arrives.
            m_objCurrentArgs = obj as ChartHistoryUpdateArgs;
            DoMonthUpdated(m_objCurrentArgs);
        }

        /// <summary>
        /// 月份被更新
        /// </summary>
        private void DoMonthUpdated(ChartHistoryUpdateArgs objArg)
        {
            try
            {
                if (null != objArg)
                {
                    // The setting round trip runs before ResetData: it records which lines are
                    // hidden now, while the series still exist, and merges saved IV into the
                    // record map. Mode None then rebuilds everything and re-hides lines; mode Time
                    // only looks up history for the selected month and keeps the chart; other
                    // modes do nothing.
                    WriteLog(string.Format("Mode:{0}, SelectedMonth:{1}", objArg.Mode, objArg.SelectedMonth));

                    // 取得設定
                    SetSetting(GetSetting());

                    switch (objArg.Mode)
                    {
                        case VolCurveManager.Enums.SelectionMode.None:
                            // 重置
                            ResetData();
                            // 初始選項
                            ProcessSelection(objArg.SelectedMonth, objArg.DisplayMonth);
                            // 回復資料
                            RestoreHideLine();
                            break;
                        case VolCurveManager.Enums.SelectionMode.Time:
                            // 查歷史
                            ProcessHistoryTime(objArg.SelectedMonth, objArg.Time);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 處理歷史時間
        /// </summary>
        /// <param name="strMonth">月份</param>
        /// <param name="objTime">時間</param>
        private void ProcessHistoryTime(string strMonth, DateTime objTime)
        {
            // Stores the query time that OnHistoryTickData and ProcessHistoryTickData match
            // against, then for each strike near the money either finds the tick in the cached
            // history or requests the history. Historical points from earlier times are not
            // cleared; a new match overwrites the value at its strike.
            try
            {
                WriteLog(string.Format("Month:{0}, Time:{1}", strMonth, objTime));
                m_dtQryTime = objTime;

                List<string> arrOTMSymbols = GetOTMSymbols(strMonth);
                if (null == arrOTMSymbols)
                {
                    WriteLog("GetOTMSymbols is null");
                    return;
                }

                foreach (string strSymbol in arrOTMSymbols)
                {
                    // 處理歷史資料
                    if (!ProcessHistoryTickData(strSymbol))
                    {
                        // 訂閱歷史
                        SubHistoryTick(strSymbol);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 訂閱歷史
        /// </summary>
        private void SubHistoryTick(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog("Symbol is empty");
                    return;
                }

                // The symbol is recorded even if already listed; UnsubHistoryTick removes every
                // copy and unsubscribes once per copy.
                m_arrSubHistoryQuote.Add(strSymbol);
                // The zero start and end here are the values OnHistoryTickData filters on and
                // UnsubHistoryTick passes when releasing.
                m_objQuoteService.SubHistoryTick(strSymbol, 0, 0, "");
                WriteLog(strSymbol);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 退訂歷史
        /// </summary>
        private void UnsubHistoryTick(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog("Symbol is empty");
                    return;
                }

                for (int i = 0; i < m_arrSubHistoryQuote.Count; i++)
                {
                    if (m_arrSubHistoryQuote[i] == strSymbol)
                    {
                        m_arrSubHistoryQuote.RemoveAt(i);
                        m_objQuoteService.UnSubHistoryTick(strSymbol, 0, 0, "");
                        WriteLog(strSymbol);
                        // Stepping i back after RemoveAt keeps the next entry, which has moved
                        // into slot i, from being skipped.
                        i--;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 取得近 Call 或 近 Put 的序號集合(從實價開始找)
        /// </summary>
        private List<string> GetOTMSymbols(string strMonth)
        {
            // Picks the symbols to plot for one month around the underlying's current price. Stock
            // underlyings ("S") are priced by variety and others by display month, the same keys
            // OnQuoteData writes. Returns null for an empty month, an unknown month, no price
            // within the wait, or an exception.
            try
            {
                int iIndex = -1;
                bool bIsMatchPrice = false;
                List<string> arrOTMSymbols = new List<string>();

                if (string.IsNullOrEmpty(strMonth))
                {
                    WriteLog("Month is empty");
                    return null;
                }

                if (!m_mapUnderlying.ContainsKey(strMonth))
                {
                    WriteLog("cannot find " + strMonth + " in m_mapUnderlying");
                    return null;
                }

                TCoreSymbolInfo objSymbolInfo = GlobalFunction.ParseTCoreSymbol(m_mapUnderlying[strMonth]);
                if ("S" == objSymbolInfo.Type)
                {
                    // Blocks the calling thread for up to 5000 ms until OnQuoteData has stored a
                    // price; m_mapTradingPrice is a ConcurrentDictionary because that write
                    // happens in the quote callback.
                    if (!SpinWait.SpinUntil(() => { return m_mapTradingPrice.ContainsKey(objSymbolInfo.Variety); }, 5000))
                    {
                        WriteLog("no trading price of " + objSymbolInfo.Variety);
                        return null;
                    }
                    // Only the call list is searched; the index found is then used on the put list
                    // as well, so both lists must hold the same strikes in the same order.
                    GetParIndex(m_mapCallSymbols[strMonth], m_mapTradingPrice[objSymbolInfo.Variety], ref iIndex, ref bIsMatchPrice);

                    WriteLog(string.Format("[{0}] -> {1}", objSymbolInfo.Variety, m_mapTradingPrice[objSymbolInfo.Variety]));
                }
                else
                {
                    // Futures and other underlyings wait on the display month, the key OnQuoteData
                    // writes for type F.
                    if (!SpinWait.SpinUntil(() => { return m_mapTradingPrice.ContainsKey(strMonth); }, 5000))
                    {
                        WriteLog("no trading price of " + strMonth);
                        return null;
                    }
                    GetParIndex(m_mapCallSymbols[strMonth], m_mapTradingPrice[strMonth], ref iIndex, ref bIsMatchPrice);

                    WriteLog(string.Format("[{0}] -> {1}", strMonth, m_mapTradingPrice[strMonth]));
                }

                // 鄰近的 輸出序號
                ProcessStrikeCountSymbol(ref arrOTMSymbols, m_mapCallSymbols[strMonth], m_mapPutSymbols[strMonth], iIndex, bIsMatchPrice, m_bIsDisplayStockSplit);

                // The list comes from ProcessStrikeCountSymbol applied to the price index; the
                // worked example there shows the resulting order.
                return arrOTMSymbols;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
            return null;
        }

        /// <summary>
        /// 處理選擇
        /// </summary>
        private void ProcessSelection(string strSelectedMonth, List<string> arrMonth)
        {
            // Creates the six legend lines, then for each month in display order a line,
            // annotation and selector on the UI thread, followed by symbol selection and Greek
            // subscriptions off it, since GetOTMSymbols may wait for a price. The recorded IV for
            // the selected month is drawn last, once its User line exists.
            try
            {
                // 創建線
                #region 手動線
                CreateLine(Legend.MIV, 8);  // 佔用 藍線
                CreateLine(Legend.BIV, 12); // 佔用 買線
                CreateLine(Legend.SIV, 13); // 佔用 賣線
                #endregion
                #region 歷史存證線
                CreateLine(Legend.Settle, 9);    // 佔用 彩色線 1
                CreateLine(Legend.User, 10);     // 佔用 彩色線 2
                CreateLine(Legend.Historical, 11);  // 佔用 彩色線 3
                #endregion

                // 從 Lv.1 開始
                for (int i = 0; i < arrMonth.Count; i++)
                {
                    // Objects are created here and wired into the bound collections inside Invoke.
                    // Invoke runs synchronously, so the lambda reads this iteration's i and
                    // strMonth.
                    ChartLineControlViewModel objSelector = new ChartLineControlViewModel();
                    LineRenderableSeriesViewModel objLineRenderable = new LineRenderableSeriesViewModel();
                    XyDataSeries<double, double> objDataSeries = new XyDataSeries<double, double>();
                    AxisMarkerAnnotationViewModel objAnnotation = new AxisMarkerAnnotationViewModel();
                    string strMonth = arrMonth[i];

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            objLineRenderable.DataSeries = objDataSeries;
                            objLineRenderable.PointMarker = new EllipsePointMarker();
                            objDataSeries.SeriesName = strMonth;
                            // 增加折線
                            this.ChartSeries.Add(objLineRenderable);

                            // 增加(月份; 圖表線條)字典
                            m_mapDataSeriesAllMonth[strMonth] = objDataSeries;

                            // 增加(月份; 註解)
                            m_mapAnnotationsByDate[strMonth] = objAnnotation;
                            Annotations.Add(objAnnotation);

                            // The month's position i doubles as its color index, while the legend
                            // lines use 8 to 13; the selector receives the month line and its
                            // annotation.
                            objSelector.Initial(m_strVarietyNameCode, m_iUniKey, strMonth, i, true, objLineRenderable, true, objAnnotation);
                            objSelector.ColorChanged += VolatilityCurveGraphColorChanged;
                            SelectorItem.Add(objSelector);
                        }
                        catch (Exception ex)
                        {
                            WriteLog(string.Format("{0}", ex), true);
                        }
                    });

                    // 找出價外的序號
                    List<string> arrSymbols = GetOTMSymbols(strMonth);
                    if (null != arrSymbols)
                    {
                        #region 標的物報價
                        // The underlying reference is read from the first selected symbol, so an
                        // empty list throws here and the outer catch ends processing of the
                        // remaining months. m_Underlying_G is overwritten for each month, so the
                        // last month processed decides which underlying the snaps use.
                        m_Underlying_G = TCoreAPI.Util.GetSingleInstrumentInfo("Underlying.G", arrSymbols[0]);
                        // The underlying is added to the list so it also gets a Greek
                        // subscription; OnGreeksData recognises it by m_Underlying_G and stores
                        // its IV instead of plotting it.
                        arrSymbols.Add(m_Underlying_G);
                        SubQuote(m_Underlying_G);
                        #endregion

                        #region 全部契約動態資料
                        for (int j = 0; j < arrSymbols.Count; j++)
                        {
                            SubGreeks(arrSymbols[j]);

                            // The strike is rebuilt from dot segments 6 onward, so a strike
                            // written with a dot survives the split: "TC.O.A.B.C.C.12.5" gives
                            // "12.5". Symbols with fewer segments give "" and are skipped by
                            // TryParse.
                            var itemDatas = arrSymbols[j].Split('.');

                            string strStrikePrice = "";
                            for (int index = 6; index < itemDatas.Length; index++)
                            {
                                if (strStrikePrice.Length > 0)
                                    strStrikePrice += ".";

                                strStrikePrice += itemDatas[index];
                            }
                            if (decimal.TryParse(strStrikePrice, out var price))
                            {
                                dict_price_symbol[price] = arrSymbols[j];
                            }

                        }
                        #endregion
                    }
                }

                // 根據選擇畫點
                DrawStoreIV(strSelectedMonth);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 波動率微笑圖顏色被改變
        /// </summary>
        private void VolatilityCurveGraphColorChanged(string strName, Color daColor, int iThickness)
        {
            // Any selector color change publishes the style of every selector, not only the
            // changed one, together with the variety code so receivers can ignore other products.
            try
            {
                List<LineInfo> datas = new List<LineInfo>();
                DataObject objData = new DataObject();
                objData.SetData("LineInfo", datas);
                objData.SetData("VarietyNameCode", m_strVarietyNameCode);

                for (int index = 0; index < SelectorItem.Count; index++)
                {
                    LineInfo lineInfo = new LineInfo();
                    lineInfo.Name = SelectorItem[index].Name;
                    lineInfo.LineColor = SelectorItem[index].LineColor.Color;
                    lineInfo.LineThickness = SelectorItem[index].LineThickness;
                    datas.Add(lineInfo);
                }

                m_objVolatilityCurveGraphLineStyleChangedEventPlatform.Publish(objData);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 外部通知 ATM 折線圖顏色被改變
        /// </summary>
        private void OnATMLineStyleChanged(object obj)
        {
            // Runs on the UI thread because it restyles bound selectors. Messages for another
            // variety code are ignored; for each incoming line the first selector with the same
            // name takes its color and thickness, and names with no match are skipped.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    DataObject objData = obj as DataObject;
                    List<LineInfo> datas = objData.GetData("LineInfo") as List<LineInfo>;
                    string strVarietyNameCode = objData.GetData("VarietyNameCode") as string;
                    if (strVarietyNameCode != m_strVarietyNameCode)
                        return;

                    foreach (var data in datas)
                    {
                        for (int index = 0; index < SelectorItem.Count; index++)
                        {
                            if (SelectorItem[index].Name == data.Name)
                            {
                                SelectorItem[index].SetLineStyle(data.LineColor, data.LineThickness);
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("{0}", ex), true);
                }
            });
        }
        #endregion

        #region Private Method
        /// <summary>
        /// 處理顯示序號集合(源契約序號, 目標契約序號, 源契約中間 index, 是否符合成交價格)
        /// 若有顯示 -- 交易所公開訊息股票輔助摸擬顯示
        /// </summary>
        /// <param name="arrSymbol">arrSymbol</param>
        /// <param name="arrSourceCall">Call序號集合</param>
        /// <param name="arrSourcePut">Put序號集合</param>
        /// <param name="iMiddleIndex">Call中間 INDEX</param>
        /// <param name="bIsMatchPrice">中間是否符合成交價格</param>
        /// <param name="bIsDisplayStockSplit">顯示股票摸擬</param>
        public void ProcessStrikeCountSymbol(ref List<string> arrSymbol, List<string> arrSourceCall, List<string> arrSourcePut, int iMiddleIndex, bool bIsMatchPrice, bool bIsDisplayStockSplit)
        {
            // Builds the display list from the index GetParIndex found. With strikes 90, 100, 110,
            // 120 in both lists and a price of 105 the index is 1 with no exact match, giving
            // calls 110, 120 then puts 100, 90. At a price of 100 the index is 1 with a match: put
            // 100 comes first, then calls 110, 120 and put 90, so the at-the-money strike appears
            // once, as a put.
            int iOffset = 1;
            WriteLog(string.Format("Call Count:{0}, Put Count:{1}, MiddleIndex:{2}, IsMatchPrice:{3}, IsDisplayStockSplit:{4}", arrSourceCall.Count, arrSourcePut.Count, iMiddleIndex, bIsMatchPrice, bIsDisplayStockSplit));

            if (bIsMatchPrice)
                arrSymbol.Add(arrSourcePut[iMiddleIndex]);

            while (true)
            {
                // The call walk covers every strike above the middle up to the end of the list;
                // there is no count limit.
                if (iMiddleIndex + iOffset >= arrSourceCall.Count)
                    break;
                // Stock-split strikes, as GlobalFunction.IsStockSplit judges them, are skipped
                // unless the toolbar flag asks to show them; the offset still advances, so a
                // skipped strike does not end the walk.
                if (bIsDisplayStockSplit || !GlobalFunction.IsStockSplit(arrSourceCall[iMiddleIndex + iOffset]))
                {
                    arrSymbol.Add(arrSourceCall[iMiddleIndex + iOffset]);
                }
                iOffset++;
            }

            // After a match the middle put is already listed, so the put walk starts one strike
            // below it.
            if (bIsMatchPrice)
                iOffset = 1;
            else
                iOffset = 0;

            while (true)
            {
                if (iMiddleIndex - iOffset < 0)
                    break;

                if (bIsDisplayStockSplit || !GlobalFunction.IsStockSplit(arrSourcePut[iMiddleIndex - iOffset]))
                {
                    arrSymbol.Add(arrSourcePut[iMiddleIndex - iOffset]);
                }
                iOffset++;
            }
        }

        /// <summary>
        /// 取得靠近成交價
        /// </summary>
        /// <param name="arrData">資料</param>
        /// <param name="dTradingPrice">成交價</param>
        /// <param name="iIndex">靠近成交價的索引</param>
        /// <param name="bIsMatchPrice">是否符合成交價</param>
        public void GetParIndex(List<string> arrData, decimal dTradingPrice, ref int iIndex, ref bool bIsMatchPrice)
        {
            // Returns through iIndex the last strike at or below the price, and sets bIsMatchPrice
            // on an exact hit. With strikes 90, 100, 110: price 105 gives 1; 100 gives 1 with a
            // match; 85 gives 0 without a match; 130 gives 2; an empty list gives 0. If parsing a
            // strike throws, iIndex falls back to Count / 2. The list must be sorted by ascending
            // strike.
            try
            {
                for (int i = 0; i < arrData.Count; i++)
                {
                    decimal dItemPrice = decimal.Parse(GlobalFunction.ParseTCoreSymbol(arrData[i]).Strike);
                    if (dTradingPrice <= dItemPrice)
                    {
                        if (dTradingPrice == dItemPrice)
                        {
                            iIndex = i;
                            bIsMatchPrice = true;
                        }
                        else
                            iIndex = (i - 1 >= 0) ? (i - 1) : i;
                        return;
                    }
                }
                iIndex = Math.Max(arrData.Count - 1, 0);
                return;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
            iIndex = arrData.Count / 2;
        }

        /// <summary>
        /// 創建 Lange 線
        /// </summary>
        private void CreateLine(Legend enumType, int iColorIndex)
        {
            // Builds one legend line with its annotation and selector on the UI thread. The series
            // is registered in m_mapDataSeriesMonth by legend value, which DrawLine(Legend, ...)
            // looks up, and its annotation under the legend's display string, which
            // SciChartMouseMove matches against series names.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    ChartLineControlViewModel objSelector = new ChartLineControlViewModel();
                    LineRenderableSeriesViewModel objLineRenderable = new LineRenderableSeriesViewModel();
                    XyDataSeries<double, double> objDataSeries = new XyDataSeries<double, double>();
                    AxisMarkerAnnotationViewModel objAnnotation = new AxisMarkerAnnotationViewModel();

                    if (enumType == Legend.BIV)
                    {
                        // Bid and ask lines use sprite markers built from the view's templates and
                        // a stroke thickness of 0, so they show as separate markers with no
                        // connecting line. Making the marker its own DataContext lets the template
                        // bind to the marker's properties.
                        ControlTemplate objTemplate = m_objView.FindResource("BidPointMarkerStyle") as ControlTemplate;
                        SpritePointMarker pointMarker = new SpritePointMarker();
                        pointMarker.DataContext = pointMarker;
                        pointMarker.PointMarkerTemplate = objTemplate;
                        objLineRenderable.PointMarker = pointMarker;
                        objLineRenderable.StrokeThickness = 0;
                    }
                    else if (enumType == Legend.SIV)
                    {
                        var objTemplate = m_objView.FindResource("AskPointMarkerStyle") as ControlTemplate;
                        SpritePointMarker pointMarker = new SpritePointMarker();
                        pointMarker.DataContext = pointMarker;
                        pointMarker.PointMarkerTemplate = objTemplate;
                        objLineRenderable.PointMarker = pointMarker;
                        objLineRenderable.StrokeThickness = 0;
                    }
                    else
                    {
                        objLineRenderable.PointMarker = new EllipsePointMarker();
                    }
                    objLineRenderable.DataSeries = objDataSeries;
                    objDataSeries.SeriesName = GlobalFunction.LegendTypeToString(enumType);
                    ChartSeries.Add(objLineRenderable);

                    // 增加(月份; 圖表線條)字典
                    m_mapDataSeriesMonth[enumType] = objDataSeries;

                    // 增加(月份; 註解)
                    m_mapAnnotationsByStrike[GlobalFunction.LegendTypeToString(enumType)] = objAnnotation;
                    Annotations.Add(objAnnotation);

                    objSelector.Initial(m_strVarietyNameCode, m_iUniKey, GlobalFunction.LegendTypeToString(enumType), iColorIndex, true, objLineRenderable, true, objAnnotation);
                    objSelector.ColorChanged += VolatilityCurveGraphColorChanged;
                    SelectorItem.Add(objSelector);
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("{0}", ex), true);
                }
            });
        }

        #region Subscribe quote method
        /// <summary>
        /// 訂閱報價
        /// </summary>
        private void SubQuote(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog("Symbol is empty");
                    return;
                }

                // Duplicates are filtered, so each symbol is subscribed once and released once by
                // UnsubAllQuote; OnQuoteData uses this list to decide which callbacks to accept.
                if (!m_arrSubQuote.Contains(strSymbol))
                {
                    m_arrSubQuote.Add(strSymbol);
                    m_objQuoteService.SubSymbol(strSymbol);
                    WriteLog(strSymbol);
                }
                else
                {
                    WriteLog("is subscribed. " + strSymbol);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 退訂所有報價
        /// </summary>
        private void UnsubAllQuote()
        {
            try
            {
                // RemoveAt(i--) keeps i at 0, so the loop releases entries from the front until
                // the list is empty.
                for (int i = 0; i < m_arrSubQuote.Count; i++)
                {
                    m_objQuoteService.UnSubSymbol(m_arrSubQuote[i]);
                    WriteLog(m_arrSubQuote[i]);
                    m_arrSubQuote.RemoveAt(i--);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        #region Subscribe Greeks method
        /// <summary>
        /// 訂閱動態資料
        /// </summary>
        private void SubGreeks(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog("Symbol is empty");
                    return;
                }

                // Unlike SubQuote there is no duplicate check; a symbol subscribed twice is listed
                // twice and UnsubAllGreeks unsubscribes it twice.
                m_arrSubGreeks.Add(strSymbol);
                m_objQuoteService.SubGreeks(strSymbol, "");
                WriteLog(strSymbol);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 退訂所有動態資料
        /// </summary>
        private void UnsubAllGreeks()
        {
            try
            {
                for (int i = 0; i < m_arrSubGreeks.Count; i++)
                {
                    m_objQuoteService.UnSubGreeks(m_arrSubGreeks[i], "");
                    WriteLog(m_arrSubGreeks[i]);
                    m_arrSubGreeks.RemoveAt(i--);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        /// <summary>
        /// 畫線
        /// </summary>
        private void DrawLine(string strMonth, double dX, double dValue)
        {
            // Updates one month curve. A NaN IV is ignored; an existing strike gets its Y changed
            // in place, and a new strike triggers a rebuild: copy the points, append, sort by X,
            // clear, append the sorted lists, then raise ZoomExtents. With X values 90 and 110, a
            // new 100 makes the series 90, 100, 110. Here ZoomExtents is raised only on the
            // rebuild path.
            try
            {
                if (double.IsNaN(dValue))
                    return;

                if (m_mapDataSeriesAllMonth.ContainsKey(strMonth))
                {
                    var chartLine = m_mapDataSeriesAllMonth[strMonth];
                    // Strikes are matched by exact double equality.
                    if (chartLine.XValues.Contains(dX))
                    {
                        chartLine.Update(dX, dValue);
                    }
                    else
                    {
                        // The values are copied into lists first because the series is cleared
                        // before the sorted points are appended back.
                        var listX = chartLine.XValues.ToList();
                        var listY = chartLine.YValues.ToList<double>();
                        listX.Add(dX);
                        listY.Add(dValue);
                        SortPoint(listX, listY);
                        chartLine.Clear();
                        chartLine.Append(listX, listY);
                        ZoomExtents();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 畫線
        /// </summary>
        private void DrawLine(Legend enumType, double dX, double dValue, bool bCanNull = false)
        {
            // Same update for a legend line, under the lock shared with DeleteIV. bCanNull set to
            // true lets a NaN value through to the series. ZoomExtents is raised on both the
            // update and the rebuild path.
            try
            {
                if (!bCanNull && double.IsNaN(dValue))
                    return;

                lock (m_mapDataSeriesMonth)
                {
                    if (m_mapDataSeriesMonth.ContainsKey(enumType))
                    {
                        var chartLine = m_mapDataSeriesMonth[enumType];

                        if (chartLine.XValues.Contains(dX))
                        {
                            chartLine.Update(dX, dValue);
                            ZoomExtents();
                        }
                        else
                        {
                            var listX = chartLine.XValues.ToList();
                            var listY = chartLine.YValues.ToList();
                            listX.Add(dX);
                            listY.Add(dValue);

                            SortPoint(listX, listY);

                            chartLine.Clear();
                            chartLine.Append(listX, listY);
                            ZoomExtents();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 排序點
        /// </summary>
        private void SortPoint(List<double> arrX, List<double> arrY)
        {
            // Bubble sort on X that swaps the matching Y along with it, so pairs stay together: X
            // 110, 90, 100 with Y a, b, c becomes 90, 100, 110 with b, c, a. Equal X values keep
            // their order.
            for (int i = arrX.Count - 1; i >= 1; i--)
            {
                for (int j = 0; j <= i - 1; j++)
                {
                    if (arrX[j] > arrX[j + 1])
                    {
                        double tempX = arrX[j];
                        double tempY = arrY[j];
                        arrX[j] = arrX[j + 1];
                        arrY[j] = arrY[j + 1];
                        arrX[j + 1] = tempX;
                        arrY[j + 1] = tempY;
                    }
                }
            }
        }

        /// <summary>
        /// 下載報價資料
        /// </summary>
        private void OnQuoteData(string strSymbol, QuoteData objData)
        {
            // Records underlying prices. Only subscribed symbols and the reference underlying pass
            // this check. A "-" trading price falls back to the previous close, and a tick with
            // both "-" is dropped with a log.
            try
            {
                if ((!m_arrSubQuote.Contains(strSymbol)) && (strSymbol != m_Underlying_G))
                {
                    return;
                }

                decimal dTradingPrice;
                if ("-" == objData.TradingPriceString)
                {
                    if ("-" == objData.YClosedPriceString)
                    {
                        WriteLog(strSymbol + " TradingPrice error!!");
                        return;
                    }

                    dTradingPrice = decimal.Parse(objData.YClosedPriceString);
                }
                else
                    dTradingPrice = decimal.Parse(objData.TradingPriceString);

                // Previous close and reference price read as 0 when their strings are "-".
                decimal dYClosedPrice = ("-" == objData.YClosedPriceString) ? 0 : decimal.Parse(objData.YClosedPriceString);
                decimal dReferencePrice = ("-" == objData.ReferencePriceString) ? 0 : decimal.Parse(objData.ReferencePriceString);
                // For the reference underlying, the live price feeds SnapIV and the reference
                // price feeds SnapSettleIV; both are also added as strike-suffix keys with an
                // empty label next to the real strikes. Nothing else is done with it.
                if (objData.Symbol == m_Underlying_G)
                {
                    if (dTradingPrice > 0)
                    {
                        m_mapUnderlyingGPrice[m_Underlying_G] = (double)dTradingPrice;
                        if (!m_mapStrikeSuffix.ContainsKey(dTradingPrice))
                        {
                            m_mapStrikeSuffix[dTradingPrice] = "";
                        }
                    }
                    if (dYClosedPrice > 0)
                    {
                        m_mapUnderlyingGYPrice[m_Underlying_G] = (double)dReferencePrice;
                        if (!m_mapStrikeSuffix.ContainsKey(dReferencePrice))
                        {
                            m_mapStrikeSuffix[dReferencePrice] = "";
                        }
                    }
                    return;
                }

                // Other symbols set the trading price that GetOTMSymbols waits for: stocks by
                // variety, futures by display month; other types are ignored.
                var objSymbolInfo = GlobalFunction.ParseTCoreSymbol(strSymbol);
                if ("S" == objSymbolInfo.Type)
                {
                    // 依商品設定
                    m_mapTradingPrice[objSymbolInfo.Variety] = dTradingPrice;
                }
                else if ("F" == objSymbolInfo.Type)
                {
                    // 依月份設定
                    m_mapTradingPrice[GlobalFunction.ConvertMonthToDisplay(objSymbolInfo.Month)] = dTradingPrice;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 下載靜態資料
        /// </summary>
        private void OnGreeksData(string strSymbol, GreeksData objData)
        {
            // Turns one Greeks tick into chart points and stored IV. Symbols not subscribed here
            // and ticks before any month selection are ignored.
            try
            {
                if (!m_arrSubGreeks.Contains(strSymbol))
                    return;

                var objSymbolInfo = GlobalFunction.ParseTCoreSymbol(strSymbol);
                if (null == objSymbolInfo)
                    return;

                if (null != m_objCurrentArgs)
                {
                    string strMonth = GlobalFunction.ConvertMonthToDisplay(objSymbolInfo.Month);
                    // REAL ticks move the User line: while a snapped record for the month has
                    // points, the tick's C0 implied volatility is drawn on the User line at the
                    // option's strike, or at m_Underlying_G_price for the underlying, so the
                    // snapped curve follows the market.
                    if ("REAL" == objData.GreeksType)
                    {
                        // While the view is editing points, this return leaves the whole handler,
                        // so no line or stored IV is updated from REAL ticks until editing ends.
                        if (isEditingPoint)
                            return;

                        // 判斷隱波是否合法
                        double dIVOrg = double.NaN;
                        if ("-" != objData.C0_ImpVolString)
                            dIVOrg = double.Parse(objData.C0_ImpVolString);

                        if (!double.IsNaN(dIVOrg))
                        {
                            if (objData.Symbol == m_Underlying_G)
                            {
                                if (m_mapLastIVData.ContainsKey(strMonth))
                                {
                                    var dictIVChart = m_mapRecordIVData[strMonth];
                                    if (null != dictIVChart && dictIVChart.Count > 0)
                                    {
                                        //choose 隱波
                                        DrawLine(Legend.User, m_Underlying_G_price, dIVOrg);
                                    }
                                }
                            }
                            else
                            {
                                if (m_mapLastIVData.ContainsKey(strMonth))
                                {
                                    var dictIVChart = m_mapRecordIVData[strMonth];
                                    if (null != dictIVChart && dictIVChart.Count > 0)
                                    {
                                        var strike = double.Parse(objSymbolInfo.Strike);
                                        //choose 隱波
                                        DrawLine(Legend.User, strike, dIVOrg);
                                    }
                                }
                            }
                        }
                    }


                    // Each "-" string stays NaN; DrawLine skips NaN, while the live and settle
                    // maps store it as it is.
                    double dBaseIV = double.NaN;
                    double dCPIV = dBaseIV, dSIV = dBaseIV, dBIV = dBaseIV, dPreIV = dBaseIV, dMIV = dBaseIV, dImpVol = dBaseIV;

                    if ("-" != objData.CPIVString) dCPIV = Convert.ToDouble(objData.CPIVString);
                    if ("-" != objData.SIVString) dSIV = Convert.ToDouble(objData.SIVString);
                    if ("-" != objData.BIVString) dBIV = Convert.ToDouble(objData.BIVString);
                    if ("-" != objData.PreImpVolString) dPreIV = Convert.ToDouble(objData.PreImpVolString);
                    if ("-" != objData.MIVString) dMIV = Convert.ToDouble(objData.MIVString);
                    if ("-" != objData.ImpVolString) dImpVol = Convert.ToDouble(objData.ImpVolString);

                    #region Do Subscribe
                    if (objData.Symbol == m_Underlying_G)
                    {
                        // For the underlying, the pre-IV is recomputed from the raw PreImpVol
                        // divided by GlobalDefine.TCORE_PRICE, times 100, rounded to two decimals,
                        // and stored with the current ImpVol for the snap methods; the underlying
                        // itself is not plotted.
                        dPreIV = Math.Round(objData.PreImpVol / (double)GlobalDefine.TCORE_PRICE * 100, 2);
                        m_mapUnderlyingGYIV[objData.Symbol] = dImpVol;
                        m_mapUnderlyingGYPIV[objData.Symbol] = dPreIV;
                    }
                    else
                    {
                        // For an option, the CPIV goes to its month curve; ask, bid, settle and
                        // mid lines are drawn only for the selected month, while the live and
                        // settle maps are filled for every month that has them, which is what
                        // SnapIV and SnapSettleIV copy.
                        var strike = double.Parse(objSymbolInfo.Strike);
                        // 線型
                        DrawLine(strMonth, strike, dCPIV);

                        // 當前月份 即時繪圖
                        if (m_objCurrentArgs.SelectedMonth == strMonth)
                        {
                            DrawLine(Legend.SIV, strike, dSIV, false);
                            DrawLine(Legend.BIV, strike, dBIV, false);
                            DrawLine(Legend.Settle, strike, dPreIV, false);
                            DrawLine(Legend.MIV, strike, dMIV, false);
                        }

                        if (m_mapLastIVData.ContainsKey(strMonth))
                            m_mapLastIVData[strMonth][double.Parse(objSymbolInfo.Strike)] = dCPIV;

                        if (m_mapSettleIVData.ContainsKey(strMonth))
                            m_mapSettleIVData[strMonth][double.Parse(objSymbolInfo.Strike)] = dPreIV;
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 下載歷史資料
        /// </summary>
        private void OnHistoryTickData(string strSymbol, int iStartTime, int iEndTime, int iItemCount)
        {
            // Accepts only symbols requested through SubHistoryTick and only the full-range reply
            // with zero start and end, the form SubHistoryTick asks for. An item count of -1 or a
            // missing query time ends the call without touching the cache.
            if (!m_arrSubHistoryQuote.Contains(strSymbol) || 0 != iStartTime || 0 != iEndTime)
                return;

            WriteLog(string.Format("Symbol:{0}, StartTime:{1}, EndTime:{2}, ItemCount:{3}", strSymbol, iStartTime, iEndTime, iItemCount));

            if (-1 == iItemCount)
                return;

            if (!m_dtQryTime.HasValue)
                return;

            lock (m_mapHistoryTickData)
            {
                // The symbol's cache is replaced wholesale under the lock that
                // ProcessHistoryTickData also takes; items are fetched by position, and null ones
                // are logged and left out. Afterwards the time lookup runs and the symbol is
                // unsubscribed, so each history request is answered once.
                if (!m_mapHistoryTickData.ContainsKey(strSymbol))
                    m_mapHistoryTickData[strSymbol] = new List<HistoryTickData>();
                else
                    m_mapHistoryTickData[strSymbol].Clear();

                for (int iPos = 0; iPos < iItemCount; iPos++)
                {
                    HistoryTickData objHistoryData = m_objQuoteService.GetHistoryTickData(strSymbol, 0, 0, iPos);
                    if (null != objHistoryData)
                        m_mapHistoryTickData[strSymbol].Add(objHistoryData);
                    else
                        WriteLog(string.Format("is null. symbol:{0}, {1}", strSymbol, iPos));
                }
            }

            // 處理歷史資料
            ProcessHistoryTickData(strSymbol);

            // 退訂歷史
            UnsubHistoryTick(strSymbol);
        }

        /// <summary>
        /// 處理歷史資料
        /// </summary>
        /// <returns>是否找到對應時間 IV</returns>
        private bool ProcessHistoryTickData(string strSymbol)
        {
            // Scans the cached ticks for the first whose local time equals the query time exactly:
            // a query at 09:00:00 does not match a tick stamped 09:00:01. A match stores the CPIV
            // (NaN for "-") in the month's history map, draws it on the Historical line and
            // returns true; otherwise the result is false, which makes ProcessHistoryTime request
            // the history.
            try
            {
                lock (m_mapHistoryTickData)
                {
                    if (m_mapHistoryTickData.ContainsKey(strSymbol))
                    {
                        TCoreSymbolInfo objSymbolInfo = GlobalFunction.ParseTCoreSymbol(strSymbol);
                        string strMonth = GlobalFunction.ConvertMonthToDisplay(objSymbolInfo.Month);
                        double dStrike = double.Parse(objSymbolInfo.Strike);

                        List<HistoryTickData> arrDatas = m_mapHistoryTickData[strSymbol];
                        for (int i = 0; i < arrDatas.Count; i++)
                        {
                            // 轉本地時間
                            DateTime dtLocalTime;
                            // Ticks whose date and time cannot be converted are logged and
                            // skipped.
                            if (!GlobalFunction.GetLocalTime(arrDatas[i].Date, arrDatas[i].Time, out dtLocalTime))
                            {
                                WriteLog(string.Format("time error!! TradingDay:{0}, TradingHours:{1}", arrDatas[i].Date, arrDatas[i].Time));
                                continue;
                            }

                            if (m_dtQryTime == dtLocalTime)
                            {
                                double dIV;
                                if ("-" != arrDatas[i].CPIVString)
                                    dIV = double.Parse(arrDatas[i].CPIVString);
                                else
                                    dIV = double.NaN;

                                // 找到歷史下最近的
                                if (m_mapHistoryIVData.ContainsKey(strMonth))
                                    m_mapHistoryIVData[strMonth][double.Parse(objSymbolInfo.Strike)] = dIV;
                                // 找到繪當時歷史
                                DrawLine(Legend.Historical, dStrike, dIV);

                                WriteLog(string.Format("Strike:{0}, CPIV:{1}, [raw]CPIV:{2}, Time:{3}", dStrike, dIV, arrDatas[i].CPIV, dtLocalTime));
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }

            return false;
        }

        /// <summary>
        /// 滑鼠移動註解
        /// </summary>
        public void SciChartMouseMove(string strSeriesName, double dValue)
        {
            // Moves the hover marker of the series under the mouse: month lines are found by month
            // name and legend lines by legend string, and Y1 receives the value. Nothing happens
            // before the first month selection.
            try
            {
                if (null != m_objCurrentArgs)
                {
                    if (m_mapAnnotationsByDate.ContainsKey(strSeriesName))
                    {
                        AxisMarkerAnnotationViewModel objAnnotation = m_mapAnnotationsByDate[strSeriesName];
                        objAnnotation.Y1 = dValue;
                        objAnnotation.IsHidden = false;
                    }
                    if (m_mapAnnotationsByStrike.ContainsKey(strSeriesName))
                    {
                        AxisMarkerAnnotationViewModel objAnnotation = m_mapAnnotationsByStrike[strSeriesName];
                        objAnnotation.Y1 = dValue;
                        objAnnotation.IsHidden = false;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Sci Chart 滑鼠離開 - 隱藏註解
        /// </summary>
        public void SciChartMouseLeave()
        {
            try
            {
                // Leaving the chart hides every marker; SciChartMouseMove unhides them one at a
                // time.
                foreach (AxisMarkerAnnotationViewModel item in Annotations)
                {
                    item.IsHidden = true;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// ATM 折線圖被點擊
        /// </summary>
        /// <param name="obj"></param>
        private void OnATMVolatilityGraphChartClick(object obj)
        {
            // Unlike OnMonthUpdated it keeps m_objCurrentArgs, so a click is processed without
            // changing the selection that live drawing and DrawStoreIV follow.
            DoMonthUpdated(obj as ChartHistoryUpdateArgs);
        }

        /// <summary>
        /// <para>寫 Log</para>
        /// </summary>
        /// <param name="strMsg">訊息</param>
        /// <param name="bIsException">是否為 Exception</param>
        /// <param name="strCallerName">呼叫者名稱</param>
        private void WriteLog(string strMsg = "", bool bIsException = false, [CallerMemberName] string strCallerName = "")
        {
            // Prefixes each message with the variety code, unique key, class name and calling
            // member, which CallerMemberName fills in; that is why the bare WriteLog() in Initial
            // still shows which method ran.
            VolCurveManagerModule.WriteLog(string.Format("[{0}-{1}][VolatilityCurveGraphViewModel]{2}() {3}", m_strVarietyNameCode, m_iUniKey, strCallerName, strMsg), bIsException);
        }
        #endregion
    }
}
