namespace BelneLia.TorroRex.GridControls.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Converts a bool to its opposite, in both directions. Example: a cell's IsReadOnly of true
    /// gives an IsTabStop of false. A value that is not a bool gives
    /// <see cref="DependencyProperty.UnsetValue"/>, so the binding falls back to its fallback or
    /// default value.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(bool))]
    public class BooleanInvertConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Invert(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Invert(value);
        }

        private static object Invert(object value)
        {
            if (value is bool)
            {
                return !(bool)value;
            }

            return DependencyProperty.UnsetValue;
        }
    }
}
