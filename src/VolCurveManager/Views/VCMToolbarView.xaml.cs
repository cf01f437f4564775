/*
 * A toolbar control that forwards initialisation and settings to its view model from the XAML
 * DataContext. It records the product code and key so its log lines can identify the instance.
 */
using VolCurveManager.ViewModels;
using Puzzle.Predefine.Domains;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using TCoreAPI;
using Puzzle.Interfaces.Infrastructure;
using System.Runtime.CompilerServices;

namespace VolCurveManager.Views
{
    /// <summary>
    /// VCMToolbarView.xaml 的交互逻辑
    /// </summary>
    public partial class VCMToolbarView : UserControl
    {
        VCMToolbarViewModel m_objViewModel;

        private string m_strVarietyNameCode = "";
        private int m_iUniKey = 0;

        public VCMToolbarView()
        {
            InitializeComponent();

            m_objViewModel = this.DataContext as VCMToolbarViewModel;           
        }

        /// <summary>
        /// Any selection in the month combo box snaps back to the first item. The reset does not
        /// raise the event again, because once the index is 0 nothing changes.
        /// </summary>
        private void CB_OptionMonth_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CB_OptionMonth.SelectedIndex = 0;
        }

        public void Initial(ClassTypeInfo objInfo, int iUniKey)
        {
            m_strVarietyNameCode = objInfo.Code;
            m_iUniKey = iUniKey;
            // Logs the call with the caller's name, and no message, before the months are loaded.
            WriteLog();
            m_objViewModel.InitialMonth(objInfo, iUniKey);            
        }

        public void SetSetting(DataObject objSetting)
        {
            m_objViewModel.SetSetting(objSetting);
        }

        public DataObject GetSetting()
        {
            return m_objViewModel.GetSetting();
        }

        private void WriteLog(string strMsg = "", bool bIsException = false, [CallerMemberName] string strCallerName = "")
        {
            VolCurveManagerModule.WriteLog($"[{m_strVarietyNameCode}-{m_iUniKey}][VCMToolbarView]{strCallerName}() {strMsg}", bIsException);
        }
    }
}
