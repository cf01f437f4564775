/*
 * A zoom-extents modifier that also raises an event after a double-click, so listeners can tell a
 * user reset apart from one done in code.
 */
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals;
using SciChart.Core.Utility.Mouse;
using System;

namespace VolCurveManager.Providers
{
    class VolCurveManagerZoomExtentsModifier : ZoomExtentsModifier
    {
        public event Action OnUserZoomExtents;

        public override void OnModifierDoubleClick(ModifierMouseArgs e)
        {
            base.OnModifierDoubleClick(e);

            // Raised after the base double-click handling has run.
            OnUserZoomExtents?.Invoke();
        }
    }
}
