/*
 * Contract for a single grid cell. It covers a typed value with mask and text parsing, display
 * styling and alignment, tooltips and warning tooltips, edit and normal templates, and a combo
 * items source that is loaded on demand. A separate internal interface carries setters for the
 * row, column, host control and current flag, which the public interface exposes read-only.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System;
using BelneLia.TorroRex.GridControls.Filter;

namespace BelneLia.TorroRex.GridControls
{
    

    public interface IDataCell
    {
        DataRow Row { get; }
        DataColumn Column { get; }

        object Value { get; set; }
        string ValueAsString { get; }
        Type ValueType { get; set; }
        string Mask { get; set; }
        CellUIType UIType { get; set; }
        bool IsReadOnly { get; set; }
        string CurrentUnits { get; set; }
        IEnumerable<string> UnitsSource { get; set; }
        System.Collections.IEnumerable ItemsSource { get; set; }
        bool IsComboEditable { get; set; }
        object Tag { get; set; }   // to store extra information

        Brush Background { get; set; }
        Brush Foreground { get; set; }
        FontStyle FontStyle { get; set; }
        FontWeight FontWeight { get; set; }

        /// <summary>
        /// CanParse lets a caller test text before Parse applies it to the cell.
        /// </summary>
        bool CanParse(string value);
        void Parse(string value);

        string Tooltip { get; set; }
        string TopRightWarningTooltip { get; set; }
        string BottomRightWarningTooltip { get; set; }
        HorizontalAlignment ContentHorizontalAlignment { get; set; }
        Thickness Margin { get; set; }

        ImageSource PrefixImage { get; set; }

        bool CanHaveEditMode { get; }
        bool IsItemsSourceLoaded { get; }

        GridControlCell HostControl { get; }
        bool IsCurrent { get; }

        bool HasValue { get; }
        string NoValueDisplayText { get; set; }
      

        DataTemplate EditTemplate { get; set; }
        System.Windows.Controls.ControlTemplate NormalTemplate { get; set; }

        IValueConverter NumberToTextConverter { get; set; }

        bool ShouldEnterEditModeWhenFocused { get; set; }

        /// <summary>
        /// IsItemsSourceLoaded reports whether this call has already filled ItemsSource.
        /// </summary>
        void EnsureItemsSource();
        void ClearValue();
        void SetBinding(string propertyName, BindingBase binding);
        BindingExpression GetBindingExpression(string propertyName);
        void InvalidateDisplayText();
    }

    /// <summary>
    /// Mirrors four read-only members of IDataCell with setters. Because it is internal, only this
    /// library can assign a cell's row, column, host control and current state.
    /// </summary>
    internal interface IDataCellInternal
    {
        DataRow Row { get; set; }
        DataColumn Column { get; set; }
        GridControlCell HostControl { get; set; }
        bool IsCurrent { get; set; }
    }
}
