using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BelneLia.TorroRex.GridControls
{
    /// <summary>
    /// Dialog that lists the columns of a <see cref="DataTable"/> by header, in display order, with a
    /// check box for each column's visibility. A change applies at once; columns whose visibility
    /// may not change are listed with a disabled check box.
    /// </summary>
    public partial class ColumnChooserWindow : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnChooserWindow"/> class.
        /// </summary>
        /// <param name="dataSource">The table whose columns are listed; null lists none.</param>
        public ColumnChooserWindow(DataTable dataSource)
        {
            this.InitializeComponent();

            string title = Properties.Resources.GridControl_ContextMenu_ChooseColumn;
            if (!string.IsNullOrWhiteSpace(title))
            {
                // The text is the menu command's, which may end in an ellipsis.
                this.Title = title.Trim().TrimEnd('.', '\u2026').Trim();
            }

            if (dataSource != null && dataSource.Columns != null)
            {
                foreach (DataColumn column in GetColumnsInDisplayOrder(dataSource.Columns))
                {
                    this.columnsPanel.Children.Add(this.CreateCheckBox(column));
                }
            }
        }

        /// <summary>
        /// Orders the columns as the grid shows them. While every column has a grid column, their
        /// display indexes are the grid's and are used; otherwise (the grid realizes only some
        /// columns, or none) the table's own order is used.
        /// </summary>
        /// <param name="columns">The table's columns.</param>
        /// <returns>The columns in display order.</returns>
        private static IEnumerable<DataColumn> GetColumnsInDisplayOrder(IList<DataColumn> columns)
        {
            if (columns.All(column => column.TargetGridColumn != null))
            {
                return columns.Select((column, index) => new { Column = column, Index = index })
                              .OrderBy(x => x.Column.DisplayIndex)
                              .ThenBy(x => x.Index)
                              .Select(x => x.Column)
                              .ToList();
            }

            return columns;
        }

        /// <summary>
        /// Creates the check box of one column: checked while the column is visible, disabled when
        /// its visibility may not change.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns>The check box.</returns>
        private CheckBox CreateCheckBox(DataColumn column)
        {
            string header = string.IsNullOrWhiteSpace(column.Header) ? column.Name : column.Header;

            CheckBox checkBox = new CheckBox
            {
                // Multi-line headers are listed on one line.
                Content = (header ?? string.Empty).Replace("\r\n", " ").Replace('\n', ' '),
                IsChecked = column.Visibility == Visibility.Visible,
                IsEnabled = column.CanChangeVisibility,
                Margin = new Thickness(2),
                Tag = column
            };

            checkBox.Checked += this.OnCheckBoxChanged;
            checkBox.Unchecked += this.OnCheckBoxChanged;

            return checkBox;
        }

        /// <summary>
        /// Shows or hides the column of a check box and applies the change to the grid.
        /// </summary>
        /// <param name="sender">The check box.</param>
        /// <param name="e">The event data.</param>
        private void OnCheckBoxChanged(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            DataColumn column = (DataColumn)checkBox.Tag;
            Visibility visibility = (checkBox.IsChecked == true) ? Visibility.Visible : Visibility.Collapsed;

            if (column.Visibility != visibility)
            {
                column.Visibility = visibility;
                column.ApplyVisibilityChange();
            }
        }
    }
}
