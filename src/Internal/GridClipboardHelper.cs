/*
 * Provides a grid control's clipboard support: it decides whether copy, cut and paste may run,
 * turns a selection into tab-separated text, parses clipboard text into rows of cell strings,
 * writes pasted text into cells and clears cells after a cut. Copy text is built in two steps: the
 * included rows and columns are worked out as a rectangle in display order, then each row is
 * written with tabs between cells. The two paste routines write values first and then rebuild the
 * grid's selection around the pasted cells. Ctrl+C and Ctrl+V are routed to routed commands
 * through ProcessClipboardKeyDown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using BelneLia.TorroRex.GridControls.EventArgs;

namespace BelneLia.TorroRex.GridControls.Internal
{
	public static class GridClipboardHelper
	{
		/// <summary>
		/// Copying is allowed whenever anything is selected; read-only or empty cells still give
		/// text.
		/// </summary>
		internal static bool CanCopy(GridControl gc)
		{
			return gc.HasSelection;
		}

		/// <summary>
		/// Stores the event's generated text under the plain text format; other formats can be
		/// added to the same ClipboardContents by other handlers.
		/// </summary>
		internal static void DoDefaultCopy(GridControlCopyEventArgs e)
		{
			e.ClipboardContents.Add(DataFormats.Text, e.GenerateTextToCopy());
		}

		/// <summary>
		/// data is the clipboard already split into rows of cell texts, as
		/// GetPlainTextsFromClipboard returns it; an empty list makes the answer false.
		/// </summary>
		internal static bool CanPaste(GridControl gc, IList<IList<string>> data)
		{
			if (gc.HasSelection && CanPasteFromClipboard(gc.DataSource, gc.SelectedRows, gc.SelectedColumns,
				gc.TotalOrderedSelectedCells, data))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Cut is offered if at least one selected cell could be cleared, by the same cell test
		/// CanDelete applies.
		/// </summary>
		public static bool CanCut(GridControl gc)
		{
			if (gc.HasSelection && CanDelete(gc.DataSource, gc.SelectedRows, gc.SelectedColumns, gc.TotalOrderedSelectedCells))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns true on the first selected cell that is writable and not Boolean; Boolean cells
		/// are skipped here and in DefaultClearDataAfterCopyForCut, so a selection of only
		/// check-box cells cannot be cut.
		/// </summary>
		private static bool CanDelete(DataTable table, IEnumerable<DataRow> selectedRows, IEnumerable<DataColumn> selectedColumns,
			IEnumerable<DataCellInfo> totalOrderedSelectedCells)
		{
			if (table == null)
			{
				throw new ArgumentNullException("table");
			}
			if (selectedRows == null)
			{
				throw new ArgumentNullException("selectedRows");
			}
			if (selectedColumns == null)
			{
				throw new ArgumentNullException("selectedColumns");
			}
			if (totalOrderedSelectedCells == null)
			{
				throw new ArgumentNullException("totalOrderedSelectedCells");
			}

			foreach (DataCellInfo dCell in totalOrderedSelectedCells)
			{
				IDataCell dataCell = dCell.Data;
				if ((dataCell != null) && !dataCell.IsReadOnly && (dataCell.ValueType != DataRow.BooleanType))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Writes each target cell that accepts its text and that TryCellPaste lets through, then
		/// makes the pasted cells the new selection.
		/// </summary>
		internal static void DoDefaultPaste(GridControl gc, PasteTargetAreaInfo pasteInfo)
		{
			IEnumerable<PasteCellInfo> pasteCells = pasteInfo.ConvertPastingTarget(gc);

			int i = 0;
			foreach (PasteCellInfo item in pasteCells)
			{
				if (CanPasteToCell(item.CellInfo, item.Text))
				{
					// The running index i is split into a row and column offset inside the
					// selection; with SelectedColumnsCount 3, i = 4 gives row 1, column 1.
					if (gc.TryCellPaste(item.CellInfo.Data, item.Text, (i / pasteInfo.SelectedColumnsCount), (i % pasteInfo.SelectedColumnsCount)))
					{
						item.CellInfo.Data.Parse(item.Text);
					}
				}
				++i;
			}

			// The selection is rebuilt between the lock and UnlockSelectionChanged(true), so the
			// old selection is dropped and every target cell ends up selected, including cells
			// whose paste was refused.
			gc.InternalSelectionHelper.LockSelectionChanged();
			gc.InternalSelectionHelper.DeselectAll();
			foreach (PasteCellInfo item in pasteCells)
			{
				gc.SelectCell(item.CellInfo);
			}
			gc.InternalSelectionHelper.UnlockSelectionChanged(true);
		}

		/// <summary>
		/// Like DoDefaultPaste, but each target is found again by RowIndex and ColumnIndex in
		/// DataSource, and after each cell the dispatcher is pumped so row-level validation can run
		/// before the next cell.
		/// </summary>
		internal static void DoDefaultPasteOneByOne(GridControl gc, PasteTargetAreaInfo pasteInfo)
		{
			IEnumerable<PasteCellInfo> pasteCells = pasteInfo.ConvertPastingTarget(gc);

			int i = 0;
			foreach (PasteCellInfo item in pasteCells)
			{
				// Targets beyond the current row or column count are skipped; validation that
				// removes rows during the paste can shrink the table while this loop runs.
				if (item.RowIndex < gc.DataSource.Rows.Count && item.ColumnIndex < gc.DataSource.Columns.Count)
				{
					var targetRow = gc.DataSource.Rows[item.RowIndex];
					var targetColumn = gc.DataSource.Columns[item.ColumnIndex];
					var targetCell = new DataCellInfo(targetRow, targetColumn);

					if (CanPasteToCell(targetCell, item.Text))
					{
						if (gc.TryCellPaste(item.CellInfo.Data, item.Text, (i / pasteInfo.SelectedColumnsCount), (i % pasteInfo.SelectedColumnsCount)))
						{
							var originalValue = targetCell.Data.Value;
							targetCell.Data.Parse(item.Text);

							// When parsing leaves the value equal to the old one, the displayed
							// text is refreshed by hand so it shows the stored value rather than
							// what was typed before.
							if (Object.Equals(originalValue, targetCell.Data.Value))
							{
								targetCell.Data.InvalidateDisplayText();
							}
						}
					}

					// updating DataSource is an important part of pasting with data validation on
					// it illustrates how application data layer can validate each row after paste and restore values
					// as the data is validated row by row
					gc.Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.DataBind);
				}
				++i;
			}

			gc.InternalSelectionHelper.LockSelectionChanged();
			gc.InternalSelectionHelper.DeselectAll();
			foreach (PasteCellInfo item in pasteCells)
			{
				// The same bounds check is repeated because the table may have changed during the
				// paste loop.
				if (item.RowIndex < gc.DataSource.Rows.Count && item.ColumnIndex < gc.DataSource.Columns.Count)
				{
					var targetRow = gc.DataSource.Rows[item.RowIndex];
					var targetColumn = gc.DataSource.Columns[item.ColumnIndex];
					var targetCell = new DataCellInfo(targetRow, targetColumn);
					gc.SelectCell(targetCell);
				}
			}
			gc.InternalSelectionHelper.UnlockSelectionChanged(true);
		}

		/// <summary>
		/// Only Control alone counts: Ctrl+Shift+C does not match because Modifiers must equal
		/// Control exactly. The key event is not marked handled here.
		/// </summary>
		internal static void ProcessClipboardKeyDown(this IInputElement target, KeyEventArgs keyEventArgs, RoutedCommand copyCommand,
			RoutedCommand pasteCommand = null)
		{
			if (Keyboard.Modifiers == ModifierKeys.Control)
			{
				if (keyEventArgs.Key == Key.C)
				{
					if (copyCommand.CanExecute(null, target))
					{
						copyCommand.Execute(null, target);
					}
				}

				if (pasteCommand != null && keyEventArgs.Key == Key.V)
				{
					if (pasteCommand.CanExecute(null, target))
					{
						pasteCommand.Execute(null, target);
					}
				}
			}
		}

		/// <summary>
		/// Pasting needs at least one selected cell whose row is attached to a table with a grid
		/// control; otherwise nothing happens.
		/// </summary>
		private static void PasteFromClipboard(IEnumerable<DataCellInfo> selectedCells)
		{
			if (selectedCells == null)
			{
				throw new ArgumentNullException("selectedCells");
			}

			IList<IList<string>> clipboardRows = GetPlainTextsFromClipboard();
			if (clipboardRows.Count > 0)
			{
				if (selectedCells.Count() <= 0) return;
				var start = selectedCells.First();

				if (start.Row == null || start.Row.DataTable == null || start.Row.DataTable.GridControl == null)
				{
					return;
				}
				var gridControl = start.Row.DataTable.GridControl;
				// Pasting starts at the first selected cell. Rows advance by table index and
				// columns by display index; the text for a display index that no column holds
				// is skipped.
				int rowOffset = start.Row.DataTable.Rows.IndexOf(start.Row);

				int i = 0;
				foreach (IList<string> rowData in clipboardRows)
				{
					int colindex = 0;
					// Rows past the end of the table are not created; the remaining clipboard rows
					// are dropped.
					if (rowOffset + i >= start.Row.DataTable.Rows.Count) break;
					var targetRow = start.Row.DataTable.Rows[rowOffset + i];

					foreach (string cellText in rowData)
					{
						// Starting at display index 2 in a 5-column table, clipboard cells 0 to 2
						// map to display indexes 2 to 4 and the rest of the row is ignored.
						if (start.Column.DisplayIndex + colindex >= start.Row.DataTable.Columns.Count) break;
						var targetColumn = targetRow.DataTable.Columns.FirstOrDefault(c => c.DisplayIndex == start.Column.DisplayIndex + colindex);

						if (targetColumn != null)
						{
							// TryCellPaste gets the clipboard row and column offset, and the cell
							// is written only if it also passes the read-only and parse checks.
							if (gridControl.TryCellPaste(targetRow[targetColumn], cellText, i, colindex))
							{
								if (!targetRow[targetColumn].IsReadOnly && targetRow[targetColumn].CanParse(cellText))
								{
									targetRow[targetColumn].Parse(cellText);
								}
							}
						}
						++colindex;
					}
					++i;
				}
			}
		}

		/// <summary>
		/// Builds tab-separated text for a copy. Cells inside the included rectangle that are not
		/// selected give empty fields, so selecting (r0,c0) and (r1,c1) yields "v00\t" then a new
		/// line and "\tv11".
		/// </summary>
		public static string GenerateTextToCopy(DataTable table, IEnumerable<DataRow> rows, IEnumerable<DataColumn> columns, IEnumerable<DataCellInfo> cells, bool includeHeader,
			Func<DataColumn, string> columnHeaderTextFunc = null, Dictionary<DataColumn, string> columnPrefixes = null)
		{

			if (table == null)
			{
				throw new ArgumentNullException("table");
			}
			if (rows == null)
			{
				throw new ArgumentNullException("rows");
			}
			if (columns == null)
			{
				throw new ArgumentNullException("columns");
			}
			if (cells == null)
			{
				throw new ArgumentNullException("cells");
			}

			// The inputs are materialised once because they are searched with Contains for every
			// cell below.
			List<DataRow> selectedRows = rows.ToList();
			List<DataColumn> selectedColumns = columns.ToList();
			List<DataCellInfo> selectedCells = cells.ToList();

			List<DataColumn> includedColumns = GetOrderedIncludedColumns(table, selectedRows, selectedColumns, selectedCells);
			List<DataRow> includedRows = GetOrderedIncludedRows(table, selectedRows, selectedColumns, selectedCells);

			StringBuilder sb = new StringBuilder();

			#region header
			if (includeHeader)
			{
				AppendColumnHeaders(sb, includedColumns, columnHeaderTextFunc, columnPrefixes);
			}
			#endregion

			for (int r = 0; r < includedRows.Count; r++)
			{
				DataRow dRow = includedRows[r];
				bool isRowSelected = selectedRows.Contains(dRow);

				bool skipRow = true;
				StringBuilder sbAppend = new StringBuilder();
				// Each row except the first begins with a line break; the first one also does when
				// a header was written.
				if (r > 0 || (r == 0 && sb.Length > 0))
				{
					sbAppend.AppendLine();
				}
				for (int c = 0; c < includedColumns.Count; c++)
				{
					DataColumn dc = includedColumns[c];
					// A cell is written if its row is selected, its column reports
					// IsColumnSelected, or the exact cell is in the selected cells.
					if (isRowSelected || (dc.IsColumnSelected) || selectedCells.Contains(new DataCellInfo(dRow, dc)))
					{

						object value = GridControlHelper.GetDirectValueAt(dRow, dc);

						if (value != null)
						{
							if (columnPrefixes != null && columnPrefixes.ContainsKey(dc))
							{
								sbAppend.Append(columnPrefixes[dc]);
							}
							// A null value writes nothing, not even its column prefix, and leaves
							// the field empty between its tabs.
							sbAppend.Append(GetFormattedText(value.ToString()));
							skipRow = false;
						}

					}
					if (c < includedColumns.Count - 1)
					{
						sbAppend.Append('\t');
					}
				}
				// Every row but the last is kept even when blank; the last row is dropped if none
				// of its cells had a value, so no trailing blank line appears.
				if (r < includedRows.Count - 1 || skipRow == false)
				{
					sb.Append(sbAppend);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Same output as GenerateTextToCopy except that rows holding only line breaks and tabs are
		/// left out and one trailing tab is cut from each kept row.
		/// </summary>
		public static string GenerateTextToCopyAndRemoveEmptyRowsColumns(DataTable table, IEnumerable<DataRow> rows,
			IEnumerable<DataColumn> columns, IEnumerable<DataCellInfo> cells, bool includeHeader,
			Func<DataColumn, string> columnHeaderTextFunc = null, Dictionary<DataColumn, string> columnPrefixes = null)
		{

			if (table == null)
			{
				throw new ArgumentNullException("table");
			}
			if (rows == null)
			{
				throw new ArgumentNullException("rows");
			}
			if (columns == null)
			{
				throw new ArgumentNullException("columns");
			}
			if (cells == null)
			{
				throw new ArgumentNullException("cells");
			}

			List<DataRow> selectedRows = rows.ToList();
			List<DataColumn> selectedColumns = columns.ToList();
			List<DataCellInfo> selectedCells = cells.ToList();

			List<DataColumn> includedColumns = GetOrderedIncludedColumns(table, selectedRows, selectedColumns, selectedCells);
			List<DataRow> includedRows = GetOrderedIncludedRows(table, selectedRows, selectedColumns, selectedCells);

			StringBuilder sb = new StringBuilder();

			#region header
			if (includeHeader)
			{
				AppendColumnHeaders(sb, includedColumns, columnHeaderTextFunc, columnPrefixes);
			}
			#endregion

			for (int r = 0; r < includedRows.Count; r++)
			{
				DataRow dRow = includedRows[r];
				bool isRowSelected = selectedRows.Contains(dRow);

				bool skipRow = true;
				StringBuilder sbAppend = new StringBuilder();
				if (r > 0 || (r == 0 && sb.Length > 0))
				{
					sbAppend.AppendLine();
				}
				for (int c = 0; c < includedColumns.Count; c++)
				{
					DataColumn dc = includedColumns[c];
					if (isRowSelected || (dc.IsColumnSelected) || selectedCells.Contains(new DataCellInfo(dRow, dc)))
					{

						object value = GridControlHelper.GetDirectValueAt(dRow, dc);

						if (value != null)
						{
							if (columnPrefixes != null && columnPrefixes.ContainsKey(dc))
							{
								sbAppend.Append(columnPrefixes[dc]);
							}
							sbAppend.Append(GetFormattedText(value.ToString()));
							skipRow = false;
						}

					}
					if (c < includedColumns.Count - 1)
					{
						sbAppend.Append('\t');
					}
				}
				if (r < includedRows.Count - 1 || skipRow == false)
				{
					// Remove the trailing tabulation character; remove entire rows of empty columns;
					string cpText = sbAppend.ToString();

					// A row like a line break then "\t\t" has nothing left after removing these
					// characters and is dropped; a line break then "a\t" is kept as a line break
					// then "a".
					if (cpText.Replace("\r\n", string.Empty).Replace("\t", string.Empty).Length > 0)
					{
						if (cpText.EndsWith("\t") && cpText.Length > 1) cpText = cpText.Substring(0, cpText.Length - 1);
						sb.Append(cpText);
					}
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// With any selected row the copy spans every visible column; otherwise it is the selected
		/// columns plus the columns of selected cells, without duplicates. Either way the list is
		/// sorted by DisplayIndex.
		/// </summary>
		internal static List<DataColumn> GetOrderedIncludedColumns(DataTable table, List<DataRow> selectedRows, List<DataColumn> selectedColumns, List<DataCellInfo> selectedCells)
		{
			if (table == null)
			{
				throw new ArgumentNullException("table");
			}
			if (selectedRows == null)
			{
				throw new ArgumentNullException("selectedRows");
			}
			if (selectedColumns == null)
			{
				throw new ArgumentNullException("selectedColumns");
			}
			if (selectedCells == null)
			{
				throw new ArgumentNullException("selectedCells");
			}


			if (selectedRows.Count > 0)
			{
				return table.Columns.Where(x => x.Visibility == Visibility.Visible).OrderBy(x => x.DisplayIndex).ToList();
			}
			List<DataColumn> columns = new List<DataColumn>(selectedColumns);
			foreach (DataCellInfo cell in selectedCells)
			{
				if (!columns.Contains(cell.Column))
				{
					columns.Add(cell.Column);
				}
			}
			return columns.OrderBy(x => x.DisplayIndex).ToList();
		}

		/// <summary>
		/// With any selected column the copy spans every row, taken from the grid's BoundRows when
		/// the table has a grid control and from table.Rows otherwise. A missing BoundRows gives no
		/// rows.
		/// </summary>
		internal static List<DataRow> GetOrderedIncludedRows(DataTable table, List<DataRow> selectedRows, List<DataColumn> selectedColumns, List<DataCellInfo> selectedCells)
		{
			if (table == null)
			{
				throw new ArgumentNullException("table");
			}
			if (selectedRows == null)
			{
				throw new ArgumentNullException("selectedRows");
			}
			if (selectedColumns == null)
			{
				throw new ArgumentNullException("selectedColumns");
			}
			if (selectedCells == null)
			{
				throw new ArgumentNullException("selectedCells");
			}


			if (selectedColumns.Count > 0)
			{
				if (table.GridControl != null)
				{
					if (table.GridControl.BoundRows == null)
					{
						return new List<DataRow>();
					}
					return table.GridControl.BoundRows.ToList();
				}
				return table.Rows.ToList();
			}
			// Without selected columns the rows are the selected rows plus the rows of selected
			// cells, without duplicates.
			List<DataRow> rows = new List<DataRow>(selectedRows);
			foreach (DataCellInfo cell in selectedCells)
			{
				if (!rows.Contains(cell.Row))
				{
					rows.Add(cell.Row);
				}
			}
			if (table.GridControl != null)
			{
				List<DataRow> boundRows = table.GridControl.BoundRows == null ? new List<DataRow>() : table.GridControl.BoundRows.ToList();
				// Rows are ordered by their position in BoundRows; a row not found there has index
				// -1 and is placed first.
				return rows.OrderBy(x => boundRows.IndexOf(x)).ToList();
			}
			return rows.OrderBy(x => table.Rows.IndexOf(x)).ToList();
		}

		/// <summary>
		/// Writes one header line with tabs between columns and no line break; GenerateTextToCopy
		/// adds the break before the first data row.
		/// </summary>
		private static void AppendColumnHeaders(StringBuilder sb, IList<DataColumn> selectedColumns, Func<DataColumn, string> columnHeaderTextFunc, Dictionary<DataColumn, string> columnPrefixes)
		{
			for (int c = 0; c < selectedColumns.Count; c++)
			{
				DataColumn dc = selectedColumns[c];

				string headerText = dc.Header;
				if (columnHeaderTextFunc != null)
				{
					// The callback, when given, replaces dc.Header entirely, including with null
					// or blank text.
					headerText = columnHeaderTextFunc(dc);
				}
				// A column that has a prefix gets a leading '#' in its header, unless its header
				// text is blank.
				if (columnPrefixes != null && columnPrefixes.ContainsKey(dc) && !string.IsNullOrWhiteSpace(headerText))
				{
					sb.Append('#');
				}
				sb.Append(GetFormattedText(headerText));
				if (c < selectedColumns.Count - 1)
				{
					sb.Append('\t');
				}
			}

		}

		/// <summary>
		/// Text containing CR or LF is wrapped in double quotes so a multi-line value stays in one
		/// cell, e.g. a line break between "a" and "b" becomes "a", break, "b" inside quotes. Null
		/// and empty text are returned as they are.
		/// </summary>
		private static string GetFormattedText(string text)
		{
			if (!string.IsNullOrEmpty(text))
			{
				if (text.Contains('\r') || text.Contains('\n'))
				{
					return "\"" + text + "\"";
				}
			}
			return text;
		}

		/// <summary>
		/// Checks from the broadest selection down: selected rows, then selected columns, then
		/// single-value paste, then a cell range. Any exception thrown by these checks makes the
		/// answer false.
		/// </summary>
		private static bool CanPasteFromClipboard(DataTable table, IEnumerable<DataRow> selectedRows, IEnumerable<DataColumn> selectedColumns,
			IEnumerable<DataCellInfo> totalOrderedSelectedCells, IList<IList<string>> data)
		{
			if (data != null && data.Count > 0)
			{
				try
				{
					if (selectedRows.FirstOrDefault() != null)
					{
						//paste on rows
						return table.Columns.FirstOrDefault(x => !x.IsReadOnly) != null;
					}
					else
					{
						if (selectedColumns.FirstOrDefault(x => !x.IsReadOnly) != null)
						{
							//paste on columns
							return true;
						}
						else
						{
							// A single clipboard value can fill many cells, so one selected cell
							// that accepts it is enough.
							if (data.Count == 1 && data[0].Count == 1)
							{
								//paste same value to multiple cells
								string text = data[0][0];
								foreach (DataCellInfo dci in totalOrderedSelectedCells)
								{
									if (CanPasteToCell(dci, text))
									{
										return true;
									}
								}
								return false;
							}

							//paste on cell range
							PasteTargetAreaInfo pasteInfo = PasteTargetAreaInfo.Create(table.GridControl, data);
							IEnumerable<PasteCellInfo> pasteCells = pasteInfo.ConvertPastingTarget(table.GridControl);
							foreach (PasteCellInfo item in pasteCells)
							{
								if (CanPasteToCell(item.CellInfo, item.Text))
								{
									return true;
								}
							}
						}
					}
				}
				catch (Exception)
				{
					return false;
				}
				return false;
			}
			return false;
		}

		/// <summary>
		/// The attribute lets the catch below also receive corrupted-state exceptions; any failure
		/// while reading the clipboard leaves str null and an empty list is returned.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		public static IList<IList<string>> GetPlainTextsFromClipboard()
		{
			IList<IList<string>> data = new List<IList<string>>();

			string str = null;
			try
			{
				var dataObject = Clipboard.GetDataObject();
				// Content stored under the grid's own format is preferred; if that object cannot
				// be read, plain text is used.
				if (dataObject.GetFormats().Contains("ClipboardGridCellData"))
				{
					var gridClipboardObject = dataObject.GetData("ClipboardGridCellData") as GridClipboardObject;
					if (gridClipboardObject != null)
						str = gridClipboardObject.Content;
					else if (Clipboard.ContainsText(TextDataFormat.Text))
					{
						str = Clipboard.GetText(TextDataFormat.Text);
					}
				}
				else if (Clipboard.ContainsText(TextDataFormat.Text))
				{
					str = Clipboard.GetText(TextDataFormat.Text);
				}
			}
			catch (Exception)
			{ }

			if (!string.IsNullOrWhiteSpace(str))
			{
				// Rows are split on '\n' only; the '\r' of a CRLF line end stays on the last cell
				// and is removed by Trim. Empty pieces, such as the one after a final line end,
				// add no row.
				string[] rows = str.Split('\n');

				foreach (string row in rows)
				{
					if (!string.IsNullOrEmpty(row))
					{
						IList<string> rowData = new List<string>();
						string[] cells = row.Split('\t');
						foreach (string cell in cells)
						{
							if (cell != null)
							{
								// Trim also removes leading and trailing spaces inside each cell,
								// so " 5 " pastes as "5".
								rowData.Add(cell.Trim());
							}
							else
							{
								rowData.Add(cell);
							}
						}
						data.Add(rowData);
					}
				}
			}
			return data;
		}

		/// <summary>
		/// A cell takes pasted text only if it exists, is writable and can parse the text.
		/// </summary>
		private static bool CanPasteToCell(DataCellInfo dci, string text)
		{
			IDataCell dataCell = dci.Data;
			return (dataCell != null) && !dataCell.IsReadOnly && dataCell.CanParse(text);
		}

		/// <summary>
		/// Works on a copy of the selected cells taken before any value is cleared. Cells that pass
		/// the cut test but have an ItemsSource and are not editable combos keep their value.
		/// </summary>
		internal static void DefaultClearDataAfterCopyForCut(GridControl gc)
		{
			foreach (DataCellInfo dCell in gc.TotalOrderedSelectedCells.ToList())
			{
				IDataCell dataCell = dCell.Data;
				if ((dataCell != null) && !dataCell.IsReadOnly && (dataCell.ValueType != DataRow.BooleanType))
				{
					if (dataCell.ItemsSource == null || dataCell.IsComboEditable)
					{
						dataCell.ClearValue();
					}
				}
			}
		}
	}

	/// <summary>
	/// Describes one paste target: RowIndex and ColumnIndex index DataSource in
	/// DoDefaultPasteOneByOne, while CellInfo is the cell DoDefaultPaste writes and Text is the
	/// clipboard text for it.
	/// </summary>
	internal class PasteCellInfo
	{
		public int RowIndex { get; set; }
		public int ColumnIndex { get; set; }
		public DataCellInfo CellInfo { get; set; }
		public string Text { get; set; }
	}

	internal class NumberSelectionInfo
	{
		public int StartRowIndex { get; set; }
		public int StartColumnIndex { get; set; }

		public int SelectedRowsCount { get; set; }
		public int SelectedColumnsCount { get; set; }
	}
}
