/*
 * Shows a column's filter as a list of operand strings. The list is built from the column filter's
 * available operands, with an "All" entry first and a "Blanks" entry in place of an empty operand.
 * The constructor records the filter's operand and operator as they were when the popup opened. A
 * left click on a different list item writes the new operand and the Equal operator into the
 * filter as one batched change. The filter is refreshed only if the result differs from the
 * recorded state. Any click on an item closes the popup.
 */
namespace BelneLia.TorroRex.GridControls.Filter
{
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using BelneLia.TorroRex.GridControls.Internal;

    public partial class DataColumnFilterPopup : Popup
    {
        /// <summary>
        /// Holds the string shown as selected in the list. It starts at the filter's current
        /// operand.
        /// </summary>
        public static readonly DependencyProperty SelectedFilterItemProperty =
    		DependencyProperty.Register("SelectedFilterItem", typeof(string), typeof(DataColumnFilterPopup));

    	/// <summary>
    	/// Snapshots taken at construction. They are compared against the filter's state after a
    	/// click to decide whether a refresh is needed.
    	/// </summary>
    	private readonly string _oldSelectedOperand;
        private readonly DataColumnFilterOperator _oldSelectedOperator;

        public string SelectedFilterItem
        {
            get { return (string)this.GetValue(SelectedFilterItemProperty); }
            set { this.SetValue(SelectedFilterItemProperty, value); }
        }

        public DataColumn Column { get; private set; }

        public ObservableCollection<string> FilterItems { get; private set; }


        /// <summary>
        /// The items and the selected value must exist before InitializeComponent, so the loaded
        /// markup can bind to them.
        /// </summary>
        public DataColumnFilterPopup(DataColumn column)
        {
            if (column == null)
                throw new System.ArgumentNullException("column");

            this.Column = column;
            this.FilterItems = this.CreateFilterItems(column);

            // One chained assignment sets both the snapshot and the selected item to the filter's
            // current operand.
            this._oldSelectedOperand =  this.SelectedFilterItem = column.Filter.SelectedOperand;
            this._oldSelectedOperator = column.Filter.SelectedOperator;

            this.InitializeComponent();
        }

        /// <summary>
        /// Makes sure the filter's operand cache is filled, then builds a new list from it. For
        /// example, the operands "", "A", "B" become "All", "", "A", "B". Then "Blanks" is inserted
        /// at index 1, and Remove drops the first empty string, giving "All", "Blanks", "A", "B".
        /// </summary>
        private ObservableCollection<string> CreateFilterItems(DataColumn column)
        {
            column.Filter.UpdateAvailableOperands();

            ObservableCollection<string> lst = new ObservableCollection<string>(column.Filter.AvailableOperands);
            lst.Insert(0, Properties.Resources.GridControl_ColumnFilter_All);

            if (lst.Contains(string.Empty))
            {
                lst.Insert(1, Properties.Resources.GridControl_ColumnFilter_Blanks);
                lst.Remove(string.Empty);
            }

            return lst;
        }

        /// <summary>
        /// Finds the ListBoxItem under the click by walking up from the original source with
        /// theListBox as the second argument. Clicks that land on no item fall through to the base
        /// handler unchanged.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            ListBoxItem targetItem = GridControlHelper.GetAncestor<ListBoxItem>(e.OriginalSource as DependencyObject, this.theListBox);
            if (targetItem != null)
            {
                string selectedItem = targetItem.Content as string;

                // Only update the selected value when targetItem is a new value.
                if (!string.Equals(this.SelectedFilterItem, selectedItem, System.StringComparison.CurrentCulture))
                {
                    this.SelectedFilterItem = selectedItem;

                    // Suppression wraps the operand and operator writes, so their two change
                    // callbacks cause at most one refresh, applied in
                    // FreeFilterChangeNotification.
                    this.Column.Filter.SuppressFilterChangeNotification();

                    // The "All" entry clears the operand to null. Any other entry, including
                    // "Blanks", is stored as its displayed text.
                    if (string.Equals(this.SelectedFilterItem, Properties.Resources.GridControl_ColumnFilter_All, System.StringComparison.InvariantCulture))
                        this.Column.Filter.SelectedOperand = null;
                    else
                        this.Column.Filter.SelectedOperand = this.SelectedFilterItem;

                    // If the operator is already Equal, this assignment raises no change callback.
                    // That is why the refresh decision below is made explicitly.
                    this.Column.Filter.SelectedOperator = DataColumnFilterOperator.Equal;

                    // Refreshes when the operand now differs from the one recorded at opening
                    // (ordinal comparison), or when the recorded operator was anything but Equal.
                    // For example, opened with operand "A" and Equal, then clicking "B" gives a
                    // refresh.
                    bool shouldNotifyFilterChange = !string.Equals(this._oldSelectedOperand, this.Column.Filter.SelectedOperand)
                        || this._oldSelectedOperator != DataColumnFilterOperator.Equal;
                    this.Column.Filter.FreeFilterChangeNotification(shouldNotifyFilterChange);
                }

                // Closes after any item click, even when nothing changed.
                this.IsOpen = false;
            }

            base.OnPreviewMouseLeftButtonDown(e);
        }
    }
}
