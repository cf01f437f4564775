/*
 * Backs a WPF SciChart line chart of implied volatility over time, with one line per displayed
 * contract month. Data comes first from a history-tick backfill and then from live Greeks updates.
 * Initial hooks the quote service and event platforms; each month-selection event (OnMonthUpdated)
 * rebuilds the series, subscribes Greeks and history, and restores saved settings. History
 * callbacks and a long-running worker started by the constructor both go through ReplenishTime and
 * DrawLine, which keep raw per-second values, bucket them by ChartPeriod and append NaN
 * placeholders; CalculateChartLine later fills the Y values as raw IV or percentage change.
 * m_mapDataSeries is the lock shared by the series, source and processed maps, and live ticks for
 * a symbol wait until its history has been restored.
 */
using Prism.Mvvm;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Core.Extensions;
using SciChart.Data.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using VolCurveManager.Enums;
using VolCurveManager.Models;
using VolCurveManager.Providers;
using VolCurveManager.ViewModels;
using VolCurveManager.Utilities;

namespace VolCurveManager.ViewModels
{
    /// <summary>
    /// Exposes bindable chart state held in an ATMVolatilityGraph model. Initial must be called
    /// first; after that, month-selection events drive the rebuilds, and Dispose(true) ends the
    /// background worker.
    /// </summary>
    internal class ATMVolatilityGraphViewModel : BindableBase
    {
        #region 資料

        /// <summary>
        /// Holds the values behind the bindable properties; the setters below write into it and
        /// raise change notifications.
        /// </summary>
        private ATMVolatilityGraph m_objModel = new ATMVolatilityGraph();
        /// <summary>
        /// Quote source taken from the module at construction; Initial attaches this instance's
        /// history and Greeks handlers to it and Dispose detaches them.
        /// </summary>
        private IQuoteService m_objQuoteService = VolCurveManagerModule.m_objQuoteService;
        /// <summary>
        /// Last month-selection argument, kept so OnChartClick can forward its selected month; null
        /// until OnMonthUpdated has run.
        /// </summary>
        private ChartHistoryUpdateArgs m_objOldArg;
        /// <summary>
        /// Smallest span, in points, that the visible range may have; narrower requests are only
        /// partly applied in AdjustSciChartVisibleRange.
        /// </summary>
        private readonly int m_iMinVisibleRange = 30;
        /// <summary>
        /// True while the pointer is off the chart, which lets live ticks move the axis markers;
        /// SciChartMouseEnter clears it.
        /// </summary>
        private bool m_bIsMouseLeave = true;
        /// <summary>
        /// Latest live tick time that scrolled the chart forward; a tick with an older or equal
        /// time only re-applies the current range.
        /// </summary>
        private DateTime? m_objLastMaxTime;
        private string m_strVarietyNameCode = "";
        private string m_strUnderlyingSymbol = "";
        /// <summary>
        /// Semicolon-joined names of hidden lines from the last restored settings; GetSetting
        /// merges into it, so hidden names of months not currently shown are kept.
        /// </summary>
        private string m_strRestoreSettingHideLine = "";
        /// <summary>
        /// Settings waiting to be applied by RestoreSetting on the next month rebuild; cleared at
        /// the end of OnMonthUpdated.
        /// </summary>
        private DataObject m_objWidgetSetting;
        /// <summary>
        /// Today's trading sessions, built by InitialTradingTime; CanDraw uses them to drop points
        /// outside sessions, and history backfill starts at the first one's open.
        /// </summary>
        private List<TradingTimeInfo> m_arrTradingTimeInfo = new List<TradingTimeInfo>();
        /// <summary>
        /// Symbols with a pending history request; an entry is removed once that symbol's history
        /// has been drawn.
        /// </summary>
        private List<string> m_arrSubHistoryQuote = new List<string>();
        private List<string> m_arrSubGreeks = new List<string>();
        /// <summary>
        /// Symbols whose history has been fully drawn; the Greeks worker holds live ticks for a
        /// symbol until it appears here.
        /// </summary>
        private List<string> m_arrRestoreComplete = new List<string>();
        /// <summary>
        /// Underlying symbols of the months currently displayed; UpdateLoadingBar checks them
        /// against the restored list.
        /// </summary>
        private List<string> m_arrDisplaySymbol = new List<string>();
        /// <summary>
        /// Copies of incoming Greeks updates, filled by the quote callback and drained in order by
        /// the worker thread; access is locked on the queue itself.
        /// </summary>
        private Queue<GreeksData> m_arrGreeksData = new Queue<GreeksData>();
        /// <summary>
        /// Chart series keyed by underlying symbol; also the lock object guarding this map, the
        /// source and processed maps, and the ChartSeries contents.
        /// </summary>
        private Dictionary<string, XyDataSeries<DateTime, double>> m_mapDataSeries = new Dictionary<string, XyDataSeries<DateTime, double>>();
        /// <summary>
        /// Display month to underlying symbol, from InitialMonthSymbol; series are named by month
        /// and mapped back to their symbol through this map.
        /// </summary>
        private Dictionary<string, string> m_mapUnderlyingF = new Dictionary<string, string>();
        private Dictionary<string, AxisMarkerAnnotationViewModel> m_mapAnnotations = new Dictionary<string, AxisMarkerAnnotationViewModel>();
        /// <summary>
        /// Last drawn time and IV per symbol, so the next point can fill the seconds in between
        /// with the previous value.
        /// </summary>
        private Dictionary<string, ReplenishInfo> m_mapReplenishInfo = new Dictionary<string, ReplenishInfo>();
        /// <summary>
        /// Raw value at each exact second for each symbol, kept so that a ChartPeriod change can
        /// rebucket everything from scratch.
        /// </summary>
        private Dictionary<string, SortedDictionary<DateTime, double>> m_mapSourceData = new Dictionary<string, SortedDictionary<DateTime, double>>();
        /// <summary>
        /// Values bucketed by ChartPeriod; the sorted keys are the X values of the series, and a
        /// later write to a bucket replaces the earlier one.
        /// </summary>
        private Dictionary<string, SortedDictionary<DateTime, double>> m_mapProcessedData = new Dictionary<string, SortedDictionary<DateTime, double>>();
        private IEventPlatform m_objProductInfoSelectionChangedEventPlatform = null;
        private IEventPlatform m_objATMChartClickEventPlatform = null;
        private IEventPlatform m_objATMMouseCardInfoEventPlatform = null;
        private IEventPlatform m_objATMLineStyleChangedEventPlatform = null;
        private IEventPlatform m_objVolatilityCurveGraphLineStyleChangedEventPlatform = null;
        /// <summary>
        /// Instance key combined with the variety code in event platform names and log prefixes, so
        /// each widget uses only its own channels.
        /// </summary>
        private int m_iUniKey = 0;
        /// <summary>
        /// Set by Dispose; when true, the Greeks worker exits and a pending month rebuild does
        /// nothing.
        /// </summary>
        private bool m_bIsWidgetClose = false;
        private readonly RelayCommand m_objOneDayCommand;
        private readonly RelayCommand m_objNextToEndCommand;
        private readonly RelayCommand m_objPercentageChangedCommand;
        private readonly RelayCommand m_objMouseCardInfoCommand;

        #endregion

        #region 屬性

        /// <summary>
        /// Bucket width in seconds; changing it rebuckets all stored data and refits the chart to
        /// show everything.
        /// </summary>
        public int ChartPeriod
        {
            get { return m_objModel.ChartPeriod; }
            set
            {
                if (m_objModel.ChartPeriod == value)
                    return;
                m_objModel.ChartPeriod = value;
                OnChartPeriodChanged();
                RaisePropertyChanged(nameof(ChartPeriod));
            }
        }

        /// <summary>
        /// Switching mode changes the Y label provider and blanks every line, so the range
        /// reassignment in ClearAllLines recomputes the values in the new unit.
        /// </summary>
        public bool IsPercentageMode
        {
            get { return m_objModel.IsPercentageMode; }
            set
            {
                if (m_objModel.IsPercentageMode == value)
                    return;
                m_objModel.IsPercentageMode = value;
                OnPercentageModeChanged();
                ClearAllLines();
                RaisePropertyChanged(nameof(IsPercentageMode));
            }
        }

        /// <summary>
        /// Changing it blanks the lines for recomputation; any later range with a nonzero minimum
        /// turns it off again in AdjustSciChartVisibleRange.
        /// </summary>
        public bool IsOneDayMode
        {
            get { return m_objModel.IsOneDayMode; }
            set
            {
                if (m_objModel.IsOneDayMode == value)
                    return;
                m_objModel.IsOneDayMode = value;
                ClearAllLines();
                RaisePropertyChanged(nameof(IsOneDayMode));
            }
        }

