/*
 * Turns a grid header's text into its tooltip. Four straddle header captions are looked up as
 * localized strings through the module's language support. Any other header, including null, is
 * returned as the original value.
 */
using System;
using System.Windows.Data;

namespace VolCurveManager.Converters
{
    internal class DataGridHeaderTooltipConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value becomes a null string, which matches no case and falls through to
            // return value unchanged.
            string strHeader = (null != value) ? value.ToString() : null;

            switch (strHeader)
            {
                case "STD":
                    return VolCurveManagerModule.m_objLanguageSupport.GetString("VolCurveManager.Straddle");
                case "STD Chg(%)":
                    return VolCurveManagerModule.m_objLanguageSupport.GetString("VolCurveManager.StraddleChg");
                case "STD TV":
                    return VolCurveManagerModule.m_objLanguageSupport.GetString("VolCurveManager.ATV");
                case "STD TV Chg(%)":
                    return VolCurveManagerModule.m_objLanguageSupport.GetString("VolCurveManager.ATVPercent");
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only, so tooltip text never writes back to the header.
            return Binding.DoNothing;
        }
    }
}
