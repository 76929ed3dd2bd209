namespace BelneLia.TorroRex.GridControls.Filter
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using BelneLia.TorroRex.GridControls.Internal;

    /// <summary>
    /// Shows a <see cref="DataColumnFilterOperator"/> as its image or its text.
    /// </summary>
    internal sealed class FilterOperatorConverter : IValueConverter
    {
        /// <summary>
        /// Gets or sets a value indicating whether the operator converts to its image rather than its text.
        /// </summary>
        public bool ConvertsToImage { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DataColumnFilterOperator))
            {
                return null;
            }

            var filterOperator = (DataColumnFilterOperator)value;
            return this.ConvertsToImage ? (object)FilterHelper.GetFilterOperatorImage(filterOperator) : FilterHelper.GetFilterOperatorText(filterOperator);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
