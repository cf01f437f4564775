/*
 * Hosts a volatility-curve window that coordinates one view model and four child views (toolbar,
 * product expiration, volatility curve graph, ATM volatility graph) for a single option class.
 * Initial looks up the underlying and passes the same ClassTypeInfo and this instance's hash code
 * to every part, then subscribes to a per-instance info-card channel. GetSettingString flattens
 * each child's settings into one JSON dictionary, and SetSettingString rebuilds the window from it
 * on a background thread. A new month list from the symbol service, or a security-clear event for
 * the tracked underlying, triggers a reload: capture settings, ClearData(false), then
 * SetSettingString. Dispose unhooks both service events and calls ClearData(true).
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;
using VolCurveManager.Utilities;
using VolCurveManager.ViewModels;

namespace VolCurveManager.Views
{
    /// <summary>
    /// VolCurveManagerView.xaml 的互動邏輯
    /// </summary>
    public partial class VolCurveManagerView : Puzzle.Predefine.Domains.Widget, Puzzle.Predefine.Interfaces.IMasterOpenWidget
    {
        /// <summary>
        /// Taken from the XAML DataContext in the constructor, so it is null if the DataContext is
        /// not a VolCurveManagerViewModel.
        /// </summary>
        private VolCurveManagerViewModel m_objViewModel = null;
        private Puzzle.Interfaces.Infrastructure.IEventPlatform m_objMouseCardInfoEventPlatform = null;
        /// <summary>
        /// Both service references are read from module-level statics when the instance is created,
        /// and the constructor subscribes to their events right away.
        /// </summary>
        private Puzzle.Predefine.Interfaces.Services.Quote.ISymbolInfoService m_objSymbolInfoService = VolCurveManagerModule.m_objSymbolInfoService;
        private Puzzle.Predefine.Interfaces.Services.Quote.IQuoteService m_objQuoteService = VolCurveManagerModule.m_objQuoteService;
        /// <summary>
        /// Set by ProcessUnderlying and matched in OnSubSecurityClear; it stays empty until Initial
        /// runs, or keeps its old value if the symbol set is empty.
        /// </summary>
        private string m_strUnderlying = "";
        /// <summary>
        /// 波動率曲線工具開啓
        /// </summary>
        public VolCurveManagerView()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the DataContext declared in XAML already exists.
            m_objViewModel = DataContext as VolCurveManagerViewModel;
            // These handlers are removed again in Dispose.
            m_objSymbolInfoService.ServiceReady += M_objSymbolInfoService_ServiceReady;
            m_objQuoteService.OnSubSecurityClear += OnSubSecurityClear;
        }

        /// <summary>
        /// 報價訊息初始預先開啟
        /// </summary>
        private void M_objSymbolInfoService_ServiceReady()
        {
            // LongRunning asks for a dedicated thread, so the five-second sleep below ties up
            // neither a pool thread nor the UI thread.
            Task.Factory.StartNew(() =>
            {
                WriteLog("VarietyNameCode:" + m_objViewModel.VarietyName);
                // Nothing is loaded yet, so there are no months to compare against.
                if (m_objViewModel.VarietyName == "") return; 
                    // Looks the class up by exchange and variety code as an OPTION symbol type; a
                    // null result leaves isReload false and the method returns.
                    Puzzle.Predefine.Domains.ClassTypeInfo info = m_objSymbolInfoService.GetClassTypeInfo(m_objViewModel.
                        Exchange, m_objViewModel.VarietyNameCode, Puzzle.Predefine.Domains.Services.Quote.
                        SymbolType.OPTION.ToString());
                // A reload is needed only if the service reports a month that the view model does
                // not have, e.g. a new "202406" month.
                bool isReload = false;
                if (info != null)
                {
                    foreach (string month in info.MonthList)
                    {
                        if (!m_objViewModel.MonthList.Contains(month))
                        {
                            isReload = true;
                            break;
                        }
                    }
                }
                // Months removed from the service but still in the view model do not trigger a
                // reload.
                if (!isReload)
                {
                    WriteLog("same month");
                    return;
                }

                // Blocks only this worker thread, for 5000 ms, before the reload starts.
                Thread.Sleep(5000);
                // Reading settings and disposing child views touch UI elements, so the reload runs
                // on the dispatcher thread.
                this.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        // Settings must be captured before ClearData disposes the child views;
                        // SetSettingString then rebuilds them on its own background task and
                        // returns at once.
                        string strSetting = GetSettingString(); //將設定先記住
                        ClearData(false); //清除資料                           
                        SetSettingString(strSetting); //設定設定
                    }
                    catch (Exception e)
                    {
                        WriteLog($"{e}", true);
                    }
                });

            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// 設定開啟參數
        /// </summary>
        /// <param name="openWidgetEventPlatformArgs">開啟參數</param>
        public void SetOpenParameter(Puzzle.Predefine.Domains.OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {

        }

        /// <summary>
        /// 取得設定
        /// </summary>
        /// <returns>設定</returns>
        public override string GetSettingString()
        {
            // Keys are prefixed with the child view's name so that values from different children,
            // such as both HideLine entries, do not collide in one flat dictionary.
            Dictionary<string, string> setting = new Dictionary<string, string>();

            WriteLog();

            // "Tag" is written here, but SetSettingString does not read it back; it uses Exchange
            // and VarietyNameCode for the lookup.
            setting.Add("Tag", m_objViewModel.VarietyName);              
            setting.Add("VarietyNameCode", m_objViewModel.VarietyNameCode);
            setting.Add("Exchange", m_objViewModel.Exchange);

            // Each child returns a DataObject, and every entry is stored as its ToString() text,
            // so SetSettingString hands strings back to the children.
            DataObject dataObject = m_objVCMToolbarView.GetSetting();
            setting.Add("VCMToolbar-IsDisplayStockSplit", dataObject.GetData("IsDisplayStockSplit").ToString());
            setting.Add("VCMToolbar-MonthSelection", dataObject.GetData("MonthSelection").ToString());

            dataObject = m_objProductExpirationView.GetSetting();
            setting.Add("ProductExpiration-SelectMonth", dataObject.GetData("SelectMonth").ToString());
            setting.Add("ProductExpiration-Data", dataObject.GetData("Data").ToString());
            setting.Add("ProductExpiration-ShowMonth", dataObject.GetData("ShowMonth").ToString());

            dataObject = m_objVolatilityCurveGraphView.GetSetting();
            setting.Add("VolatilityCurveGraph-HideLine", dataObject.GetData("HideLine").ToString());
            setting.Add("VolatilityCurveGraph-RecordIV", dataObject.GetData("RecordIV").ToString());

            dataObject = m_objATMVolatilityGraphView.GetSetting();
            setting.Add("ATMVolatilityGraph-HideLine", dataObject.GetData("HideLine").ToString());
            setting.Add("ATMVolatilityGraph-ChartSetting", dataObject.GetData("ChartSetting").ToString());
            setting.Add("ATMVolatilityGraph-ChartPeriod", dataObject.GetData("ChartPeriod").ToString());
            setting.Add("ATMVolatilityGraph-IsPercentageMode", dataObject.GetData("IsPercentageMode").ToString());
            setting.Add("ATMVolatilityGraph-IsOneDayMode", dataObject.GetData("IsOneDayMode").ToString());
            // The flat string dictionary is serialized with Utility.SerializableToJson, the form
            // that SetSettingString deserializes.
            return Utility.SerializableToJson(setting);
        }

        /// <summary>
        /// 設定設定
        /// </summary>
        /// <param name="setting">設定</param>
        public override void SetSettingString(string setting)
        {
            // All of the rebuild runs on a pool thread; exceptions are logged and swallowed, so a
            // failed restore leaves the window partly set up with no error shown.
            Task.Run(() =>
            {
                try
                {
                    //開啟視窗建構
                    if (string.IsNullOrEmpty(setting))
                    {
                        // A null or empty setting means a fresh window, so the user is shown the
                        // search mask to pick a class.
                        mdiWindow.ShowSearchMask();
                        return;
                    }

                    WriteLog();

                    // Busy-waits on this pool thread, with no timeout, until the symbol service
                    // reports ready, because GetClassTypeInfo below depends on it.
                    SpinWait.SpinUntil(() => m_objSymbolInfoService.IsSymbolInfoServiceReady);
                    WriteLog("SymbolInfoServiceReady ok");

                    // A null result from deserialization goes to the else branch and shows the
                    // search mask.
                    Dictionary<string, string> oSetting = Utility.DeserializableFromJson<Dictionary<string, string>>(setting);
                    if (oSetting != null)
                    {
                        // Missing keys fall back to empty strings, which can make the lookup
                        // return null and take the branch below.
                        ClassTypeInfo classTypeInfo = m_objSymbolInfoService.GetClassTypeInfo(
                            GlobalFunction.GetSafeMapData(oSetting, "Exchange", ""),
                            GlobalFunction.GetSafeMapData(oSetting, "VarietyNameCode", ""),
                            Puzzle.Predefine.Domains.Services.Quote.SymbolType.OPTION.ToString());

                        DataObject dataObject = new DataObject();

                        if(classTypeInfo == null)
                        {
                            WriteLog("ClassTypeInfo is null");
                            mdiWindow.ShowSearchMask();
                            return;
                        }
                        

                        // Initial must run before the children get their settings, because it
                        // gives each child its class info and instance id.
                        Initial(classTypeInfo);

                        dataObject.SetData("SelectMonth", GlobalFunction.GetSafeMapData(oSetting, "ProductExpiration-SelectMonth", ""));
                        dataObject.SetData("Data", GlobalFunction.GetSafeMapData(oSetting, "ProductExpiration-Data", ""));
                        dataObject.SetData("ShowMonth", GlobalFunction.GetSafeMapData(oSetting, "ProductExpiration-ShowMonth", ""));
                        m_objProductExpirationView.SetSetting(dataObject);

                        dataObject = new DataObject();
                        dataObject.SetData("RecordIV", GlobalFunction.GetSafeMapData(oSetting, "VolatilityCurveGraph-RecordIV", ""));
                        dataObject.SetData("HideLine", GlobalFunction.GetSafeMapData(oSetting, "VolatilityCurveGraph-HideLine", ""));
                        m_objVolatilityCurveGraphView.SetSetting(dataObject);

                        dataObject = new DataObject();
                        dataObject.SetData("HideLine", GlobalFunction.GetSafeMapData(oSetting, "ATMVolatilityGraph-HideLine", ""));
                        dataObject.SetData("ChartSetting", GlobalFunction.GetSafeMapData(oSetting, "ATMVolatilityGraph-ChartSetting", ""));
                        // Defaults used for keys missing from older saved settings: chart period
                        // "1", and "False" for both mode flags.
                        dataObject.SetData("ChartPeriod", GlobalFunction.GetSafeMapData(oSetting, "ATMVolatilityGraph-ChartPeriod", "1"));
                        dataObject.SetData("IsPercentageMode", GlobalFunction.GetSafeMapData(oSetting, "ATMVolatilityGraph-IsPercentageMode", "False"));
                        dataObject.SetData("IsOneDayMode", GlobalFunction.GetSafeMapData(oSetting, "ATMVolatilityGraph-IsOneDayMode", "False"));
                        m_objATMVolatilityGraphView.SetSetting(dataObject);

                        // Toolbar values fall back to "False" and an empty month selection when
                        // their keys are absent.
                        dataObject.SetData("IsDisplayStockSplit", GlobalFunction.GetSafeMapData(oSetting, "VCMToolbar-IsDisplayStockSplit", "False"));
                        dataObject.SetData("MonthSelection", GlobalFunction.GetSafeMapData(oSetting, "VCMToolbar-MonthSelection", ""));
                        m_objVCMToolbarView.SetSetting(dataObject);
                        
                    }
                    else
                    {
                        WriteLog("ClassTypeInfo is null");
                        mdiWindow.ShowSearchMask();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true);
                    
                }
            });
        }

        /// <summary>
        /// 設定新分頁參數並開啟
        /// </summary>
        /// <param name="mdiWindow">視窗</param>
        /// <param name="parameter">開啟參數</param>
        public override void SetNewTabParameter(Puzzle.Predefine.Interfaces.IMdiWindow mdiWindow, object parameter)
        {
            // Any parameter that is not a ClassTypeInfo is ignored and leaves the tab empty.
            ClassTypeInfo info = parameter as ClassTypeInfo;
            if (info != null)
            {
                Initial(info);
                // Feeds the toolbar's own current settings back into it after Initial, the same
                // step ApplyClass performs.
                m_objVCMToolbarView.SetSetting(m_objVCMToolbarView.GetSetting());
            }
        }

        /// <summary>
        /// 訊息事件觸發
        /// </summary>
        /// <param name="obj">來自訂閱訊息通知物件</param>
        protected override void OnEventPlatformMessage(object obj)
        {
            Puzzle.Predefine.Domains.EventPlatformArgs args = obj as Puzzle.Predefine.Domains.EventPlatformArgs;
            // Reacts only to AddTab messages addressed to this widget's channel id; everything
            // else is dropped.
            if (args != null && args.Guid == GetChannelId() && args.EventPlatformChannel == Puzzle.Predefine.Enum.EventPlatformChannelEnum.AddTab)
            {
                Puzzle.Predefine.Domains.AddNewTabEventPlatformArgs openTab = obj as Puzzle.Predefine.Domains.AddNewTabEventPlatformArgs;
                // The payload must be a List<ClassTypeInfo>; any other type is ignored.
                List<ClassTypeInfo> arrVariety = args.Args as List<ClassTypeInfo>;
                if (arrVariety != null)
                {
                    ApplyClass(arrVariety, openTab.IsAddNewTab);
                }
            }
        }

        /// <summary>
        /// bIsAddNewTab is only written to the log here; it does not change which branch runs.
        /// </summary>
        private void ApplyClass(List<Puzzle.Predefine.Domains.ClassTypeInfo> arrVariety, bool bIsAddNewTab)
        {
            for (int i = 0; i < arrVariety.Count; i++)
            {
                WriteLog($"AddTab. VarietyName:{arrVariety[i].Name}, IsLast:{i == arrVariety.Count - 1}, IsAddNewTab:{bIsAddNewTab}, CurrVarietyName:{m_objViewModel.VarietyName}");
                // The check is repeated for each item, so it sees any change to VarietyName that
                // Initial makes on an earlier pass.
                if (m_objViewModel.VarietyName == "")
                {
                    Initial(arrVariety[i]);
                    m_objVCMToolbarView.SetSetting(m_objVCMToolbarView.GetSetting());
                }
                else
                {
                    if (MdiWindow != null)
                    {
                        // The third argument is true only for the first item in the list.
                        MdiWindow.AddTab(arrVariety[i], arrVariety[i].Name, i == 0);
                    }
                }

            }
        }

        /// <summary>
        /// Every child gets this.GetHashCode() as an id, the same number used in the event channel
        /// name and the log prefix, which ties them to this window instance.
        /// </summary>
        private void Initial(ClassTypeInfo objInfo)
        {
            try
            {
                ProcessUnderlying(objInfo);
                // An exception at any step is caught below, so the steps after it are skipped.
                m_objViewModel.Initial(objInfo, this.GetHashCode());
                m_objProductExpirationView.Initial(objInfo, this.GetHashCode());             
                m_objVolatilityCurveGraphView.Initial(objInfo, this.GetHashCode());
                m_objATMVolatilityGraphView.Initial(objInfo, this.GetHashCode());
                m_objVCMToolbarView.Initial(objInfo, this.GetHashCode());
                // Initial can run on the SetSettingString pool thread, so Tag is set through the
                // dispatcher.
                this.Dispatcher.Invoke(() =>
                {
                    this.Tag = objInfo.Name;
                });      
                // Channel name example: code "TXO" and hash 1234 give
                // "VolCurveManager.ATMCardMouseInfoClick-TXO-1234", so only this window gets its
                // own info-card clicks.
                m_objMouseCardInfoEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager." +
                   $"ATMCardMouseInfoClick-{objInfo.Code}-{GetHashCode()}");
                m_objMouseCardInfoEventPlatform.Subscribe(OnMouseCardInfo);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// 關閉時觸發
        /// </summary>
        public override void Dispose()
        {
            // Unsubscribing first keeps service events from reaching a disposed window.
            WriteLog();
            m_objSymbolInfoService.ServiceReady -= M_objSymbolInfoService_ServiceReady;
            m_objQuoteService.OnSubSecurityClear -= OnSubSecurityClear;
            ClearData(true);
        }

        /// <summary>
        /// 清除資料
        /// </summary>
        private void ClearData(bool bIsWidgetClose)
        {
            // Removes the handler from the most recently fetched channel, so that the reload paths
            // can call Initial again through SetSettingString.
            m_objMouseCardInfoEventPlatform?.Unsubscribe(OnMouseCardInfo);
            m_objProductExpirationView.Dispose(bIsWidgetClose);
            m_objATMVolatilityGraphView.Dispose(bIsWidgetClose);
            m_objVolatilityCurveGraphView.Dispose(bIsWidgetClose);
        }

        private void btnInfoCardClose_Click(object sender, RoutedEventArgs e)
        {
            // Hidden keeps the card's layout space, unlike Collapsed.
            borderForInfor.Visibility = Visibility.Hidden;
        }

        private void OnMouseCardInfo(object obj)
        {
            // Event platform callbacks may arrive off the UI thread, so the card is shown on the
            // dispatcher; the null check on the storyboard covers a resource that is not a
            // Storyboard.
            this.Dispatcher.Invoke(() =>
            {
                borderForInfor.Visibility = Visibility.Visible;
                (FindResource("InfoCardMoveIn") as Storyboard)?.Begin(this);
            });
        }

        private void ProcessUnderlying(ClassTypeInfo objInfo)
        {
            // Uses only the first symbol the set enumerates, then stops; an empty set leaves the
            // previous underlying in place.
            foreach (Puzzle.Predefine.Domains.SymbolInfoBase symbol in objInfo.SymbolInfoHashSet)
            {
                m_strUnderlying = TCoreAPI.Util.GetUnderlying(symbol.Symbol);
                WriteLog("Underlying -> " + m_strUnderlying);
                break;
            }
        }

        private void OnSubSecurityClear(string strSymbol)
        {
            WriteLog("Symbol:" + strSymbol);
            // This is a substring match: underlying "TXF" matches symbol "TX" as well as "TXF",
            // and an empty strSymbol matches any underlying.
            if (m_strUnderlying.Contains(strSymbol))
            {
                // Runs the same capture, clear and restore steps as the ServiceReady reload, but
                // with no delay.
                this.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        string strSetting = GetSettingString(); //將設定先記住
                        ClearData(false); //清除資料                           
                        SetSettingString(strSetting); //設定設定
                    }
                    catch (Exception e)
                    {
                        WriteLog($"{e}", true);
                    }
                });
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling method, so a call from Dispose logs
        /// "[code-hash][VolCurveManagerView]Dispose() ".
        /// </summary>
        private void WriteLog(string strMsg = "", bool bIsException = false, [CallerMemberName] string strCallerName = "")
        {
            VolCurveManagerModule.WriteLog($"[{m_objViewModel?.VarietyNameCode.ToString()}-{this.GetHashCode()}]" +
                $"[VolCurveManagerView]{strCallerName}() {strMsg}", bIsException);
        }
    }
}
