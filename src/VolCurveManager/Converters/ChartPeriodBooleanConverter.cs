/*
 * Compares a bound int with the converter parameter for radio-style checks; going back, checked
 * yields the parameter's int and unchecked leaves the source untouched.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace VolCurveManager.Converters
{
    class ChartPeriodBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must parse as an int, for example "5", and value must be a boxed int.
            return (int)value == int.Parse(parameter.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? int.Parse(parameter.ToString()) : Binding.DoNothing;
        }
    }
}
