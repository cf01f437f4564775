/*
 * A settings window that hands its initial values to the view model from its DataContext. It also
 * wires close and drag behaviour onto parts of its custom template. Those parts are named
 * PART_Close and PART_TITLEBAR. Either part may be missing, and then that behaviour is simply not
 * attached.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Puzzle.Interfaces.Infrastructure;
using VolCurveManager.Utilities;
using VolCurveManager.ViewModels;

namespace VolCurveManager.Views
{
    /// <summary>
    /// SettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SettingWindow : Window
    {
        private SettingWindowViewModel objViewModel;
        ICommonLogs m_objCommonLogs = VolCurveManagerModule.m_objCommonLogs;          // Log

        public SettingWindow(string strClassTypeCode,int iUniKey, List<string> arrMonth, List<string> arrSubGreeks, Dictionary<string,string> mapUnderlyingF)
        {
            InitializeComponent();

            // The view model comes from XAML. It has to be initialised with the product code, key,
            // months, sub-Greeks and underlying map before the window is used.
            objViewModel = this.DataContext as SettingWindowViewModel;
            objViewModel.Initial(strClassTypeCode,iUniKey, arrMonth, arrSubGreeks, mapUnderlyingF);
          
        }

        #region Override
        /// <summary>
        /// Template 完成時觸發
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The controls come from the applied template, so they can only be found after
            // OnApplyTemplate runs.
            Button objBtnClose = this.GetTemplateChild("PART_Close") as Button;
            Border objBorder = this.GetTemplateChild("PART_TITLEBAR") as Border;

            if (objBtnClose != null)
            {
                objBtnClose.Click += objBtnClose_Click;
            }

            if (objBorder != null)
            {
                objBorder.MouseLeftButtonDown += objBorder_MouseLeftButtonDown;
            }
        }
        #endregion

        private void objBtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void objBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // WPF allows DragMove only while the left mouse button is down, which is why it is
            // called from this handler.
            DragMove();
        }
    }
}
