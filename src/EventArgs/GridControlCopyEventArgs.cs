/*
 * Holds the state for one copy operation. Handlers fill ClipboardContents with format-name/value
 * pairs and can adjust per-column prefixes and header text. The Generate* methods turn the grid's
 * current selection into text through GridClipboardHelper. The header-inclusion choice comes from
 * the grid's ClipboardCopyMode and column selection. SendToClipboard then writes every non-null
 * entry to the system clipboard in one DataObject.
 */
namespace BelneLia.TorroRex.GridControls.EventArgs
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows;
    using BelneLia.TorroRex.GridControls.Filter;
    using BelneLia.TorroRex.GridControls.Internal;

    public class GridControlCopyEventArgs : GridControlEventArgs
    {
        /// <summary>
        /// Keys are clipboard format names and values are the data for each format. SendToClipboard
        /// skips entries whose value is null.
        /// </summary>
        public Dictionary<string, object> ClipboardContents { get; private set; }

        /// <summary>
        /// Passed unchanged to GridClipboardHelper for every text generation call.
        /// </summary>
        public Dictionary<DataColumn, string> ColumnPrefixes { get; private set; }

        public System.Func<DataColumn, string> ColumnHeaderTextFunc { get; set; }

        /// <summary>
        /// Derived from ClipboardCopyMode each time it is read. IncludeHeader gives true.
        /// IncludeHeaderOnlyWhenColumnSelected gives true only when at least one column is
        /// selected. Every other mode gives false.
        /// </summary>
        public bool ResolvedIncludeHeader
        {
            get
            {
                if (this.GridControl.ClipboardCopyMode == GridControlClipboardCopyMode.IncludeHeader)
                    return true;
                if (this.GridControl.ClipboardCopyMode == GridControlClipboardCopyMode.IncludeHeaderOnlyWhenColumnSelected)
                {
                    // FirstOrDefault returning non-null stands in for "at least one selected
                    // column".
                    if (this.GridControl.SelectedColumns.FirstOrDefault() != null)
                        return true;
                }

                return false;
            }
        }

        public GridControlCopyEventArgs(GridControl gridControl, RoutedEvent routedEvent, object source)
            : base(gridControl, routedEvent, source)
        {
            this.ClipboardContents = new Dictionary<string, object>();

            this.ColumnPrefixes = new Dictionary<DataColumn, string>();
        }

        /// <summary>
        /// Builds the copy text from the grid's current data source and its selected rows, columns
        /// and cells, together with the header choice, header function and prefixes held here.
        /// </summary>
        public string GenerateTextToCopy()
        {
            return GridClipboardHelper.GenerateTextToCopy(this.GridControl.DataSource, this.GridControl.SelectedRows, this.GridControl.SelectedColumns, this.GridControl.SelectedCells,
                this.ResolvedIncludeHeader, this.ColumnHeaderTextFunc, this.ColumnPrefixes);
        }

        /// <summary>
        /// Same inputs as GenerateTextToCopy, but delegates to the helper variant that removes
        /// empty rows and columns.
        /// </summary>
        public string GenerateTextToCopyAndRemoveEmptyRowsColumns()
        {
            return GridClipboardHelper.GenerateTextToCopyAndRemoveEmptyRowsColumns(this.GridControl.DataSource, this.GridControl.SelectedRows, this.GridControl.SelectedColumns, this.GridControl.SelectedCells,
                this.ResolvedIncludeHeader, this.ColumnHeaderTextFunc, this.ColumnPrefixes);
        }

        /// <summary>
        /// Static pass-through, so handlers can get the column order the helper uses without
        /// holding an instance.
        /// </summary>
        public static List<DataColumn> GetOrderedIncludedColumns(DataTable table, List<DataRow> selectedRows,
            List<DataColumn> selectedColumns, List<DataCellInfo> selectedCells)
        {
            return GridClipboardHelper.GetOrderedIncludedColumns(table, selectedRows, selectedColumns, selectedCells);
        }

        public static List<DataRow> GetOrderedIncludedRows(DataTable table, List<DataRow> selectedRows,
            List<DataColumn> selectedColumns, List<DataCellInfo> selectedCells)
        {
            return GridClipboardHelper.GetOrderedIncludedRows(table, selectedRows, selectedColumns, selectedCells);
        }

        /// <summary>
        /// Does nothing when no contents were added. Otherwise it packs every entry into one
        /// DataObject so all formats reach the clipboard together.
        /// </summary>
        internal void SendToClipboard()
        {
            if (this.ClipboardContents.Count > 0)
            {
                var dataObject = new DataObject();

                foreach (var item in ClipboardContents)
                {
                    if (item.Value != null)
                        dataObject.SetData(DataFormats.GetDataFormat(item.Key).Name, item.Value);
                }

                try
                {
                    // The second argument asks the clipboard to keep the data after the
                    // application exits.
                    Clipboard.SetDataObject(dataObject, true);
                }
                catch (COMException)
                {
                    // A COMException from the first attempt gets exactly one retry. Any exception
                    // from the retry is swallowed, so callers never see a clipboard failure.
                    try
                    {
                        Clipboard.SetDataObject(dataObject, true);
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
