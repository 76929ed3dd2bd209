using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BelneLia.TorroRex.GridControls.Filter;
using BelneLia.TorroRex.GridControls.Internal;

namespace BelneLia.TorroRex.GridControls
{
    /// <summary>
    /// Represents a column of the <see cref="DataTable"/>: its header, the defaults its cells take
    /// and its state in the bound <see cref="GridControl"/>.
    /// </summary>
    public class DataColumn : NotifiableObjectBase
    {
        #region Fields and Ctors

        private string _header;
        private Visibility _visibility = Visibility.Visible;
        private double? _width;
        private int _displayIndex = -1;
        private bool _isColumnSelected;
        private bool _hasSelection;
        private DataTemplate _headerContentTemplate;
        private IEnumerable _headerItems;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataColumn"/> class.
        /// </summary>
        public DataColumn()
        {
            this.DefaultDataType = DataRow.StringType;
            this.CanSorting = true;
            this.CanChangeVisibility = true;
            this.HeaderColumnSpan = 1;
            this.HeaderTextVerticalAlignment = VerticalAlignment.Center;
            this.Filter = new DataColumnFilter(this);
        }

        #endregion

        #region Header

        /// <summary>
        /// Gets or sets the text shown in the column header.
        /// </summary>
        public string Header
        {
            get
            {
                return this._header;
            }
            set
            {
                if (this._header != value)
                {
                    string oldHeader = this._header;
                    this._header = value;
                    this.RaisePropertyChanged("Header");

                    DataTable table = this.DataSource;
                    if (table != null)
                    {
                        table.OnColumnHeaderChanged(this, oldHeader, value);
                    }

                    if (this.HeaderControl != null)
                    {
                        this.HeaderControl.InvalidateMeasure();
                        this.HeaderControl.InvalidateVisual();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the vertical position of the header text.
        /// </summary>
        public VerticalAlignment HeaderTextVerticalAlignment { get; set; }

        /// <summary>
        /// Gets or sets the template of extra header content; the header shows it below its text.
        /// </summary>
        public DataTemplate HeaderContentTemplate
        {
            get
            {
                return this._headerContentTemplate;
            }
            set
            {
                this._headerContentTemplate = value;
                this.RaisePropertyChanged("HeaderContentTemplate");
                this.InvalidateHeaderControlTemplate();
            }
        }

        /// <summary>
        /// Gets or sets the items of a combo box shown in the header.
        /// </summary>
        public IEnumerable HeaderItems
        {
            get
            {
                return this._headerItems;
            }
            set
            {
                this._headerItems = value;
                this.RaisePropertyChanged("HeaderItems");
                this.InvalidateHeaderControlTemplate();
            }
        }

        /// <summary>
        /// Gets or sets the number of visible columns, this one included, that this column's header
        /// spans. A value above 1 makes the column the leader of a header span.
        /// </summary>
        public int HeaderColumnSpan { get; set; }

        /// <summary>
        /// Gets the header control that currently shows this column, or null.
        /// </summary>
        public DataColumnHeaderControl HeaderControl { get; internal set; }

        #endregion

        #region Data and cell defaults

        /// <summary>
        /// Gets the name of the column, "C" plus its position in the table, which is also the
        /// indexer path the grid binds each cell with.
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Gets or sets the type of the column's values, which decides the filter operators and
        /// how a filter operand is read. The default is <see cref="string"/>.
        /// </summary>
        public Type DefaultDataType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the column's cells are read-only.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets or sets the items source the column's cells get when they have none.
        /// </summary>
        public IEnumerable CellsItemsSource { get; set; }

        /// <summary>
        /// Gets or sets the background the column's cells get when they have none.
        /// </summary>
        public Brush CellsBackground { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Boolean cells show a combo box instead of a check box.
        /// </summary>
        public bool UseComboBoxForBoolValue { get; set; }

        /// <summary>
        /// Gets or sets the format string that Double cells of this column are displayed with.
        /// </summary>
        public string ValueDisplayFormat { get; set; }

        /// <summary>
        /// Gets or sets the horizontal alignment of the cells' content, or null to keep each cell's own.
        /// </summary>
        public HorizontalAlignment? CellContentHorizontalAlignment { get; set; }

        /// <summary>
        /// Gets or sets the image the column's cells show before their value when they have none.
        /// </summary>
        public ImageSource PrefixImage { get; set; }

        /// <summary>
        /// Gets or sets the text the column's cells show when they hold no value.
        /// </summary>
        public string NoValueDisplayText { get; set; }

        /// <summary>
        /// Gets or sets the template the column's cells are edited with.
        /// </summary>
        public DataTemplate EditTemplate { get; set; }

        /// <summary>
        /// Gets or sets the template the column's cells are shown with outside edit mode.
        /// </summary>
        public ControlTemplate NormalTemplate { get; set; }

        /// <summary>
        /// Gets the filter of the column.
        /// </summary>
        public DataColumnFilter Filter { get; private set; }

        #endregion

        #region Layout

        /// <summary>
        /// Gets or sets the width of the column, or null for the grid's default width.
        /// </summary>
        public double? Width
        {
            get
            {
                return this._width;
            }
            set
            {
                this._width = value;
                this.RaisePropertyChanged("Width");
            }
        }

        /// <summary>
        /// Gets or sets the position of the column in display order. While the column is shown in a
        /// grid this is the grid column's position, and setting it moves the grid column.
        /// </summary>
        public int DisplayIndex
        {
            get
            {
                return this.TargetGridColumn != null ? this.TargetGridColumn.DisplayIndex : this._displayIndex;
            }
            set
            {
                this._displayIndex = value;
                if (this.TargetGridColumn != null)
                {
                    this.TargetGridColumn.DisplayIndex = value;
                }

                this.RaisePropertyChanged("DisplayIndex");
            }
        }

        /// <summary>
        /// Gets or sets the visibility of the column. A new value reaches the grid through
        /// <see cref="ApplyVisibilityChange"/>.
        /// </summary>
        public Visibility Visibility
        {
            get
            {
                return this._visibility;
            }
            set
            {
                this._visibility = value;
                this.RaisePropertyChanged("Visibility");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user may change the visibility of the column.
        /// </summary>
        public bool CanChangeVisibility { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the column is frozen when the grid binds its data source.
        /// </summary>
        public bool IsFrozen { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the column can be sorted.
        /// </summary>
        public bool CanSorting { get; set; }

        /// <summary>
        /// Gets the grid column that shows this column, or null when none does.
        /// </summary>
        public GridControlColumn TargetGridColumn { get; internal set; }

        #endregion

        #region Selection

        /// <summary>
        /// Gets a value indicating whether the whole column is selected.
        /// </summary>
        public bool IsColumnSelected
        {
            get
            {
                return this._isColumnSelected;
            }
            internal set
            {
                if (this._isColumnSelected != value)
                {
                    this._isColumnSelected = value;
                    this.RaisePropertyChanged("IsColumnSelected");
                    GridControlCellHelper.InvalidateColumnCells(this);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the column holds selected cells.
        /// </summary>
        public bool HasSelection
        {
            get
            {
                return this._hasSelection;
            }
            internal set
            {
                if (this._hasSelection != value)
                {
                    this._hasSelection = value;
                    this.RaisePropertyChanged("HasSelection");
                    if (this.HeaderControl != null)
                    {
                        this.HeaderControl.InvalidateVisual();
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this column's header was the last one clicked, which
        /// makes it the anchor of a Shift-click range.
        /// </summary>
        public bool IsLastTimeSelected { get; internal set; }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the header control that currently shows this column, or null.
        /// </summary>
        /// <returns>The header control.</returns>
        public DataColumnHeaderControl GetHeaderControl()
        {
            return this.HeaderControl;
        }

        /// <summary>
        /// Returns the header text. A column header's content is its DataColumn, and WPF's header
        /// automation peers name a header by its content's text.
        /// </summary>
        /// <returns>The header text, or an empty string when there is none.</returns>
        public override string ToString()
        {
            return this.Header ?? string.Empty;
        }

        /// <summary>
        /// Passes <see cref="Visibility"/> on to the grid column and tells the data table.
        /// </summary>
        public void ApplyVisibilityChange()
        {
            DataTable table = this.DataSource;

            if (this.TargetGridColumn != null)
            {
                this.TargetGridColumn.UpdateVisibility(this.Visibility);
            }

            if (table != null)
            {
                table.OnColumnsVisibilityChanged();
            }
        }

        /// <summary>
        /// Chooses the header template again, after a change of the filter, the header content or
        /// the grid's filtering option.
        /// </summary>
        public void InvalidateHeaderControlTemplate()
        {
            if (this.HeaderControl != null)
            {
                GridControlTemplates.UpdateColumnHeaderTemplate(this.HeaderControl);
            }
        }

        /// <summary>
        /// Redraws the header when the column's sort direction changes.
        /// </summary>
        /// <param name="oldDirection">The old sort direction.</param>
        /// <param name="newDirection">The new sort direction.</param>
        internal void OnSortDirectionChanged(ListSortDirection? oldDirection, ListSortDirection? newDirection)
        {
            if (this.HeaderControl != null)
            {
                this.HeaderControl.InvalidateVisual();
            }
        }

        /// <summary>
        /// Converts text, such as a filter operand, to a value of the specific type. Boolean, Int32
        /// and Double (nullable or not) are parsed with the current culture; text that does not
        /// parse, and a null value, give null. Any other type keeps the text.
        /// </summary>
        /// <param name="value">The text to convert.</param>
        /// <param name="type">The target type.</param>
        /// <returns>The converted value, or null.</returns>
        public static object ConvertStringToObject(string value, Type type)
        {
            if (value == null)
            {
                return null;
            }

            if (type == DataRow.BooleanType)
            {
                bool boolValue;
                return bool.TryParse(value, out boolValue) ? (object)boolValue : null;
            }

            if (type == DataRow.Int32Type)
            {
                int intValue;
                return int.TryParse(value, NumberStyles.Integer, CultureInfo.CurrentCulture, out intValue) ? (object)intValue : null;
            }

            if (type == DataRow.Double || type == DataRow.DoubleType)
            {
                double doubleValue;
                return double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out doubleValue) ? (object)doubleValue : null;
            }

            return value;
        }

        /// <summary>
        /// The data table of the grid that shows this column, or null.
        /// </summary>
        private DataTable DataSource
        {
            get
            {
                if (this.TargetGridColumn != null && this.TargetGridColumn.GridControlOwner != null)
                {
                    return this.TargetGridColumn.GridControlOwner.DataSource;
                }

                return null;
            }
        }

        #endregion
    }
}
