/*
 * Formats axis and cursor labels on a category axis as time of day; a null value gives an empty
 * label.
 */
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;

namespace VolCurveManager.Providers
{
    public class CategoryDateTimeAxisLabelProvider : LabelProviderBase
    {
        public override string FormatCursorLabel(IComparable dataValue)
        {
            return FormatLabel(dataValue);
        }

        public override string FormatLabel(IComparable dataValue)
        {
            if (dataValue != null)
            {
                // The data value must be a boxed DateTime, so a 14:05:09 point shows "14:05:09"
                // with the date left out.
                return ((DateTime)dataValue).ToString("HH:mm:ss");
            }
            return string.Empty;
        }
    }

}
