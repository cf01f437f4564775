/*
 * Drives a toolbar for one variety and key: month checkboxes, a stock split toggle and
 * collapse/expand commands. Each of these is reported through an event platform whose name ends
 * with "-{code}-{key}". InitialMonth has to run before the checkboxes, commands or month events
 * work, because it fetches the platforms and fills MonthList. Checkbox clicks restart a one-second
 * timer, so a burst of clicks publishes the checked months once, after the last click. GetSetting
 * and SetSetting save and restore the selection as a ';'-joined list of displayed month texts,
 * where an empty list stands for every month.
 */
using Puzzle.Predefine.Interfaces.Services.Quote;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using VolCurveManager.Utilities;
using Puzzle.Predefine.Domains;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;
using Puzzle.Predefine.Command;
using System.Windows.Input;
using Puzzle.Interfaces.Infrastructure;
using System.Linq;
using System.Text;
using System.Windows.Threading;
using VolCurveManager.Models;

namespace VolCurveManager.ViewModels
{
    class VCMToolbarViewModel : BindableBase
    {
        private String m_strVarietyNameCode = "";
        private int m_iUniKey;
        /// <summary>
        /// These stay null until InitialMonth fetches them.
        /// </summary>
        private IEventPlatform m_objMonthChangedEventPlatform;
        private IEventPlatform m_objIsDisplayStockSplitChangedEventPlatform;
        private IEventPlatform m_objCollapseListEventPlatform;
        private IEventPlatform m_objExpandListEventPlatform;
        private readonly RelayCommand m_objCollapseListCommand;
        private readonly RelayCommand m_objExpandListCommand;
        private VCMToolbar m_objModel = new VCMToolbar();
        /// <summary>
        /// Debounce timer: each checkbox click restarts it, and its tick publishes the month
        /// selection.
        /// </summary>
        private DispatcherTimer m_objMonthChangedTimer = new DispatcherTimer();
        /// <summary>
        /// Item 0 is a hidden label and items from 1 onward are month CheckBoxes, which is why
        /// every loop over this list starts at 1.
        /// </summary>
        public ObservableCollection<object> MonthList
        {
            get
            {
                return m_objModel.MonthList;
            }
            set
            {
                if (m_objModel.MonthList == value)
                {
                    return;
                }
                m_objModel.MonthList = value;
                RaisePropertyChanged(nameof(MonthList));
            }
        }
        /// <summary>
        /// A real change is published with the new value before the view is notified; setting the
        /// same value publishes nothing.
        /// </summary>
        public bool IsDisplayStockSplit
        {
            get
            {
                return m_objModel.IsDisplayStockSplit;
            }
            set
            {
                if (m_objModel.IsDisplayStockSplit == value)
                {
                    return;
                }
                m_objModel.IsDisplayStockSplit = value;
                m_objIsDisplayStockSplitChangedEventPlatform?.Publish(m_objModel.IsDisplayStockSplit);
                RaisePropertyChanged(nameof(IsDisplayStockSplit));
            }
        }
        /// <summary>
        /// Written from the background task in CheckStockSplit.
        /// </summary>
        public bool IsVisibleStockSplitControl
        {
            get
            {
                return m_objModel.IsVisibleStockSplitControl;
            }
            set
            {
                if (m_objModel.IsVisibleStockSplitControl == value)
                {
                    return;
                }
                m_objModel.IsVisibleStockSplitControl = value;
                RaisePropertyChanged(nameof(IsVisibleStockSplitControl));
            }
        }
        public ICommand CollapseListCommand => m_objCollapseListCommand;
        public ICommand ExpandListCommand => m_objExpandListCommand;
        /// <summary>
        /// The commands publish to platforms that InitialMonth fetches, so they depend on it having
        /// run.
        /// </summary>
        public VCMToolbarViewModel()
        {
            MonthList = new ObservableCollection<object>();
            m_objMonthChangedTimer.Interval = TimeSpan.FromMilliseconds(1000);
            m_objMonthChangedTimer.Tick += MonthChangedTimerTick;
            m_objCollapseListCommand = new RelayCommand(OnCollapseList);
            m_objExpandListCommand = new RelayCommand(OnExpandList);
        }
        /// <summary>
        /// Platform names combine the event name, variety code and key, so this toolbar reaches
        /// only listeners that fetched the same names. The stock split scan starts before the list
        /// is rebuilt, and the rebuild runs synchronously on the UI thread. Any exception is logged
        /// and stops the setup at that point.
        /// </summary>
        public void InitialMonth(ClassTypeInfo objInfo, int iUniKey)
        {
            List<String> arrMonth;
            try
            {
                arrMonth = objInfo.MonthList;
                m_strVarietyNameCode = objInfo.Code;
                m_iUniKey = iUniKey;
                m_objMonthChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(String.Format("VolCurveManager.ToolbarMonthChanged-{0}-{1}", m_strVarietyNameCode, m_iUniKey));
                m_objIsDisplayStockSplitChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(String.Format("VolCurveManager.ToolbarIsDisplayStockSplitChanged-{0}-{1}", m_strVarietyNameCode, m_iUniKey));
                m_objCollapseListEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(String.Format("VolCurveManager.ToolbarCollapseList-{0}-{1}", m_strVarietyNameCode, m_iUniKey));
                m_objExpandListEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(String.Format("VolCurveManager.ToolbarExpandList-{0}-{1}", m_strVarietyNameCode, m_iUniKey));
                WriteLog(String.Format("count:{0}, Hot month:{1}", arrMonth.Count, objInfo.HOT));
                CheckStockSplit(objInfo.SymbolInfoHashSet);
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    // Clearing first means a repeated call replaces the months instead of
                    // appending them. The hidden ComboBoxItem at index 0 holds the localized
                    // label.
                    MonthList.Clear();
                    MonthList.Add(
                        new ComboBoxItem
                        {
                            Content = VolCurveManagerModule.m_objLanguageSupport.GetString("VolCurveManager.OptionMonth"),
                            Visibility = Visibility.Collapsed,
                            FontSize = 13
                        });
                    // Every month starts checked and shows the converted display text. That text,
                    // not the raw value in arrMonth, is what MonthChanged publishes and what the
                    // settings store.
                    for (int i = 0; i < arrMonth.Count; i++)
                    {
                        CheckBox objCheckBox = new CheckBox();
                        String strMonth = GlobalFunction.ConvertMonthToDisplay(arrMonth[i]);
                        objCheckBox.Content = strMonth;
                        objCheckBox.Click += ObjCheckBox_Click;
                        objCheckBox.Foreground = GlobalFunction.GetResource("ForegroundColor") as System.Windows.Media.Brush;
                        objCheckBox.IsChecked = true;
                        objCheckBox.FontSize = 13;
                        MonthList.Add(objCheckBox);
                        WriteLog("add month:" + strMonth);
                    }
                }));
            }
            catch (Exception ex)
            {
                WriteLog(String.Format("{0}", ex), true);
            }
        }
        /// <summary>
        /// Runs on a thread-pool task so scanning the symbols does not block the caller. The
        /// control is hidden first and shown as soon as one symbol counts as a stock split, and the
        /// scan stops there.
        /// </summary>
        private void CheckStockSplit(HashSet<SymbolInfoBase> arrSymbols)
        {
            Task.Run(new Action(() =>
            {
                IsVisibleStockSplitControl = false;
                foreach (SymbolInfoBase objSymbolInfo in arrSymbols)
                {
                    if (GlobalFunction.IsStockSplit(objSymbolInfo.Symbol))
                    {
                        IsVisibleStockSplitControl = true;
                        break;
                    }
                }
            }));
        }
        /// <summary>
        /// Stopping before starting resets the interval: clicks 0.3 s and 0.8 s apart publish once,
        /// 1 s after the second click.
        /// </summary>
        private void ObjCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (m_objMonthChangedTimer.IsEnabled)
            {
                m_objMonthChangedTimer.Stop();
            }
            m_objMonthChangedTimer.Start();
        }
        /// <summary>
        /// Builds the list from the checkboxes' current state on every call, and publishes an empty
        /// list when none are checked. Exceptions are logged, not thrown.
        /// </summary>
        private void MonthChanged()
        {
            try
            {
                List<String> arrMonth = new List<string>();
                WriteLog();
                for (int i = 1; i < MonthList.Count; i++)
                {
                    CheckBox objCheckBox = MonthList[i] as CheckBox;
                    var strMonth = objCheckBox.Content as string;
                    WriteLog(String.Format("Month:{0}, IsChecked:{1}", strMonth, objCheckBox.IsChecked));
                    if (objCheckBox.IsChecked == true)
                    {
                        arrMonth.Add(strMonth);
                    }
                }
                //發佈月份變更事件
                m_objMonthChangedEventPlatform.Publish(arrMonth);
            }
            catch (Exception ex)
            {
                WriteLog(String.Format("{0}", ex), true);
            }
        }
        /// <summary>
        /// Stopping first makes the timer one-shot, so one burst of clicks yields exactly one
        /// MonthChanged call.
        /// </summary>
        private void MonthChangedTimerTick(object sender, EventArgs e)
        {
            m_objMonthChangedTimer.Stop();
            MonthChanged();
        }
        #region EventHandler
        /// <summary>
        /// Both handlers publish without a payload; listeners learn only that the button was
        /// pressed.
        /// </summary>
        private void OnCollapseList()
        {
            m_objCollapseListEventPlatform.Publish();
        }
        private void OnExpandList()
        {
            m_objExpandListEventPlatform.Publish();
        }
        #endregion
        #region Public
        /// <summary>
        /// The checkboxes are read on the UI thread through Dispatcher.Invoke, so this can be
        /// called from another thread. Returns null if building the object throws.
        /// </summary>
        public DataObject GetSetting()
        {
            try
            {
                DataObject objSetting = new DataObject();
                List<String> arrMonthSelection = new List<string>();
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        // 儲存月份設定
                        for (int i = 1; i < MonthList.Count; i++)
                        {
                            CheckBox objCheckBox = MonthList[i] as CheckBox;
                            if (objCheckBox.IsChecked == true)
                            {
                                arrMonthSelection.Add(String.Format("{0}", objCheckBox.Content));
                            }
                        }

                        // 如果全勾選, 則視為全部選擇
                        if (arrMonthSelection.Count == MonthList.Count - 1)
                        {
                            // With three months all checked, MonthList.Count is 4 and the 3
                            // selections match, so "MonthSelection" is saved as an empty string.
                            // With two checked it would be saved as, e.g., "A;B".
                            arrMonthSelection.Clear();
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog(String.Format("{0}", ex), true);
                    }
                }));

                // 儲存是否顯示股息檔案設定
                objSetting.SetData("IsDisplayStockSplit", IsDisplayStockSplit);
                // 儲存月份選擇設定
                objSetting.SetData("MonthSelection", string.Join(";", arrMonthSelection));
                // IsDisplayStockSplit is stored as a bool; SetSetting compares its ToString form
                // with "True".
                return objSetting;
            }
            catch (Exception ex)
            {
                WriteLog(String.Format("{0}", ex), true);
            }
            return null;
        }
        /// <summary>
        /// Runs entirely on the UI thread and does nothing for a null object. Any exception is
        /// logged and ends the restore at that point.
        /// </summary>
        public void SetSetting(DataObject objSetting)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    if (objSetting != null)
                    {
                        // 月份選擇
                        string strData = objSetting.GetData("MonthSelection").ToString();
                        List<String> arrMonthSelection;
                        // GetSetting writes an empty string when every month was checked. Here it
                        // becomes an empty list, which checks every box below.
                        if (strData == "")
                        {
                            arrMonthSelection = new List<string>();
                        }
                        else
                        {
                            arrMonthSelection = strData.Split(';').ToList();
                        }

                        // 是否顯示股息檔案
                        if (objSetting.GetData("IsDisplayStockSplit").ToString() == "True")
                        {
                            // Only "True" switches the toggle on. Any other stored value leaves
                            // the current state unchanged rather than turning it off.
                            IsDisplayStockSplit = true;
                        }

                        for (int i = 1; i < MonthList.Count; i++)
                        {
                            CheckBox objCheckBox = MonthList[i] as CheckBox;
                            String strMonth = objCheckBox.Content.ToString();
                            // Matching uses the displayed text, the same form GetSetting saved,
                            // and a month missing from a non-empty saved list is unchecked.
                            if (arrMonthSelection.Contains(strMonth) || arrMonthSelection.Count == 0)
                            {
                                objCheckBox.IsChecked = true;
                            }
                            else
                            {
                                objCheckBox.IsChecked = false;
                            }
                        }
                        // Publishes at once instead of through the timer, so listeners receive the
                        // restored selection immediately.
                        MonthChanged();
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(String.Format("{0}", ex), true);
                }
            }));
        }
        #endregion
        /// <summary>
        /// Same log format as the settings window: "[code-key][VCMToolbarViewModel]Caller()
        /// message", with the caller filled in by CallerMemberName.
        /// </summary>
        private void WriteLog(String strMsg = "", bool bIsException = false, [CallerMemberName] String strCallerName = "")
        {
            VolCurveManagerModule.WriteLog(String.Format("[{0}-{1}][{2}]{3}() {4}", m_strVarietyNameCode, m_iUniKey, this.GetType().Name, strCallerName, strMsg), bIsException);
        }

    }
}
