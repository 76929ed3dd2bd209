using System;
using System.Globalization;
using System.Windows;

namespace BelneLia.TorroRex.GridControls
{
    /// <summary>
    /// A cell holding an <see cref="int"/>, or no value.
    /// </summary>
    public class DataCellInteger : DataCellBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataCellInteger"/> class with no value.
        /// </summary>
        public DataCellInteger()
            : base(DataRow.Int32Type, null, HorizontalAlignment.Right)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataCellInteger"/> class.
        /// </summary>
        /// <param name="value">The initial value.</param>
        public DataCellInteger(int value)
            : base(DataRow.Int32Type, value, HorizontalAlignment.Right)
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

            if (value is int)
            {
                result = value;
                return true;
            }

            if (text != null)
            {
                int parsed;
                if (int.TryParse(text, NumberStyles.Integer | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out parsed))
                {
                    result = parsed;
                    return true;
                }

                return false;
            }

            try
            {
                result = Convert.ToInt32(value, CultureInfo.CurrentCulture);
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
            return this.FormatNumber((int)value);
        }
    }
}
