/*
 * Formats Y axis and cursor labels as plain numbers with two decimals, so 12.5 becomes "12.50";
 * null gives "".
 */
using System;
using SciChart.Charting.Visuals.Axes.LabelProviders;

namespace VolCurveManager.Providers
{
    class YAxisLabelProviderRaw : LabelProviderBase
    {
        public override string FormatCursorLabel(IComparable dataValue)
        {
            return FormatLabel(dataValue);
        }

        public override string FormatLabel(IComparable dataValue)
        {
            if (dataValue != null)
            {
                // "F2" uses the current culture's decimal separator.
                return ((double)dataValue).ToString("F2");
            }
            return string.Empty;
        }
    }
}
