/*
 * Labels strike values on an axis, adding a suffix from a map supplied at construction; strikes
 * not in the map get an empty label. Cursor labels use the same formatting.
 */
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;
using System.Collections.Generic;

namespace VolCurveManager.Providers
{
    public class StrikeAxisLabelProvider : LabelProviderBase
    {
        /// <summary>
        /// This empty map is replaced by the constructor argument, so the caller's dictionary is
        /// the one used, and it must not be null.
        /// </summary>
        private Dictionary<decimal, string> m_mapStrikeSuffix = new Dictionary<decimal, string>();

        public StrikeAxisLabelProvider(Dictionary<decimal,string > mapStrikeSuffix)
        {
            this.m_mapStrikeSuffix = mapStrikeSuffix;
        }

        public override string FormatCursorLabel(IComparable dataValue)
        {
            return FormatLabel(dataValue);
        }

        public override string FormatLabel(IComparable dataValue)
        {
            if (dataValue != null)
            {
                // The axis value arrives as a double and is turned into a decimal key, so 100.0
                // looks up key 100.
                decimal strike = (decimal)(double)dataValue;

                // With the map {100: "C"}, the value 100.0 shows "100C", while 105.0 shows
                // nothing.
                if (m_mapStrikeSuffix.ContainsKey(strike))
                {
                    return string.Format("{0}{1}", strike, m_mapStrikeSuffix[strike]);
                }
            }
            return string.Empty;
        }
    }
}
