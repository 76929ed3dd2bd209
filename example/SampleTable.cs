using System.Collections.Generic;

namespace BelneLia.TorroRex.GridControls.Example
{
    /// <summary>
    /// A table whose columns repeat five kinds: text, integer, double, Boolean and a combo column.
    /// Its cells are made when the grid first asks for them.
    /// </summary>
    internal class SampleTable : DataTable
    {
        private static readonly string[] Colors = { "Red", "Green", "Blue" };

        /// <summary>
        /// Initializes a new instance of the <see cref="SampleTable"/> class.
        /// </summary>
        /// <param name="rowCount">The number of rows.</param>
        /// <param name="columnCount">The number of columns.</param>
        /// <param name="spanFirstHeader">Whether the first column's header spans the second column too.</param>
        public SampleTable(int rowCount, int columnCount, bool spanFirstHeader)
            : base(CreateColumns(columnCount, spanFirstHeader))
        {
            this.UpdateDataRange(rowCount);
        }

        /// <summary>
        /// Makes the cell of a row and a column from their positions.
        /// </summary>
        protected override IDataCell OnCellValueQueried(DataRow row, DataColumn column)
        {
            int rowIndex = this.Rows.IndexOf(row);
            int columnIndex = this.Columns.IndexOf(column);
            switch (columnIndex % 5)
            {
                case 0:
                    return DataRow.CreateDataCell("Item " + (rowIndex + 1));
                case 1:
                    return DataRow.CreateDataCell((rowIndex * 10) + columnIndex);
                case 2:
                    return DataRow.CreateDataCell(rowIndex * 1.25);
                case 3:
                    return DataRow.CreateDataCell(rowIndex % 2 == 0);
                default:
                    return DataRow.CreateDataCell(Colors[rowIndex % Colors.Length]);
            }
        }

        private static IEnumerable<DataColumn> CreateColumns(int columnCount, bool spanFirstHeader)
        {
            var columns = new List<DataColumn>();
            for (int i = 0; i < columnCount; i++)
            {
                switch (i % 5)
                {
                    case 0:
                        columns.Add(new DataColumn { Header = "Name " + i, DefaultDataType = typeof(string) });
                        break;
                    case 1:
                        columns.Add(new DataColumn { Header = "Count " + i, DefaultDataType = typeof(int) });
                        break;
                    case 2:
                        columns.Add(new DataColumn { Header = "Amount " + i, DefaultDataType = typeof(double?), ValueDisplayFormat = "F2" });
                        break;
                    case 3:
                        columns.Add(new DataColumn { Header = "Active " + i, DefaultDataType = typeof(bool) });
                        break;
                    default:
                        columns.Add(new DataColumn { Header = "Color " + i, DefaultDataType = typeof(string), CellsItemsSource = Colors });
                        break;
                }
            }

            if (spanFirstHeader)
            {
                columns[0].HeaderColumnSpan = 2;
            }

            return columns;
        }
    }
}
