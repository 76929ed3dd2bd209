using System.Collections.ObjectModel;

namespace BelneLia.TorroRex.GridControls.Bindings
{
    /// <summary>
    /// A row that keeps the business object it was made from, so that callers can get the whole
    /// object back, including values of columns the grid does not show.
    /// </summary>
    public class BindingDataRow : DataRow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BindingDataRow"/> class with the specific
        /// parent <see cref="DataTable"/>, list of <see cref="DataColumn"/>s and data item.
        /// </summary>
        /// <param name="parentDataTable">The specific parent <see cref="DataTable"/>; must not be null.</param>
        /// <param name="columns">The specific list of <see cref="DataColumn"/>s; must not be null.</param>
        /// <param name="dataItem">The business object this row stands for.</param>
        public BindingDataRow(DataTable parentDataTable, ReadOnlyCollection<DataColumn> columns, object dataItem)
            : base(parentDataTable, columns)
        {
            this.DataItem = dataItem;
        }

        /// <summary>
        /// Gets the business object this row stands for.
        /// </summary>
        public object DataItem { get; private set; }
    }
}
