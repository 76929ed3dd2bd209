using System;
using System.Globalization;
using System.Windows;

namespace BelneLia.TorroRex.GridControls
{
    /// <summary>
    /// A cell holding a <see cref="double"/>, or no value.
    /// </summary>
    public class DataCellDouble : DataCellBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataCellDouble"/> class with no value.
        /// </summary>
        public DataCellDouble()
            : base(DataRow.DoubleType, null, HorizontalAlignment.Right)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataCellDouble"/> class.
        /// </summary>
        /// <param name="value">The initial value.</param>
        public DataCellDouble(double value)
            : base(DataRow.DoubleType, value, HorizontalAlignment.Right)
        {
        }

        /// <inheritdoc />
        protected override bool TryConvert(object value, out object result)
        {
            result = null;
            var text = value as string;
            if (value == null || (text != null && string.IsNullOrWhiteSpace(text)))
            {
                return true;
            }

            if (value is double)
            {
                result = value;
                return true;
            }

            if (text != null)
            {
                double parsed;
                if (double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out parsed))
                {
                    result = parsed;
                    return true;
                }

                return false;
            }

            try
            {
                result = Convert.ToDouble(value, CultureInfo.CurrentCulture);
                return true;
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException)
            {
                return false;
            }
        }

        /// <inheritdoc />
        protected override string FormatValue(object value)
        {
            return this.FormatNumber((double)value);
        }
    }
}
