/*
 * Formats Y axis and cursor labels as a number with two decimals and a percent sign, without
 * scaling: 12.5 becomes "12.50%".
 */
using System;
using SciChart.Charting.Visuals.Axes.LabelProviders;

namespace VolCurveManager.Providers
{
    public class YAxisLabelProviderPercentage : LabelProviderBase
    {
        public override string FormatCursorLabel(IComparable dataValue)
        {
            return FormatLabel(dataValue);
        }

        public override string FormatLabel(IComparable dataValue)
        {
            if (dataValue != null)
            {
                // The value must be a boxed double; any other numeric type throws here.
                return ((double)dataValue).ToString("0.00") + "%";
            }
            return string.Empty;
        }
    }
}
