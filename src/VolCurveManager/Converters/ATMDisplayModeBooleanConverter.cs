/*
 * Lets a boolean control bind to an ATMDisplayMode value. The control reads true when the bound
 * value equals the mode given as the converter parameter.
 */
using System;
using System.Windows.Data;
using VolCurveManager.Enums;

namespace VolCurveManager.Converters
{
    internal class ATMDisplayModeBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ATMDisplayMode enumDisplayMode_Value = (ATMDisplayMode)value;
            ATMDisplayMode enumDisplayMode_Param = (ATMDisplayMode)parameter;
            return (enumDisplayMode_Value == enumDisplayMode_Param);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Clearing a control writes nothing back, because Binding.DoNothing leaves the source
            // unchanged. So only a control turning true sets the mode.
            return (bool)value ? (ATMDisplayMode)parameter : Binding.DoNothing;
        }
    }
}
