/*
 * Turns mouse wheel input into zoom (with Ctrl) or pan events that subscribers may handle. The
 * built-in wheel behaviour runs only when no subscriber reports the event as handled.
 */
using System;
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;
using VolCurveManager.Enums;

namespace VolCurveManager.Providers
{
    public class VolCurveManagerMouseWheelZoomModifier : MouseWheelZoomModifier
    {
        /// <summary>
        /// The handler returns true to mark the wheel step handled; for several handlers, the last
        /// handler's result counts.
        /// </summary>
        public event Func<ChartDirection, bool> OnZoom;
        public event Func<ChartDirection, bool> OnPan;

        public override void OnModifierMouseWheel(ModifierMouseArgs e)
        {
            // The value stays null when there is no subscriber, which counts as not handled.
            bool? bIsHandle = null;
            // Only Ctrl on its own selects zoom; Ctrl+Shift or no key goes to the pan branch.
            if (e.Modifier == MouseModifier.Ctrl)  //Zoom
            {
                base.ActionType = SciChart.Charting.ActionType.Zoom;
                // A positive or zero delta, such as 120, zooms in; -120 zooms out.
                ChartDirection enumZoom = e.Delta >= 0 ? ChartDirection.ZoomIn : ChartDirection.ZoomOut;
                bIsHandle = OnZoom?.Invoke(enumZoom);
            }
            else
            {
                base.ActionType = SciChart.Charting.ActionType.Pan;
                // Scrolling up (delta ≥ 0) maps to PanLeft, and scrolling down maps to PanRight.
                ChartDirection enumPan = e.Delta >= 0 ? ChartDirection.PanLeft : ChartDirection.PanRight;
                bIsHandle = OnPan?.Invoke(enumPan);
            }

            //判斷未被處理時，才正常執行Zoom
            if (bIsHandle != true)
            {
                //下面兩行主要為不觸及MouseWheelZoomModifier的Zoom功能
                e.Modifier = MouseModifier.None;
                // The base action was set to Zoom or Pan above, so the base performs that action.
                base.OnModifierMouseWheel(e);
            }
        }
    }
}
