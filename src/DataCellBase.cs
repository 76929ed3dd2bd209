using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace BelneLia.TorroRex.GridControls
{
    /// <summary>
    /// The members the typed cells share: a value of one type with change notification, its display
    /// text, the cell's look and its link to the row, the column and the cell control that shows it.
    /// </summary>
    public abstract class DataCellBase : IDataCell, IDataCellInternal, INotifyPropertyChanged
    {
        #region Fields and Ctors

        private object _value;
        private string _valueAsString;
        private string _mask;
        private CellUIType _uiType;
        private bool _isReadOnly;
        private string _currentUnits;
        private IEnumerable<string> _unitsSource;
        private IEnumerable _itemsSource;
        private bool _isComboEditable;
        private Brush _background;
        private Brush _foreground;
        private FontStyle _fontStyle = FontStyles.Normal;
        private FontWeight _fontWeight = FontWeights.Normal;
        private string _tooltip;
        private string _topRightWarningTooltip;
        private string _bottomRightWarningTooltip;
        private HorizontalAlignment _contentHorizontalAlignment;
        private Thickness _margin;
        private ImageSource _prefixImage;
        private string _noValueDisplayText;
        private DataTemplate _editTemplate;
        private ControlTemplate _normalTemplate;
        private bool _isCurrent;

        /// <summary>
        /// Targets of the bindings set through <see cref="SetBinding"/>, by property name.
        /// </summary>
        private Dictionary<string, BindingTarget> _bindingTargets;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataCellBase"/> class.
        /// </summary>
        /// <param name="valueType">The type of the cell's values.</param>
        /// <param name="value">The initial value, already of that type, or null.</param>
        /// <param name="contentHorizontalAlignment">The initial alignment of the displayed value.</param>
        protected DataCellBase(Type valueType, object value, HorizontalAlignment contentHorizontalAlignment)
        {
            this.ValueType = valueType;
            this._value = value;
            this._contentHorizontalAlignment = contentHorizontalAlignment;
        }

        #endregion

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Placement

        /// <summary>
        /// Gets the row that holds the cell.
        /// </summary>
        public DataRow Row { get; private set; }

        /// <summary>
        /// Gets the column of the cell.
        /// </summary>
        public DataColumn Column { get; private set; }

        /// <summary>
        /// Gets the cell control that currently shows the cell, or null.
        /// </summary>
        public GridControlCell HostControl { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the cell is the grid's current cell.
        /// </summary>
        public bool IsCurrent
        {
            get { return this._isCurrent; }
        }

        DataRow IDataCellInternal.Row
        {
            get { return this.Row; }
            set { this.Row = value; }
        }

        DataColumn IDataCellInternal.Column
        {
            get { return this.Column; }
            set { this.Column = value; }
        }

        GridControlCell IDataCellInternal.HostControl
        {
            get { return this.HostControl; }
            set { this.HostControl = value; }
        }

        bool IDataCellInternal.IsCurrent
        {
            get
            {
                return this._isCurrent;
            }
            set
            {
                this._isCurrent = value;
                if (this.HostControl != null)
                {
                    this.HostControl.IsCurrent = value;
                }

                this.RaisePropertyChanged("IsCurrent");
            }
        }

        #endregion

        #region Value

        /// <summary>
        /// Gets or sets the value of the cell. Text is parsed to the cell's type; a value that can't
        /// be converted throws <see cref="FormatException"/>. While the cell is edited in a grid, the
        /// grid's validation may reject the value, and then the cell keeps its old one.
        /// </summary>
        public object Value
        {
            get
            {
                return this._value;
            }
            set
            {
                object newValue;
                if (!this.TryConvert(value, out newValue))
                {
                    throw new FormatException(string.Format("'{0}' is not a valid value for a cell of type {1}.", value, this.ValueType.Name));
                }

                if (object.Equals(this._value, newValue))
                {
                    return;
                }

                DataTable table = this.Row != null ? this.Row.DataTable : null;

                if (table != null && this.HostControl != null && this.HostControl.IsInEditMode && !table.DoOuterValidation(this, newValue))
                {
                    // The editor shows the kept value again.
                    this.RaisePropertyChanged("Value");
                    return;
                }

                object oldValue = this._value;
                this._value = newValue;
                this.RaisePropertyChanged("Value");
                this.RaisePropertyChanged("HasValue");
                this.InvalidateDisplayText();

                if (table != null && table.GridControl != null)
                {
                    // Sorting and filtering must see the new value.
                    table.GridControl.InternalCellValueHelper.ClearCache();
                }

                // A combo or popup editor reports its change itself when it closes.
                if (table != null && table.IsCellValueChangedReportEnabled && (this.HostControl == null || !this.HostControl.SupressImmediateChangeReport))
                {
                    table.OnCellValueChanged(this, oldValue, newValue);
                }
            }
        }

        /// <summary>
        /// Gets or sets the type of the cell's values.
        /// </summary>
        public Type ValueType { get; set; }

        /// <summary>
        /// Gets a value indicating whether the cell holds a value.
        /// </summary>
        public bool HasValue
        {
            get
            {
                var text = this._value as string;
                return this._value != null && (text == null || text.Length > 0);
            }
        }

        /// <summary>
        /// Gets the text the cell displays: its value formatted with <see cref="Mask"/>, or
        /// <see cref="NoValueDisplayText"/> when it holds none, as the data table fixes it.
        /// </summary>
        public string ValueAsString
        {
            get
            {
                if (this._valueAsString == null)
                {
                    string text = this.HasValue ? this.FormatValue(this._value) : (this._noValueDisplayText ?? string.Empty);
                    if (this.Row != null && this.Row.DataTable != null)
                    {
                        text = this.Row.DataTable.FixCellDisplayText(this, text);
                    }

                    this._valueAsString = text ?? string.Empty;
                }

                return this._valueAsString;
            }
        }

        /// <summary>
        /// Gets or sets the format the value is displayed with.
        /// </summary>
        public string Mask
        {
            get
            {
                return this._mask;
            }
            set
            {
                if (this._mask != value)
                {
                    this._mask = value;
                    this.RaisePropertyChanged("Mask");
                    this.InvalidateDisplayText();
                }
            }
        }

        /// <summary>
        /// Gets or sets the text displayed when the cell holds no value.
        /// </summary>
        public string NoValueDisplayText
        {
            get
            {
                return this._noValueDisplayText;
            }
            set
            {
                if (this._noValueDisplayText != value)
                {
                    this._noValueDisplayText = value;
                    this.RaisePropertyChanged("NoValueDisplayText");
                    this.InvalidateDisplayText();
                }
            }
        }

        /// <summary>
        /// Gets or sets the units the value is expressed in.
        /// </summary>
        public string CurrentUnits
        {
            get
            {
                return this._currentUnits;
            }
            set
            {
                if (this._currentUnits != value)
                {
                    string oldUnits = this._currentUnits;
                    this._currentUnits = value;
                    this.RaisePropertyChanged("CurrentUnits");
                    this.InvalidateDisplayText();

                    if (this.Row != null && this.Row.DataTable != null)
                    {
                        this.Row.DataTable.OnCellUnitsChanged(this, oldUnits, value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the units the user can choose from.
        /// </summary>
        public IEnumerable<string> UnitsSource
        {
            get { return this._unitsSource; }
            set { this.SetProperty(ref this._unitsSource, value, "UnitsSource"); }
        }

        /// <summary>
        /// Gets or sets an arbitrary object associated with the cell.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Returns whether the text can be parsed to a value of the cell's type.
        /// </summary>
        /// <param name="value">The text to check.</param>
        /// <returns><see langword="true"/> if <see cref="Parse"/> accepts the text; otherwise <see langword="false"/>.</returns>
        public bool CanParse(string value)
        {
            object result;
            return this.TryConvert(value, out result);
        }

        /// <summary>
        /// Parses the text and stores it as the cell's value. Blank text clears the value.
        /// </summary>
        /// <param name="value">The text to parse.</param>
        public void Parse(string value)
        {
            this.Value = value;
        }

        /// <summary>
        /// Clears the value through the data table, which may handle the clearing itself.
        /// </summary>
        public void ClearValue()
        {
            if (this.Row != null && this.Row.DataTable != null)
            {
                this.Row.DataTable.OnCellValueCleared(this, null);
            }
            else
            {
                this.Value = null;
            }
        }

        /// <summary>
        /// Forgets the cached display text, so it is built again from the value, and redraws the cell.
        /// </summary>
        public void InvalidateDisplayText()
        {
            this._valueAsString = null;
            this.RaisePropertyChanged("ValueAsString");

            if (this.HostControl != null)
            {
                this.HostControl.OnCellValueAsStringChanged();
            }
        }

        #endregion

        #region Editing

        /// <summary>
        /// Gets or sets how the cell is displayed and edited.
        /// </summary>
        public CellUIType UIType
        {
            get { return this._uiType; }
            set { this.SetTemplateProperty(ref this._uiType, value, "UIType"); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the cell can't be edited.
        /// </summary>
        public bool IsReadOnly
        {
            get { return this._isReadOnly; }
            set { this.SetTemplateProperty(ref this._isReadOnly, value, "IsReadOnly"); }
        }

        /// <summary>
        /// Gets a value indicating whether the cell has an editor to enter: it is writable and shown
        /// neither as plain text nor as a check box.
        /// </summary>
        public bool CanHaveEditMode
        {
            get
            {
                if (this._isReadOnly || this._uiType == CellUIType.PlainText || this._uiType == CellUIType.CheckBox)
                {
                    return false;
                }

                return this._uiType != CellUIType.Unknown || this.ValueType != DataRow.BooleanType;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the cell enters edit mode as soon as it gets focus.
        /// </summary>
        public bool ShouldEnterEditModeWhenFocused { get; set; }

        /// <summary>
        /// Gets or sets the values the cell's combo box offers.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get { return this._itemsSource; }
            set { this.SetTemplateProperty(ref this._itemsSource, value, "ItemsSource"); }
        }

        /// <summary>
        /// Gets a value indicating whether the cell has its items source.
        /// </summary>
        public bool IsItemsSourceLoaded
        {
            get { return this._itemsSource != null; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the cell's combo box accepts typed text.
        /// </summary>
        public bool IsComboEditable
        {
            get { return this._isComboEditable; }
            set { this.SetProperty(ref this._isComboEditable, value, "IsComboEditable"); }
        }

        /// <summary>
        /// Gets or sets the template the cell is edited with.
        /// </summary>
        public DataTemplate EditTemplate
        {
            get { return this._editTemplate; }
            set { this.SetTemplateProperty(ref this._editTemplate, value, "EditTemplate"); }
        }

        /// <summary>
        /// Gets or sets the template the cell is shown with outside edit mode.
        /// </summary>
        public ControlTemplate NormalTemplate
        {
            get { return this._normalTemplate; }
            set { this.SetTemplateProperty(ref this._normalTemplate, value, "NormalTemplate"); }
        }

        /// <summary>
        /// Gets or sets the converter between a number's text and the text a number editor displays.
        /// </summary>
        public IValueConverter NumberToTextConverter { get; set; }

        /// <summary>
        /// Asks the data table for the items source when the cell has none yet.
        /// </summary>
        public void EnsureItemsSource()
        {
            if (!this.IsItemsSourceLoaded && this.Row != null && this.Row.DataTable != null)
            {
                this.Row.DataTable.OnCellItemsSourceQueried(this);
            }
        }

        #endregion

        #region Look

        /// <summary>
        /// Gets or sets the background of the cell.
        /// </summary>
        public Brush Background
        {
            get { return this._background; }
            set { this.SetProperty(ref this._background, value, "Background"); }
        }

        /// <summary>
        /// Gets or sets the foreground of the cell's text.
        /// </summary>
        public Brush Foreground
        {
            get { return this._foreground; }
            set { this.SetProperty(ref this._foreground, value, "Foreground"); }
        }

        /// <summary>
        /// Gets or sets the font style of the cell's text.
        /// </summary>
        public FontStyle FontStyle
        {
            get { return this._fontStyle; }
            set { this.SetProperty(ref this._fontStyle, value, "FontStyle"); }
        }

        /// <summary>
        /// Gets or sets the font weight of the cell's text.
        /// </summary>
        public FontWeight FontWeight
        {
            get { return this._fontWeight; }
            set { this.SetProperty(ref this._fontWeight, value, "FontWeight"); }
        }

        /// <summary>
        /// Gets or sets the tooltip of the cell.
        /// </summary>
        public string Tooltip
        {
            get { return this._tooltip; }
            set { this.SetTemplateProperty(ref this._tooltip, value, "Tooltip"); }
        }

        /// <summary>
        /// Gets or sets the tooltip of the warning mark in the top right corner; none shows while it is empty.
        /// </summary>
        public string TopRightWarningTooltip
        {
            get { return this._topRightWarningTooltip; }
            set { this.SetTemplateProperty(ref this._topRightWarningTooltip, value, "TopRightWarningTooltip"); }
        }

        /// <summary>
        /// Gets or sets the tooltip of the warning mark in the bottom right corner; none shows while it is empty.
        /// </summary>
        public string BottomRightWarningTooltip
        {
            get { return this._bottomRightWarningTooltip; }
            set { this.SetTemplateProperty(ref this._bottomRightWarningTooltip, value, "BottomRightWarningTooltip"); }
        }

        /// <summary>
        /// Gets or sets the horizontal alignment of the displayed value.
        /// </summary>
        public HorizontalAlignment ContentHorizontalAlignment
        {
            get { return this._contentHorizontalAlignment; }
            set { this.SetProperty(ref this._contentHorizontalAlignment, value, "ContentHorizontalAlignment"); }
        }

        /// <summary>
        /// Gets or sets the margin around the displayed value.
        /// </summary>
        public Thickness Margin
        {
            get { return this._margin; }
            set { this.SetProperty(ref this._margin, value, "Margin"); }
        }

        /// <summary>
        /// Gets or sets the image shown before the value.
        /// </summary>
        public ImageSource PrefixImage
        {
            get { return this._prefixImage; }
            set { this.SetTemplateProperty(ref this._prefixImage, value, "PrefixImage"); }
        }

        #endregion

        #region Bindings

        /// <summary>
        /// Binds a property of the cell, by name, to a source. A two-way binding also writes the
        /// property's changes back to the source.
        /// </summary>
        /// <param name="propertyName">The name of the cell's property.</param>
        /// <param name="binding">The binding.</param>
        public void SetBinding(string propertyName, BindingBase binding)
        {
            if (this._bindingTargets == null)
            {
                this._bindingTargets = new Dictionary<string, BindingTarget>();
            }

            BindingTarget target;
            if (!this._bindingTargets.TryGetValue(propertyName, out target))
            {
                target = new BindingTarget(this, propertyName);
                this._bindingTargets.Add(propertyName, target);
            }

            BindingOperations.SetBinding(target, BindingTarget.ValueProperty, binding);
        }

        /// <summary>
        /// Gets the binding set on a property of the cell, or null.
        /// </summary>
        /// <param name="propertyName">The name of the cell's property.</param>
        /// <returns>The binding expression, or null.</returns>
        public BindingExpression GetBindingExpression(string propertyName)
        {
            BindingTarget target;
            if (this._bindingTargets != null && this._bindingTargets.TryGetValue(propertyName, out target))
            {
                return BindingOperations.GetBindingExpression(target, BindingTarget.ValueProperty);
            }

            return null;
        }

        #endregion

        #region Type-specific members

        /// <summary>
        /// Converts a value, or text to parse, to the cell's type. Null and blank text give null.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="result">The converted value.</param>
        /// <returns><see langword="true"/> if the value could be converted; otherwise <see langword="false"/>.</returns>
        protected abstract bool TryConvert(object value, out object result);

        /// <summary>
        /// Formats a value of the cell's type for display.
        /// </summary>
        /// <param name="value">The value, never null.</param>
        /// <returns>The text.</returns>
        protected abstract string FormatValue(object value);

        /// <summary>
        /// Formats a number with <see cref="Mask"/> when it is a valid format string.
        /// </summary>
        /// <param name="value">The number.</param>
        /// <returns>The text.</returns>
        protected string FormatNumber(IFormattable value)
        {
            if (!string.IsNullOrWhiteSpace(this._mask))
            {
                try
                {
                    return value.ToString(this._mask, System.Globalization.CultureInfo.CurrentCulture);
                }
                catch (FormatException)
                {
                    // A mask that is not a .NET format string leaves the default text.
                }
            }

            return value.ToString(null, System.Globalization.CultureInfo.CurrentCulture);
        }

        #endregion

        #region Private helper methods

        private void RaisePropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }

            BindingTarget target;
            if (this._bindingTargets != null && this._bindingTargets.TryGetValue(propertyName, out target))
            {
                target.PushBack();
            }
        }

        /// <summary>
        /// Stores a property that changes how the cell is drawn, and redraws the cell.
        /// </summary>
        private void SetProperty<T>(ref T field, T value, string propertyName)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                this.RaisePropertyChanged(propertyName);
                if (this.HostControl != null)
                {
                    this.HostControl.InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Stores a property that decides the cell's template, and chooses the template again.
        /// </summary>
        private void SetTemplateProperty<T>(ref T field, T value, string propertyName)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                this.RaisePropertyChanged(propertyName);
                if (this.HostControl != null)
                {
                    CellControlTemplates.UpdateTemplates(this.HostControl);
                    this.HostControl.InvalidateVisual();
                }
            }
        }

        #endregion

        /// <summary>
        /// Receives one binding set through <see cref="SetBinding"/> and passes values between it and
        /// the cell's property of the same name.
        /// </summary>
        private sealed class BindingTarget : DependencyObject
        {
            public static readonly DependencyProperty ValueProperty =
                DependencyProperty.Register("Value", typeof(object), typeof(BindingTarget), new PropertyMetadata(OnValuePropertyChanged));

            private readonly DataCellBase _cell;
            private readonly System.Reflection.PropertyInfo _property;
            private bool _isPushingBack;

            public BindingTarget(DataCellBase cell, string propertyName)
            {
                this._cell = cell;
                this._property = cell.GetType().GetProperty(propertyName);
                if (this._property == null)
                {
                    throw new ArgumentException(string.Format("The cell has no property named '{0}'.", propertyName), "propertyName");
                }
            }

            /// <summary>
            /// Passes the cell property's new value to the binding, which writes it to the source of
            /// a two-way binding.
            /// </summary>
            public void PushBack()
            {
                if (!this._isPushingBack)
                {
                    this._isPushingBack = true;
                    try
                    {
                        this.SetCurrentValue(ValueProperty, this._property.GetValue(this._cell));
                    }
                    finally
                    {
                        this._isPushingBack = false;
                    }
                }
            }

            private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                var target = (BindingTarget)d;
                if (!target._isPushingBack && target._property.CanWrite)
                {
                    target._isPushingBack = true;
                    try
                    {
                        target._property.SetValue(target._cell, e.NewValue);
                    }
                    finally
                    {
                        target._isPushingBack = false;
                    }
                }
            }
        }
    }
}
