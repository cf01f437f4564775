/*
 * Picks a foreground brush for a bound string by looking for a minus sign, taking the down or up
 * brush from the main window's resources. Conversion back to the source is always declined.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace VolCurveManager.Converters
{
    class ChangedColorByPriceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // The cast needs a string, so any other non-null value type throws here.
                var strValue = (string)value;
                // Any '-' anywhere in the text counts, so "-0.5" gets the down brush and "0.5" or
                // "" gets the up brush.
                if (strValue.Contains('-'))
                {
                    return Application.Current.MainWindow.FindResource("OM_FG_Down");
                }
                else
                {
                    return Application.Current.MainWindow.FindResource("OM_FG_Up");
                }
            }
            // For null the target keeps its current value.
            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
