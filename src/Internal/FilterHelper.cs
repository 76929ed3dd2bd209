/*
 * Computes which rows of the grid's data source pass the column filters, supplies the operand
 * values and default operators a column filter can offer, and maps each operator to its image and
 * display text. Each column's Filter holds a SelectedOperand and a SelectedOperator.
 * GetFilteredRows pairs them and sends every cell test through the data source's
 * CanCellPassFilter, while the instance CanCellPassFilter and the static CanPassFilter here do the
 * value comparison itself. DoDefaultFiltering pushes the filtered rows into the grid, but hands
 * off to the sort helper when a sort is active. ClearFilterings resets the columns while
 * IsFilterChangedUpdateLocked is held true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using BelneLia.TorroRex.GridControls.Filter;
using BelneLia.TorroRex.GridControls.Properties;
using Resources = BelneLia.TorroRex.GridControls.Properties.Resources;

namespace BelneLia.TorroRex.GridControls.Internal
{
    internal class FilterHelper
    {
        /// <summary>
        /// Owning grid control, never null after construction. Every method reads DataSource and
        /// DataGrid from it at call time, so a replaced source is picked up without rebuilding this
        /// helper.
        /// </summary>
        private readonly GridControl _gc;

        /// <summary>
        /// True when at least one column has a SelectedOperand that is not null, empty or
        /// whitespace. The operator is not checked, and with no data source the answer is false.
        /// </summary>
        public bool HasFiltering
        {
            get
            {
                if (_gc.DataSource != null)
                {
                    return _gc.DataSource.Columns.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.Filter.SelectedOperand)) != null;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets whether the filter changed event handling is locked.
        /// </summary>
        public bool IsFilterChangedUpdateLocked { get; private set; }

        /// <summary>
        /// Throws ArgumentNullException for a null grid, which lets the other members use _gc
        /// without checking it.
        /// </summary>
        public FilterHelper(GridControl gc)
        {
            if (null == gc)
            {
                throw new ArgumentNullException("gc");
            }

            _gc = gc;
        }

        /// <summary>
        /// Gets the operands of the column filter.
        /// </summary>
        /// <param name="column">The target column.</param>
        /// <returns>A list contains all operands.</returns>
        public IList<string> GetColumnFilterOperands(DataColumn column)
        {
            // A data source is required. Operands come from the first source that applies: fixed
            // True/False strings for boolean columns, then whatever OnFilterOperandsQueried
            // returns, then the column's CellsItemsSource, and only then a scan of the rows.
            if (null == _gc.DataSource)
            {
                throw new InvalidOperationException(Resources.ErrorSourceIsEmpty);
            }

            // Boolean columns skip the callback and return before the sort below, so the order
            // stays True then False.
            if (column.DefaultDataType == DataRow.BooleanType)
            {
                return new List<string>() { bool.TrueString, bool.FalseString };
            }

            // Only a null from the callback moves on to the fallbacks. A non-null empty list is
            // kept and sorted as it is.
            var result = _gc.DataSource.OnFilterOperandsQueried(column);
            if (null == result)
            {
                if (null != column.CellsItemsSource)
                {
                    // Each CellsItemsSource item becomes its ToString text, and duplicates are not
                    // removed on this path.
                    result = column.CellsItemsSource.Cast<object>().Select(x => x.ToString()).ToList();
                }
                else
                {
                    _gc.DataSource.EnsureAllRowsData();

                    result = new List<string>();
                    // The scan reads every source row, so values hidden by an active filter can
                    // still be chosen.
                    foreach (var row in _gc.DataSource.Rows)
                    {
                        var cell = row[column];
                        if (cell != null)
                        {
                            var value = cell.ValueAsString;
                            // Null cells are skipped, and Contains keeps only the first occurrence
                            // of each text. Rows with texts b, a, b give [b, a] here and [a, b]
                            // after the sort. The search is linear, so the work grows with rows
                            // times distinct values.
                            if (!result.Contains(value))
                            {
                                result.Add(value);
                            }
                        }
                    }
                }
            }

            if (result != null)
            {
                // The list is copied before sorting, so a list returned by the callback is not
                // reordered in place. The sort uses the default string comparer, which follows the
                // current culture.
                var sorted = result.ToList();
                sorted.Sort();
                return sorted;
            }

            return result;
        }

        /// <summary>
        /// Clears all fields of the DataColumnFilter.
        /// </summary>
        public void ClearColumnsFilterOperands()
        {
            // Keeps every SelectedOperand, resets only the available operand lists, and raises no
            // OnFilteringChanged.
            this.ClearFilterings(false, false);
        }

        /// <summary>
        /// Clears all fields of the DataColumnFilter.
        /// </summary>
        /// <param name="forceUpdate">True to update immediately, False to update asynchronously.</param>
        /// <param name="resetCurrentOperand">Whether to reset current operand value.</param>
        public void ClearFilterings(bool forceUpdate, bool resetCurrentOperand)
        {
            // The flag is held for the whole reset loop and released before the single
            // OnFilteringChanged call below.
            this.IsFilterChangedUpdateLocked = true;

            if (null != _gc.DataSource)
            {
                foreach (var column in _gc.DataSource.Columns)
                {
                    if (resetCurrentOperand)
                    {
                        column.Filter.SelectedOperand = null;
                    }

                    // Runs for every column, whether or not resetCurrentOperand is set.
                    column.Filter.ResetAvailableOperands();
                }
            }

            this.IsFilterChangedUpdateLocked = false;

            // With forceUpdate false, this method raises no change notification of its own.
            if (forceUpdate && null != _gc.DataSource)
            {
                _gc.DataSource.OnFilteringChanged();
            }
        }

        public void DoDefaultFiltering()
        {
            // Does nothing unless both the inner DataGrid and a data source exist. Selection is
            // reset before the shown rows are replaced.
            if (null != _gc.DataGrid && null != _gc.DataSource)
            {
                _gc.InternalSelectionHelper.ResetSelection();

                // When any sort is active, DoDefaultSorting is called instead and GetFilteredRows
                // is not called here.
                if (_gc.SortingInfo.SortedItems.Count > 0)
                {
                    _gc.InternalSortHelper.DoDefaultSorting();
                }
                else
                {
                    var result = this.GetFilteredRows();
                    if (null != result)
                    {
                        _gc.DirectlySetItemsSource(result);
                    }
                }
            }
        }

        public IList<DataRow> GetFilteredRows()
        {
            // Operands are read once per call into column/operand pairs, so every row is tested
            // against the same snapshot.
            var filters = _gc.DataSource.FilteredColumn.Select(column => new KeyValuePair<DataColumn, string>(column, column.Filter.SelectedOperand)).ToList();
            if (0 == filters.Count)
            {
                // With no filtered columns, the source's own Rows collection is returned, not a
                // copy.
                return _gc.DataSource.Rows;
            }

            var result = new List<DataRow>();
            foreach (var row in _gc.DataSource.Rows)
            {
                var pass = true;
                foreach (var filter in filters)
                {
                    // A row is kept only if it passes every filter. A null operand disables that
                    // column's filter, and the loop stops at the first column that fails. Each
                    // test goes through the source's CanCellPassFilter.
                    if (filter.Value != null && !_gc.DataSource.CanCellPassFilter(new DataCellInfo(row, filter.Key), filter.Value, filter.Key.Filter.SelectedOperator))
                    {
                        pass = false;
                        break;
                    }
                }

                if (pass)
                {
                    result.Add(row);
                }
            }

            return result;
        }

        /// <summary>
        /// The cell value comes from the grid's cell value helper. Only the Equal operator gets a
        /// second try against the cell's ValueAsString text; NotEqual and the ordering operators
        /// keep the first result.
        /// </summary>
        public bool CanCellPassFilter(DataCellInfo cell, string filterOperand, DataColumnFilterOperator filterOperator)
        {
            var cellValue = _gc.InternalCellValueHelper.GetCellValue(cell.Row, cell.Column);
            var passed = CanPassFilter(cellValue, filterOperand, filterOperator);
            if (!passed && filterOperator.Equals(DataColumnFilterOperator.Equal))
            {
                // If don't pass we need try the cell string value.
                // As affected by the values type, in the same column, the filtered values and the display values maybe not one.
                // e.g. There are two cells both Number type, 0.0 and 0.0. The filtered value type is String "0.0", when filter the column, the value be filtered out.
                return CanPassFilter(cell.Data.ValueAsString, filterOperand, filterOperator);
            }

            return passed;
        }

        /// <summary>
        /// filterOperand must not be null, because Equals is called on it before anything else. The
        /// GridControl_ColumnFilter_Blanks operand matches a null cell or an empty-string cell
        /// under any operator, including NotEqual.
        /// </summary>
        public static bool CanPassFilter(object cellValue, string filterOperand, DataColumnFilterOperator filterOperator)
        {
            if ((cellValue == null || string.Empty.Equals(cellValue)) && filterOperand.Equals(Resources.GridControl_ColumnFilter_Blanks))
            {
                return true;
            }

            // Apart from the blanks case, a null cell fails every operator, even NotEqual and the
            // negated text operators.
            if (null == cellValue)
            {
                return false;
            }

            switch (filterOperator)
            {
                case DataColumnFilterOperator.Equal:
                    // The equality and ordering operators read only the sign of ParseCompare(cell,
                    // operand). A positive result passes GreaterThan, GreaterThanOrEqual and
                    // NotEqual and fails the rest.
                    return 0 == GenericObjectComparer.ParseCompare(cellValue, filterOperand);

                case DataColumnFilterOperator.NotEqual:
                    return 0 != GenericObjectComparer.ParseCompare(cellValue, filterOperand);

                case DataColumnFilterOperator.GreaterThan:
                    return 0 < GenericObjectComparer.ParseCompare(cellValue, filterOperand);

                case DataColumnFilterOperator.GreaterThanOrEqual:
                    return 0 <= GenericObjectComparer.ParseCompare(cellValue, filterOperand);

                case DataColumnFilterOperator.LessThan:
                    return 0 > GenericObjectComparer.ParseCompare(cellValue, filterOperand);

                case DataColumnFilterOperator.LessThanOrEqual:
                    return 0 >= GenericObjectComparer.ParseCompare(cellValue, filterOperand);

                case DataColumnFilterOperator.StartsWith:
                    // The starts-with and ends-with tests, and their negations, ignore case under
                    // the current culture.
                    return cellValue.ToString().StartsWith(filterOperand, StringComparison.CurrentCultureIgnoreCase);

                case DataColumnFilterOperator.EndsWith:
                    return cellValue.ToString().EndsWith(filterOperand, StringComparison.CurrentCultureIgnoreCase);

                case DataColumnFilterOperator.Contains:
                    // Contains and NotContains upper-case both sides with the invariant culture. A
                    // cell of Apple with operand pL passes Contains, because APPLE contains PL.
                    return cellValue.ToString().ToUpperInvariant().Contains(filterOperand.ToUpperInvariant());

                case DataColumnFilterOperator.NotStartsWith:
                    return !cellValue.ToString().StartsWith(filterOperand, StringComparison.CurrentCultureIgnoreCase);

                case DataColumnFilterOperator.NotEndsWith:
                    return !cellValue.ToString().EndsWith(filterOperand, StringComparison.CurrentCultureIgnoreCase);

                case DataColumnFilterOperator.NotContains:
                    return !cellValue.ToString().ToUpperInvariant().Contains(filterOperand.ToUpperInvariant());

                // Any operator value outside the listed ones fails every cell.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Offers Equal and NotEqual for bool, the six comparison operators for int, double and
        /// double?, and Equal plus Contains for any other type. The type checks are exact, so
        /// string, long or int? fall to the last branch. The starts-with, ends-with and negated
        /// text operators are never offered here, even though CanPassFilter handles them.
        /// </summary>
        public static IEnumerable<DataColumnFilterOperator> GetDefaultFilterOperators(DataColumn column)
        {
            if (null == column)
            {
                throw new ArgumentNullException("column");
            }

            var result = new List<DataColumnFilterOperator>();
            if (column.DefaultDataType == typeof(bool))
            {
                result.Add(DataColumnFilterOperator.Equal);
                result.Add(DataColumnFilterOperator.NotEqual);
            }
            else if (column.DefaultDataType == typeof(int))
            {
                result.Add(DataColumnFilterOperator.Equal);
                result.Add(DataColumnFilterOperator.NotEqual);
                result.Add(DataColumnFilterOperator.GreaterThan);
                result.Add(DataColumnFilterOperator.GreaterThanOrEqual);
                result.Add(DataColumnFilterOperator.LessThan);
                result.Add(DataColumnFilterOperator.LessThanOrEqual);
            }
            else if (column.DefaultDataType == typeof(double) || column.DefaultDataType == typeof(double?))
            {
                result.Add(DataColumnFilterOperator.Equal);
                result.Add(DataColumnFilterOperator.NotEqual);
                result.Add(DataColumnFilterOperator.GreaterThan);
                result.Add(DataColumnFilterOperator.GreaterThanOrEqual);
                result.Add(DataColumnFilterOperator.LessThan);
                result.Add(DataColumnFilterOperator.LessThanOrEqual);
            }
            else
            {
                result.Add(DataColumnFilterOperator.Equal);
                result.Add(DataColumnFilterOperator.Contains);
            }

            return result;
        }

        /// <summary>
        /// Maps each of the twelve operators to its ImageSourceHelper image; any other value yields
        /// null.
        /// </summary>
        public static ImageSource GetFilterOperatorImage(DataColumnFilterOperator fo)
        {
            switch (fo)
            {
                case DataColumnFilterOperator.Equal:
                    return ImageSourceHelper.EqualTo;

                case DataColumnFilterOperator.NotEqual:
                    return ImageSourceHelper.NotEqualTo;

                case DataColumnFilterOperator.GreaterThan:
                    return ImageSourceHelper.GreaterThan;

                case DataColumnFilterOperator.GreaterThanOrEqual:
                    return ImageSourceHelper.GreaterThanOrEqualTo;

                case DataColumnFilterOperator.LessThan:
                    return ImageSourceHelper.LessThan;

                case DataColumnFilterOperator.LessThanOrEqual:
                    return ImageSourceHelper.LessThanOrEqualTo;

                case DataColumnFilterOperator.Contains:
                    return ImageSourceHelper.Contains;

                case DataColumnFilterOperator.NotContains:
                    return ImageSourceHelper.DoesNotContain;

                case DataColumnFilterOperator.StartsWith:
                    return ImageSourceHelper.StartsWith;

                case DataColumnFilterOperator.NotStartsWith:
                    return ImageSourceHelper.DoesNotStartWith;

                case DataColumnFilterOperator.EndsWith:
                    return ImageSourceHelper.EndsWith;

                case DataColumnFilterOperator.NotEndsWith:
                    return ImageSourceHelper.DoesNotEndWith;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Covers the same twelve cases as GetFilterOperatorImage and returns the localised
        /// resource text; any other value yields null.
        /// </summary>
        public static string GetFilterOperatorText(DataColumnFilterOperator fo)
        {
            switch (fo)
            {
                case DataColumnFilterOperator.Equal:
                    return Resources.FilterOperator_Equals;

                case DataColumnFilterOperator.NotEqual:
                    return Resources.FilterOperator_NotEquals;

                case DataColumnFilterOperator.GreaterThan:
                    return Resources.FilterOperator_GreaterThan;

                case DataColumnFilterOperator.GreaterThanOrEqual:
                    return Resources.FilterOperator_GreaterThanOrEqualTo;

                case DataColumnFilterOperator.LessThan:
                    return Resources.FilterOperator_LessThan;

                case DataColumnFilterOperator.LessThanOrEqual:
                    return Resources.FilterOperator_LessThanOrEqualTo;

                case DataColumnFilterOperator.Contains:
                    return Resources.FilterOperator_Contains;

                case DataColumnFilterOperator.NotContains:
                    return Resources.FilterOperator_DoesNotContain;

                case DataColumnFilterOperator.StartsWith:
                    return Resources.FilterOperator_StartsWith;

                case DataColumnFilterOperator.NotStartsWith:
                    return Resources.FilterOperator_DoesNotStartWith;

                case DataColumnFilterOperator.EndsWith:
                    return Resources.FilterOperator_EndsWith;

                case DataColumnFilterOperator.NotEndsWith:
                    return Resources.FilterOperator_DoesNotEndWith;

                default:
                    return null;
            }
        }
    }
}
