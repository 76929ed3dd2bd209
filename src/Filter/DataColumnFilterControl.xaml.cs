namespace BelneLia.TorroRex.GridControls.Filter
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// The inline filter editor of a column header: the filter operator, the operand, which can be
    /// typed or picked from the column's operands, and a button that clears the operand.
    /// </summary>
    public partial class DataColumnFilterControl : UserControl
    {
        /// <summary>
        /// Identifies the <see cref="Column"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ColumnProperty =
            DependencyProperty.Register("Column", typeof(DataColumn), typeof(DataColumnFilterControl));

        /// <summary>
        /// Initializes a new instance of the <see cref="DataColumnFilterControl"/> class.
        /// </summary>
        public DataColumnFilterControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the column whose filter is edited.
        /// </summary>
        public DataColumn Column
        {
            get { return (DataColumn)this.GetValue(ColumnProperty); }
            set { this.SetValue(ColumnProperty, value); }
        }

        /// <summary>
        /// The operands are listed from the column's current values each time the list opens.
        /// </summary>
        private void OperandComboBox_DropDownOpened(object sender, System.EventArgs e)
        {
            if (this.Column != null)
            {
                this.Column.Filter.UpdateAvailableOperands();
                this.operandComboBox.ItemsSource = this.Column.Filter.AvailableOperands;
            }
        }

        /// <summary>
        /// An operand picked from the list filters at once.
        /// </summary>
        private void OperandComboBox_DropDownClosed(object sender, System.EventArgs e)
        {
            this.CommitOperand();
        }

        /// <summary>
        /// A typed operand filters when Enter is pressed, or when the box loses focus.
        /// </summary>
        private void OperandComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.CommitOperand();
                e.Handled = true;
            }
        }

        private void CommitOperand()
        {
            var binding = this.operandComboBox.GetBindingExpression(ComboBox.TextProperty);
            if (binding != null)
            {
                binding.UpdateSource();
            }
        }
    }
}
