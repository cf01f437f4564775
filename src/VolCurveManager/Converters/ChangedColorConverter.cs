/*
 * Maps a ChangedType to a foreground brush: Up and Down take the named brushes from the main
 * window's resources, and every other value gets a fixed brush. Conversion back is always
 * declined.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using VolCurveManager.Enums;

namespace VolCurveManager.Converters
{
    public class ChangedColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing requires a boxed ChangedType, so null or another type throws here.
            switch ((ChangedType)value)
            {
                case ChangedType.Up:
                    {
                        return Application.Current.MainWindow.FindResource("OM_FG_Up");
                    }
                case ChangedType.Down:
                    {
                        return Application.Current.MainWindow.FindResource("OM_FG_Down");
                    }
            }
            // Any value other than Up or Down ends here, with a new brush parsed from the hex
            // literal on each call.
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#D1D1D1"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
