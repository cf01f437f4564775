/*
 * Maps a column index, given as the converter parameter, to a flag in a List<bool>. It writes flag
 * changes back into the first list the converter ever received.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace VolCurveManager.Converters
{
    internal class ColumnVisibilityConverter : IValueConverter
    {
        private List<bool> m_arrVisible;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            List<bool> arrRefresh = (List<bool>)value;
            int nIndex = int.Parse(parameter.ToString());

            if (null == m_arrVisible)
            {
                // Only the first list seen is stored. Later lists are read but not kept, so
                // ConvertBack always edits that first list.
                m_arrVisible = arrRefresh;
            }

            if (arrRefresh.Count > nIndex)
            {
                return arrRefresh[nIndex];
            }
            else
            {
                // An index past the end of the list yields true. For example, parameter 3 with a
                // two-flag list gives true.
                return true;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int nIndex = int.Parse(parameter.ToString());
            if (null != m_arrVisible && m_arrVisible.Count > nIndex)
            {
                m_arrVisible[nIndex] = (bool)value;
            }
            return Binding.DoNothing;
        }
    }
}
