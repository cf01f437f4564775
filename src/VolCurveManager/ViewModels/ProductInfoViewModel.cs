/*
 * Shows a per-expiry table of volatility figures for one product variety, with a header row, a
 * settlement row and a user row for each expiry. Initial must run first: it fills the
 * month-to-underlying maps and the tick size, attaches the quote callbacks and fetches event
 * platforms named by variety code and unique key. Each toolbar month list rebuilds the rows and
 * subscribes each month's symbols to quote, greeks, user-define and custom spread feeds;
 * m_mapSymbolToMonth routes each callback back to its month's rows. Month clicks are published as
 * selection events after a one-second delay, and row save, delete, snap and historical requests
 * are forwarded as events. Settings are written as a DataObject of semicolon-joined records and
 * applied on the next month update.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Mvvm;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;
using VolCurveManager.Enums;
using VolCurveManager.Models;
using VolCurveManager.Utilities;
using VolCurveManager.Views;
using static VolCurveManager.VolCurveManagerModule;

namespace VolCurveManager.ViewModels
{
    /// <summary>
    /// Every per-widget event platform name and log prefix carries m_strVarietyNameCode and
    /// m_iUniKey, so several instances can run side by side. Changes to ItemsSource and row colours
    /// are marshalled to Application.Current.Dispatcher; the quote callbacks write straight to the
    /// row view models.
    /// </summary>
    public class ProductInfoViewModel : BindableBase
    {
        /// <summary>
        /// Field initialisers copy the module's static service references when the object is built,
        /// so VolCurveManagerModule must have them set before any instance is created; a later
        /// change on the module is not seen here.
        /// </summary>
        private IQuoteService m_objQuoteService = VolCurveManagerModule.m_objQuoteService;
        private IGreeksService m_objGreekServices = VolCurveManagerModule.m_objGreekServices;
        /// <summary>
        /// Holds back selection events: ProcessMonthClick puts the ChartHistoryUpdateArgs in Tag
        /// and restarts the timer, so clicks less than one second apart publish only the last
        /// selection.
        /// </summary>
        private DispatcherTimer m_objMonthClickDelaySendTimer = new DispatcherTimer();
        /// <summary>
        /// Set only by a chart click in Time mode and cleared on every month update. While null,
        /// ObjHeader_OnRequestHistorical does nothing; once set, it is the lower bound that the
        /// history tick and match-list handlers use to choose the first row at or after it.
        /// </summary>
        private DateTime? m_dtSpecifiedTime;
        /// <summary>
        /// Kept from SetSetting until the next OnMonthUpdated, where RestoreSetting applies it once
        /// and sets it back to null.
        /// </summary>
        private DataObject m_objRestoreSetting;
        private ProductInfo m_objModel = new ProductInfo();
        private string m_strVarietyNameCode = "";
        private int m_iUniKey;
        /// <summary>
        /// Smaller of the two underlying tick sizes from InitialTickSize; ProcessCustomQuote uses
        /// it to format the difference spread values.
        /// </summary>
        private decimal m_dTickSize;
        /// <summary>
        /// Display-format hot month, compared with each toolbar month so that month starts selected
        /// and marked hot.
        /// </summary>
        private string m_strHotMonth = "";
        /// <summary>
        /// Month whose selection was last published; ObjHeader_OnMonthClick uses it to clear the
        /// show flag of the previous month when another month is clicked.
        /// </summary>
        private string m_strCurSelectedMonth = "";
        /// <summary>
        /// Prefix of the difference spread symbols built in EditSpread and SubCustomQuote. The
        /// percent prefix below begins with this same text, so any Contains test must check the
        /// percent prefix first, or percent symbols would be taken for plain spreads.
        /// </summary>
        private readonly string m_strCustomSymbolTitle = "TC.SP.Algo.VolCurveManager.";
        private readonly string m_strCustomSymbolPercentTitle = "TC.SP.Algo.VolCurveManager.Percent.";
        /// <summary>
        /// Prefix of the two user-define request symbols per month, which get ".1" and ".2"
        /// appended; OnUserDefineData reads that last character to choose which group of HV fields
        /// to fill.
        /// </summary>
        private readonly string m_strUserDefineTitle = "UD.AEQ.VolCurveManager.";
        /// <summary>
        /// Each list records what this instance subscribed, for two purposes: the callbacks drop
        /// symbols that are not in the list, because the quote service is shared, and the list says
        /// what to undo. UnsubAllQuote empties the greeks, quote, custom quote and user-define
        /// lists. History-tick and match-list entries are removed by their own data handlers after
        /// the first usable row.
        /// </summary>
        private List<string> m_arrSubGreeks = new List<string>();
        /// <summary>
        /// Copy of the last toolbar month list, passed to SettingWindow.
        /// </summary>
        private List<string> m_arrMonthBak = new List<string>();
        private List<string> m_arrSubQuote = new List<string>();
        private List<string> m_arrSubCustomQuote = new List<string>();
        private List<string> m_arrSubHistoryQuote = new List<string>();
        private List<string> m_arrSubMatchListQuote = new List<string>();
        private List<UserDefineInfo> m_arrSubUserDefine = new List<UserDefineInfo>();
        /// <summary>
        /// Display month mapped to the underlying symbols found by TCoreAPI.Util.GetUnderlying_F
        /// and GetUnderlying. InitialMonthSymbol fills both maps once. A month missing from them
        /// makes the Sub* helpers log and skip it.
        /// </summary>
        private Dictionary<string, string> m_mapUnderlyingF = new Dictionary<string, string>();
        private Dictionary<string, string> m_mapUnderlying = new Dictionary<string, string>();
        /// <summary>
        /// Maps every subscribed symbol (the F underlying and both custom spread symbols) back to
        /// its display month so callbacks can find the m_mapGroup entry. ResetData does not clear
        /// it; each new subscription of the same symbol overwrites the entry.
        /// </summary>
        private Dictionary<string, string> m_mapSymbolToMonth = new Dictionary<string, string>();
        /// <summary>
        /// Header view model of each month currently shown, rebuilt on every month update and
        /// emptied by ResetData.
        /// </summary>
        private Dictionary<string, ProductHeaderViewModel> m_mapGroup = new Dictionary<string, ProductHeaderViewModel>();
        /// <summary>
        /// Snapshots from header save or setting restore, keyed by month. ResetData leaves them in
        /// place, so OnMonthUpdated reapplies them through SetStoreData when the month comes back;
        /// ObjHeader_OnDeleted removes a month's snapshot.
        /// </summary>
        private Dictionary<string, ProductHeader> m_mapStoreData = new Dictionary<string, ProductHeader>();
        /// <summary>
        /// Last value and change direction per symbol, used by ProcessChanged. Volatility and price
        /// have separate maps because both are keyed by the same F underlying symbol.
        /// </summary>
        private Dictionary<string, string> m_mapLastVolatilityValue = new Dictionary<string, string>();
        private Dictionary<string, string> m_mapLastPriceValue = new Dictionary<string, string>();
        private Dictionary<string, ChangedType> m_mapLastVolatilityChangedType = new Dictionary<string, ChangedType>();
        private Dictionary<string, ChangedType> m_mapLastPriceChangedType = new Dictionary<string, ChangedType>();
        /// <summary>
        /// Platforms for channels this instance subscribes to (toolbar month, collapse, expand,
        /// line styles, chart click) are released in Dispose; the others are only published to.
        /// </summary>
        private IEventPlatform m_objToolbarMonthChangedEventPlatform;
        private IEventPlatform m_objSelectionChangedEventPlatform;
        private IEventPlatform m_objToolbarCollapseListEventPlatform;
        private IEventPlatform m_objToolbarExpandListEventPlatform;
        private IEventPlatform m_objATMVolatilityGraphChartClickEventPlatform;
        private IEventPlatform m_objSnapIVEventPlatform;
        private IEventPlatform m_objSnapSettleIVEventPlatform;
        private IEventPlatform m_objSnapHistoryIVEventPlatform;
        private IEventPlatform m_objSaveIVEventPlatform;
        private IEventPlatform m_objDeleteIVEventPlatform;
        private IEventPlatform m_objATMLineStyleChangedEventPlatform;
        private IEventPlatform m_objVolatilityCurveGraphLineStyleChangedEventPlatform;
        private IEventPlatform m_objColumnVisibilityChangedEventPlatform;
        private readonly RelayCommand m_objRefreshColumnVisibilityCommand;

        /// <summary>
        /// ItemsSource and ColumnVisibility write through to m_objModel, so they are set here
        /// before any binding reads them; the timer gets its one-second delay and its Tick handler
        /// once, for the instance's whole life.
        /// </summary>
        public ProductInfoViewModel()
        {
            ItemsSource = new ObservableCollection<BindableBase>();
            InitialColumnVisibility();
            m_objRefreshColumnVisibilityCommand = new RelayCommand(OnRefreshColumnVisibility);
            m_objMonthClickDelaySendTimer.Interval = TimeSpan.FromMilliseconds(1000);
            m_objMonthClickDelaySendTimer.Tick += MonthClickDelaySendTimer;
        }

        /// <summary>
        /// Starts with GlobalDefine.COLUMN_COUNT entries, all visible.
        /// </summary>
        private void InitialColumnVisibility()
        {
            ColumnVisibility = new List<bool>();
            for (int i = 0; i < GlobalDefine.COLUMN_COUNT; i++)
            {
                ColumnVisibility.Add(true);
            }
        }

        /// <summary>
        /// The setter compares references, so changing items of the current list raises no change
        /// notification; only assigning another list instance notifies the binding.
        /// </summary>
        public List<bool> ColumnVisibility
        {
            get => m_objModel.ColumnVisibility;
            set
            {
                if (m_objModel.ColumnVisibility == value)
                {
                    return;
                }
                m_objModel.ColumnVisibility = value;
                RaisePropertyChanged("ColumnVisibility");
            }
        }

        /// <summary>
        /// Flat list holding each month's header followed by its settlement and user rows, in the
        /// order OnMonthUpdated adds them.
        /// </summary>
        public ObservableCollection<BindableBase> ItemsSource
        {
            get => m_objModel.ItemsSource;
            set
            {
                if (m_objModel.ItemsSource == value)
                {
                    return;
                }
                m_objModel.ItemsSource = value;
                RaisePropertyChanged("ItemsSource");
            }
        }

        /// <summary>
        /// Saves the current visibility list and tells every instance that it changed; see
        /// OnRefreshColumnVisibility.
        /// </summary>
        public ICommand RefreshColumnVisibilityCommand => m_objRefreshColumnVisibilityCommand;

        //do after calling web service
        public void Initial(ClassTypeInfo objInfo, int iUniKey)
        {
            // Must run before the first toolbar month event, because OnMonthUpdated needs the tick
            // size, the month maps and the platforms created here. The five quote service events
            // are shared by all subscribers, which is why each handler filters by this instance's
            // subscription lists.
            m_strVarietyNameCode = objInfo.Code;
            m_iUniKey = iUniKey;
            WriteLog("", false, "Initial");
            InitialTickSize(objInfo);
            InitialMonthSymbol(objInfo);
            m_objQuoteService.OnGreeksData += OnGreeksData;
            m_objQuoteService.OnQuoteData += OnQuoteData;
            m_objQuoteService.OnUserDefineData += OnUserDefineData;
            m_objQuoteService.OnHistoryTickData += OnHistoryTickData;
            m_objQuoteService.OnMatchListData += OnMatchListData;

            // Per-widget channel names end in variety code and unique key, so two widgets on the
            // same variety do not hear each other; the column visibility channel has no suffix and
            // is common to all instances.
            m_objSelectionChangedEventPlatform = m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ProductInfoSelectionChanged-{m_strVarietyNameCode}-{m_iUniKey}");
            m_objSnapIVEventPlatform = m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ProductInfoSnapIV-{m_strVarietyNameCode}-{m_iUniKey}");
            m_objSnapSettleIVEventPlatform = m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ProductInfoSnapSettleIV-{m_strVarietyNameCode}-{m_iUniKey}");
            m_objSnapHistoryIVEventPlatform = m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ProductInfoSnapHistoryIV-{m_strVarietyNameCode}-{m_iUniKey}");
            m_objSaveIVEventPlatform = m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ProductInfoSaveIV-{m_strVarietyNameCode}-{m_iUniKey}");
            m_objDeleteIVEventPlatform = m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ProductInfoDeleteIV-{m_strVarietyNameCode}-{m_iUniKey}");
            m_objColumnVisibilityChangedEventPlatform = m_objEventPlatformFactory.FetchEventPlatform("VolCurveManager.ProductInfoColumnVisibilityChanged");

            m_objToolbarMonthChangedEventPlatform = m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ToolbarMonthChanged-{m_strVarietyNameCode}-{m_iUniKey}");
            // A list of display months on this channel triggers a full rebuild of rows and
            // subscriptions.
            m_objToolbarMonthChangedEventPlatform.Subscribe(OnMonthUpdated);

            m_objToolbarCollapseListEventPlatform = m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ToolbarCollapseList-{m_strVarietyNameCode}-{m_iUniKey}");
            m_objToolbarCollapseListEventPlatform.Subscribe(OnCollapseList);

            m_objToolbarExpandListEventPlatform = m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ToolbarExpandList-{m_strVarietyNameCode}-{m_iUniKey}");
            m_objToolbarExpandListEventPlatform.Subscribe(OnExpandList);

            m_objATMLineStyleChangedEventPlatform = m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ATMLineStyleChanged-{m_strVarietyNameCode}-{m_iUniKey}");
            // Both line-style channels share one handler, which recolours the month labels from
            // the LineInfo list it receives.
            m_objATMLineStyleChangedEventPlatform.Subscribe(OnLineStyleChanged);

            m_objVolatilityCurveGraphLineStyleChangedEventPlatform = m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.VolatilityCurveGraphLineStyleChanged-{m_strVarietyNameCode}-{m_iUniKey}");
            m_objVolatilityCurveGraphLineStyleChangedEventPlatform.Subscribe(OnLineStyleChanged);

            m_objATMVolatilityGraphChartClickEventPlatform = m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ATMVolatilityGraphChartClick-{m_strVarietyNameCode}-{m_iUniKey}");
            // Chart clicks in Time mode set m_dtSpecifiedTime, which historical requests need.
            m_objATMVolatilityGraphChartClickEventPlatform.Subscribe(OnSpecifiedTime);
        }

        /// <summary>
        /// Uses only the first symbol in the set (the loop breaks after one pass) and keeps the
        /// smaller of its two underlying tick sizes. For example F tick 0.5 and underlying tick
        /// 0.25 gives 0.25. A tick string that fails to parse counts as 0 and then wins, and an
        /// empty set leaves m_dTickSize at 0.
        /// </summary>
        private void InitialTickSize(ClassTypeInfo objInfo)
        {
            try
            {
                foreach (SettlementSymbolInfo symbol in objInfo.SymbolInfoHashSet) 
                {
                    string strFUnderlying = TCoreAPI.Util.GetUnderlying_F(symbol.Symbol);
                    string strUnderlying = TCoreAPI.Util.GetUnderlying(symbol.Symbol);
                    decimal dTick_F;
                    decimal dTick;
                    decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(strFUnderlying).TickSize, out dTick_F);
                    decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(strUnderlying).TickSize, out dTick);
                    if (dTick_F > dTick)
                    {
                        m_dTickSize = dTick;
                    }
                    else
                    {
                        m_dTickSize = dTick_F;
                    }
                    WriteLog($"Symbol:{symbol.Symbol}, TickSize:{dTick}, F_TickSize:{dTick_F}", false, "InitialTickSize");
                    break;
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "InitialTickSize");
            }
        }

        /// <summary>
        /// Maps each display month to its two underlyings, using the first symbol of each run of
        /// equal months in the set's order. A month that shows up again after a different month is
        /// written again and ends up with the later symbol.
        /// </summary>
        private void InitialMonthSymbol(ClassTypeInfo objInfo)
        {
            try
            {
                string strTempMonth = "";
                m_strHotMonth = GlobalFunction.ConvertMonthToDisplay(objInfo.HOT);
                foreach (SettlementSymbolInfo info in objInfo.SymbolInfoHashSet)
                {
                    string strMonth = GlobalFunction.ConvertMonthToDisplay(info.Month);
                    if (strTempMonth != strMonth)
                    {
                        strTempMonth = strMonth;
                        m_mapUnderlyingF[strTempMonth] = TCoreAPI.Util.GetUnderlying_F(info.Symbol);
                        m_mapUnderlying[strTempMonth] = TCoreAPI.Util.GetUnderlying(info.Symbol);
                        WriteLog("set " + strTempMonth + " -> " + m_mapUnderlyingF[strTempMonth], false, "InitialMonthSymbol");
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "InitialMonthSymbol");
            }
        }

        /// <summary>
        /// Only SelectionMode.Time changes the stored time; other modes and non-matching arguments
        /// keep the previous value.
        /// </summary>
        private void OnSpecifiedTime(object obj)
        {
            try
            {
                ChartHistoryUpdateArgs objArg = obj as ChartHistoryUpdateArgs;
                if(objArg != null)
                {
                    if(objArg.Mode == SelectionMode.Time)
                    {
                        WriteLog($"Month:{objArg.SelectedMonth}, Time:{objArg.Time}", false, "OnSpecifiedTime");
                        m_dtSpecifiedTime = objArg.Time;
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "OnSpecifiedTime");
            }
        }

        /// <summary>
        /// Builds three entries: SelectMonth (the selected month or ""), ShowMonth (months shown,
        /// joined by ';') and Data (one record per month, records joined by ';', fields as
        /// Key=Value joined by ','), such as "Expiry=&lt;month&gt;,Price=...,IV=...". The values
        /// come from each header's getStoreData. It returns null if anything throws.
        /// </summary>
        public DataObject GetSetting()
        {
            try
            {
                DataObject objSetting = new DataObject();
                List<string> arrData = new List<string>();
                List<string> arrShowMonth = new List<string>();
                objSetting.SetData("SelectMonth", "");
                // Records follow m_mapGroup's enumeration order. If more than one header were
                // selected, each one overwrites SelectMonth, so the last one wins.
                foreach (KeyValuePair<string, ProductHeaderViewModel> objHeader in m_mapGroup)
                {
                    ProductHeader objData = objHeader.Value.getStoreData();
                    if (objHeader.Value.IsSelected)
                    {
                        objSetting.SetData("SelectMonth", objHeader.Key);
                    }
                    if (objHeader.Value.IsShowMonth)
                    {
                        arrShowMonth.Add(objHeader.Key);
                    }
                    arrData.Add("Expiry=" + objHeader.Key
                        + ",Price=" + objData.Price
                        + ",IV=" + objData.IV
                        + ",PSkw=" + objData.PSkw
                        + ",PSkwChanged=" + objData.PSkwChanged
                        + ",PSkwPercentageChanged=" + objData.PSkwPercentageChanged
                        + ",CSkw=" + objData.CSkw
                        + ",CSkwChanged=" + objData.CSkwChanged
                        + ",CSkwPercentageChanged=" + objData.CSkwPercentageChanged
                        + ",Spd=" + objData.Spd
                        + ",SpdPercent=" + objData.SpdPercent
                        + ",Days=" + objData.Days
                        + ",ATV=" + objData.ATV
                        + ",CIV10=" + objData.CIV10
                        + ",PIV10=" + objData.PIV10
                        + ",CIV25=" + objData.CIV25
                        + ",PIV25=" + objData.PIV25
                        + ",FIV=" + objData.FIV
                        + ",FIVChanged=" + objData.FIVChanged
                        + ",FIVPercentageChanged=" + objData.FIVPercentageChanged
                        + ",FCIV25=" + objData.FCIV25
                        + ",FPIV25=" + objData.FPIV25
                        + ",CTail=" + objData.CTail
                        + ",PTail=" + objData.PTail
                        + ",Straddle=" + objData.Straddle
                        + ",HV5=" + objData.HV5
                        + ",HV10=" + objData.HV10
                        + ",HV20=" + objData.HV20
                        + ",HV30=" + objData.HV30
                        + ",HV40=" + objData.HV40
                        + ",HV60=" + objData.HV60
                        + ",HV80=" + objData.HV80
                        + ",HV90=" + objData.HV90
                        + ",HV120=" + objData.HV120
                        + ",HV180=" + objData.HV180
                        + ",HV245=" + objData.HV245
                        + ",HV5_EWMA=" + objData.HV5_EWMA
                        + ",HV10_EWMA=" + objData.HV10_EWMA
                        + ",HV20_EWMA=" + objData.HV20_EWMA
                        + ",HV30_EWMA=" + objData.HV30_EWMA
                        + ",HV40_EWMA=" + objData.HV40_EWMA
                        + ",HV60_EWMA=" + objData.HV60_EWMA
                        + ",HV80_EWMA=" + objData.HV80_EWMA
                        + ",HV90_EWMA=" + objData.HV90_EWMA
                        + ",HV120_EWMA=" + objData.HV120_EWMA
                        + ",HV180_EWMA=" + objData.HV180_EWMA
                        + ",HV245_EWMA=" + objData.HV245_EWMA
                        + ",HV5_YZ=" + objData.HV5_YZ
                        + ",HV10_YZ=" + objData.HV10_YZ
                        + ",HV20_YZ=" + objData.HV20_YZ
                        + ",HV30_YZ=" + objData.HV30_YZ
                        + ",HV40_YZ=" + objData.HV40_YZ
                        + ",HV60_YZ=" + objData.HV60_YZ
                        + ",HV80_YZ=" + objData.HV80_YZ
                        + ",HV90_YZ=" + objData.HV90_YZ
                        + ",HV120_YZ=" + objData.HV120_YZ
                        + ",HV180_YZ=" + objData.HV180_YZ
                        + ",HV245_YZ=" + objData.HV245_YZ
                        + ",TDate=" + objData.TDate
                        + ",TDTime=" + objData.TDTime
                        + ",DTime=" + objData.DTime);
                }
                objSetting.SetData("Data", string.Join(";", arrData));
                objSetting.SetData("ShowMonth", string.Join(";", arrShowMonth));
                return objSetting;
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "GetSetting");
            }
            return null;
        }

        /// <summary>
        /// Only stores the object; it is parsed and applied by RestoreSetting during the next
        /// toolbar month update, once the rows exist.
        /// </summary>
        public void SetSetting(DataObject objSetting)
        {
            try
            {
                m_objRestoreSetting = objSetting;
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "SetSetting");
            }
        }

        /// <summary>
        /// ResetData comes first, so feeds are released and rows cleared while the quote handlers
        /// are still attached; then every subscribed channel and quote event is detached, so no
        /// callback reaches this instance afterwards.
        /// </summary>
        public void Dispose(bool bIsWidgetClose)
        {
            try
            {
                ResetData();

                m_objToolbarMonthChangedEventPlatform?.Unsubscribe(OnMonthUpdated);
                m_objToolbarCollapseListEventPlatform?.Unsubscribe(OnCollapseList);
                m_objToolbarExpandListEventPlatform?.Unsubscribe(OnExpandList);
                m_objATMLineStyleChangedEventPlatform?.Unsubscribe(OnLineStyleChanged);
                m_objVolatilityCurveGraphLineStyleChangedEventPlatform?.Unsubscribe(OnLineStyleChanged);
                m_objATMVolatilityGraphChartClickEventPlatform?.Unsubscribe(OnSpecifiedTime);

                m_objQuoteService.OnGreeksData -= OnGreeksData;
                m_objQuoteService.OnQuoteData -= OnQuoteData;
                m_objQuoteService.OnUserDefineData -= OnUserDefineData;
                m_objQuoteService.OnHistoryTickData -= OnHistoryTickData;
                m_objQuoteService.OnMatchListData -= OnMatchListData;
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "Dispose");
            }
        }

        /// <summary>
        /// Shared by OnMonthUpdated and Dispose. It releases feeds, empties m_mapGroup and removes
        /// all rows; m_mapStoreData, m_mapSymbolToMonth and the last-value maps survive.
        /// </summary>
        private void ResetData()
        {
            UnsubAllQuote();
            m_arrSubGreeks.Clear();
            m_mapGroup.Clear(); //要放在Items.Clear()的前面，不然UI會先把資料更新到別的歸零的TimeCode，會有閃一下的情況
            // Invoke is synchronous, so the caller goes on only after the collection is empty;
            // OnMonthUpdated relies on this before adding the new rows.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Handlers are removed before the rows are discarded, so a header that is still
                // referenced elsewhere no longer calls back into this instance.
                for(int i = 0; i < ItemsSource.Count; i++)
                {
                    ProductHeaderViewModel objHeader = ItemsSource[i] as ProductHeaderViewModel;
                    if(objHeader != null)
                    {
                        objHeader.OnMonthClick -= ObjHeader_OnMonthClick;
                        objHeader.OnShowMonthClick -= ObjHeader_OnShowMonthClick;
                        objHeader.OnSnappedAutofit -= ObjHeader_OnSnappedAutofit;
                        objHeader.OnSnappedSettle -= ObjHeader_OnSnappedSettle;
                        objHeader.OnDeleted -= ObjHeader_OnDeleted;
                        objHeader.OnSaved -= ObjHeader_OnSaved;
                        objHeader.OnRequestHistorical -= ObjHeader_OnRequestHistorical;
                    }
                }
                ItemsSource.Clear();
            });
        }

        /// <summary>
        /// Reads the three entries written by GetSetting. It sets objArg.SelectedMonth and rebuilds
        /// objArg.DisplayMonth, which the caller has created empty, and loads saved values into the
        /// matching months' user rows and store data.
        /// </summary>
        private void RestoreSetting(ref ChartHistoryUpdateArgs objArg)
        {
            try
            {
                if (m_objRestoreSetting != null)
                {
                    string strData = m_objRestoreSetting.GetData("Data").ToString();
                    string strSelMonth = m_objRestoreSetting.GetData("SelectMonth").ToString();
                    string strShowMonth = m_objRestoreSetting.GetData("ShowMonth").ToString();
                    WriteLog("SelectMonth:" + strSelMonth + ", ShowMonth:" + strShowMonth, false, "RestoreSetting");
                    objArg.SelectedMonth = strSelMonth;
                    objArg.DisplayMonth.Clear();
                    // Each record is split on ',' into fields and each field on '=' into key and
                    // value. A field without '=' throws at the [1] index; the catch below then
                    // logs it, skips the rest of the restore and leaves m_objRestoreSetting set.
                    if (strData != "")
                    {
                        string[] arrData = strData.Split(';');
                        // One ProductHeader is reused for all records. The key "Month" sets
                        // Expiry; every other key, including "Expiry", goes through
                        // GlobalFunction.SetProductData.
                        ProductHeader objData = new ProductHeader();
                        for (int i = 0; i < arrData.Length; i++)
                        {
                            string[] arrField = arrData[i].Split(',');
                            for (int j = 0; j < arrField.Length; j++)
                            {
                                string strKey = arrField[j].Split('=')[0];
                                string strValue = arrField[j].Split('=')[1];
                                if (strKey == "Month")
                                {
                                    objData.Expiry = strValue;
                                }
                                else
                                {
                                    GlobalFunction.SetProductData(objData, strKey, strValue);
                                }
                            }
                            // Records for months not in the current toolbar list are ignored.
                            if (m_mapGroup.ContainsKey(objData.Expiry))
                            {
                                ProductHeaderViewModel objHeader = m_mapGroup[objData.Expiry];
                                ProductDataViewModel objUser = objHeader.GetChild(FitType.User);
                                if (objUser != null)
                                {
                                    ProductHeader objTempData = new ProductHeader();
                                    GlobalFunction.CopyProductData(objTempData, objData); //保留獨有的ExpiryColor
                                    GlobalFunction.CopyProductData(objUser, objData);
                                    // The stored copy and the user row both get the saved values,
                                    // so later month updates can reapply the copy through
                                    // m_mapStoreData.
                                    m_mapStoreData[objData.Expiry] = objTempData;
                                    objHeader.SetStoreData(objTempData);
                                }
                            }
                        }
                    }
                    // With a ShowMonth entry, only the saved selected month stays selected and
                    // shown. Every other month is cleared and then re-shown only if it is in the
                    // saved list. With an empty ShowMonth the flags set by OnMonthUpdated stay as
                    // they were.
                    if (strShowMonth != "")
                    {
                        string[] arrShowMonth = strShowMonth.Split(';');
                        bool bIsFindSelMonth = false;
                        foreach(KeyValuePair<string, ProductHeaderViewModel> objGroup in m_mapGroup)
                        {
                            if(objGroup.Key == strSelMonth)
                            {
                                objGroup.Value.IsSelected = true;
                                objGroup.Value.IsShowMonth = true;
                                bIsFindSelMonth = true;
                            }
                            else
                            {
                                objGroup.Value.IsSelected = false;
                                objGroup.Value.IsShowMonth = false;
                            }
                        }
                        for (int i = 0; i < arrShowMonth.Length; i++)
                        {
                            if (m_mapGroup.ContainsKey(arrShowMonth[i]))
                            {
                                ProductHeaderViewModel objHeader = m_mapGroup[arrShowMonth[i]];
                                objHeader.IsShowMonth = true;
                                // Only months in the saved show list are added to DisplayMonth;
                                // the selected month is flagged as shown but is added here only if
                                // the list contains it.
                                objArg.DisplayMonth.Add(objHeader.Expiry);
                            }
                        }
                        // A saved selection that is no longer offered is blanked, so
                        // OnMonthUpdated falls back to the first toolbar month.
                        if(bIsFindSelMonth == false)
                        {
                            objArg.SelectedMonth = "";
                        }
                    }
                    // Clearing it makes the restore happen once; later month updates keep whatever
                    // the user chooses.
                    m_objRestoreSetting = null;
                }
                else
                {
                    WriteLog("RestoreSetting is null", false, "RestoreSetting");
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "RestoreSetting");
            }
        }

        /// <summary>
        /// Sequence: back up the list, clear the chosen time, reset, build and subscribe rows for
        /// each month, apply any pending restore, make sure a month is selected, then publish the
        /// selection. Arguments that are not List&lt;string&gt; are ignored.
        /// </summary>
        private void OnMonthUpdated(object obj)
        {
            try
            {
                List<string> arrValue = obj as List<string>;
                if (arrValue != null)
                {
                    ChartHistoryUpdateArgs objArg = new ChartHistoryUpdateArgs();
                    m_arrMonthBak = arrValue.ToList();
                    WriteLog("Month:" + string.Join(",", arrValue), false, "OnMonthUpdated");
                    // A time chosen for the previous set of months is dropped, so historical
                    // requests are refused until the chart is clicked again.
                    m_dtSpecifiedTime = null;
                    ResetData();
                    objArg.Mode = SelectionMode.None;
                    objArg.DisplayMonth = new List<string>();
                    for (int i = 0; i < arrValue.Count; i++)
                    {
                        // Each month gets a header plus settlement and user children. Only the
                        // user row receives the unique key, and the header starts in Autofit mode.
                        ProductHeaderViewModel objHeader = new ProductHeaderViewModel();
                        ProductDataViewModel objUser = new ProductDataViewModel(m_iUniKey);
                        ProductDataViewModel objSettlement = new ProductDataViewModel();
                        string strMonth = arrValue[i];
                        objHeader.Expiry = strMonth;
                        objHeader.FitType = FitType.Autofit;
                        objHeader.AddChild(FitType.Settlement, objSettlement);
                        objHeader.AddChild(FitType.User, objUser);
                        objHeader.OnMonthClick += ObjHeader_OnMonthClick;
                        objHeader.OnShowMonthClick += ObjHeader_OnShowMonthClick;
                        objHeader.OnSnappedAutofit += ObjHeader_OnSnappedAutofit;
                        objHeader.OnSnappedSettle += ObjHeader_OnSnappedSettle;
                        objHeader.OnDeleted += ObjHeader_OnDeleted;
                        objHeader.OnSaved += ObjHeader_OnSaved;
                        objHeader.OnSetting += ObjHeader_OnSetting;
                        objHeader.OnRequestHistorical += ObjHeader_OnRequestHistorical;
                        // Example: if the hot month is among the months, it starts selected,
                        // marked hot and on the display list; RestoreSetting may later replace
                        // this selection.
                        if(m_strHotMonth == strMonth)
                        {
                            objHeader.IsSelected = true;
                            objHeader.IsHot = true;
                            objArg.SelectedMonth = strMonth;
                            objArg.DisplayMonth.Add(strMonth);
                        }
                        objUser.FitType = FitType.User;
                        objSettlement.FitType = FitType.Settlement;
                        // Values saved or restored before survive the reset through m_mapStoreData
                        // and are pushed back onto the new header here.
                        if (m_mapStoreData.ContainsKey(strMonth))
                        {
                            objHeader.SetStoreData(m_mapStoreData[strMonth]);
                        }
                        // The three rows are added in header, settlement, user order, which keeps
                        // each month's children right after its header in the flat list.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ItemsSource.Add(objHeader);
                            ItemsSource.Add(objSettlement);
                            ItemsSource.Add(objUser);
                        });
                        // The header is registered before subscribing. The feeds may call back at
                        // once, and every callback finds its row through m_mapGroup.
                        m_mapGroup[strMonth] = objHeader;
                        // SubGreeks and SubQuote fill m_mapSymbolToMonth for the F underlying, and
                        // OnUserDefineData needs that mapping to place the HV values requested by
                        // SubUserDefine.
                        SubGreeks(strMonth);
                        SubQuote(strMonth);
                        SubCustomQuote(strMonth);
                        SubUserDefine(strMonth);
                    }
                    RestoreSetting(ref objArg);
                    // Without a hot month or a valid restored selection, the first toolbar month
                    // is selected and displayed; it is sure to be in m_mapGroup because the loop
                    // added it.
                    if (string.IsNullOrEmpty(objArg.SelectedMonth))
                    {
                        if (arrValue.Count != 0)
                        {
                            m_mapGroup[arrValue[0]].IsSelected = true;
                            objArg.SelectedMonth = arrValue[0];
                            if (!objArg.DisplayMonth.Contains(arrValue[0]))
                            {
                                objArg.DisplayMonth.Add(arrValue[0]);
                            }
                        }
                    }
                    m_strCurSelectedMonth = objArg.SelectedMonth;
                    // The first selection of a rebuild is published at once, without the
                    // one-second timer delay that month clicks get.
                    m_objSelectionChangedEventPlatform.Publish(objArg);
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "OnMonthUpdated");
            }
        }

        /// <summary>
        /// Opens a modal window with the current month list, greek subscriptions and F-underlying
        /// map (the same list and dictionary instances, not copies).
        /// </summary>
        private void ObjHeader_OnSetting(string strExpire)
        {
            SettingWindow objWin = new SettingWindow(m_strVarietyNameCode, m_iUniKey, m_arrMonthBak, 
                                                    m_arrSubGreeks, m_mapUnderlyingF);
            objWin.ShowDialog();
        }

        /// <summary>
        /// The header's current values are kept as the month's snapshot, so a later month update
        /// restores them, and then the save event is published with the month. An unknown month
        /// throws in the lookup and is only logged.
        /// </summary>
        private void ObjHeader_OnSaved(string strExpire)
        {
            try
            {
                WriteLog("", false, "ObjHeader_OnSaved");
                m_mapStoreData[strExpire] = m_mapGroup[strExpire].getStoreData();
                m_objSaveIVEventPlatform.Publish(strExpire);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "ObjHeader_OnSaved");
            }
        }

        /// <summary>
        /// Removing the snapshot stops later month updates from reapplying it.
        /// </summary>
        private void ObjHeader_OnDeleted(string strExpire)
        {
            WriteLog("", false, "ObjHeader_OnDeleted");
            m_mapStoreData.Remove(strExpire);
            m_objDeleteIVEventPlatform.Publish(strExpire);
        }

        /// <summary>
        /// The snap handlers only publish the month on their instance's channels; the listeners do
        /// the work.
        /// </summary>
        private void ObjHeader_OnSnappedSettle(string strExpire)
        {
            WriteLog("", false, "ObjHeader_OnSnappedSettle");
            m_objSnapSettleIVEventPlatform.Publish(strExpire);
        }

        private void ObjHeader_OnSnappedAutofit(string strExpire)
        {
            WriteLog("", false, "ObjHeader_OnSnappedAutofit");
            m_objSnapIVEventPlatform.Publish(strExpire);
        }

        /// <summary>
        /// Only works after a time has been chosen on the chart. It defines the spreads again, asks
        /// once for the F underlying's history ticks and for match lists of the F underlying and
        /// both custom spread symbols, then publishes the month. The data handlers fill the user
        /// row from the first item at or after m_dtSpecifiedTime and then unsubscribe.
        /// </summary>
        private void ObjHeader_OnRequestHistorical(string strMonth)
        {
            WriteLog("", false, "ObjHeader_OnRequestHistorical");
            if(m_dtSpecifiedTime != null)
            {
                // The spread symbols are defined before their match lists are requested, using the
                // same A and B as SubCustomQuote, so the names agree.
                EditSpread(GlobalFunction.GetUSymbol(m_mapUnderlyingF[strMonth], m_mapUnderlying[strMonth]), m_mapUnderlying[strMonth]);
                SubHistoryTick(m_mapUnderlyingF[strMonth]);
                SubMatchList(m_mapUnderlyingF[strMonth]);
                SubMatchList(m_strCustomSymbolTitle + GlobalFunction.GetUSymbol(m_mapUnderlyingF[strMonth], m_mapUnderlying[strMonth]) + m_mapUnderlying[strMonth]);
                SubMatchList(m_strCustomSymbolPercentTitle + GlobalFunction.GetUSymbol(m_mapUnderlyingF[strMonth], m_mapUnderlying[strMonth]) + m_mapUnderlying[strMonth]);
                m_objSnapHistoryIVEventPlatform.Publish(strMonth);
            }
            else
            {
                WriteLog("doesn't have specified time", false, "ObjHeader_OnRequestHistorical");
            }
        }

        /// <summary>
        /// Only sets IsExpand on every header; the view decides what collapsing does.
        /// </summary>
        private void OnCollapseList(object obj)
        {
            try
            {
                WriteLog("", false, "OnCollapseList");
                foreach (KeyValuePair<string, ProductHeaderViewModel> objHeader in m_mapGroup)
                {
                    objHeader.Value.IsExpand = false;
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "OnCollapseList");
            }
        }

        private void OnExpandList(object obj)
        {
            try
            {
                WriteLog("", false, "OnExpandList");
                foreach (KeyValuePair<string, ProductHeaderViewModel> objHeader in m_mapGroup)
                {
                    objHeader.Value.IsExpand = true;
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "OnExpandList");
            }
        }

        /// <summary>
        /// Clicking a different month first hides the previously selected month's line, so a click
        /// switches the display instead of adding to it; clicking the selected month again leaves
        /// the show flags alone.
        /// </summary>
        private void ObjHeader_OnMonthClick(string strMonth)
        {
            WriteLog("PreSelMonth:" + m_strCurSelectedMonth + ", SelMonth:" + strMonth, false, "ObjHeader_OnMonthClick");
            if (m_strCurSelectedMonth != strMonth)
            {
                if (m_mapGroup.ContainsKey(m_strCurSelectedMonth))
                {
                    m_mapGroup[m_strCurSelectedMonth].IsShowMonth = false;
                }
                else
                {
                    WriteLog("cannot find the key in Group", false, "ObjHeader_OnMonthClick");
                }
            }
            ProcessMonthClick(strMonth);
        }

        /// <summary>
        /// Runs the selection again with the currently selected month so a changed show flag goes
        /// out in a new DisplayMonth list. With no selected header the month stays "" and
        /// ProcessMonthClick returns at once.
        /// </summary>
        private void ObjHeader_OnShowMonthClick()
        {
            try
            {
                string strMonth = "";
                WriteLog("", false, "ObjHeader_OnShowMonthClick");
                foreach (KeyValuePair<string, ProductHeaderViewModel> objHeader in m_mapGroup)
                {
                    if (objHeader.Value.IsSelected)
                    {
                        strMonth = objHeader.Value.Expiry;
                        break;
                    }
                }
                ProcessMonthClick(strMonth);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "ObjHeader_OnShowMonthClick");
            }
        }

        /// <summary>
        /// Stopping first makes the timer fire only once per burst of clicks; it publishes the last
        /// ChartHistoryUpdateArgs that ProcessMonthClick put in Tag.
        /// </summary>
        private void MonthClickDelaySendTimer(object sender, EventArgs e)
        {
            m_objMonthClickDelaySendTimer.Stop();
            m_objSelectionChangedEventPlatform.Publish(m_objMonthClickDelaySendTimer.Tag);
        }

        /// <summary>
        /// Marks only strMonth as selected and collects every shown month into DisplayMonth, then
        /// arms the one-second timer instead of publishing at once.
        /// </summary>
        private void ProcessMonthClick(string strMonth)
        {
            try
            {
                ChartHistoryUpdateArgs objArg = new ChartHistoryUpdateArgs();
                List<string> arrMonth = new List<string>();
                bool bIsCanFind = false;
                WriteLog("Month:" + strMonth, false, "ProcessMonthClick");
                // An empty month returns before any selection changes.
                if (string.IsNullOrEmpty(strMonth))
                {
                    return;
                }
                foreach (KeyValuePair<string, ProductHeaderViewModel> objGroup in m_mapGroup)
                {
                    if (objGroup.Key == strMonth)
                    {
                        objGroup.Value.IsSelected = true;
                        bIsCanFind = true;
                    }
                    else
                    {
                        objGroup.Value.IsSelected = false;
                    }
                    if (objGroup.Value.IsShowMonth)
                    {
                        arrMonth.Add(objGroup.Value.Expiry);
                    }
                }
                // An unknown month falls back to the first entry of m_mapGroup, which is selected
                // and added to DisplayMonth. An empty m_mapGroup throws at [0] and the catch logs
                // it.
                if (!bIsCanFind)
                {
                    WriteLog("cannot find expired month. month:" + strMonth, false, "ProcessMonthClick");
                    strMonth = m_mapGroup.ToList()[0].Key;
                    WriteLog("Select new month:" + strMonth, false, "ProcessMonthClick");
                    m_mapGroup[strMonth].IsSelected = true;
                    if (!arrMonth.Contains(strMonth))
                    {
                        arrMonth.Add(strMonth);
                    }
                }
                objArg.SelectedMonth = strMonth;
                objArg.DisplayMonth = arrMonth;
                // m_strCurSelectedMonth changes at once even though the event goes out after the
                // delay, so a quick second click compares against the newest choice.
                m_strCurSelectedMonth = strMonth;
                m_objMonthClickDelaySendTimer.Tag = objArg;
                // Stopping a running timer before Start makes the one-second wait begin again from
                // this click.
                if (m_objMonthClickDelaySendTimer.IsEnabled)
                {
                    m_objMonthClickDelaySendTimer.Stop();
                }
                m_objMonthClickDelaySendTimer.Start();
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "ProcessMonthClick");
            }
        }

        /// <summary>
        /// Builds the names of the two spread symbols for the month as prefix +
        /// GlobalFunction.GetUSymbol(F, underlying) + underlying, which matches the name EditSpread
        /// gives them, records them for filtering and routing, defines the spreads and then
        /// subscribes both.
        /// </summary>
        private void SubCustomQuote(string strMonth)
        {
            try
            {
                if (string.IsNullOrEmpty(strMonth))
                {
                    WriteLog("Month is empty", false, "SubCustomQuote");
                    return;
                }
                if (m_mapUnderlyingF.ContainsKey(strMonth) && m_mapUnderlying.ContainsKey(strMonth))
                {
                    string strCustomSymbol = m_strCustomSymbolTitle + GlobalFunction.GetUSymbol(m_mapUnderlyingF[strMonth], m_mapUnderlying[strMonth]) + m_mapUnderlying[strMonth];
                    string strCustomSymbolPercent = m_strCustomSymbolPercentTitle + GlobalFunction.GetUSymbol(m_mapUnderlyingF[strMonth], m_mapUnderlying[strMonth]) + m_mapUnderlying[strMonth];
                    m_arrSubCustomQuote.Add(strCustomSymbol);
                    m_arrSubCustomQuote.Add(strCustomSymbolPercent);
                    m_mapSymbolToMonth[strCustomSymbol] = strMonth;
                    m_mapSymbolToMonth[strCustomSymbolPercent] = strMonth;
                    // The spreads are defined before subscribing, so the symbols exist when the
                    // quote service is asked for them.
                    EditSpread(GlobalFunction.GetUSymbol(m_mapUnderlyingF[strMonth], m_mapUnderlying[strMonth]), m_mapUnderlying[strMonth]);
                    m_objQuoteService.SubSymbol(strCustomSymbol);
                    m_objQuoteService.SubSymbol(strCustomSymbolPercent);
                    WriteLog("CustomSymbol:" + strCustomSymbol + ", CustomSymbolPercent:" + strCustomSymbolPercent, false, "SubCustomQuote");
                }
                else
                {
                    WriteLog("cannot find the " + strMonth + " in m_mapUnderlyingF or m_mapUnderlying", false, "SubCustomQuote");
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "SubCustomQuote");
            }
        }

        /// <summary>
        /// Subscribes the month's F underlying. ProcessQuoteData fills the header price and the
        /// settlement reference price from its quotes.
        /// </summary>
        private void SubQuote(string strMonth)
        {
            try
            {
                if (string.IsNullOrEmpty(strMonth))
                {
                    WriteLog("Month is empty", false, "SubQuote");
                    return;
                }
                if (m_mapUnderlyingF.ContainsKey(strMonth))
                {
                    m_arrSubQuote.Add(m_mapUnderlyingF[strMonth]);
                    m_mapSymbolToMonth[m_mapUnderlyingF[strMonth]] = strMonth;
                    m_objQuoteService.SubSymbol(m_mapUnderlyingF[strMonth]);
                    WriteLog($"{m_mapUnderlyingF[strMonth]}", false, "SubQuote");
                }
                else
                {
                    WriteLog("cannot find the " + strMonth + " in m_mapUnderlyingF", false, "SubQuote");
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "SubQuote");
            }
        }

        /// <summary>
        /// Sends two user-define requests on the F underlying, each with its own RTHV list. The
        /// ".1"/".2" symbol suffix is what OnUserDefineData reads to map the returned values to
        /// HV5–HV80 or HV90–HV245. This method adds nothing to m_mapSymbolToMonth, so it depends on
        /// SubGreeks or SubQuote having mapped the F underlying first.
        /// </summary>
        private void SubUserDefine(string strMonth)
        {
            try
            {
                if (string.IsNullOrEmpty(strMonth))
                {
                    WriteLog("Month is empty", false, "SubUserDefine");
                    return;
                }
                if (m_mapUnderlyingF.ContainsKey(strMonth))
                {
                    UserDefineInfo objData1 = new UserDefineInfo();
                    UserDefineInfo objData2 = new UserDefineInfo();
                    objData1.Symbol = m_strUserDefineTitle + m_mapUnderlyingF[strMonth] + ".1";
                    objData2.Symbol = m_strUserDefineTitle + m_mapUnderlyingF[strMonth] + ".2";
                    objData1.Param = "TargetSymbol=" + m_mapUnderlyingF[strMonth] + ";RTHV=1,5,10,20,30,40,60,80";
                    objData2.Param = "TargetSymbol=" + m_mapUnderlyingF[strMonth] + ";RTHV=1,90,120,180,245";
                    m_arrSubUserDefine.Add(objData1);
                    m_arrSubUserDefine.Add(objData2);
                    m_objQuoteService.SubUserDefine(objData1.Symbol, objData1.Param);
                    m_objQuoteService.SubUserDefine(objData2.Symbol, objData2.Param);
                    WriteLog("Symbol:" + objData1.Symbol + ", ExtParam:" + objData1.Param, false, "SubUserDefine");
                    WriteLog("Symbol:" + objData2.Symbol + ", ExtParam:" + objData2.Param, false, "SubUserDefine");
                }
                else
                {
                    WriteLog("cannot find the " + strMonth + " in m_mapUnderlyingF", false, "SubUserDefine");
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "SubUserDefine");
            }
        }

        /// <summary>
        /// Sends the month's pricing-model setting to the greeks service before subscribing
        /// Volatility greeks for the F underlying, so the extended fields in OnGreeksData follow
        /// that setting.
        /// </summary>
        private void SubGreeks(string strMonth)
        {
            try
            {
                if (string.IsNullOrEmpty(strMonth))
                {
                    WriteLog("Month is empty", false, "SubGreeks");
                    return;
                }
                if (m_mapUnderlyingF.ContainsKey(strMonth))
                {
                    SetCustomGreekSetting(strMonth);
                    m_arrSubGreeks.Add(m_mapUnderlyingF[strMonth]);
                    m_mapSymbolToMonth[m_mapUnderlyingF[strMonth]] = strMonth;
                    m_objQuoteService.SubGreeks(m_mapUnderlyingF[strMonth], "Volatility");
                    WriteLog($"{m_mapUnderlyingF[strMonth]}", false, "SubGreeks");
                }
                else
                {
                    WriteLog("cannot find the " + strMonth + " in m_mapUnderlyingF", false, "SubGreeks");
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "SubGreeks");
            }
        }

        /// <summary>
        /// Reads the stored setting PricingModel_&lt;variety&gt;_&lt;month&gt;, which is "0" when
        /// absent. "0" sends {"RequestFunc":"Extend","Unsub":&lt;F symbol&gt;} and anything else
        /// sends the same object with "Sub". OnGreeksData reads the same key to decide whether the
        /// E0 values replace the autofit values.
        /// </summary>
        private void SetCustomGreekSetting(string strMonth)
        {
            if (m_mapUnderlyingF.ContainsKey(strMonth))
            {
                string strValue = TCoreAPI.Util.ReadString("VolCurveManager", "PricingModel_" + m_strVarietyNameCode + "_" + strMonth, "0", GlobalDefine.USER_SETTING_PATH, "utf-8", 1024);
                string strData;
                JObject result = new JObject();
                result["RequestFunc"] = "Extend";
                if (strValue == "0")
                {
                    result["Unsub"] = m_mapUnderlyingF[strMonth];
                }
                else
                {
                    result["Sub"] = m_mapUnderlyingF[strMonth];
                }
                strData = result.ToString(Formatting.None);
                m_objGreekServices.SetCustomGreekSetting(strData);
                WriteLog($"{strData}", false, "SetCustomGreekSetting");
            }
        }

        /// <summary>
        /// Each loop removes index i and steps i back, so the list is emptied from the front and
        /// every entry is unsubscribed exactly once. History-tick and match-list subscriptions are
        /// not touched here.
        /// </summary>
        private void UnsubAllQuote()
        {
            try
            {
                for(int i = 0; i < m_arrSubGreeks.Count; i++)
                {
                    m_objQuoteService.UnSubGreeks(m_arrSubGreeks[i], "Volatility");
                    WriteLog("greeks:" + m_arrSubGreeks[i], false, "UnsubAllQuote");
                    m_arrSubGreeks.RemoveAt(i);
                    i--;
                }
                for (int i = 0; i < m_arrSubQuote.Count; i++)
                {
                    m_objQuoteService.UnSubSymbol(m_arrSubQuote[i]);
                    WriteLog("quote:" + m_arrSubQuote[i], false, "UnsubAllQuote");
                    m_arrSubQuote.RemoveAt(i);
                    i--;
                }
                for (int i = 0; i < m_arrSubCustomQuote.Count; i++)
                {
                    m_objQuoteService.UnSubSymbol(m_arrSubCustomQuote[i]);
                    WriteLog("custom quote:" + m_arrSubCustomQuote[i], false, "UnsubAllQuote");
                    m_arrSubCustomQuote.RemoveAt(i);
                    i--;
                }
                for(int i = 0; i < m_arrSubUserDefine.Count; i++)
                {
                    m_objQuoteService.UnSubUserDefine(m_arrSubUserDefine[i].Symbol, m_arrSubUserDefine[i].Param);
                    WriteLog("user define:" + m_arrSubUserDefine[i].Symbol + ", " + m_arrSubUserDefine[i].Param, false, "UnsubAllQuote");
                    m_arrSubUserDefine.RemoveAt(i);
                    i--;
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "UnsubAllQuote");
            }
        }

        /// <summary>
        /// Asks once for the symbol's match list over the 0,0 range; OnMatchListData handles only
        /// symbols listed here and removes them after processing.
        /// </summary>
        private void SubMatchList(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog("Symbol is empty", false, "SubMatchList");
                    return;
                }
                m_arrSubMatchListQuote.Add(strSymbol);
                m_objQuoteService.SubMatchList(strSymbol, 0, 0);
                WriteLog($"{strSymbol}", false, "SubMatchList");
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "SubMatchList");
            }
        }

        /// <summary>
        /// Unsubscribes only a symbol this instance recorded, removing one list entry per call.
        /// </summary>
        private void UnsubMatchList(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog("Symbol is empty", false, "UnsubMatchList");
                    return;
                }
                if (m_arrSubMatchListQuote.Contains(strSymbol))
                {
                    m_arrSubMatchListQuote.Remove(strSymbol);
                    m_objQuoteService.UnSubMatchList(strSymbol, 0, 0);
                    WriteLog($"{strSymbol}", false, "UnsubMatchList");
                }
                else
                {
                    WriteLog("cannot find the " + strSymbol + " in m_arrSubHistoryQuote", false, "UnsubMatchList");
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "UnsubMatchList");
            }
        }

        /// <summary>
        /// Defines two synthetic symbols from A and B with the greeks service: prefix+A+B priced by
        /// "A.Price-B.Price" and the percent prefix+A+B by "A.Price/B.Price". The quote callbacks
        /// then tell them apart by prefix.
        /// </summary>
        private void EditSpread(string strSymbolA, string strSymbolB)
        {
            try
            {
                SpreadSetting objSetting = new SpreadSetting();
                objSetting.Symbol = m_strCustomSymbolTitle + strSymbolA + strSymbolB;
                objSetting.SymbolName = objSetting.Symbol;
                objSetting.SymbolA = strSymbolA;
                objSetting.SymbolB = strSymbolB;
                objSetting.Formula = "A.Price-B.Price";
                m_objGreekServices.EditSpread(objSetting);

                objSetting = new SpreadSetting();
                objSetting.Symbol = m_strCustomSymbolPercentTitle + strSymbolA + strSymbolB;
                objSetting.SymbolName = objSetting.Symbol;
                objSetting.SymbolA = strSymbolA;
                objSetting.SymbolB = strSymbolB;
                objSetting.Formula = "A.Price/B.Price";
                m_objGreekServices.EditSpread(objSetting);
                WriteLog("SymbolA:" + strSymbolA + ", SymbolB:" + strSymbolB, false, "EditSpread");
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "EditSpread");
            }
        }

        /// <summary>
        /// Records the symbol so OnHistoryTickData will accept its reply and then ask once for its
        /// Volatility history ticks over the 0,0 range.
        /// </summary>
        private void SubHistoryTick(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog("Symbol is empty", false, "SubHistoryTick");
                    return;
                }
                m_arrSubHistoryQuote.Add(strSymbol);
                m_objQuoteService.SubHistoryTick(strSymbol, 0, 0, "Volatility");
                WriteLog($"{strSymbol}", false, "SubHistoryTick");
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "SubHistoryTick");
            }
        }

        /// <summary>
        /// Removes every matching entry and unsubscribes once per entry removed, so a symbol
        /// requested twice is released twice.
        /// </summary>
        private void UnsubHistoryTick(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog("Symbol is empty", false, "UnsubHistoryTick");
                    return;
                }
                for (int i = 0; i < m_arrSubHistoryQuote.Count; i++)
                {
                    if (m_arrSubHistoryQuote[i] == strSymbol)
                    {
                        m_arrSubHistoryQuote.RemoveAt(i);
                        m_objQuoteService.UnSubHistoryTick(strSymbol, 0, 0, "Volatility");
                        WriteLog($"{strSymbol}", false, "UnsubHistoryTick");
                        i--;
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "UnsubHistoryTick");
            }
        }

        /// <summary>
        /// Handles replies only for symbols in m_arrSubMatchListQuote. A count of -1 returns
        /// without unsubscribing. Otherwise items are checked from index 0; the first non-null item
        /// whose time converts and is not before m_dtSpecifiedTime fills the user row, the loop
        /// stops, and the symbol is unsubscribed.
        /// </summary>
        private void OnMatchListData(string strSymbol, int iStartTime, int iEndTime, int iItemCount)
        {
            if (m_arrSubMatchListQuote.Contains(strSymbol))
            {
                WriteLog($"Symbol:{strSymbol}, StartTime:{iStartTime}, EndTime:{iEndTime}, ItemCount:{iItemCount}", false, "OnMatchListData");

                if (iItemCount == -1)
                {
                    return;
                }
                lock (m_arrSubMatchListQuote)
                {
                    for (int i = 0; i < iItemCount; i++)
                    {
                        string strMonth = m_mapSymbolToMonth[strSymbol];
                        MatchListData data = m_objQuoteService.GetMatchListData(strSymbol, 0, 0, i);
                        if (data != null)
                        {
                            if (!GlobalFunction.GetLocalTime(data.Date, data.FilledTime, out DateTime dtTime))
                            {
                                WriteLog($"time error!! TradingDay:{data.Date}, TradingHours:{data.FilledTime}", false, "OnMatchListData");
                                continue;
                            }
                            // With m_dtSpecifiedTime null the lifted comparison is false, so no
                            // item is skipped for its time.
                            if(m_dtSpecifiedTime > dtTime)
                            {
                                continue;
                            }
                            // A month no longer shown ends the handler at once, so the symbol
                            // stays subscribed and listed.
                            if (!m_mapGroup.ContainsKey(strMonth))
                            {
                                WriteLog("cannot find " + strMonth + " in m_mapGroup", false, "OnMatchListData");
                                return;
                            }
                            ProductDataViewModel objUser = m_mapGroup[strMonth].GetChild(FitType.User);
                            if (objUser != null)
                            {
                                // The percent prefix must be tested first because it contains the
                                // plain custom prefix. Percent symbols fill SpdPercent, plain
                                // custom symbols fill Spd, and anything else is the F underlying
                                // and fills Price.
                                if (strSymbol.Contains(m_strCustomSymbolPercentTitle))
                                {
                                    objUser.SpdPercent = CalculateSpdPercent(data.TradingPrice);
                                }
                                else if (strSymbol.Contains(m_strCustomSymbolTitle))
                                {
                                    objUser.Spd = data.TradingPriceString;
                                }
                                else
                                {
                                    objUser.Price = data.TradingPriceString;
                                }
                            }
                            else
                            {
                                WriteLog("cannot find User. Month:" + strMonth, false, "OnMatchListData");
                            }
                            WriteLog($"Symbol:{strSymbol}, Time:{dtTime}, Price:{data.TradingPriceString}", false, "OnMatchListData");
                            break;
                        }
                        else
                        {
                            WriteLog($"is null. symbol:{strSymbol}, {i}", false, "OnMatchListData");
                        }
                    }
                }
                UnsubMatchList(strSymbol);
            }
        }

        /// <summary>
        /// Handles only the 0,0 range this instance asked for. It uses the same selection rule as
        /// OnMatchListData (skip -1, first valid item at or after m_dtSpecifiedTime, then
        /// unsubscribe) and copies IV, ATV, the header's Days and the two skew ratios into the user
        /// row.
        /// </summary>
        private void OnHistoryTickData(string strSymbol, int iStartTime, int iEndTime, int iItemCount)
        {
            if (m_arrSubHistoryQuote.Contains(strSymbol) && iStartTime == 0 && iEndTime == 0)
            {
                WriteLog($"Symbol:{strSymbol}, StartTime:{iStartTime}, EndTime:{iEndTime}, ItemCount:{iItemCount}", false, "OnHistoryTickData");

                if (iItemCount == -1)
                {
                    return;
                }
                lock (m_arrSubHistoryQuote)
                {
                    for (int i = 0; i < iItemCount; i++)
                    {
                        string strMonth = m_mapSymbolToMonth[strSymbol];
                        HistoryTickData data = m_objQuoteService.GetHistoryTickData(strSymbol, 0, 0, i);
                        if (data != null)
                        {
                            if (!GlobalFunction.GetLocalTime(data.Date, data.Time, out DateTime dtTime))
                            {
                                WriteLog($"time error!! TradingDay:{data.Date}, TradingHours:{data.Time}", false, "OnHistoryTickData");
                                continue;
                            }
                            if (m_dtSpecifiedTime > dtTime)
                            {
                                continue;
                            }
                            if (!m_mapGroup.ContainsKey(strMonth))
                            {
                                WriteLog("cannot find " + strMonth + " in m_mapGroup", false, "OnHistoryTickData");
                                return;
                            }
                            ProductHeaderViewModel objAutofit = m_mapGroup[strMonth];
                            ProductDataViewModel objUser = objAutofit.GetChild(FitType.User);
                            if (objUser != null)
                            {
                                string strCTR = "-";
                                string strPTR = "-";
                                // Missing values are long.MinValue and leave "-". Otherwise the
                                // skew is the delta value over volatility times 100 with two
                                // decimals. Example: CallD 250 and Volatility 2000 give
                                // 250/2000*100 = "12.50".
                                if (data.CallD != long.MinValue
                                    && data.Volatility != long.MinValue)
                                {
                                    strCTR = ((decimal)(data.CallD) / data.Volatility * 100).ToString("F2");
                                }
                                if (data.PutD != long.MinValue
                                    && data.Volatility != long.MinValue)
                                {
                                    strPTR = ((decimal)(data.PutD) / data.Volatility * 100).ToString("F2");
                                }

                                // Days is taken from the live header rather than from the tick.
                                objUser.Days = objAutofit.Days;
                                objUser.IV = data.VolatilityString;
                                objUser.PSkw = strPTR;
                                objUser.CSkw = strCTR;
                                objUser.ATV = data.ATVString;
                            }
                            else
                            {
                                WriteLog("cannot find User. Month:" + strMonth, false, "OnHistoryTickData");
                            }
                            WriteLog($"Symbol:{strSymbol}, Vol:{objAutofit.IV}, L_Slp:{objAutofit.PSkw}, R_Slp:{objAutofit.CSkw}, Time:{data.Time}", false, "OnHistoryTickData");
                            break;
                        }
                        else
                        {
                            WriteLog($"is null. symbol:{strSymbol}, {i}", false, "OnHistoryTickData");
                        }
                    }
                }
                UnsubHistoryTick(strSymbol);
            }
        }

        private void OnGreeksData(string strSymbol, GreeksData objData)
        {
            try
            {
                // Only Volatility greeks are used, and only for an F underlying this instance
                // subscribed and mapped to a month. A month that is no longer in m_mapGroup throws
                // at the lookup and is logged.
                if (objData.GreeksType == "Volatility") 
                {
                    if (!m_arrSubGreeks.Contains(objData.Symbol) || !m_mapSymbolToMonth.ContainsKey(strSymbol))
                    {
                        return;
                    }
                    ProductHeaderViewModel objAutofit = m_mapGroup[m_mapSymbolToMonth[strSymbol]];
                    ProductDataViewModel node_settlement = objAutofit.GetChild(FitType.Settlement);
                    ProductDataViewModel node_user = objAutofit.GetChild(FitType.User);

                    string strValueChanged;
                    ChangedType enumChangedType;
                    // Sets the header's IV change direction and, when the value moved, its change
                    // text; a "-" volatility gives Par and leaves IVValueChanged unchanged.
                    ProcessChanged(objData.Symbol, objData.VolatilityString, m_mapLastVolatilityValue, m_mapLastVolatilityChangedType,
                                    out strValueChanged, out enumChangedType);

                    //time info
                    if (objData.TDate == long.MinValue)
                    {
                        objAutofit.TDate = "-";
                    }
                    else
                    {
                        objAutofit.TDate = objData.TDate.ToString();
                    }

                    //autofit tab
                    objAutofit.IV = objData.VolatilityString;
                    objAutofit.IVValueChangedType = enumChangedType;
                    objAutofit.PSkw = objData.PSkewString;
                    objAutofit.PSkwChanged = objData.PSkewChangeString;
                    objAutofit.PSkwPercentageChanged = objData.PSkewChangePercentString;
                    objAutofit.CSkw = objData.CSkewString;
                    objAutofit.CSkwChanged = objData.CSkewChangeString;
                    objAutofit.CSkwPercentageChanged = objData.CSkewChangePercentString;
                    objAutofit.ATV = objData.ATVDollarString;
                    objAutofit.ATVChanged = objData.ATVDollarChangedString;
                    objAutofit.ATVPercentageChanged = objData.ATVChangedPercentString;
                    objAutofit.Straddle = objData.StraddleDollarString;
                    objAutofit.CTail = objData.RCTRString;
                    objAutofit.PTail = objData.RPTRString;
                    objAutofit.FIV = objData.FIVString;
                    objAutofit.FIVChanged = objData.FIVChangeString;
                    objAutofit.FIVPercentageChanged = objData.FIVChangePercentString;
                    objAutofit.CIV10 = objData.CIV10DString;
                    objAutofit.CIV25 = objData.CIV25DString;
                    objAutofit.PIV10 = objData.PIV10DString;
                    objAutofit.PIV25 = objData.PIV25DString;
                    objAutofit.FCIV25 = objData.FCIV25String;
                    objAutofit.FPIV25 = objData.FPIV25String;
                    // long/int MinValue means missing and shows as "-".
                    objAutofit.Days = objData.CalendarDays == int.MinValue ? "-" : objData.CalendarDays.ToString();
                    objAutofit.TDTime = objData.TDTimeString;
                    objAutofit.DTime = objData.DTimeString;
                    objAutofit.IVPercentageChanged = objData.VolatilityChangePercentString;
                    objAutofit.IVChanged = objData.VolatilityChangeString;
                    objAutofit.StraddleChanged = objData.StraddleDollarChangeString;
                    objAutofit.StraddlePercentageChanged = objData.StraddleChangePercentString;
                    if (strValueChanged != "")
                    {
                        objAutofit.IVValueChanged = strValueChanged;
                    }

                    //settlement tab
                    node_settlement.IV = objData.PreVolatilityString;
                    node_settlement.PSkw = objData.YPSkewString;
                    node_settlement.CSkw = objData.YCSkewString;
                    node_settlement.ATV = objData.YATVDollarString;
                    node_settlement.Straddle = objData.YStraddleDollarString;
                    node_settlement.CTail = objData.YRCTRString;
                    node_settlement.PTail = objData.YRPTRString;
                    node_settlement.FIV = objData.YFIVString;
                    node_settlement.CIV10 = objData.YCIV10DString;
                    node_settlement.CIV25 = objData.YCIV25DString;
                    node_settlement.PIV10 = objData.YPIV10DString;
                    node_settlement.PIV25 = objData.YPIV25DString;
                    node_settlement.FCIV25 = objData.YFCIV25String;
                    node_settlement.FPIV25 = objData.YFPIV25String;
                    // The settlement row shows one more calendar day than the header: CalendarDays
                    // 30 gives "30" on the header and "31" on settlement.
                    node_settlement.Days = objData.CalendarDays == int.MinValue ? "-" : (objData.CalendarDays + 1).ToString();

                    //if "Autofit pricing model" is not "CoxRoss"
                    if (TCoreAPI.Util.ReadString("VolCurveManager", "PricingModel_" + m_strVarietyNameCode + "_" + m_mapSymbolToMonth[strSymbol], 
                                                "0", GlobalDefine.USER_SETTING_PATH, "utf-8", 1024) != "0")
                    {
                        // Each E0 value replaces the autofit value set above only when it is not
                        // "-", so missing extended values never wipe out the standard ones.
                        if (objData.E0_ImpVolString != "-")
                        {
                            objAutofit.IV = objData.E0_ImpVolString;
                        }
                        if (objData.E0_PSkewString != "-")
                        {
                            objAutofit.PSkw = objData.E0_PSkewString;
                        }
                        if (objData.E0_CSkewString != "-")
                        {
                            objAutofit.CSkw = objData.E0_CSkewString;
                        }
                        if (objData.E0_RCTRString != "-")
                        {
                            objAutofit.CTail = objData.E0_RCTRString;
                        }
                        if (objData.E0_RPTRString != "-")
                        {
                            objAutofit.PTail = objData.E0_RPTRString;
                        }
                        if (objData.E0_FIVString != "-")
                        {
                            objAutofit.FIV = objData.E0_FIVString;
                        }
                        if (objData.E0_CIV10DString != "-")
                        {
                            objAutofit.CIV10 = objData.E0_CIV10DString;
                        }
                        if (objData.E0_CIV25DString != "-")
                        {
                            objAutofit.CIV25 = objData.E0_CIV25DString;
                        }
                        if (objData.E0_PIV10DString != "-")
                        {
                            objAutofit.PIV10 = objData.E0_PIV10DString;
                        }
                        if (objData.E0_PIV25DString != "-")
                        {
                            objAutofit.PIV25 = objData.E0_PIV25DString;
                        }
                        if (objData.E0_FCIV25String != "-")
                        {
                            objAutofit.FCIV25 = objData.E0_FCIV25String;
                        }
                        if (objData.E0_FPIV25String != "-")
                        {
                            objAutofit.FPIV25 = objData.E0_FPIV25String;
                        }
                    }

                    //Snap Autofit tab, if price is not '-'
                    if (node_user.Price != "-")
                    {
                        // Runs only when the user row has a price, set by a historical match-list
                        // reply or by restored settings. C0 values then overwrite skews, tails,
                        // FIV and the delta-point volatilities one by one when not "-"; the user
                        // row's IV is not changed here.
                        if (objData.C0_PSkewString != "-")
                        {
                            node_user.PSkw = objData.C0_PSkewString;
                        }
                        if (objData.C0_CSkewString != "-")
                        {
                            node_user.CSkw = objData.C0_CSkewString;
                        }
                        if (objData.C0_RCTRString != "-")
                        {
                            node_user.CTail = objData.C0_RCTRString;
                        }
                        if (objData.C0_RPTRString != "-")
                        {
                            node_user.PTail = objData.C0_RPTRString;
                        }
                        if (objData.C0_FIVString != "-")
                        {
                            node_user.FIV = objData.C0_FIVString;
                        }
                        if (objData.C0_CIV10DString != "-")
                        {
                            node_user.CIV10 = objData.C0_CIV10DString;
                        }
                        if (objData.C0_CIV25DString != "-")
                        {
                            node_user.CIV25 = objData.C0_CIV25DString;
                        }
                        if (objData.C0_PIV10DString != "-")
                        {
                            node_user.PIV10 = objData.C0_PIV10DString;
                        }
                        if (objData.C0_PIV25DString != "-")
                        {
                            node_user.PIV25 = objData.C0_PIV25DString;
                        }
                        if (objData.C0_FCIV25String != "-")
                        {
                            node_user.FCIV25 = objData.C0_FCIV25String;
                        }
                        if (objData.C0_FPIV25String != "-")
                        {
                            node_user.FPIV25 = objData.C0_FPIV25String;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "OnGreeksData");
            }
        }

        /// <summary>
        /// Accepts only symbols from the plain or custom subscription lists that are also mapped to
        /// a month. Custom spread symbols go to ProcessCustomQuote and the F underlyings go to
        /// ProcessQuoteData.
        /// </summary>
        private void OnQuoteData(string strSymbol, QuoteData objData)
        {
            try
            {
                bool bIsCustomSymbol = false;
                if (m_arrSubCustomQuote.Contains(strSymbol))
                {
                    bIsCustomSymbol = true;
                }
                if (!m_arrSubQuote.Contains(strSymbol) && !bIsCustomSymbol)
                {
                    return;
                }
                if (!m_mapSymbolToMonth.ContainsKey(strSymbol))
                {
                    return;
                }
                // A mapped symbol whose month is no longer in m_mapGroup throws here and is
                // logged.
                ProductHeaderViewModel node_autofit = m_mapGroup[m_mapSymbolToMonth[strSymbol]];
                ProductDataViewModel node_settlement = node_autofit.GetChild(FitType.Settlement);
                if (bIsCustomSymbol)
                {
                    ProcessCustomQuote(objData, node_autofit, node_settlement);
                }
                else
                {
                    ProcessQuoteData(objData, node_autofit, node_settlement);
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "OnQuoteData");
            }
        }

        /// <summary>
        /// The header gets the live trading price with its direction and change texts; the
        /// settlement row gets the reference price. PriceChanged is updated only when
        /// ProcessChanged reports a move, so the last change text stays on screen otherwise.
        /// </summary>
        private void ProcessQuoteData(QuoteData objData, ProductHeaderViewModel objAutofit, ProductDataViewModel objSettlement)
        {
            try
            {
                string strTradingPriceChanged;
                ChangedType enumChangedType;
                ProcessChanged(objData.Symbol, objData.TradingPriceString, m_mapLastPriceValue, m_mapLastPriceChangedType,
                                out strTradingPriceChanged, out enumChangedType);

                objAutofit.Price = objData.TradingPriceString;
                objAutofit.PriceChangedType = enumChangedType;
                objAutofit.QuoteChanged = (objData.ChangeString ?? "");
                objAutofit.QuotePercentageChanged = "(" + objData.ChangePercentString + ")";
                if (strTradingPriceChanged != "")
                {
                    objAutofit.PriceChanged = strTradingPriceChanged;
                }
                objSettlement.Price = objData.ReferencePriceString;
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "ProcessQuoteData");
            }
        }

        /// <summary>
        /// The percent prefix is tested first because percent symbols also contain the plain custom
        /// prefix. Percent spreads show as a percent offset from 1 and difference spreads as values
        /// formatted to m_dTickSize; missing prices (long.MinValue) show "-".
        /// </summary>
        private void ProcessCustomQuote(QuoteData objData, ProductHeaderViewModel objAutofit, ProductDataViewModel objSettlement)
        {
            try
            {
                if (objData.Symbol.Contains(m_strCustomSymbolPercentTitle))
                {
                    objAutofit.SpdPercent = CalculateSpdPercent(objData.TradingPrice);
                    objSettlement.SpdPercent = CalculateSpdPercent(objData.ReferencePrice);
                }
                else
                {
                    string strValue;
                    if (objData.TradingPrice != long.MinValue)
                    {
                        // The raw price is divided by GlobalDefine.TCORE_PRICE before
                        // GlobalFunction.ConvertValueByTickSize formats it.
                        strValue = GlobalFunction.ConvertValueByTickSize(objData.TradingPrice / GlobalDefine.TCORE_PRICE, m_dTickSize);
                    }
                    else
                    {
                        strValue = "-";
                    }
                    objAutofit.Spd = strValue;
                    
                    if (objData.ReferencePrice != long.MinValue)
                    {
                        strValue = GlobalFunction.ConvertValueByTickSize(objData.ReferencePrice / GlobalDefine.TCORE_PRICE, m_dTickSize);
                    }
                    else
                    {
                        strValue = "-";
                    }
                    objSettlement.Spd = strValue;
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "ProcessCustomQuote");
            }
        }

        /// <summary>
        /// A "-" value returns Par and "" and leaves the stored history alone. Otherwise the value
        /// is compared with the last stored value for the key: code 1 gives Up and code 2 gives
        /// Down. Any other code keeps the previous direction, or Par if there is none; on a key's
        /// first value the code stays -1, so the result is Par. The new value and direction are
        /// then stored.
        /// </summary>
        private void ProcessChanged(string strKey, string strValue, Dictionary<string, string> mapLastValue, Dictionary<string, ChangedType> mapLastChangedType,
                                    out string strValueChanged, out ChangedType enumChangedType)
        {
            enumChangedType = ChangedType.Par;
            strValueChanged = "";
            if (strValue != "-")
            {
                int iChangedColor = -1;
                if (mapLastValue.ContainsKey(strKey))
                {
                    TCoreAPI.Util.GetPriceChangeStringAndColor(mapLastValue[strKey], strValue, ref strValueChanged, ref iChangedColor);
                }
                switch (iChangedColor)
                {
                    case 1:
                        enumChangedType = ChangedType.Up;
                        break;
                    case 2:
                        enumChangedType = ChangedType.Down;
                        break;
                    default:
                        if (mapLastChangedType.ContainsKey(strKey))
                        {
                            enumChangedType = mapLastChangedType[strKey];
                        }
                        else
                        {
                            enumChangedType = ChangedType.Par;
                        }
                        break;
                }
                mapLastValue[strKey] = strValue;
                mapLastChangedType[strKey] = enumChangedType;
            }
        }

        /// <summary>
        /// Reads the scaled value as a ratio and shows its offset from 1 as a percentage. A value
        /// equal to TCORE_PRICE gives "(0.00%)", 1.025 times it gives "(2.50%)" and 0.99 times it
        /// gives "(-1.00%)"; long.MinValue gives "-".
        /// </summary>
        private string CalculateSpdPercent(long lValue)
        {
            try
            {
                if(lValue == long.MinValue)
                {
                    return "-";
                }
                double dValue = (double)lValue / (double)GlobalDefine.TCORE_PRICE;
                dValue = (dValue - 1) * 100;
                return string.Format("({0:0.00}%)", dValue);
            }
            catch(Exception e)
            {
                WriteLog($"{e}", true, "CalculateSpdPercent");
            }
            return "-";
        }

        /// <summary>
        /// Ignores messages for another variety. All month labels are set to white first; then each
        /// LineInfo whose name matches a shown month gives that label the line's colour, so hidden
        /// months stay white. Each brush is created on the UI thread.
        /// </summary>
        private void OnLineStyleChanged(object obj)
        {
            try
            {
                DataObject objData = obj as DataObject;
                List<LineInfo> data = objData.GetData("LineInfo") as List<LineInfo>;
                if ((objData.GetData("VarietyNameCode") as string) != m_strVarietyNameCode)
                {
                    return;
                }
                Application.Current.Dispatcher.Invoke(() =>
                {
                    foreach (KeyValuePair<string, ProductHeaderViewModel> objGroup in m_mapGroup)
                    {
                        objGroup.Value.ExpiryColor = new SolidColorBrush(Colors.White);
                    }
                });
                foreach (LineInfo objInfo in data)
                {
                    if (m_mapGroup.ContainsKey(objInfo.Name))
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            if (m_mapGroup[objInfo.Name].IsShowMonth)
                            {
                                m_mapGroup[objInfo.Name].ExpiryColor = new SolidColorBrush(objInfo.LineColor);
                            }
                        });
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "OnLineStyleChanged");
            }
        }

        /// <summary>
        /// Accepts only symbols from m_arrSubUserDefine. The last character of the symbol ("1" or
        /// "2") selects the period group, and TargetSymbol (the F underlying) finds the month
        /// through m_mapSymbolToMonth. Any other suffix changes nothing.
        /// </summary>
        private void OnUserDefineData(string strSymbol, UserDefineData objQuoteData)
        {
            try
            {
                if (m_arrSubUserDefine.FindIndex(objData => objData.Symbol == objQuoteData.Symbol) == -1)
                {
                    return;
                }
                string strType = strSymbol.Substring(strSymbol.Length - 1);
                ProductHeaderViewModel objAutofit = m_mapGroup[m_mapSymbolToMonth[objQuoteData.TargetSymbol]];
                switch (strType)
                {
                    case "1":
                        // RTHV, HV_YZ and HV_EWMA values 1–7 fill the HV5 to HV80 fields in order
                        // for the ".1" request.
                        objAutofit.HV5 = objQuoteData.RTHV1String;
                        objAutofit.HV10 = objQuoteData.RTHV2String;
                        objAutofit.HV20 = objQuoteData.RTHV3String;
                        objAutofit.HV30 = objQuoteData.RTHV4String;
                        objAutofit.HV40 = objQuoteData.RTHV5String;
                        objAutofit.HV60 = objQuoteData.RTHV6String;
                        objAutofit.HV80 = objQuoteData.RTHV7String;

                        objAutofit.HV5_YZ = objQuoteData.HV_YZ1String;
                        objAutofit.HV10_YZ = objQuoteData.HV_YZ2String;
                        objAutofit.HV20_YZ = objQuoteData.HV_YZ3String;
                        objAutofit.HV30_YZ = objQuoteData.HV_YZ4String;
                        objAutofit.HV40_YZ = objQuoteData.HV_YZ5String;
                        objAutofit.HV60_YZ = objQuoteData.HV_YZ6String;
                        objAutofit.HV80_YZ = objQuoteData.HV_YZ7String;

                        objAutofit.HV5_EWMA = objQuoteData.HV_EWMA1String;
                        objAutofit.HV10_EWMA = objQuoteData.HV_EWMA2String;
                        objAutofit.HV20_EWMA = objQuoteData.HV_EWMA3String;
                        objAutofit.HV30_EWMA = objQuoteData.HV_EWMA4String;
                        objAutofit.HV40_EWMA = objQuoteData.HV_EWMA5String;
                        objAutofit.HV60_EWMA = objQuoteData.HV_EWMA6String;
                        objAutofit.HV80_EWMA = objQuoteData.HV_EWMA7String;
                        break;
                    case "2":
                        // The ".2" request uses values 1–4 for HV90, HV120, HV180 and HV245.
                        objAutofit.HV90 = objQuoteData.RTHV1String;
                        objAutofit.HV120 = objQuoteData.RTHV2String;
                        objAutofit.HV180 = objQuoteData.RTHV3String;
                        objAutofit.HV245 = objQuoteData.RTHV4String;

                        objAutofit.HV90_YZ = objQuoteData.HV_YZ1String;
                        objAutofit.HV120_YZ = objQuoteData.HV_YZ2String;
                        objAutofit.HV180_YZ = objQuoteData.HV_YZ3String;
                        objAutofit.HV245_YZ = objQuoteData.HV_YZ4String;

                        objAutofit.HV90_EWMA = objQuoteData.HV_EWMA1String;
                        objAutofit.HV120_EWMA = objQuoteData.HV_EWMA2String;
                        objAutofit.HV180_EWMA = objQuoteData.HV_EWMA3String;
                        objAutofit.HV245_EWMA = objQuoteData.HV_EWMA4String;
                        break;
                }
            }
            catch(Exception e)
            {
                WriteLog($"{e}", true, "OnUserDefineData");
            }
        }

        /// <summary>
        /// Saves the flags as a ';'-joined string, such as "True;True;False", and then publishes on
        /// the shared channel so every instance can reload them.
        /// </summary>
        private void OnRefreshColumnVisibility()
        {
            TCoreAPI.Util.WriteString("VolCurveManager", "ColumnVisibility", string.Join(";", ColumnVisibility), GlobalDefine.USER_SETTING_PATH, "utf-8");
            m_objColumnVisibilityChangedEventPlatform.Publish();
        }

        /// <summary>
        /// [CallerMemberName] fills in the calling method, so a call with no arguments from Initial
        /// logs "[&lt;variety&gt;-&lt;key&gt;][ProductInfoViewModel]Initial() ".
        /// </summary>
        private void WriteLog(string strMsg = "", bool bIsException = false, [CallerMemberName] string strCallerName = "")
        {
            VolCurveManagerModule.WriteLog($"[{m_strVarietyNameCode}-{m_iUniKey}][ProductInfoViewModel]{strCallerName}() {strMsg}", bIsException);
        }
    }
}
