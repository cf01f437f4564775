/*
 * Hosts a product-information data grid, passes initialisation and settings through to its view
 * model, and keeps the grid's column visibility and column order in sync with values saved in the
 * user settings file. When the user drags a column, the new order is written to the file and an
 * event is published. The two refresh handlers read the file back and apply the values to the grid
 * on the dispatcher. The constructor applies any saved layout straight away. Dispose(true) removes
 * the event subscriptions again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using TCoreAPI;
using VolCurveManager.Utilities;
using VolCurveManager.ViewModels;
using System.Windows;
using ColorDialog;
using System.Runtime.CompilerServices;

namespace VolCurveManager.Views
{
    /// <summary>
    /// ProductInfoView.xaml 的交互逻辑
    /// </summary>
    public partial class ProductInfoView : UserControl
    {
        /// <summary>
        /// Taken from the XAML DataContext in the constructor. Every public method here forwards to
        /// it.
        /// </summary>
        public  ProductInfoViewModel m_objViewModel;

        /// <summary>
        /// Used, together with m_iUniKey, only as the prefix of log lines written by WriteLog.
        /// </summary>
        private string m_strVarietyNameCode = "";
        private int m_iUniKey = 0;


        /// <summary>
        /// Platforms are fetched by a fixed event name, so views that fetch the same name share the
        /// same events.
        /// </summary>
        IEventPlatform m_objColumnVisibilityChangedEventPlatform;
        IEventPlatform m_objColumnDisplayIndexChangedEventPlatform;
        public ProductInfoView()
        {
            InitializeComponent();

            m_objViewModel = this.DataContext as ProductInfoViewModel;

            m_objColumnVisibilityChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform("VolCurveManager.ProductInfoColumnVisibilityChanged");
            m_objColumnVisibilityChangedEventPlatform.Subscribe(OnRefreshColumnVisibility);

            m_objColumnDisplayIndexChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform("VolCurveManager.ProductInfoColumnDisplayIndexChanged");
            m_objColumnDisplayIndexChangedEventPlatform.Subscribe(OnRefreshColumnDisplayIndex);

            // Attached after InitializeComponent so user drags are saved.
            // OnRefreshColumnDisplayIndex detaches it for a while.
            dataGrid.ColumnReordered += DataGrid_ColumnReordered;           

            // Applies any saved visibility and order when the view is built. The argument is
            // unused by both handlers.
            OnRefreshColumnVisibility(null);
            OnRefreshColumnDisplayIndex(null);

            
        }

        /// <summary>
        /// Stores the code and key for log prefixes before initialising the view model.
        /// </summary>
        public void Initial(ClassTypeInfo objInfo, int iUniKey)
        {
            m_strVarietyNameCode = objInfo.Code;
            m_iUniKey = iUniKey;
            m_objViewModel.Initial(objInfo, iUniKey);

            #region column header 區分標的
            // Only the first symbol in the set is looked at, because both branches end with break.
            foreach (SettlementSymbolInfo objSymbolInfo in objInfo.SymbolInfoHashSet)
            {
                string strUnderlying = Util.GetUnderlying(objSymbolInfo.Symbol);
                // The header is changed only when the grid has more than four columns, so
                // Columns[3] exists.
                if (dataGrid.Columns.Count > 4)
                {
                    // The header change is queued on the dispatcher rather than applied straight
                    // away.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The header depends only on whether the underlying string contains ".S.".
                        // If so, it gets the UnderlingF text, and otherwise the Underling text.
                        if (strUnderlying.Contains(".S.") == true)//只要是選擇權Header就會換成Underlyin(F)
                        {
                            dataGrid.Columns[3].Header = VolCurveManagerModule.m_objLanguageSupport.GetString("VolCurveManager.UnderlingF");

                        }
                        else
                        {
                            dataGrid.Columns[3].Header = VolCurveManagerModule.m_objLanguageSupport.GetString("VolCurveManager.Underling");

                        }
                    }));

                }
                else
                {
                    break;
                }
                break;
            }
            #endregion
        }

        public DataObject GetSetting()
        {
            return m_objViewModel.GetSetting();
        }

        public void SetSetting(DataObject objSetting)
        {
            m_objViewModel.SetSetting(objSetting);
        }

        public void Dispose(bool bIsWidgetClose)
        {
            m_objViewModel.Dispose(bIsWidgetClose);
            if (bIsWidgetClose)
            {
                m_objColumnVisibilityChangedEventPlatform.Unsubscribe(OnRefreshColumnVisibility);
                m_objColumnDisplayIndexChangedEventPlatform.Unsubscribe(OnRefreshColumnDisplayIndex);
            }
        }

        /// <summary>
        /// Saves the display position of every column, in column order. For example, "2;0;1" means
        /// column 0 is shown third, column 1 first and column 2 second.
        /// </summary>
        private void DataGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            try
            {                
                List<int> arrColumnDisplayIndex = new List<int>();
                foreach(DataGridColumn column in dataGrid.Columns)
                {
                    arrColumnDisplayIndex.Add(column.DisplayIndex);
                }
                Util.WriteString("VolCurveManager", "ColumnDisplayIndex", string.Join(";", arrColumnDisplayIndex), GlobalDefine.USER_SETTING_PATH, "utf-8");
                // Publishing after the write means subscribers read the new value.
                m_objColumnDisplayIndexChangedEventPlatform.Publish();
            }
            catch (Exception ex)
            {
                // Any failure is logged as an exception, and the column order stays as the user
                // left it.
                WriteLog($"{ex}",true);
            }

           
        }
        /// <summary>
        /// Reads a ";"-separated list of "True"/"False" values, one per column in column order. An
        /// empty or missing value leaves visibility unchanged.
        /// </summary>
        private void OnRefreshColumnVisibility(object obj)
        {
            try
            {
                ObservableCollection<DataGridColumn> arrDataGridColumn = dataGrid.Columns;
                string strColumnVisibility = Util.ReadString("VolCurveManager", "ColumnVisibility", ""
                , GlobalDefine.USER_SETTING_PATH, "utf-8", 1024);
                if (strColumnVisibility != "")
                {
                    List<string> arrColumnVisibility = new List<string>(strColumnVisibility.Split(';'));

                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        for (int i = 0; i < arrColumnVisibility.Count; i++)
                        {
                            // Extra saved entries beyond the grid's column count are ignored.
                            if (arrDataGridColumn.Count > i)
                            {

                                // Any entry other than exactly "True" collapses the column. The
                                // view model's flag is then set with bool.Parse from the same
                                // text.
                                arrDataGridColumn[i].Visibility = arrColumnVisibility[i] == "True" ? Visibility.Visible : Visibility.Collapsed;
                                m_objViewModel.ColumnVisibility[i] = bool.Parse(arrColumnVisibility[i]);
                            }
                        }
                    }));

                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}",true);
            }
            
        }
        /// <summary>
        /// Reverses the saved list. Each saved value is a display position and its index is the
        /// column, so the map goes from position to column. With "2;0;1" the map is {2:0, 0:1,
        /// 1:2}. The loop then sets column 1 to position 0, column 2 to position 1 and column 0 to
        /// position 2.
        /// </summary>
        private void OnRefreshColumnDisplayIndex(object obj)
        {

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    ObservableCollection<DataGridColumn> arrDataGridColumn = dataGrid.Columns;
                    string strColumnDisplayIndex = Util.ReadString("VolCurveManager", "ColumnDisplayIndex", ""
                   , GlobalDefine.USER_SETTING_PATH, "utf-8", 1024);

                    // Setting DisplayIndex raises ColumnReordered. Without this, the handler would
                    // write the file and publish again while the order is being restored.
                    dataGrid.ColumnReordered -= DataGrid_ColumnReordered; //dataGrid有關index會有ColumnReordered會自動發,需先暫時unsubscrible
                    if (strColumnDisplayIndex != "")
                    {
                        Dictionary<int, int> mapColumnIndex = new Dictionary<int, int>();

                        string[] arrColumnOldIndex = strColumnDisplayIndex.Split(';');
                        for (int i = 0; i < arrColumnOldIndex.Length; i++)
                        {
                            // A repeated position makes Add throw, and a value that is not a
                            // number makes int.Parse throw. Both are caught and logged below.
                            mapColumnIndex.Add(int.Parse(arrColumnOldIndex[i]), i);
                        }

                        for (int i = 0; i < mapColumnIndex.Count; i++)
                        {
                                                   
                            if (dataGrid.Columns.Count > i)
                            {
                                // mapColumnIndex[i] throws if position i is missing from the saved
                                // list.
                                dataGrid.Columns[mapColumnIndex[i]].DisplayIndex = i;
                            }
                        }
                    }
                    dataGrid.ColumnReordered += DataGrid_ColumnReordered;
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}",true);
                }
            }));
            }

        /// <summary>
        /// Once the column chooser closes, the view model's command takes over refreshing
        /// visibility.
        /// </summary>
        private void ColumnChooser_Closed(object sender, EventArgs e)
        {
            m_objViewModel.RefreshColumnVisibilityCommand.Execute(null);
        }

        /// <summary>
        /// CallerMemberName fills in the calling method's name, so each log line names its source.
        /// </summary>
        private void WriteLog(string strMsg = "", bool bIsException = false, [CallerMemberName] string strCallerName = "")
        {
            VolCurveManagerModule.WriteLog($"[{m_strVarietyNameCode}-{m_iUniKey}][ProductInfoView]{strCallerName}() {strMsg}", bIsException);
        }

    }
}
