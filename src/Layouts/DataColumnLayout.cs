using System.ComponentModel;
using System.Windows;
using BelneLia.TorroRex.GridControls.Filter;

namespace BelneLia.TorroRex.GridControls.Layouts
{
    /// <summary>
    /// The saved state of one column: display position, visibility, filter and width.
    /// </summary>
    public class DataColumnLayout
    {
        /// <summary>
        /// The <see cref="DisplayIndex"/> of a layout whose column keeps its display position.
        /// </summary>
        internal const int UnsetDisplayIndex = 9999999;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataColumnLayout"/> class with an unset
        /// <see cref="DisplayIndex"/> and no <see cref="RenderedWidth"/>.
        /// </summary>
        public DataColumnLayout()
        {
            this.DisplayIndex = UnsetDisplayIndex;
        }

        /// <summary>
        /// Gets or sets the index of the column in the data source.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Gets or sets the display position of the column, or 9999999 when it was not moved.
        /// Layouts are applied in the order of this value, so unmoved columns come last.
        /// </summary>
        [DefaultValue(UnsetDisplayIndex)]
        public int DisplayIndex { get; set; }

        /// <summary>
        /// Gets or sets the visibility of the column.
        /// </summary>
        public Visibility Visibility { get; set; }

        /// <summary>
        /// Gets or sets the operator of the column filter.
        /// </summary>
        public DataColumnFilterOperator FilterSelectedOperator { get; set; }

        /// <summary>
        /// Gets or sets the operand of the column filter; null means no filter.
        /// </summary>
        [DefaultValue(null)]
        public string FilterSelectedOperand { get; set; }

        /// <summary>
        /// Gets or sets the width the user gave the column, or null when the width was not
        /// changed.
        /// </summary>
        [DefaultValue(null)]
        public double? RenderedWidth { get; set; }
    }
}
