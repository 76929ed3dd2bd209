using System.Windows;

namespace BelneLia.TorroRex.GridControls
{
    /// <summary>
    /// A cell holding a <see cref="bool"/>, or no value.
    /// </summary>
    public class DataCellBoolean : DataCellBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataCellBoolean"/> class with no value.
        /// </summary>
        public DataCellBoolean()
            : base(DataRow.BooleanType, null, HorizontalAlignment.Center)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataCellBoolean"/> class.
        /// </summary>
        /// <param name="value">The initial value.</param>
        public DataCellBoolean(bool value)
            : base(DataRow.BooleanType, value, HorizontalAlignment.Center)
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

            if (value is bool)
            {
                result = value;
                return true;
            }

            bool parsed;
            if (bool.TryParse(value.ToString(), out parsed))
            {
                result = parsed;
                return true;
            }

            return false;
        }

        /// <inheritdoc />
        protected override string FormatValue(object value)
        {
            return value.ToString();
        }
    }
}