        public bool IsLoading
        {
            get { return m_objModel.IsLoading; }
            set
            {
                if (m_objModel.IsLoading == value)
                    return;
                m_objModel.IsLoading = value;
                RaisePropertyChanged(nameof(IsLoading));
            }
        }

        /// <summary>
        /// The getter builds a new IndexRange from the model on each read. The setter goes through
        /// AdjustSciChartVisibleRange, which may accept, partly apply or drop the request; the
        /// notification is raised in every case, so the bound axis reads back what was actually
        /// stored.
        /// </summary>
        public IRange VisibleRange
        {
            get { return RangeFactory.NewRange(typeof(IndexRange), m_objModel.VisibleRange.Min, m_objModel.VisibleRange.Max); }
            set
            {
                AdjustSciChartVisibleRange((int)value.Min, (int)value.Max);
                RaisePropertyChanged(nameof(VisibleRange));
            }
        }

        public ObservableCollection<LineRenderableSeriesViewModel> ChartSeries
        {
            get { return m_objModel.ChartSeries; }
            set
            {
                if (m_objModel.ChartSeries == value)
                    return;
                m_objModel.ChartSeries = value;
                RaisePropertyChanged(nameof(ChartSeries));
            }
        }

        public ObservableCollection<ChartLineControlViewModel> SelectorItem
        {
            get { return m_objModel.SelectorItem; }
            set
            {
                if (m_objModel.SelectorItem == value)
                    return;
                m_objModel.SelectorItem = value;
                RaisePropertyChanged(nameof(SelectorItem));
            }
        }

        public ObservableCollection<AxisMarkerAnnotationViewModel> Annotations
        {
            get { return m_objModel.Annotations; }
            set
            {
                if (m_objModel.Annotations == value)
                    return;
                m_objModel.Annotations = value;
                RaisePropertyChanged(nameof(Annotations));
            }
        }

        public CategoryDateTimeAxisLabelProvider XAxisLabelProvider
        {
            get { return m_objModel.XAxisLabelProvider; }
            set
            {
                if (m_objModel.XAxisLabelProvider == value)
                    return;
                m_objModel.XAxisLabelProvider = value;
                RaisePropertyChanged(nameof(XAxisLabelProvider));
            }
        }

        public LabelProviderBase YAxisLabelProvider
        {
            get { return m_objModel.YAxisLabelProvider; }
            set
            {
                if (m_objModel.YAxisLabelProvider == value)
                    return;
                m_objModel.YAxisLabelProvider = value;
                RaisePropertyChanged(nameof(YAxisLabelProvider));
            }
        }

        public ICommand OneDayCommand
        {
            get { return m_objOneDayCommand; }
        }

        public ICommand NextToEndCommand
        {
            get { return m_objNextToEndCommand; }
        }

        public ICommand PercentageChangedCommand
        {
            get { return m_objPercentageChangedCommand; }
        }

        public ICommand MouseCardInfoCommand
        {
            get { return m_objMouseCardInfoCommand; }
        }

        #endregion

        #region 建構子

        /// <summary>
        /// Sets the 0..30 starting window before anything can read VisibleRange, then starts the
        /// Greeks worker, which runs until Dispose(true).
        /// </summary>
        public ATMVolatilityGraphViewModel()
        {
            m_objModel.VisibleRange = new IndexRange(0, m_iMinVisibleRange);
            ChartSeries = new ObservableCollection<LineRenderableSeriesViewModel>();
            SelectorItem = new ObservableCollection<ChartLineControlViewModel>();
            Annotations = new ObservableCollection<AxisMarkerAnnotationViewModel>();
            XAxisLabelProvider = new CategoryDateTimeAxisLabelProvider();
            YAxisLabelProvider = new YAxisLabelProviderRaw();
            // These setters run their side effects only when the value differs from the model's
            // current one.
            ChartPeriod = 1;
            IsPercentageMode = false;
            IsOneDayMode = false;
            IsLoading = false;
            // The one-day and percentage commands both just refit the chart; the modes themselves
            // change through the bound properties.
            m_objOneDayCommand = new RelayCommand(ExtendChart);
            m_objNextToEndCommand = new RelayCommand(OnNextToEnd);
            m_objPercentageChangedCommand = new RelayCommand(ExtendChart);
            m_objMouseCardInfoCommand = new RelayCommand(OnMouseInfoClick);
            // LongRunning asks the scheduler for a dedicated thread, so this spin-waiting loop
            // does not hold a pool thread.
            Task.Factory.StartNew(ProcessGreeksData, TaskCreationOptions.LongRunning);
        }

        #endregion

        #region Public

        #region Initial()

        /// <summary>
        /// Must run before any month event. It fixes the underlying symbol used for trading hours,
        /// fills the month-to-symbol map, attaches the quote handlers and fetches the event
        /// platforms, whose names embed the variety code and iUniKey. An empty symbol set returns
        /// early and leaves everything unhooked.
        /// </summary>
        public void Initial(ClassTypeInfo objInfo, int iUniKey)
        {
            try
            {
                m_strVarietyNameCode = objInfo.Code;
                m_iUniKey = iUniKey;
                WriteLog($"Initial()", false, nameof(Initial));
                if (objInfo.SymbolInfoHashSet.Count == 0)
                {
                    WriteLog($"SymbolInfoHashSet is empty", false, nameof(Initial));
                    return;
                }
                // The first element of the set, cast to SettlementSymbolInfo, supplies the symbol
                // whose tradable hours drive session filtering.
                SettlementSymbolInfo objUnderlyingInfo = objInfo.SymbolInfoHashSet.ToList()[0] as SettlementSymbolInfo;
                InitialMonthSymbol(objInfo);
                m_strUnderlyingSymbol = objUnderlyingInfo.Symbol;
                // Depends on m_strUnderlyingSymbol, which is set on the line above.
                InitialTradingTime();
                m_objQuoteService.OnHistoryTickData += OnHistoryTickData;
                m_objQuoteService.OnGreeksData += OnGreeksData;
                m_objProductInfoSelectionChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ProductInfoSelectionChanged-{m_strVarietyNameCode}-{m_iUniKey}");
                m_objProductInfoSelectionChangedEventPlatform.Subscribe(OnMonthUpdated);
                m_objVolatilityCurveGraphLineStyleChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.VolatilityCurveGraphLineStyleChanged-{m_strVarietyNameCode}-{m_iUniKey}");
                m_objVolatilityCurveGraphLineStyleChangedEventPlatform.Subscribe(OnVolatilityCurveGraphLineStyleChanged);
                // The three platforms fetched from here on are only published to, so no handler is
                // subscribed on them.
                m_objATMLineStyleChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ATMLineStyleChanged-{m_strVarietyNameCode}-{m_iUniKey}");
                m_objATMMouseCardInfoEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ATMCardMouseInfoClick-{m_strVarietyNameCode}-{m_iUniKey}");
                m_objATMChartClickEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ATMVolatilityGraphChartClick-{m_strVarietyNameCode}-{m_iUniKey}");
            }
            catch (Exception ex)
            {
                WriteLog($"Initial() {ex}", true, nameof(Initial));
            }
        }

        #endregion

        #region GetSetting()/SetSetting()/RestoreSetting()/RestoreHideLine()

