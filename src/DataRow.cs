using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BelneLia.TorroRex.GridControls.Internal;

namespace BelneLia.TorroRex.GridControls
{
    /// <summary>
    /// Represents a row of the <see cref="DataTable"/>
    /// </summary>
    public class DataRow : NotifiableObjectBase
    {
        #region Fields and Ctors

        /// <summary>
        /// Identify the Boolean type.
        /// </summary>
        public static readonly Type BooleanType  = typeof(bool);

        /// <summary>
        /// Identify the Int32 type.
        /// </summary>
        public static readonly Type Int32Type  = typeof(int);

        /// <summary>
        /// Identify the Int16 type.
        /// </summary>
        public static readonly Type Int16Type  = typeof(short);

        /// <summary>
        /// Identify the Int64 type.
        /// </summary>
        public static readonly Type Int64Type  = typeof(long);

        /// <summary>
        /// Identify the Nullable(Of Double) type.
        /// </summary>
        public static readonly Type DoubleType = typeof(double?);

        /// <summary>
        /// Identify the Double type.
        /// </summary>
        public static readonly Type Double = typeof(double);

        /// <summary>
        /// Identify the Single type.
        /// </summary>
        public static readonly Type FloatType = typeof(float);

        /// <summary>
        /// Identify the Decimal type.
        /// </summary>
        public static readonly Type DecimalType = typeof(decimal);

        /// <summary>
        /// Identify the String type.
        /// </summary>
        public static readonly Type StringType = typeof(string);

        /// <summary>
        /// Identifies the <see cref="Tag"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TagProperty = DependencyProperty.Register("Tag", typeof(object), typeof(DataRow));

        /// <summary>
        /// Identifies the <see cref="Visibility"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(DataRow), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Read-only registration; only code in this assembly can set HasSelection, through this
        /// key.
        /// </summary>
        private static readonly DependencyPropertyKey HasSelectionPropertyKey = DependencyProperty.RegisterReadOnly("HasSelection", typeof(bool), typeof(DataRow), new PropertyMetadata());

        /// <summary>
        /// Identifies the <see cref="HasSelection"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HasSelectionProperty = HasSelectionPropertyKey.DependencyProperty;

        /// <summary>
        /// Read-only registration; IsCurrent is set only through this key by code in this assembly.
        /// </summary>
        private static readonly DependencyPropertyKey IsCurrentPropertyKey = DependencyProperty.RegisterReadOnly("IsCurrent", typeof(bool), typeof(DataRow), new PropertyMetadata());

        /// <summary>
        /// Identifies the <see cref="IsCurrent"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsCurrentProperty = IsCurrentPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the <see cref="IsNewlyAdded"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsNewlyAddedProperty = DependencyProperty.Register("IsNewlyAdded", typeof(bool), typeof(DataRow));

        /// <summary>
        /// Identifies the <see cref="RowIndex"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty RowIndexProperty = DependencyProperty.Register("RowIndex", typeof(int), typeof(DataRow), new PropertyMetadata(-1));

        /// <summary>
        /// Identifies the <see cref="ForceHeaderShape"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ForceHeaderShapeProperty = DependencyProperty.Register("ForceHeaderShape", typeof(RowGroupingState), typeof(DataRow), new PropertyMetadata(RowGroupingState.None));

        /// <summary>
        /// Cells loaded so far, keyed by column. A key is present once the column has been loaded.
        /// HasData is true as soon as one entry exists, and ClearData empties it so that the table
        /// is queried again.
        /// </summary>
        private readonly Dictionary<DataColumn, IDataCell> _cellDatas = new Dictionary<DataColumn, IDataCell>();
        /// <summary>
        /// Columns this row accepts writes for. It is null after the parameterless constructor
        /// until Initialize runs. The indexer setter, the name and index lookups and ColumnCount
        /// all read it.
        /// </summary>
        private ReadOnlyCollection<DataColumn> _availableColumns;

