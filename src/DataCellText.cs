using System.Windows;

namespace BelneLia.TorroRex.GridControls
{
    /// <summary>
    /// A cell holding text.
    /// </summary>
    public class DataCellText : DataCellBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataCellText"/> class with no value.
        /// </summary>
        public DataCellText()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataCellText"/> class.
        /// </summary>
        /// <param name="value">The initial text.</param>
        public DataCellText(string value)
            : base(DataRow.StringType, value, HorizontalAlignment.Left)
        {
        }

        /// <inheritdoc />
        protected override bool TryConvert(object value, out object result)
        {
            result = value == null ? null : value.ToString();
            return true;
        }

        /// <inheritdoc />
        protected override string FormatValue(object value)
        {
            return (string)value;
        }
    }
}