        /// <summary>
        /// Captures hidden lines, per-line style, period and both modes into a DataObject; returns
        /// null if anything throws.
        /// </summary>
        public DataObject GetSetting()
        {
            try
            {
                DataObject objData = new DataObject();
                List<string> arrChartSetting = new List<string>();
                // Starts from the previously restored hidden names, removes the names of visible
                // series and adds the names of hidden ones, so names of months not on the chart
                // stay in the list.
                List<string> arrChartHideLine = new List<string>(m_strRestoreSettingHideLine.Split(';'));
                foreach (LineRenderableSeriesViewModel objChartSeries in ChartSeries)
                {
                    if (objChartSeries.IsVisible == true)
                    {
                        int iIndex = arrChartHideLine.IndexOf(objChartSeries.DataSeries.SeriesName);
                        if (iIndex != -1)
                            arrChartHideLine.RemoveAt(iIndex);
                    }
                    else if (!arrChartHideLine.Contains(objChartSeries.DataSeries.SeriesName))
                    {
                        arrChartHideLine.Add(objChartSeries.DataSeries.SeriesName);
                    }
                }
                // Selector items are read on the UI thread. Each entry is Name|Color|Thickness,
                // the same layout RestoreSetting splits on.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    for (int i = 0; i < SelectorItem.Count; i++)
                    {
                        arrChartSetting.Add($"{SelectorItem[i].Name}|{SelectorItem[i].LineColor}|{SelectorItem[i].LineThickness}");
                    }
                }));
                objData.SetData("HideLine", string.Join(";", arrChartHideLine));
                objData.SetData("ChartSetting", string.Join(";", arrChartSetting));
                objData.SetData("ChartPeriod", ChartPeriod);
                objData.SetData("IsPercentageMode", IsPercentageMode);
                objData.SetData("IsOneDayMode", IsOneDayMode);
                return objData;
            }
            catch (Exception ex)
            {
                WriteLog($"GetSetting() {ex}", true, nameof(GetSetting));
            }
            return null;
        }

        /// <summary>
        /// Only stores the object; it takes effect at the next OnMonthUpdated through
        /// RestoreSetting.
        /// </summary>
        public void SetSetting(DataObject objData)
        {
            try
            {
                m_objWidgetSetting = objData;
            }
            catch (Exception ex)
            {
                WriteLog($"SetSetting() {ex}", true, nameof(SetSetting));
            }
        }

        /// <summary>
        /// Runs on the UI thread. A missing key makes ToString throw, so the whole restore,
        /// including UpdateLineStyle, is skipped and logged. Style entries with fewer than three
        /// parts, and names with no selector item, are ignored. Period and modes are set through
        /// their setters, so a changed period rebuckets the data and a changed mode blanks the
        /// lines.
        /// </summary>
        private void RestoreSetting()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    if (m_objWidgetSetting != null)
                    {
                        string strHideLine = m_objWidgetSetting.GetData("HideLine").ToString();
                        string strChartPeriod = m_objWidgetSetting.GetData("ChartPeriod").ToString();
                        string strIsPercentageMode = m_objWidgetSetting.GetData("IsPercentageMode").ToString();
                        string strIsOneDayMode = m_objWidgetSetting.GetData("IsOneDayMode").ToString();
                        string strChartSetting = m_objWidgetSetting.GetData("ChartSetting").ToString();
                        // Stored for RestoreHideLine, which OnMonthUpdated calls right after this
                        // method.
                        m_strRestoreSettingHideLine = strHideLine;
                        if (strChartSetting != "")
                        {
                            string[] arrChartSetting = strChartSetting.Split(';');
                            foreach (var strSetting in arrChartSetting)
                            {
                                var arrSetting = strSetting.Split('|');
                                if (arrSetting.Length < 3)
                                    continue;
                                for (int i = 0; i < SelectorItem.Count; i++)
                                {
                                    if (SelectorItem[i].Name == arrSetting[0])
                                    {
                                        // The color text is parsed by ColorConverter and the
                                        // thickness by int.Parse; either failing throws and ends
                                        // the restore.
                                        SelectorItem[i].SetLineStyle((Color)ColorConverter.ConvertFromString(arrSetting[1]), int.Parse(arrSetting[2]));
                                        break;
                                    }
                                }
                            }
                        }
                        ChartPeriod = Convert.ToInt32(strChartPeriod);
                        IsPercentageMode = Convert.ToBoolean(strIsPercentageMode);
                        IsOneDayMode = Convert.ToBoolean(strIsOneDayMode);
                    }
                    // Runs even without saved settings, so listeners receive the current line
                    // styles after each rebuild.
                    UpdateLineStyle();
                }
                catch (Exception ex)
                {
                    WriteLog($"SetSetting() {ex}", true, nameof(RestoreSetting));
                }
            }));
        }

        /// <summary>
        /// Hides each selector item whose month name is in the restored list; this method never
        /// makes a line visible.
        /// </summary>
        private void RestoreHideLine()
        {
            try
            {
                if (!string.IsNullOrEmpty(m_strRestoreSettingHideLine))
                {
                    List<string> arrHideLine = m_strRestoreSettingHideLine.Split(';').ToList();
                    foreach (ChartLineControlViewModel item in SelectorItem)
                    {
                        if (arrHideLine.Contains(item.Name))
                            item.SetLineVisible(false);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"RestoreHideLine() {ex}", true, nameof(RestoreHideLine));
            }
        }

        #endregion

        #endregion

        #region Private

        #region InitialMonthSymbol()/InitialTradingTime()

        /// <summary>
        /// Walks the set in enumeration order and, whenever the display month differs from the
        /// previous entry's, maps that month to the underlying symbol of the current entry. Only
        /// consecutive repeats are skipped, so a month that reappears after another month
        /// overwrites its mapping.
        /// </summary>
        private void InitialMonthSymbol(ClassTypeInfo objInfo)
        {
            try
            {
                string strPreMonth = "";
                foreach (SettlementSymbolInfo objSymbolInfo in objInfo.SymbolInfoHashSet)
                {
                    string strMonth = GlobalFunction.ConvertMonthToDisplay(objSymbolInfo.Month);
                    if (strPreMonth != strMonth)
                    {
                        strPreMonth = strMonth;
                        m_mapUnderlyingF[strPreMonth] = TCoreAPI.Util.GetUnderlying_F(objSymbolInfo.Symbol);
                        WriteLog($"InitialMonthSymbol() set {strPreMonth} -> {m_mapUnderlyingF[strPreMonth]}", false, nameof(InitialMonthSymbol));
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"InitialMonthSymbol() {ex}", true, nameof(InitialMonthSymbol));
            }
        }

        /// <summary>
        /// Parses TradableTime as semicolon-separated start~end pairs, each side taken as hours and
        /// minutes because ":00" seconds is appended, and places them on today's date. ToLocalTime
        /// treats the parsed value, which has no kind, as UTC, so these clock values are shifted to
        /// local time. A pair without '~' throws, leaving only the sessions parsed so far.
        /// </summary>
        private void InitialTradingTime()
        {
            try
            {
                m_arrTradingTimeInfo.Clear();
                if (string.IsNullOrEmpty(m_strUnderlyingSymbol))
                    return;
                DateTime objToday = GlobalFunction.GetTimeNow();
                var objInfo = TCoreAPI.Util.GetInstrumentInfo(m_strUnderlyingSymbol);
                WriteLog($"InitialTradingTime() {m_strUnderlyingSymbol} -> TradableTime:{objInfo.TradableTime}, Now:{objToday}", false, nameof(InitialTradingTime));
                if (string.IsNullOrEmpty(objInfo.TradableTime))
                    return;
                string[] arrTradableTime = objInfo.TradableTime.Split(';');
                for (int i = 0; i < arrTradableTime.Length; i++)
                {
                    string strStartTime = arrTradableTime[i].Split('~')[0];
                    string strEndTime = arrTradableTime[i].Split('~')[1];
                    var objData = new TradingTimeInfo();
                    objData.OpenTime = (DateTime.Parse(string.Format("{0:yyyy/MM/dd} {1}:00", objToday, strStartTime))).ToLocalTime();
                    // A session past midnight gets a close earlier than its open on the same date;
                    // CanDraw handles this by comparing times of day only.
                    objData.CloseTime = (DateTime.Parse(string.Format("{0:yyyy/MM/dd} {1}:00", objToday, strEndTime))).ToLocalTime();
                    m_arrTradingTimeInfo.Add(objData);
                }
                for (int i = 0; i < m_arrTradingTimeInfo.Count; i++)
                    WriteLog($"InitialTradingTime() OpenTime:{m_arrTradingTimeInfo[i].OpenTime} -> CloseTime:{m_arrTradingTimeInfo[i].CloseTime}", false, nameof(InitialTradingTime));
            }
            catch (Exception ex)
            {
                WriteLog($"InitialTradingTime() {ex}", true, nameof(InitialTradingTime));
            }
        }

        #endregion

        #region AdjustSciChartVisibleRange()/GetMaxSeriesCount()/CalculateChartLine()/ProcessPercentageData()/ProcessRawData()

        /// <summary>
        /// Applies a requested index window. Any nonzero minimum leaves one-day mode. A span under
        /// 30 only moves the minimum, resetting the maximum to 30 when the minimum is 0, and does
        /// not recalculate lines. Otherwise the maximum may reach the longest series (at least 30)
        /// plus 20% of the span; past that, the request is dropped. Example: with 100 points,
        /// 30..110 has span 80 and limit 116, so it is stored and recalculated; 50..150 exceeds 120
        /// and is ignored.
        /// </summary>
        private void AdjustSciChartVisibleRange(int iNewMin, int iNewMax)
        {
            try
            {
                int iMin = iNewMin;
                int iMax = iNewMax;
                int iCount = iNewMax - iNewMin;
                int iMaxSeriesCount = GetMaxSeriesCount();
                if (iNewMin != 0)
                    IsOneDayMode = false;
                if (iNewMax - iNewMin < m_iMinVisibleRange)
                {
                    m_objModel.VisibleRange.Min = iNewMin;
                    if (iNewMin == 0)
                        m_objModel.VisibleRange.Max = m_iMinVisibleRange;
                    return;
                }
                if (iMaxSeriesCount < m_iMinVisibleRange)
                    iMaxSeriesCount = m_iMinVisibleRange;
                // Convert.ToInt32 rounds the 20% margin to the nearest integer, with ties going to
                // even.
                int iZoomExtentsSpanningMax = iMaxSeriesCount + Convert.ToInt32(iCount * 0.2);
                if (iMax <= iZoomExtentsSpanningMax)
                {
                    m_objModel.VisibleRange.Min = iMin;
                    m_objModel.VisibleRange.Max = iMax;
                    CalculateChartLine();
                }
            }
            catch (Exception ex)
            {
                WriteLog($"AdjustSciChartVisibleRange() {ex}", true, nameof(AdjustSciChartVisibleRange));
            }
        }

        /// <summary>
        /// Point count of the longest bound series, or 0 when there is none. NaN placeholders are
        /// counted, so this measures time buckets rather than drawn values.
        /// </summary>
        private int GetMaxSeriesCount()
        {
            int iMax = 0;
            lock (m_mapDataSeries)
            {
                foreach (LineRenderableSeriesViewModel series in ChartSeries)
                {
                    if (iMax < series.DataSeries.Count)
                        iMax = series.DataSeries.Count;
                }
            }
            return iMax;
        }

        /// <summary>
        /// Writes Y values into every series from the processed buckets, under the data lock, in
        /// the unit of the current mode.
        /// </summary>
        private void CalculateChartLine()
        {
            try
            {
                lock (m_mapDataSeries)
                {
                    if (IsPercentageMode)
                        ProcessPercentageData();
                    else
                        ProcessRawData();
                }
            }
            catch (Exception ex)
            {
                WriteLog($"CalculateChartLine() {ex}", true, nameof(CalculateChartLine));
            }
        }

        /// <summary>
        /// Turns each point into its percentage change from a baseline, rounded to 2 decimals away
        /// from zero; a zero baseline gives 0. In one-day mode the baseline is the first bucket and
        /// only points from the last filled one to the end are rewritten. Otherwise the baseline is
        /// the bucket at the window's left edge and every visible point is rewritten, so values
        /// shift as the window scrolls. Example: baseline 20.0 and bucket 21.5 give 7.5.
        /// </summary>
        private void ProcessPercentageData()
        {
            try
            {
                foreach (LineRenderableSeriesViewModel series in ChartSeries)
                {
                    XyDataSeries<DateTime, double> dataSeries = series.DataSeries as XyDataSeries<DateTime, double>;
                    // Series are named by display month, so the month maps back to the symbol that
                    // keys the processed data.
                    string strSymbol = m_mapUnderlyingF[dataSeries.SeriesName];
                    // Point i of the series is taken to match the i-th sorted bucket, which holds
                    // while buckets are appended in increasing time.
                    List<KeyValuePair<DateTime, double>> arrProcess = m_mapProcessedData[strSymbol].ToList();
                    double dFirstValue = 0.0;
                    int iMin, iMax;
                    if (IsOneDayMode)
                    {
                        iMin = 0;
                        iMax = arrProcess.Count - 1;
                        // With one bucket or none, the range collapses to index 0 and the baseline
                        // stays 0, so that point shows as 0.
                        if (iMax > 0)
                        {
                            dFirstValue = arrProcess[0].Value;
                            for (int i = iMax; i >= 0; i--)
                            {
                                // Steps back to the last point that already holds a value; that
                                // point is rewritten too, since its bucket may have been replaced
                                // by later ticks.
                                if (!dataSeries.YValues[i].IsNaN())
                                {
                                    iMin = i;
                                    break;
                                }
                            }
                        }
                        else
                            iMax = 0;
                    }
                    else
                    {
                        iMin = m_objModel.VisibleRange.Min;
                        iMax = m_objModel.VisibleRange.Max;
                        if (iMin < arrProcess.Count)
                            dFirstValue = arrProcess[iMin].Value;
                    }
                    if (iMin < arrProcess.Count)
                    {
                        for (int i = iMin; i <= iMax; i++)
                        {
                            // The window can reach past the data by the 20% margin, so the loop
                            // stops at the last bucket.
                            if (arrProcess.Count <= i)
                                break;
                            double dValue;
                            if (dFirstValue != 0)
                                dValue = ((arrProcess[i].Value - dFirstValue) / dFirstValue) * 100;
                            else
                                dValue = 0;
                            dValue = Math.Round(dValue, 2, MidpointRounding.AwayFromZero);
                            dataSeries.Update(arrProcess[i].Key, dValue);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"ProcessPercentageData() {ex}", true, nameof(ProcessPercentageData));
            }
        }

        /// <summary>
        /// Copies bucket values into the series unchanged, from the last point already filled
        /// (index 0 if none) through the last bucket; earlier points keep their values. The last
        /// filled point is copied again because later ticks may have replaced its bucket value.
        /// </summary>
        private void ProcessRawData()
        {
            try
            {
                foreach (LineRenderableSeriesViewModel series in ChartSeries)
                {
                    XyDataSeries<DateTime, double> dataSeries = series.DataSeries as XyDataSeries<DateTime, double>;
                    string strSymbol = m_mapUnderlyingF[dataSeries.SeriesName];
                    List<KeyValuePair<DateTime, double>> arrProcess = m_mapProcessedData[strSymbol].ToList();
                    int iMin = 0;
                    for (int i = (dataSeries.Count - 1); i >= 0; i--)
                    {
                        if (!dataSeries.YValues[i].IsNaN())
                        {
                            iMin = i;
                            break;
                        }
                    }
                    if (iMin < arrProcess.Count)
                    {
                        for (int i = iMin; i < arrProcess.Count; i++)
                        {
                            dataSeries.Update(arrProcess[i].Key, arrProcess[i].Value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"ProcessRawData() {ex}", true, nameof(ProcessRawData));
            }
        }

        #endregion

        #region DrawLine()/AdjustPeriodTime()

        /// <summary>
        /// Records one value for a symbol at a given second. Times outside every session are
        /// dropped, and symbols without a series are ignored. The raw value is kept at its exact
        /// second. The first time a bucketed time is seen, a NaN point is appended, so the series
        /// grows by one point per bucket; the bucket's value is replaced on every call. The point
        /// gets its real Y only in CalculateChartLine.
        /// </summary>
        private void DrawLine(string strSymbol, DateTime objTime, double dValue)
        {
            try
            {
                lock (m_mapDataSeries)
                {
                    if (!CanDraw(objTime))
                        return;
                    if (m_mapDataSeries.ContainsKey(strSymbol))
                    {
                        XyDataSeries<DateTime, double> objDataSeries = m_mapDataSeries[strSymbol];
                        SortedDictionary<DateTime, double> objSourceData = m_mapSourceData[strSymbol];
                        SortedDictionary<DateTime, double> objProcessedData = m_mapProcessedData[strSymbol];
                        objSourceData[objTime] = dValue;
                        objTime = AdjustPeriodTime(objTime);
                        if (!objProcessedData.ContainsKey(objTime))
                            objDataSeries.Append(objTime, double.NaN);
                        objProcessedData[objTime] = dValue;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"DrawLine() {ex}", true, nameof(DrawLine));
            }
        }

        /// <summary>
        /// Rounds the seconds up to the next multiple of ChartPeriod. Example with period 5:
        /// 09:00:12 becomes 09:00:15, 09:00:58 becomes 09:01:00, and 09:00:10 stays as it is. If
        /// the rounded time falls outside every session, such as past a close, the original time is
        /// kept so the point is not dropped. The decimal cast stops integer division from
        /// truncating the quotient before Math.Ceiling.
        /// </summary>
        private DateTime AdjustPeriodTime(DateTime objTime)
        {
            int iOldSec = objTime.Second;
            if (ChartPeriod != 1)
                iOldSec = (int)Math.Ceiling((decimal)objTime.Second / ChartPeriod) * ChartPeriod;
            int iSecDifference = iOldSec - objTime.Second;
            DateTime objNewTime = objTime.AddSeconds(iSecDifference);
            if (CanDraw(objNewTime))
                return objNewTime;
            return objTime;
        }

        #endregion

        #region Dispose()/ResetData()/OnChartPeriodChanged()/OnMonthUpdated()/ATMColorChanged()/UpdateLineStyle()/OnVolatilityCurveGraphLineStyleChanged()

        /// <summary>
        /// Unsubscribes every pending history and Greeks request, empties all series data and
        /// restore state, resets the UI collections, and detaches from the subscribed event
        /// platforms and the quote callbacks. Passing true also ends the worker loop and makes any
        /// later month rebuild return at once; with false, the worker keeps running.
        /// </summary>
        public void Dispose(bool bIsWidgetClose)
        {
            try
            {
                m_bIsWidgetClose = bIsWidgetClose;
                UnsubAllHistoryTick();
                UnsubAllGreeks();
                lock (m_mapDataSeries)
                {
                    m_mapSourceData.Clear();
                    m_mapProcessedData.Clear();
                    m_mapDataSeries.Clear();
                }
                m_arrRestoreComplete.Clear();
                lock (m_mapReplenishInfo)
                    m_mapReplenishInfo.Clear();
                ResetData();
                if (m_objProductInfoSelectionChangedEventPlatform != null)
                    m_objProductInfoSelectionChangedEventPlatform.Unsubscribe(OnMonthUpdated);
                if (m_objVolatilityCurveGraphLineStyleChangedEventPlatform != null)
                    m_objVolatilityCurveGraphLineStyleChangedEventPlatform.Unsubscribe(OnVolatilityCurveGraphLineStyleChanged);
                m_objQuoteService.OnHistoryTickData -= OnHistoryTickData;
                m_objQuoteService.OnGreeksData -= OnGreeksData;
            }
            catch (Exception ex)
            {
                WriteLog($"Dispose() {ex}", true, nameof(Dispose));
            }
        }

        /// <summary>
        /// Clears the displayed state before a rebuild: marks loading, resets the window to 0..30
        /// and empties the series, selector and annotation collections on the UI thread. The series
        /// data dictionaries are left untouched, so OnMonthUpdated reuses existing data for symbols
        /// already loaded.
        /// </summary>
        private void ResetData()
        {
            try
            {
                m_mapAnnotations.Clear();
                m_arrDisplaySymbol.Clear();
                m_objLastMaxTime = null;
                IsLoading = true;
                lock (m_objModel.VisibleRange)
                {
                    m_objModel.VisibleRange.Min = 0;
                    m_objModel.VisibleRange.Max = m_iMinVisibleRange;
                }
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        lock (m_mapDataSeries)
                            ChartSeries.Clear();
                        SelectorItem.Clear();
                        Annotations.Clear();
                    }
                    catch (Exception ex)
                    {
                        WriteLog($"ResetData() {ex}", true, nameof(ResetData));
                    }
                }));
            }
            catch (Exception ex)
            {
                WriteLog($"ResetData() {ex}", true, nameof(ResetData));
            }
        }

        /// <summary>
        /// Rebuilds each symbol's buckets and series points from the raw per-second values using
        /// the new period, with every point a NaN placeholder, then refits the chart through
        /// ExtendChart so the lines are recalculated.
        /// </summary>
        private void OnChartPeriodChanged()
        {
            try
            {
                WriteLog($"OnChartPeriodChanged()", false, nameof(OnChartPeriodChanged));
                lock (m_mapDataSeries)
                {
                    foreach (var item in m_mapDataSeries)
                    {
                        List<KeyValuePair<DateTime, double>> arrSourceData = m_mapSourceData[item.Key].ToList();
                        SortedDictionary<DateTime, double> objProcessedData = m_mapProcessedData[item.Key];
                        objProcessedData.Clear();
                        item.Value.Clear();
                        for (int i = 0; i < arrSourceData.Count; i++)
                        {
                            DateTime objNewTime = AdjustPeriodTime(arrSourceData[i].Key);
                            if (!objProcessedData.ContainsKey(objNewTime))
                                item.Value.Append(objNewTime, double.NaN);
                            objProcessedData[objNewTime] = arrSourceData[i].Value;
                        }
                    }
                }
                ExtendChart();
            }
            catch (Exception ex)
            {
                WriteLog($"OnChartPeriodChanged() {ex}", true, nameof(OnChartPeriodChanged));
            }
        }

        /// <summary>
        /// Handles a month-selection event; any argument other than ChartHistoryUpdateArgs is
        /// ignored. Current settings are snapshotted unless some are already pending, so a rebuild
        /// keeps styles, hidden lines, period and modes. On the UI thread, one series, annotation
        /// and selector item is then created per displayed month, in the given order, reusing
        /// existing data for its symbol.
        /// </summary>
        private void OnMonthUpdated(object obj)
        {
            var objArg = obj as ChartHistoryUpdateArgs;
            if (objArg != null)
            {
                var arrMonth = objArg.DisplayMonth;
                WriteLog($"OnMonthUpdated() Month:{string.Join(",", arrMonth)}", false, nameof(OnMonthUpdated));
                if (m_objWidgetSetting == null)
                    SetSetting(GetSetting());
                m_objOldArg = objArg;
                ResetData();
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        if (m_bIsWidgetClose == true)
                            return;
                        for (int i = 0; i < arrMonth.Count; i++)
                        {
                            LineRenderableSeriesViewModel objSeries = new LineRenderableSeriesViewModel();
                            XyDataSeries<DateTime, double> objXyData;
                            ChartLineControlViewModel objItemViewModel = new ChartLineControlViewModel();
                            AxisMarkerAnnotationViewModel objAnnotation = new AxisMarkerAnnotationViewModel();
                            // Throws for a month missing from the map built by InitialMonthSymbol,
                            // which ends the rebuild at that month.
                            string strUnderlyingF = m_mapUnderlyingF[arrMonth[i]];
                            lock (m_mapDataSeries)
                            {
                                if (!m_mapDataSeries.ContainsKey(strUnderlyingF))
                                    m_mapDataSeries[strUnderlyingF] = new XyDataSeries<DateTime, double>();
                                objXyData = m_mapDataSeries[strUnderlyingF];
                                if (!m_mapSourceData.ContainsKey(strUnderlyingF))
                                    m_mapSourceData[strUnderlyingF] = new SortedDictionary<DateTime, double>();
                                if (!m_mapProcessedData.ContainsKey(strUnderlyingF))
                                    m_mapProcessedData[strUnderlyingF] = new SortedDictionary<DateTime, double>();
                                objSeries.DataSeries = objXyData;
                                // Naming the data series after the month lets the Process methods
                                // and GetSetting map it back to its line.
                                objXyData.SeriesName = arrMonth[i];
                                ChartSeries.Add(objSeries);
                            }
                            m_mapAnnotations[arrMonth[i]] = objAnnotation;
                            Annotations.Add(objAnnotation);
                            m_arrDisplaySymbol.Add(strUnderlyingF);
                            // History is requested only when the Greeks subscription is new, so a
                            // symbol that is already subscribed is not backfilled again.
                            if (SubGreeks(strUnderlyingF) == true)
                                SubHistoryTick(strUnderlyingF);
                            objItemViewModel.Initial(m_strVarietyNameCode, m_iUniKey, arrMonth[i], i, true, objSeries, false, objAnnotation);
                            objItemViewModel.ColorChanged += ATMColorChanged;
                            SelectorItem.Add(objItemViewModel);
                        }
                        // RestoreSetting must run before RestoreHideLine because it loads the
                        // hidden-line list.
                        RestoreSetting();
                        RestoreHideLine();
                        // If every displayed symbol is already restored, this ends loading and
                        // refits at once; otherwise the history callback does so later.
                        UpdateLoadingBar();
                        // Cleared so that the next rebuild snapshots fresh settings.
                        m_objWidgetSetting = null;
                    }
                    catch (Exception ex)
                    {
                        WriteLog($"MonthUpdated() {ex}", true, nameof(OnMonthUpdated));
                    }
                }));
            }
        }

        /// <summary>
        /// Any style change on a selector item republishes all line styles; the arguments are not
        /// needed because UpdateLineStyle reads every item.
        /// </summary>
        private void ATMColorChanged(string strName, System.Windows.Media.Color daColor, int iThickness)
        {
            UpdateLineStyle();
        }

        /// <summary>
        /// Publishes the name, color and thickness of each line, together with the variety code, on
        /// this widget's ATM style channel. The list is put into the DataObject before it is
        /// filled; the same reference is stored, so receivers see the filled list.
        /// </summary>
        private void UpdateLineStyle()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    List<LineInfo> arrLineInfo = new List<LineInfo>();
                    DataObject objData = new DataObject();
                    objData.SetData("LineInfo", arrLineInfo);
                    objData.SetData("VarietyNameCode", m_strVarietyNameCode);
                    for (int i = 0; i < SelectorItem.Count; i++)
                    {
                        LineInfo objLineInfo = new LineInfo();
                        objLineInfo.Name = SelectorItem[i].Name;
                        objLineInfo.LineColor = SelectorItem[i].LineColor.Color;
                        objLineInfo.LineThickness = SelectorItem[i].LineThickness;
                        arrLineInfo.Add(objLineInfo);
                    }
                    m_objATMLineStyleChangedEventPlatform.Publish(objData);
                }
                catch (Exception ex)
                {
                    WriteLog($"UpdateLineStyle() {ex}", true, nameof(UpdateLineStyle));
                }
            }));
        }

        /// <summary>
        /// Applies styles published by the volatility curve graph, matching lines by name. Messages
        /// for another variety code are ignored, and names with no selector item are skipped.
        /// </summary>
        private void OnVolatilityCurveGraphLineStyleChanged(object obj)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    DataObject objData = obj as DataObject;
                    List<LineInfo> arrLineInfo = (objData.GetData("LineInfo") as List<LineInfo>);
                    if ((objData.GetData("VarietyNameCode") as string) != m_strVarietyNameCode)
                        return;
                    foreach (LineInfo objLineInfo in arrLineInfo)
                    {
                        for (int i = 0; i < SelectorItem.Count; i++)
                        {
                            if (SelectorItem[i].Name == objLineInfo.Name)
                            {
                                SelectorItem[i].SetLineStyle(objLineInfo.LineColor, objLineInfo.LineThickness);
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"OnVolatilityCurveGraphLineColorChanged() {ex}", true, nameof(OnVolatilityCurveGraphLineStyleChanged));
                }
            }));
        }

        #endregion

        #region SubHistoryTick()/UnsubHistoryTick()/UnsubAllHistoryTick()/SubGreeks()/UnsubAllGreeks()/OnHistoryTickData()/OnGreeksData()/CanDraw()

        /// <summary>
        /// Requests the full history (start and end 0) for a symbol once and returns true only for
        /// a new request. The 0, 0 and "Volatility" arguments match those in the unsubscribe calls
        /// and the filter in OnHistoryTickData.
        /// </summary>
        private bool SubHistoryTick(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog($"SubHistoryTick() Symbol is empty", false, nameof(SubHistoryTick));
                    return false;
                }
                if (!m_arrSubHistoryQuote.Contains(strSymbol))
                {
                    m_arrSubHistoryQuote.Add(strSymbol);
                    m_objQuoteService.SubHistoryTick(strSymbol, 0, 0, "Volatility");
                    WriteLog($"SubHistoryTick() {strSymbol}", false, nameof(SubHistoryTick));
                    return true;
                }
                else
                    WriteLog($"SubHistoryTick() is subscribed symbol:{strSymbol}", false, nameof(SubHistoryTick));
            }
            catch (Exception ex)
            {
                WriteLog($"SubHistoryTick() {ex}", true, nameof(SubHistoryTick));
            }
            return false;
        }

        /// <summary>
        /// Drops one pending history request; symbols not in the list are left alone.
        /// </summary>
        private void UnsubHistoryTick(string strSymbol)
        {
            try
            {
                lock (m_arrSubHistoryQuote)
                {
                    if (string.IsNullOrEmpty(strSymbol))
                    {
                        WriteLog($"UnsubHistoryTick() Symbol is empty", false, nameof(UnsubHistoryTick));
                        return;
                    }
                    var iIndex = m_arrSubHistoryQuote.IndexOf(strSymbol);
                    if (iIndex != -1)
                    {
                        m_arrSubHistoryQuote.RemoveAt(iIndex);
                        m_objQuoteService.UnSubHistoryTick(strSymbol, 0, 0, "Volatility");
                        WriteLog($"UnsubHistoryTick() {strSymbol}", false, nameof(UnsubHistoryTick));
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"UnsubHistoryTick() {ex}", true, nameof(UnsubHistoryTick));
            }
        }

        /// <summary>
        /// Removing at i and stepping back makes the loop always take index 0 until the list is
        /// empty.
        /// </summary>
        private void UnsubAllHistoryTick()
        {
            try
            {
                lock (m_arrSubHistoryQuote)
                {
                    for (int i = 0; i < m_arrSubHistoryQuote.Count; i++)
                    {
                        m_objQuoteService.UnSubHistoryTick(m_arrSubHistoryQuote[i], 0, 0, "Volatility");
                        WriteLog($"UnsubAllHistoryTick() {m_arrSubHistoryQuote[i]}", false, nameof(UnsubAllHistoryTick));
                        m_arrSubHistoryQuote.RemoveAt(i--);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"UnsubAllHistoryTick() {ex}", true, nameof(UnsubAllHistoryTick));
            }
        }

        /// <summary>
        /// Applies the same once-only rule to live Greeks; a true result tells OnMonthUpdated to
        /// also request history.
        /// </summary>
        private bool SubGreeks(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog($"SubGreeks() Symbol is empty", false, nameof(SubGreeks));
                    return false;
                }
                if (!m_arrSubGreeks.Contains(strSymbol))
                {
                    m_arrSubGreeks.Add(strSymbol);
                    m_objQuoteService.SubGreeks(strSymbol, "Volatility");
                    WriteLog($"SubGreeks() {strSymbol}", false, nameof(SubGreeks));
                    return true;
                }
                else
                    WriteLog($"SubGreeks() is subscribed symbol:{strSymbol}", false, nameof(SubGreeks));
            }
            catch (Exception ex)
            {
                WriteLog($"SubGreeks() {ex}", true, nameof(SubGreeks));
            }
            return false;
        }

        /// <summary>
        /// Cancels each live Greeks subscription and empties the list; the worker then drops queued
        /// ticks for these symbols, because it only draws subscribed ones.
        /// </summary>
        private void UnsubAllGreeks()
        {
            try
            {
                for (int i = 0; i < m_arrSubGreeks.Count; i++)
                {
                    m_objQuoteService.UnSubGreeks(m_arrSubGreeks[i], "Volatility");
                    WriteLog($"UnsubAllGreeks() {m_arrSubGreeks[i]}", false, nameof(UnsubAllGreeks));
                    m_arrSubGreeks.RemoveAt(i);
                    i--;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"UnsubAllGreeks() {ex}", true, nameof(UnsubAllGreeks));
            }
        }

        /// <summary>
        /// Backfills a symbol from its history once. Points run from the first session's open (or
        /// from now, when no sessions are known) through each tick, filling every second in
        /// between. The gap before the first tick uses that tick's previous IV, and each later gap
        /// uses the IV of the tick that ends it. Afterwards the symbol is marked restored, which
        /// releases its queued live ticks, and the history request is dropped.
        /// </summary>
        private void OnHistoryTickData(string strSymbol, int iStartTime, int iEndTime, int iItemCount)
        {
            try
            {
                // Ignores symbols without a pending request and any other time range.
                if (!m_arrSubHistoryQuote.Contains(strSymbol) || iStartTime != 0 || iEndTime != 0)
                    return;
                WriteLog($"OnHistoryTickData() Symbol:{strSymbol}, StartTime:{iStartTime}, EndTime:{iEndTime}, ItemCount:{iItemCount}", false, nameof(OnHistoryTickData));
                // A count of -1 returns before the symbol is marked restored, so its live ticks
                // keep waiting.
                if (iItemCount == -1)
                    return;
                if (m_arrRestoreComplete.Contains(strSymbol))
                {
                    WriteLog($"had been restored", false, nameof(OnHistoryTickData));
                    return;
                }
                lock (m_arrSubHistoryQuote)
                {
                    DateTime objLastTime;
                    if (m_arrTradingTimeInfo.Count == 0)
                    {
                        objLastTime = GlobalFunction.GetTimeNow();
                        WriteLog($"OnHistoryTickData() TradingTime error!!", false, nameof(OnHistoryTickData));
                    }
                    else
                        objLastTime = m_arrTradingTimeInfo[0].OpenTime;
                    for (int i = 0; i < iItemCount; i++)
                    {
                        var objData = m_objQuoteService.GetHistoryTickData(strSymbol, 0, 0, i);
                        DateTime objTime;
                        double dIV, dPreIV;
                        dPreIV = dIV = double.NaN;
                        if (objData != null)
                        {
                            if (!GlobalFunction.GetLocalTime(objData.Date, objData.Time, out objTime))
                            {
                                WriteLog($"OnHistoryTickData() time error!! Symbol:{strSymbol}, TradingDay:{objData.Date}, TradingHours:{objData.Time}", false, nameof(OnHistoryTickData));
                                continue;
                            }
                            if (VolCurveManagerModule.m_bIsDebugMode)
                                WriteLog($"OnHistoryTickData() [{strSymbol}] Date:{objData.Date}, Time:{objData.Time}, IV:{objData.VolatilityString}, [raw]IV:{objData.Volatility}, PIV:{objData.PreImpVolString}, [raw]PIV:{objData.PreImpVol}", false, nameof(OnHistoryTickData));
                            // '-' marks a missing value; it stays NaN, the same value used for
                            // unfilled points.
                            if (objData.VolatilityString != "-")
                                dIV = Double.Parse(objData.VolatilityString);
                            if (objData.PreImpVolString != "-")
                                dPreIV = Double.Parse(objData.PreImpVolString);
                            ReplenishInfo objReplenishInfo;
                            lock (m_mapReplenishInfo)
                            {
                                if (m_mapReplenishInfo.ContainsKey(strSymbol))
                                    objReplenishInfo = m_mapReplenishInfo[strSymbol];
                                else
                                    m_mapReplenishInfo[strSymbol] = objReplenishInfo = new ReplenishInfo();
                            }
                            if (i == 0)
                                ReplenishTime(strSymbol, objLastTime, objTime, dPreIV);
                            else
                                ReplenishTime(strSymbol, objLastTime, objTime, dIV);
                            // The tick itself is then drawn with its own IV, after the gap fill.
                            DrawLine(strSymbol, objTime, dIV);
                            objLastTime = objTime;
                            // Kept so the first live tick can fill the gap from the end of
                            // history.
                            objReplenishInfo.LastTime = objTime;
                            objReplenishInfo.LastIV = dIV;
                        }
                        else
                            WriteLog($"OnHistoryTickData() is null. symbol:{strSymbol}, {i}", false, nameof(OnHistoryTickData));
                    }
                    // Marked restored even if some items were null or had unreadable times.
                    m_arrRestoreComplete.Add(strSymbol);
                }
                UpdateLoadingBar();
                UnsubHistoryTick(strSymbol);
            }
            catch (Exception ex)
            {
                WriteLog($"OnHistoryTickData() {ex}", true, nameof(OnHistoryTickData));
            }
        }

        /// <summary>
        /// Returns at the first displayed symbol not yet restored; once all of them are, loading
        /// ends and the chart is refitted. With no displayed symbols it finishes at once.
        /// </summary>
        private void UpdateLoadingBar()
        {
            for (int i = 0; i < m_arrDisplaySymbol.Count; i++)
            {
                bool bContainsSymbol = false;
                for (int j = 0; j < m_arrRestoreComplete.Count; j++)
                {
                    if (m_arrDisplaySymbol[i] == m_arrRestoreComplete[j])
                    {
                        bContainsSymbol = true;
                        break;
                    }
                }
                if (!bContainsSymbol)
                    return;
            }
            IsLoading = false;
            ExtendChart();
        }

        /// <summary>
        /// Draws dValue at each whole second from daLastTime up to but not including daTime, and
        /// draws nothing when daTime is not later. Example: 09:00:00 to 09:00:03 draws :00, :01 and
        /// :02. DrawLine then drops seconds outside sessions and buckets the rest.
        /// </summary>
        private void ReplenishTime(string strSymbol, DateTime daLastTime, DateTime daTime, double dValue)
        {
            try
            {
                while (daLastTime < daTime)
                {
                    DrawLine(strSymbol, daLastTime, dValue);
                    daLastTime = daLastTime.AddSeconds(1);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"ReplenishTime() {ex}", true, nameof(ReplenishTime));
            }
        }

        /// <summary>
        /// Runs on the quote callback. It copies the fields the worker reads into a new object
        /// before queuing, so the worker never reads the caller's instance later.
        /// </summary>
        private void OnGreeksData(string strSymbol, GreeksData objData)
        {
            try
            {
                GreeksData objNewData = new GreeksData(objData.Symbol);
                objNewData.TradingDay = objData.TradingDay;
                objNewData.TradingHours = objData.TradingHours;
                objNewData.Volatility = objData.Volatility;
                objNewData.VolatilityString = objData.VolatilityString;
                objNewData.PreVolatility = objData.PreVolatility;
                objNewData.PreVolatilityString = objData.PreVolatilityString;
                lock (m_arrGreeksData)
                    m_arrGreeksData.Enqueue(objNewData);
            }
            catch (Exception ex)
            {
                WriteLog($"OnGreeksData() {ex}", true, nameof(OnGreeksData));
            }
        }

        /// <summary>
        /// Worker loop that drains queued Greeks one at a time until Dispose(true). Each tick waits
        /// until its symbol is either unsubscribed or history-restored, so live points are never
        /// drawn ahead of the backfill; ticks for unsubscribed symbols are dropped. A kept tick is
        /// clamped into the sessions, gap-filled from the symbol's last point with its last IV,
        /// drawn, and may then scroll the chart and move the symbol's axis marker.
        /// </summary>
        private void ProcessGreeksData()
        {
            while (true)
            {
                try
                {
                    int iPreMaxCount = 0;
                    // SpinUntil with no timeout keeps checking until the queue has items or the
                    // widget closes.
                    SpinWait.SpinUntil(() => (m_arrGreeksData.Count != 0 || m_bIsWidgetClose));
                    if (m_bIsWidgetClose)
                        break;
                    GreeksData objData;
                    lock (m_arrGreeksData)
                        objData = m_arrGreeksData.Dequeue();
                    DateTime objTime;
                    double dIV = double.NaN;
                    string strSymbol = objData.Symbol;
                    SpinWait.SpinUntil(() => (!m_arrSubGreeks.Contains(strSymbol) || m_arrRestoreComplete.Contains(strSymbol)));
                    if (m_arrSubGreeks.Contains(strSymbol))
                    {
                        // A tick whose date and time cannot be converted is dropped.
                        if (!GlobalFunction.GetLocalTime(objData.TradingDay, objData.TradingHours, out objTime))
                        {
                            WriteLog($"OnGreeksData() time error!! Symbol:{strSymbol}, TradingDay:{objData.TradingDay}, TradingHours:{objData.TradingHours}", false, nameof(ProcessGreeksData));
                            continue;
                        }
                        if (VolCurveManagerModule.m_bIsDebugMode)
                            WriteLog($"ProcessGreeksData() [{strSymbol}] Date:{objData.TradingDay}, Time:{objData.TradingHours}, IV:{objData.VolatilityString}, [raw]IV:{objData.Volatility}, PIV:{objData.PreVolatilityString}, [raw]PIV:{objData.PreVolatility}", false, nameof(ProcessGreeksData));
                        if (objData.VolatilityString != "-")
                            dIV = Double.Parse(objData.VolatilityString);
                        if (objData.PreVolatilityString != "-")
                            Double.Parse(objData.PreVolatilityString);
                        // A time after the first open but outside every session is moved back to
                        // the latest session close before it. Example: with a session closing at
                        // 13:45, a tick at 13:46:10 is drawn at 13:45:00.
                        if (!CanDraw(objTime) && m_arrTradingTimeInfo.Count > 0 && objTime > m_arrTradingTimeInfo[0].OpenTime)
                        {
                            for (int i = m_arrTradingTimeInfo.Count - 1; i >= 0; i-- )
                            {
                                if(m_arrTradingTimeInfo[i].CloseTime < objTime)
                                {
                                    objTime = m_arrTradingTimeInfo[i].CloseTime;
                                    break;
                                }
                            }
                        }
                        // Count taken before drawing, so the growth this tick causes can shift the
                        // window by the same number of points.
                        iPreMaxCount = GetMaxSeriesCount();
                        ReplenishInfo objReplenishInfo;
                        lock (m_mapReplenishInfo)
                        {
                            if (m_mapReplenishInfo.ContainsKey(strSymbol))
                            {
                                ReplenishTime(strSymbol, m_mapReplenishInfo[strSymbol].LastTime, objTime, m_mapReplenishInfo[strSymbol].LastIV);
                                objReplenishInfo = m_mapReplenishInfo[strSymbol];
                            }
                            else
                                m_mapReplenishInfo[strSymbol] = objReplenishInfo = new ReplenishInfo();
                        }
                        DrawLine(strSymbol, objTime, dIV);
                        objReplenishInfo.LastIV = dIV;
                        objReplenishInfo.LastTime = objTime;
                        var iMaxCount = GetMaxSeriesCount();
                        var iDiffCount = iMaxCount - iPreMaxCount;
                        // Auto-scroll happens only when the newest point lies inside the window or
                        // at most 4 points past its right edge; otherwise the user is viewing
                        // older data and the window stays.
                        if (m_objModel.VisibleRange.Min < iMaxCount && iMaxCount < m_objModel.VisibleRange.Max + 5)
                        {
                            lock (m_objModel.VisibleRange)
                            {
                                // A newer time shifts both edges by the growth, e.g. 100..200 with
                                // one new point becomes 101..201. The left edge stays at 0 in
                                // one-day mode, and the window stays 0..30 while there are fewer
                                // than 30 points. An older or equal time reassigns the same range,
                                // which still recalculates the lines.
                                if (!m_objLastMaxTime.HasValue || objTime > m_objLastMaxTime)
                                {
                                    if (iMaxCount < m_iMinVisibleRange)
                                        VisibleRange = RangeFactory.NewRange(typeof(IndexRange), 0, m_iMinVisibleRange);
                                    else
                                        VisibleRange = RangeFactory.NewRange(typeof(IndexRange), IsOneDayMode ? 0 : (m_objModel.VisibleRange.Min + iDiffCount), (m_objModel.VisibleRange.Max + iDiffCount));
                                    m_objLastMaxTime = objTime;
                                }
                                else
                                    VisibleRange = RangeFactory.NewRange(typeof(IndexRange), m_objModel.VisibleRange.Min, m_objModel.VisibleRange.Max);
                            }
                        }
                        // The map is keyed by underlying symbol, so ticks for symbols not on the
                        // chart leave the markers alone; while the pointer is over the chart, the
                        // markers follow the mouse instead.
                        if(m_mapDataSeries.ContainsKey(strSymbol))
                        {
                            if(m_bIsMouseLeave == true)
                            {
                                TCoreSymbolInfo objTCSymbol = GlobalFunction.ParseTCoreSymbol(strSymbol);
                                ChangeAnnotation(GlobalFunction.ConvertMonthToDisplay(objTCSymbol.Month), dIV);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"ProcessGreeksData() {ex}", true, nameof(ProcessGreeksData));
                }
            }
        }

        /// <summary>
        /// Compares times of day only, as HHmmss integers; for example, 08:45:00 becomes 84500. For
        /// a session whose open is before its close, a time counts when it is after the open and at
        /// or before the close, so the opening second itself is excluded. A session whose open is
        /// not before its close is treated as crossing midnight: after the open, or at or before
        /// the close. With no sessions, nothing can be drawn.
        /// </summary>
        private bool CanDraw(DateTime daTime)
        {
            for (int i = 0; i < m_arrTradingTimeInfo.Count; i++)
            {
                int iStart = m_arrTradingTimeInfo[i].OpenTime.Hour * 10000 + m_arrTradingTimeInfo[i].OpenTime.Minute * 100 + m_arrTradingTimeInfo[i].OpenTime.Second;
                int iEnd = m_arrTradingTimeInfo[i].CloseTime.Hour * 10000 + m_arrTradingTimeInfo[i].CloseTime.Minute * 100 + m_arrTradingTimeInfo[i].CloseTime.Second;
                int iNow = daTime.Hour * 10000 + daTime.Minute * 100 + daTime.Second;
                if (iStart < iEnd)
                {
                    if (iStart < iNow && iNow <= iEnd)
                        return true;
                }
                else
                {
                    if (iStart < iNow || iNow <= iEnd)
                        return true;
                }
            }
            return false;
        }

        #endregion

        #region OnChartClick()/ExtendChart()/ChangeAnnotation()

        /// <summary>
        /// Publishes the clicked time as a time selection for the month chosen in the last month
        /// event; before any month event, the null previous argument throws and is logged.
        /// </summary>
        public void OnChartClick(DateTime objTime)
        {
            try
            {
                ChartHistoryUpdateArgs arg = new ChartHistoryUpdateArgs();
                arg.Time = objTime;
                arg.Mode = SelectionMode.Time;
                arg.SelectedMonth = m_objOldArg.SelectedMonth;
                m_objATMChartClickEventPlatform.Publish(arg);
            }
            catch (Exception ex)
            {
                WriteLog($"OnChartClick() {ex}", true, nameof(OnChartClick));
            }
        }

        /// <summary>
        /// Refits the window to 0 through the longest series plus 20%, e.g. 250 points gives
        /// 0..300, then resets the markers to the latest values. The minimum is 0, so one-day mode
        /// is left as it is.
        /// </summary>
        private void ExtendChart()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    int iMax;
                    int iMaxCount = GetMaxSeriesCount();
                    iMax = iMaxCount + Convert.ToInt32(iMaxCount * 0.2);
                    lock (m_objModel.VisibleRange)
                        VisibleRange = RangeFactory.NewRange(typeof(IndexRange), 0, iMax);
                    SciChartMouseLeave();
                    WriteLog($"ExtendChart() MaxCount:{iMaxCount}", false, nameof(ExtendChart));
                }
                catch (Exception ex)
                {
                    WriteLog($"ExtendChart() {ex}", true, nameof(ExtendChart));
                }
            }));
        }

        /// <summary>
        /// Moves the month's axis marker to dValue; NaN values and months without a marker are
        /// ignored.
        /// </summary>
        private void ChangeAnnotation(string strMonth, double dValue)
        {
            try
            {
                if (double.IsNaN(dValue))
                    return;
                if (m_mapAnnotations.ContainsKey(strMonth))
                {
                    m_mapAnnotations[strMonth].Y1 = dValue;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"ChangeAnnotation() {ex}", true, nameof(ChangeAnnotation));
            }
        }

        /// <summary>
        /// Marks the pointer as outside and moves each series' marker to its last non-NaN value; a
        /// series with no value leaves its marker unchanged. The month is parsed from the symbol
        /// key to match the names the markers are stored under.
        /// </summary>
        public void SciChartMouseLeave()
        {
            try
            {
                m_bIsMouseLeave = true;
                foreach (var item in m_mapDataSeries)
                {
                    var objTCSymbol = GlobalFunction.ParseTCoreSymbol(item.Key);
                    List<double> arrYValues = item.Value.YValues.ToList();
                    string strMonth = GlobalFunction.ConvertMonthToDisplay(objTCSymbol.Month);
                    int i = arrYValues.Count - 1;
                    for (; i >= 0; i--)
                    {
                        if (!arrYValues[i].IsNaN())
                            break;
                    }
                    if(i != -1)
                        ChangeAnnotation(strMonth, arrYValues[i]);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"SciChartMouseLeave() {ex}", true, nameof(SciChartMouseLeave));
            }
        }

        /// <summary>
        /// Shows the hovered value on that month's marker.
        /// </summary>
        public void SciChartMouseMove(string strMonth, double dValue)
        {
            try
            {
                ChangeAnnotation(strMonth, dValue);
            }
            catch (Exception ex)
            {
                WriteLog($"SciChartMouseMove() {ex}", true, nameof(SciChartMouseMove));
            }
        }

        /// <summary>
        /// Stops the worker from moving the markers until the pointer leaves again.
        /// </summary>
        public void SciChartMouseEnter()
        {
            try
            {
                m_bIsMouseLeave = false;
            }
            catch (Exception ex)
            {
                WriteLog($"SciChartMouseEnter() {ex}", true, nameof(SciChartMouseEnter));
            }
        }

        #endregion

        #region CanOpenMenu()/OnNextToEnd()/OnMouseInfoClick()/OnPercentageModeChanged()/ClearAllLines()

        /// <summary>
        /// True only when exactly one symbol has series data; since ResetData does not clear this
        /// map, it can still hold symbols from earlier month selections.
        /// </summary>
        public bool CanOpenMenu()
        {
            return m_mapDataSeries.Count == 1;
        }

        /// <summary>
        /// Keeps the current span and slides the window so its right edge is the longest series
        /// plus 20% of the span. Example: window 40..100 (span 60) with 200 points becomes
        /// 152..212. The nonzero minimum then turns one-day mode off.
        /// </summary>
        private void OnNextToEnd()
        {
            try
            {
                int iSpanAmount = m_objModel.VisibleRange.Max - m_objModel.VisibleRange.Min;
                int iNewMax = GetMaxSeriesCount() + Convert.ToInt32(iSpanAmount * 0.2);
                iSpanAmount = (iNewMax - m_objModel.VisibleRange.Max);
                int iNewMin = m_objModel.VisibleRange.Min + iSpanAmount;
                lock (m_objModel.VisibleRange)
                    VisibleRange = RangeFactory.NewRange(typeof(IndexRange), iNewMin, iNewMax);
            }
            catch (Exception ex)
            {
                WriteLog($"OnNextToEnd() {ex}", true, nameof(OnNextToEnd));
            }
        }

        /// <summary>
        /// Publishes an empty notification on this widget's mouse-card channel.
        /// </summary>
        private void OnMouseInfoClick()
        {
            m_objATMMouseCardInfoEventPlatform.Publish();
        }

        private void OnPercentageModeChanged()
        {
            if (IsPercentageMode)
                YAxisLabelProvider = new YAxisLabelProviderPercentage();
            else
                YAxisLabelProvider = new YAxisLabelProviderRaw();
        }

        /// <summary>
        /// Blanks every point to NaN, then reapplies the window (starting at 0 in one-day mode) so
        /// that CalculateChartLine refills it. With every point blank, raw mode and one-day
        /// percentage mode repaint from index 0, while plain percentage mode repaints only the
        /// visible window, leaving other points blank until they scroll into view.
        /// </summary>
        private void ClearAllLines()
        {
            lock (m_mapDataSeries)
            {
                foreach (var item in m_mapDataSeries.ToList())
                {
                    for (int i = 0; i < item.Value.Count; i++)
                    {
                        item.Value.Update(i, double.NaN);
                    }
                }
            }
            lock (m_objModel.VisibleRange)
                VisibleRange = RangeFactory.NewRange(typeof(IndexRange), IsOneDayMode ? 0 : m_objModel.VisibleRange.Min, m_objModel.VisibleRange.Max);
        }

        #endregion

        #region WriteLog()

        /// <summary>
        /// Prefixes each message with the variety code, instance key and class name before passing
        /// it to the module logger.
        /// </summary>
        private void WriteLog(string strMsg = "", bool bIsException = false, [CallerMemberName] string strCallerName = "")
        {
            VolCurveManagerModule.WriteLog($"[{m_strVarietyNameCode}-{m_iUniKey}][ATMVolatilityGraphViewModel]{strMsg}", bIsException);
        }

        #endregion

        #endregion
    }
}