        /// <summary>
        /// Identifies the <see cref="Background"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(DataRow), new PropertyMetadata());

        /// <summary>
        /// Initializes a new instance of the <see cref="DataRow"/> class.
        /// </summary>
        public DataRow()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataRow"/> class with the specific list of <see cref="DataColumn"/>s.
        /// </summary>
        /// <param name="columns">The specific list of <see cref="DataColumn"/>s.</param>
        public DataRow(ReadOnlyCollection<DataColumn> columns)
        {
            if (columns == null)
            {
                throw new ArgumentNullException("columns");
            }

            // Kept by reference, not copied, so rows made by the table share its Columns instance.
            // Without a table the row never queries for cells, and only cells assigned through the
            // indexer exist.
            _availableColumns = columns;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataRow"/> class with the specific <see cref="DataTable"/> and list of <see cref="DataColumn"/>s.
        /// </summary>
        /// <param name="parentDataTable">The specific parent <see cref="DataTable"/>.</param>
        /// <param name="columns">The specific list of <see cref="DataColumn"/>s.</param>
        public DataRow(DataTable parentDataTable, ReadOnlyCollection<DataColumn> columns)
            : this(columns)
        {
            if (parentDataTable == null)
            {
                throw new ArgumentNullException("parentDataTable");
            }

            // The chained constructor has already validated columns, so a null columns argument
            // fails before the table is checked.
            DataTable = parentDataTable;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the background of this row.
        /// </summary>
        /// <value>The background of this row.</value>
        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        /// <summary>
        /// Gets or sets an arbitrary object value associated with this row.
        /// </summary>
        /// <value>An arbitrary object value associated with this row.</value>
        public object Tag
        {
            get { return GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating if the row will be visible.
        /// </summary>
        /// <value>The <see cref="Visibility"/> of the row.</value>
        /// <returns>One of the <see cref="Visibility"/> values.</returns>
        public Visibility Visibility
        {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        /// <summary>
        /// Gets a value indicating if the row has selection.
        /// </summary>
        /// <value><see langword="true"/> if the row has selection; otherwise, <see langword="false"/>.</value>
        public bool HasSelection
        {
            get { return (bool)GetValue(HasSelectionProperty); }
            internal set { SetValue(HasSelectionPropertyKey, value); }
        }

        /// <summary>
        /// Gets the index of the row relative to the row collection.
        /// </summary>
        /// <value>The index of the row relative to the row collection.</value>
        public int RowIndex
        {
            // Stays -1 until internal code assigns the row a position.
            get { return (int)GetValue(RowIndexProperty); }
            internal set { SetValue(RowIndexProperty, value); }
        }

        /// <summary>
        /// Gets a value indicating if the row is current row.
        /// </summary>
        /// <value><see langword="true"/> if the row is current row; otherwise, <see langword="false"/>.</value>
        ///<remarks>
        ///Current row indicates that the focus of <see cref="DataGrid"/> is in the specific row. The focus changes when you press Tab. If multiple cells are selected, the current cell will still show as when there is only one cell selected.
        ///</remarks>
        public bool IsCurrent
        {
            get { return (bool)GetValue(IsCurrentProperty); }
            internal set { SetValue(IsCurrentPropertyKey, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating if the row is newly added.
        /// </summary>
        /// <value><see langword="true"/> if the row is newly added; otherwise, <see langword="false"/>.</value>
        public bool IsNewlyAdded
        {
            get { return (bool)GetValue(IsNewlyAddedProperty); }
            set { SetValue(IsNewlyAddedProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value explicitly indicating that the row forcibly should be group header, mixed or unmixed.
        /// </summary>
        /// <value>A <see cref="RowGroupingState"/> value.</value>
        public RowGroupingState ForceHeaderShape
        {
            get { return (RowGroupingState)GetValue(ForceHeaderShapeProperty); }
            set { SetValue(ForceHeaderShapeProperty, value); }
        }

        /// <summary>
        /// Gets the parent <see cref="DataTable"/> of the row.
        /// </summary>
        /// <value>The parent <see cref="DataTable"/>.</value>
        public DataTable DataTable
        {
            get;
            private set;
        }

        /// <summary>
        /// A fake row reads every cell as null and ignores writes. The table builds one for the
        /// horizontal scroll bar.
        /// </summary>
        internal bool IsFakeRow { get; set; }

        /// <summary>
        /// Gets a value indicating if the row holds data.
        /// </summary>
        /// <value><see langword="true"/> if the row holds data; otherwise, <see langword="false"/>.</value>
        ///<remarks>
        ///<para>
        ///IsLoaded gets True when:
        ///</para>
        ///<list type="Bullet">
        ///  <item>
        ///    GetValue method is called from code at least once.
        ///  </item>
        ///  <item>
        ///    The row's values are initialized by calling SetValue method.
        ///  </item>
        ///  <item>
        ///    The row displays to the user. (displays in UIVirtualization mode)
        ///  </item>
        ///  <item>
        ///    This row's values is copied from other row(e.g. another row is created by cloning)
        ///  </item>
        ///</list>
        ///</remarks>
        public bool HasData
        {
            // Counts stored cells only. A row whose columns were queried but all returned null
            // still reports false.
            get { return _cellDatas.Count > 0; }
        }

        #endregion

        #region Indexers

        /// <summary>
        /// Get or set a <see cref="IDataCell"/> of the row.
        /// </summary>
        /// <param name="index">The field name of the column</param>
        /// <value>The <see cref="IDataCell"/> value to set.</value>
        /// <returns>The <see cref="IDataCell"/> object if a <see cref="IDataCell"/> object with the specific field name is found, otherwise <see langword="null"/>.</returns>
        public IDataCell this[string index]
        {
            // Matching is by column name, ignoring case under the current culture, and the first
            // match wins. An unknown name gives a null column, which the column indexer rejects
            // with ArgumentNullException. On a fake row, reads return null and writes are dropped
            // instead.
            get { return this[GetColumn(index)]; }
            set { this[GetColumn(index)] = value; }
        }

        /// <summary>
        /// Get or set a <see cref="IDataCell"/> of the row.
        /// </summary>
        /// <param name="index">The index of the <see cref="IDataCell"/>, starting from zero.</param>
        /// <value>The <see cref="IDataCell"/> value to set.</value>
        /// <returns>The <see cref="IDataCell"/> object if a <see cref="IDataCell"/> object is found at the specific index, otherwise <see langword="null"/>.</returns>
        public IDataCell this[int index]
        {
            // An index outside 0..ColumnCount-1 gives a null column and fails the same way as an
            // unknown name.
            get { return this[GetColumn(index)]; }
            set { this[GetColumn(index)] = value; }
        }

        /// <summary>
        /// Get or set a <see cref="IDataCell"/> of the row.
        /// </summary>
        /// <param name="index">The specific <see cref="DataColumn"/></param>
        /// <value>The <see cref="IDataCell"/> value to set.</value>
        /// <returns>The <see cref="IDataCell"/> object if a <see cref="IDataCell"/> object is found, otherwise <see langword="null"/>.</returns>
        public IDataCell this[DataColumn index]
        {
            get
            {
                // Checked before the null argument, so a fake row never throws here.
                if (IsFakeRow)
                {
                    return null;
                }

                if (index == null)
                {
                    throw new ArgumentNullException("index");
                }

                // Loaded cells are returned as they are, without asking the table again.
                if (_cellDatas.ContainsKey(index))
                {
                    return _cellDatas[index];
                }

                if (DataTable != null)
                {
                    TimingDebugger.BeingTimingBlock("DataTable.OnCellValueQueried");
                    // The table is asked only when the cell is not cached. A non-null result is
                    // stored, so later reads hit the cache. A null result is not stored, so every
                    // read of that column queries the table again.
                    IDataCell cellData = DataTable.OnCellValueQueried(this, index);
                    TimingDebugger.EndTimingBlock();
                    if (cellData != null)
                    {
                        //This is a bit late, but no choice.
                        InternalSetData(index, cellData);
                    }

                    return cellData;
                }

                return null;
            }
            set
            {
                if (IsFakeRow)
                {
                    return;
                }

                if (index == null)
                {
                    throw new ArgumentNullException("index");
                }

                // Writes are limited to the row's own columns. Reads accept any column and pass it
                // on to the table.
                if (!_availableColumns.Contains(index))
                {
                    // The specific column is out of collection.
                    throw new ArgumentOutOfRangeException("index");
                }

                InternalSetData(index, value);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Initializes the row with specific parameters.
        /// </summary>
        /// <param name="parentDataTable">The parent <see cref="DataTable"/></param>
        /// <param name="columns">A list of available <see cref="DataColumn"/> objects</param>
        public void Initialize(DataTable parentDataTable, ReadOnlyCollection<DataColumn> columns)
        {
            if (parentDataTable == null)
            {
                throw new ArgumentNullException("parentDataTable");
            }

            // The table is assigned before columns is validated, so a null columns argument throws
            // after DataTable has already changed.
            DataTable = parentDataTable;

            if (columns == null)
            {
                throw new ArgumentNullException("columns");
            }

            _availableColumns = columns;
        }

        #region Private helper methods

        private DataColumn GetColumn(string fieldName)
        {
            return _availableColumns.FirstOrDefault(x => string.Equals(x.Name, fieldName, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Gets a <see cref="DataColumn"/> object from the specific position.
        /// </summary>
        /// <param name="fieldIndex">The index of the column, starting from 0.</param>
        /// <returns>The dataColumn found at specific position.</returns>
        private DataColumn GetColumn(int fieldIndex)
        {
            // Out of range returns null instead of throwing. The indexer then turns that into
            // ArgumentNullException.
            if (fieldIndex < 0 || fieldIndex >= _availableColumns.Count)
            {
                return null;
            }
            
            return _availableColumns[fieldIndex];
        }

        private void InternalSetData(DataColumn column, IDataCell dataCell)
        {
            // The cell is stored first and then adjusted in place, so the dictionary and the
            // caller hold the same configured instance. Column defaults only fill what the cell
            // leaves empty, except where noted below.
            _cellDatas[column] = dataCell;

            // A null cell is kept as a cleared entry and takes no column defaults.
            if (dataCell == null)
            {
                return;
            }

            // Read-only propagates one way only: a read-only column forces the cell read-only, but
            // a writable column never clears the cell's own flag.
            if (column.IsReadOnly)
            {
                dataCell.IsReadOnly = true;
            }

            if (dataCell.ItemsSource == null && column.CellsItemsSource != null)
            {
                dataCell.ItemsSource = column.CellsItemsSource;
            }

            if (dataCell.Background == null && column.CellsBackground != null)
            {
                dataCell.Background = column.CellsBackground;
            }

            // Applies only when the cell has no UI type of its own. CreateDataCell assigns Unknown
            // by default, so its Boolean cells qualify.
            if (dataCell.UIType == CellUIType.Unknown && column.UseComboBoxForBoolValue && dataCell is DataCellBoolean)
            {
                dataCell.UIType = CellUIType.ComboBox;
            }

            // Unlike the other defaults, a non-blank display format replaces any mask the double
            // cell already had.
            if (dataCell is DataCellDouble && !string.IsNullOrWhiteSpace(column.ValueDisplayFormat))
            {
                dataCell.Mask = column.ValueDisplayFormat;
            }

            if (column.CellContentHorizontalAlignment != null)
            {
                // The column's alignment, when set, likewise overrides the cell's.
                dataCell.ContentHorizontalAlignment = column.CellContentHorizontalAlignment.Value;
            }

            if (column.PrefixImage != null && dataCell.PrefixImage == null)
            {
                dataCell.PrefixImage = column.PrefixImage;
            }

            if (!string.IsNullOrEmpty(column.NoValueDisplayText) && string.IsNullOrEmpty(dataCell.NoValueDisplayText))
            {
                dataCell.NoValueDisplayText = column.NoValueDisplayText;
            }

            if (dataCell.EditTemplate == null && column.EditTemplate != null)
            {
                dataCell.EditTemplate = column.EditTemplate;
            }

            if (dataCell.NormalTemplate == null && column.NormalTemplate != null)
            {
                dataCell.NormalTemplate = column.NormalTemplate;
            }

            var internalDataCell = dataCell as IDataCellInternal;

            if (internalDataCell != null)
            {
                // Back-references are set last on every store, so a cell stored again points at
                // its latest row and column.
                internalDataCell.Row = this;
                internalDataCell.Column = column;
            }
        }
        #endregion

        internal void RefreshLoadedData()
        {
            if (DataTable == null)
            {
                return;
            }

            // Only cells already loaded are refreshed. Columns never read stay unloaded and are
            // queried on their first read.
            if (_cellDatas.Count == 0)
            {
                return;
            }

            foreach (DataColumn key in _cellDatas.Keys.ToList())
            {
                // We want to reuse the existing cells.
                IDataCell existedCell = _cellDatas[key];

                // However, we also want to let the data table create some new ones.
                IDataCell newCell = DataTable.OnCellValueQueried(this, key);

                if (existedCell == null)
                {
                    if (newCell != null)
                    {
                        //This is easy, because we don't care of the existing one.
                        this[key] = newCell;
                    }
                }
                else
                {
                    if (newCell == null)
                    {
                        //The user don't want to give a new one. So we need to clear the existing one.
                        this[key] = null;
                    }
                    else
                    {
                        //We still have an existing one and a new one available. 
                        //We only care the changed portion.
                        if (newCell.ValueType != existedCell.ValueType)
                        {
                            //The new value type is not compatible with the existing one.
                            //We use the new one.
                            this[key] = newCell;
                        }
                        else
                        {
                            // Same ValueType: the new state is copied into the existing instance,
                            // which keeps the object already in use. A different ValueType
                            // replaces the cell instead.
                            CopyCellData(newCell, existedCell);
                            // The copy also takes the new cell's read-only flag and mask, so the
                            // column defaults are applied again, as for a replaced cell.
                            InternalSetData(key, existedCell);
                            // Value, mask and other display inputs may have changed, so the cached
                            // display text is invalidated.
                            existedCell.InvalidateDisplayText();
                        }
                    }
                }
            }

            //Forces all the cells to refresh.
            RaiseIndexerPropertyChanged();
        }

        /// <summary>
        /// Clears the data of current row.
        /// </summary>
        public void ClearData()
        {
            // Emptying the cache makes HasData false, and the next read of each column queries the
            // table again. The row keeps its table and columns.
            _cellDatas.Clear();
        }

        private static void CopyCellData(IDataCell source, IDataCell destination)
        {
            // A null on either side, or a differing ValueType, leaves the destination untouched.
            // ItemsSource, UIType and the templates are never copied, so the destination keeps its
            // own.
            if (source == null || destination == null)
            {
                return;
            }

            if (source.ValueType != destination.ValueType)
            {
                //Destination cell can not hold the source cell's value.
                return;
            }

            // The value is copied first, ahead of the display properties.
            destination.Value = source.Value;
            destination.Background = source.Background;
            destination.BottomRightWarningTooltip = source.BottomRightWarningTooltip;
            destination.ContentHorizontalAlignment = source.ContentHorizontalAlignment;
            destination.UnitsSource = source.UnitsSource;
            destination.CurrentUnits = source.CurrentUnits;
            destination.FontStyle = source.FontStyle;
            destination.FontWeight = source.FontWeight;
            destination.Foreground = source.Foreground;
            destination.IsComboEditable = source.IsComboEditable;
            destination.IsReadOnly = source.IsReadOnly;
            destination.Margin = source.Margin;
            destination.Mask = source.Mask;
            destination.NoValueDisplayText = source.NoValueDisplayText;
            destination.PrefixImage = source.PrefixImage;
            destination.ShouldEnterEditModeWhenFocused = source.ShouldEnterEditModeWhenFocused;
            destination.Tag = source.Tag;
            destination.Tooltip = source.Tooltip;
            destination.TopRightWarningTooltip = source.TopRightWarningTooltip;
        }

        /// <summary>
        /// Create a cell data instance with specific values or configurations. Because <see cref="DataRow"/> doesn't know how to create proper cell data instance, this method is useful to create a cell data instance directly.
        /// </summary>
        /// <param name="value">The initial cell value. Note that its type must be one of the types returned by <see cref="GetSupportedValueTypes"/>, otherwise exception will be thrown immediately.</param>
        /// <param name="isReadOnly">The value indicates if this cell is read-only.</param>
        /// <param name="itemsSource">The items source for this cell.</param>
        /// <param name="editorType">Specifies the editor type for the cell data.</param>
        /// <param name="tag">The custom information that associated with this cell.</param>
        /// <param name="background">The background of this cell.</param>
        /// <param name="valueType">The data value type. When this parameter is provided, the cell created is determined by this parameter, but not the value. This parameter mainly solves the problem that if the value is null, we can't provide require cell type.</param>
        /// <param name="topRightWarningTooltip">The tooltip of the warning sign at the top right corner of the cell.</param>
        /// <param name="bottomRightWarningTooltip">The tooltip of the warning sign at the bottom right corner of the cell.</param>
        /// <param name="contentHorizontalAlignment">The horizontal alignment of the value shown on the cell.</param>
        /// <param name="mask">The input/display mask of the cell.</param>
        /// <param name="margin">The margin of the cell.</param>
        /// <param name="foreground">The foreground brush of the cell.</param>
        /// <returns>A <see cref="IDataCell"/> object.</returns>
        public static IDataCell CreateDataCell(object value, bool isReadOnly = false, IEnumerable itemsSource = null,
                                               CellUIType editorType = CellUIType.Unknown, object tag = null,
                                               Brush background = null,
                                               Type valueType = null,
                                               string topRightWarningTooltip = null,
                                               string bottomRightWarningTooltip = null,
                                               HorizontalAlignment? contentHorizontalAlignment = null,
                                               string mask = null,
                                               Thickness? margin = null,
                                               Brush foreground = null)
        {
            // The cell type is chosen from value, valueType and the items source; see
            // CreateCellDataInternal.
            IDataCell cellData = CreateCellDataInternal(value, valueType, itemsSource);
            // The items source is filtered to the cell's element type and other items are dropped.
            // For example, {1, "a", 2} on an integer cell becomes {1, 2}. OfType is deferred, so
            // the filter runs each time the sequence is enumerated. A Boolean cell gets no items
            // source here.
            if (cellData is DataCellText)
            {
                cellData.ItemsSource = ConvertEnumerable<string>(itemsSource);
            }
            else if (cellData is DataCellInteger)
            {
                cellData.ItemsSource = ConvertEnumerable<int>(itemsSource);
            }
            else if (cellData is DataCellDouble)
            {
                cellData.ItemsSource = ConvertEnumerable<double>(itemsSource);
            }
            // These assignments are unconditional, so null arguments overwrite whatever the
            // constructor set. Alignment and margin below are applied only when supplied.
            cellData.IsReadOnly = isReadOnly;
            cellData.UIType = editorType;
            cellData.Tag = tag;
            cellData.Background = background;
            cellData.Foreground = foreground;
            cellData.TopRightWarningTooltip = topRightWarningTooltip;
            cellData.BottomRightWarningTooltip = bottomRightWarningTooltip;
            if (contentHorizontalAlignment != null)
            {
                cellData.ContentHorizontalAlignment = contentHorizontalAlignment.Value;
            }
            cellData.Mask = mask;
            if (margin != null)
            {
                cellData.Margin = margin.Value;
            }
            return cellData;
        }

        private static IDataCell CreateCellDataInternal(object value, Type valueType, IEnumerable itemsSource)
        {
            // With no value, only the valueType hint decides. Bool, int, double and double? give
            // typed empty cells. Any other hint gives an empty text cell.
            if (value == null)
            {
                //Here we can't decide whether it is string, so we use valueType to give a hint.

                if (valueType == BooleanType)
                {
                    return new DataCellBoolean();
                }
                if (valueType == Int32Type)
                {
                    return new DataCellInteger();
                }
                if (valueType == DoubleType || valueType == Double)
                {
                    return new DataCellDouble();
                }
                return new DataCellText();
            }

            // Only a runtime type of exactly bool, int or double is stored directly. Long, short,
            // float, decimal and others go through their text below. A boxed double? reports
            // double as its runtime type.
            Type type = value.GetType();

            if (type == BooleanType)
            {
                return new DataCellBoolean((bool)value);
            }
            if (type == Int32Type)
            {
                return new DataCellInteger((int)value);
            }
            if (type == DoubleType || type == Double)
            {
                return new DataCellDouble((double)value);
            }

            string text = value.ToString();

            // A value whose text is blank yields an empty text cell, and the text is not kept.
            if (string.IsNullOrWhiteSpace(text))
            {
                return new DataCellText();
            }

            // The first non-null item of the items source decides the target type and overrides
            // valueType. With no such item, valueType is used.
            Type itemsSourceType = valueType;

            if (itemsSource != null)
            {
                foreach (object item in itemsSource)
                {
                    if (item != null)
                    {
                        itemsSourceType = item.GetType();
                        break;
                    }
                }
            }

            //We need to consider the items source. Because the items source's value type defines what value we need to use.
            if (itemsSourceType == BooleanType)
            {
                bool boolValue;
                // Text that does not parse falls back to a text cell with the original text, e.g.
                // "yes" under a Boolean source.
                if (bool.TryParse(text, out boolValue))
                {
                    return new DataCellBoolean(boolValue);
                }
                return new DataCellText(text);
            }

            if (itemsSourceType == Int32Type)
            {
                int intValue;
                // For example, "42" under items {1, 2, 3} becomes an integer cell of 42.
                // "3000000000" overflows int and becomes a text cell.
                if (int.TryParse(text, out intValue))
                {
                    return new DataCellInteger(intValue);
                }
                return new DataCellText(text);
            }

            if (itemsSourceType == DoubleType || itemsSourceType == Double)
            {
                double doubleValue;
                // Parsing uses the current culture's number format, so the accepted decimal
                // separator follows the machine's culture.
                if (double.TryParse(text, out doubleValue))
                {
                    return new DataCellDouble(doubleValue);
                }
                return new DataCellText(text);
            }

            return new DataCellText(text);
        }

        private static IEnumerable<T> ConvertEnumerable<T>(IEnumerable source)
        {
            if (source == null)
            {
                // A null source stays null rather than becoming an empty sequence.
                return null;
            }
            return source.OfType<T>();
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the number of cell in the row.
        /// </summary>
        /// <value>The number of cell in the row.</value>
        public int ColumnCount
        {
            // Number of columns, not of loaded cells. It throws NullReferenceException after the
            // parameterless constructor until Initialize runs.
            get { return _availableColumns.Count; }
        }

        #endregion
    }
}
