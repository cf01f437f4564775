/*
 * Backs the control for one chart line. It keeps the line's name, color, thickness and visibility
 * in a ChartLineControl model, and it copies style and visibility onto the SciChart line series
 * and axis marker annotation handed to Initial. Initial has to run before SetLineStyle,
 * SetLineVisible or either command, because they use the series and annotation references stored
 * there. The color command opens a small color dialog, applies the confirmed color and thickness,
 * then raises ColorChanged. Each public path catches exceptions and logs them with the variety
 * code and key.
 */
using Prism.Mvvm;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.PointMarkers;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Media;
using VolCurveManager.Models;
using VolCurveManager.Utilities;
using Puzzle.Predefine.Command;

namespace VolCurveManager.ViewModels
{
    public class ChartLineControlViewModel : BindableBase
    {

        /// <summary>
        /// Raised only after the color dialog is confirmed, with the line name, selected color and
        /// thickness. Calling SetLineStyle directly does not raise it.
        /// </summary>
        public event Action<string, Color, int> ColorChanged;

        /// <summary>
        /// Storage lives in m_objModel, and setters skip unchanged values. Brush equality here is
        /// by reference, so each new SolidColorBrush built in SetLineStyle raises a change.
        /// </summary>
        public SolidColorBrush LineColor
        {
            get
            {
                return m_objModel.LineColor;
            }
            set
            {
                if (m_objModel.LineColor == value)
                {
                    return;
                }
                m_objModel.LineColor = value;
                RaisePropertyChanged(nameof(LineColor));
            }
        }
        public int LineThickness
        {
            get
            {
                return m_objModel.LineThickness;
            }
            set
            {
                if (m_objModel.LineThickness == value)
                {
                    return;
                }
                m_objModel.LineThickness = value;
                RaisePropertyChanged(nameof(LineThickness));
            }
        }
        public string Name
        {
            get
            {
                return m_objModel.Name;
            }
            set
            {
                if (m_objModel.Name == value)
                {
                    return;
                }
                m_objModel.Name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }
        /// <summary>
        /// The setter only updates the model. The series and annotation follow only through
        /// LineVisibleChangedCommand or SetLineVisible.
        /// </summary>
        public bool IsLineVisible
        {
            get
            {
                return m_objModel.IsLineVisible;
            }
            set
            {
                if (m_objModel.IsLineVisible == value)
                {
                    return;
                }
                m_objModel.IsLineVisible = value;
                RaisePropertyChanged(nameof(IsLineVisible));
            }
        }
        public ICommand ColorChangedCommand
        {
            get
            {
                return m_objColorChangedCommand;
            }
        }
        /// <summary>
        /// The handler reads IsLineVisible at execution time, so the bound value must already be
        /// updated when the command runs.
        /// </summary>
        public ICommand LineVisibleChangedCommand
        {
            get
            {
                return m_objLineVisibleChangedCommand;
            }
        }

        private LineRenderableSeriesViewModel m_objLineRenderable;
        private AxisMarkerAnnotationViewModel m_objAnnotation;
        /// <summary>
        /// Each instance owns its own model and color manager.
        /// </summary>
        private ChartLineControl m_objModel = new ChartLineControl();
        private ColorManager m_objColorManager = new ColorManager();
        private readonly RelayCommand m_objColorChangedCommand;
        private readonly RelayCommand m_objLineVisibleChangedCommand;

        private bool m_bHasPointMarker;
        /// <summary>
        /// The color manager slot this line reads its starting color from and writes its chosen
        /// color back to.
        /// </summary>
        private int m_iColorIndex;
        /// <summary>
        /// Used only in the log prefix, together with the variety code.
        /// </summary>
        private int m_iUniKey;
        private string m_strVarietyNameCode = "";


        public ChartLineControlViewModel()
        {
            m_objColorChangedCommand = new RelayCommand(OnColorChanged);
            m_objLineVisibleChangedCommand = new RelayCommand(OnLineVisibleChanged);
        }

        /// <summary>
        /// 初始化ViewModel
        /// </summary>
        /// <param name="strVarietyNameCode">品種名稱代碼</param>
        /// <param name="iUniKey">曲線的識別碼(IMM專用)</param>
        /// <param name="strName">曲線名稱</param>
        /// <param name="iColorIndex">建議使用的顏色</param>
        /// <param name="bIsLineVisible">曲線是否顯示</param>
        /// <param name="objLineRenderable">和此曲線相關的線段類別</param>
        /// <param name="bHasPointMarker">顯示點線型態</param>
        /// <param name="objAnnotation">點線型態物件</param>
        public void Initial(string strVarietyNameCode, int iUniKey, string strName, int iColorIndex, bool bIsLineVisible, LineRenderableSeriesViewModel objLineRenderable
            , bool bHasPointMarker, AxisMarkerAnnotationViewModel objAnnotation)
        {
            try
            {
                m_iColorIndex = iColorIndex;
                m_bHasPointMarker = bHasPointMarker;
                m_objAnnotation = objAnnotation;
                m_strVarietyNameCode = strVarietyNameCode;
                m_iUniKey = iUniKey;
                // Goes through the property setters, so bound views are notified of the initial
                // name and visibility.
                Name = strName;
                IsLineVisible = bIsLineVisible;
                m_objLineRenderable = objLineRenderable;
                // The starting color comes from the manager slot, and thickness always starts at
                // 1. For example, index 3 yields GetColor(3) at thickness 1.
                SetLineStyle(m_objColorManager.GetColor(iColorIndex), 1);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        public void SetLineStyle(Color objColor, int iThickness)
        {
            try
            {
                // LineColor is set before the annotation lines so the annotation Background reuses
                // this same new brush.
                LineColor = new SolidColorBrush(objColor);
                LineThickness = iThickness;
                m_objLineRenderable.Stroke = objColor;
                m_objLineRenderable.StrokeThickness = iThickness;
                m_objAnnotation.Background = LineColor;
                // The annotation text color is computed by the color manager from the line color,
                // not taken from the caller.
                m_objAnnotation.Foreground = new SolidColorBrush(m_objColorManager.CalculateForegroundColor(objColor));
                // Writes the color back to the slot so a later GetColor with the same index
                // returns it.
                m_objColorManager.SetColor(m_iColorIndex, objColor);
                // Ellipse markers get both stroke and fill. Sprite markers get only a stroke. Any
                // other marker type is left unchanged.
                if (m_bHasPointMarker)
                {
                    if (m_objLineRenderable.PointMarker is EllipsePointMarker)
                    {
                        ((EllipsePointMarker)m_objLineRenderable.PointMarker).Stroke = objColor;
                        ((EllipsePointMarker)m_objLineRenderable.PointMarker).Fill = objColor;
                    }
                    else if (m_objLineRenderable.PointMarker is SpritePointMarker)
                    {
                        ((SpritePointMarker)m_objLineRenderable.PointMarker).Stroke = objColor;
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        private void OnColorChanged()
        {
            try
            {
                // The dialog opens preset to the current color and thickness.
                var objColorDialog = new ColorDialog.SmallColorDialog(LineColor.Color, LineThickness);
                // Button, title and thickness labels come from the module's language strings.
                objColorDialog.SetLanguage(VolCurveManagerModule.m_objLanguageSupport.GetString("ColorDialog.Determine"), VolCurveManagerModule.m_objLanguageSupport.GetString("ColorDialog.Cancel"),
                    VolCurveManagerModule.m_objLanguageSupport.GetString("ColorDialog.Title"), VolCurveManagerModule.m_objLanguageSupport.GetString("ColorDialog.Thickness"));
                var bResult = objColorDialog.ShowDialog();
                // ShowDialog returns a nullable bool. Only true applies the change, so cancel or
                // close leaves the style and event untouched.
                if (bResult == true)
                {
                    SetLineStyle(objColorDialog.SelectedColor, objColorDialog.SelectedThickness);
                    // Fired after the style is already applied locally, so listeners see this line
                    // in its new state.
                    ColorChanged?.Invoke(Name, objColorDialog.SelectedColor, objColorDialog.SelectedThickness);
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }
        private void OnLineVisibleChanged()
        {
            try
            {
                // The annotation's hidden flag is always the inverse of line visibility.
                m_objLineRenderable.IsVisible = IsLineVisible;
                m_objAnnotation.IsHidden = !IsLineVisible;
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Updates the bound property and both chart objects together, for callers that are not
        /// going through the command.
        /// </summary>
        public void SetLineVisible(bool bIsVisible)
        {
            try
            {
                IsLineVisible = bIsVisible;
                m_objLineRenderable.IsVisible = bIsVisible;
                m_objAnnotation.IsHidden = !bIsVisible;
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        private void WriteLog(string strMsg = "", bool bIsException = false, [CallerMemberName] string strCallerName = "")
        {
            // Message format is [variety-key][fixed tag]caller() message. For example, with
            // variety "ABC", key 5 and caller SetLineStyle, the prefix is
            // "[ABC-5][ChartSelectorViewModel]SetLineStyle()".
            VolCurveManagerModule.WriteLog($"[{m_strVarietyNameCode}-{m_iUniKey}][ChartSelectorViewModel]{strCallerName}() {strMsg}", bIsException);
        }
    }
}
