using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace BelneLia.TorroRex.GridControls
{
    public sealed partial class CellControlTemplates : ResourceDictionary
    {
        #region Constructor

        private CellControlTemplates()
        {
            this.InitializeComponent();
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Updates the templates for the given cell control.
        /// </summary>
        public static void UpdateTemplates(GridControlCell control)
        {
            if (control == null)
            {
                return;
            }

            if (control.Cell == null)
            {
                return;
            }

            // A null template from the lookup is assigned as is, so an unmatched cell ends up with
            // no control template at all.
            control.Template = FindTemplateForCellData(control.Cell, control.IsInEditMode);
        }

        /// <summary>
        /// Determines if the cell should display like a combo box.  We
        /// don't use the ControlTemplate here because the data cells do not
        /// have a specialized UIType.
        /// </summary>
        /// <param name="cell">Cell</param>
        /// <returns>True if the cell should be displayed like a combo box.</returns>
        public static bool IsEditableCombo(IDataCell cell)
        {
            if (cell.IsReadOnly)
            {
                return false;
            }
            if (cell.UIType == CellUIType.PlainText)
            {
                return false;
            }
            if (cell.UIType == CellUIType.CheckBox)
            {
                return false;
            }
            if (cell.UIType == CellUIType.ComboBox)
            {
                return true;
            }
            // This bool check only applies once UIType is Unknown, because the explicit CheckBox
            // and ComboBox UI types have already returned above.
            if (cell.ValueType == typeof(bool)) // bool needs to be left here because it is it's own value type, but still needs to be called a CheckBox
            {
                return false;
            }
            // An Unknown-typed cell of any value type other than bool counts as a combo once it has
            // an ItemsSource. This stays true even when FindTemplateForCellData would give it no
            // template.
            if (cell.ItemsSource == null)
            {
                return false;
            }
            return true;
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Find the best template for the cell - static access.
        /// </summary>
        /// <param name="isInEditMode">Is the cell current in edit mode?</param>
        /// <returns>Found template (or null if not found)</returns>
        private static ControlTemplate FindTemplateForCellData(IDataCell cell, bool isInEditMode)
        {
            // The explicit UIType wins over ValueType, so a PlainText or CheckBox cell never gets
            // an editor, whatever its value type or edit state.
            if (cell.UIType == CellUIType.PlainText)
            {
                return GetResolvedPlainTextTemplate(cell);
            }

            if (cell.UIType == CellUIType.CheckBox)
            {
                // CheckBox ignores IsReadOnly, edit mode and NormalTemplate. It differs from the
                // bool path, which lets NormalTemplate override the check box.
                return CheckBoxTemplate;
            }

            if (cell.UIType == CellUIType.ComboBox)
            {
                if (cell.IsReadOnly)
                {
                    return GetResolvedPlainTextTemplate(cell);
                }

                // A ComboBox cell only shows the drop-down while it is in edit mode. Outside edit
                // mode it falls back to the same plain-text resolution as read-only cells.
                if (isInEditMode)
                {
                    // In edit mode, a custom EditTemplate always takes priority over ItemsSource,
                    // both here and in the typed branches below.
                    if (cell.EditTemplate != null)
                    {
                        return GenericEditorTemplate;
                    }
                    return ComboBoxTemplate;
                }

                return GetResolvedPlainTextTemplate(cell);
            }

            if (cell.UIType == CellUIType.Unknown)
            {
                if (cell.ValueType == typeof(bool))
                {
                    return GetResolvedBoolTypeTemplate(cell);
                }
                // In the Int32, Double and String branches the order of checks is read-only, then
                // not editing, then EditTemplate, then ItemsSource. Only an editing, writable cell
                // without an EditTemplate and without an ItemsSource gets the typed editor.
                if (cell.ValueType == DataRow.Int32Type)
                {
                    // read only
                    if (cell.IsReadOnly)
                    {
                        return GetResolvedPlainTextTemplate(cell);
                    }

                    // editable

                    // if not in edit mode, show as plain text
                    if (!isInEditMode)
                    {
                        return GetResolvedPlainTextTemplate(cell);
                    }

                    // if edit template applied
                    if (cell.EditTemplate != null)
                    {
                        return GenericEditorTemplate;
                    }

                    // if ItemsSource is not assigned we do not want a dropdown
                    if (cell.ItemsSource == null)
                    {
                        return IntegerEditorTemplate;
                    }

                    return ComboBoxTemplate;
                }
                if (cell.ValueType == DataRow.DoubleType)
                {
                    // read only
                    if (cell.IsReadOnly)
                    {
                        return GetResolvedPlainTextTemplate(cell);
                    }

                    // editable
                    if (!isInEditMode)
                    {
                        return GetResolvedPlainTextTemplate(cell);
                    }
                    if (cell.EditTemplate != null)
                    {
                        return GenericEditorTemplate;
                    }

                    // if ItemsSource is not assigned we do not want a dropdown
                    if (cell.ItemsSource == null)
                    {
                        return DoubleEditorTemplate;
                    }

                    return ComboBoxTemplate;
                }
                if (cell.ValueType == DataRow.StringType)
                {
                    // read only
                    if (cell.IsReadOnly)
                    {
                        return GetResolvedPlainTextTemplate(cell);
                    }

                    // editable
                    if (!isInEditMode)
                    {
                        return GetResolvedPlainTextTemplate(cell);
                    }
                    if (cell.EditTemplate != null)
                    {
                        return GenericEditorTemplate;
                    }
                    if (cell.ItemsSource == null)
                    {
                        return TextEditorTemplate;
                    }
                    return ComboBoxTemplate;
                }
            }

            // This is reached for Unknown cells whose value type is not bool, Int32, Double or
            // String, and for any UIType not handled above. The caller assigns the null as the
            // template.
            return null;
        }

        /// <summary>
        /// The null check also covers callers other than UpdateTemplates, which already rejects a
        /// null cell.
        /// </summary>
        static ControlTemplate GetResolvedPlainTextTemplate(IDataCell cell)
        {
            if (cell == null)
            {
                return null;
            }
            // A cell's own NormalTemplate overrides tooltip and prefix-image selection entirely.
            if (cell.NormalTemplate != null)
            {
                return cell.NormalTemplate;
            }
            else
            {
                // Any one of the three tooltip strings being non-empty counts as having a tooltip.
                // An empty string is treated the same as null.
                bool hasTooltip = !string.IsNullOrEmpty(cell.TopRightWarningTooltip) || !string.IsNullOrEmpty(cell.BottomRightWarningTooltip) || !string.IsNullOrEmpty(cell.Tooltip);
                bool hasPrefixImage = cell.PrefixImage != null;
                if (hasTooltip && hasPrefixImage)
                {
                    return PlainTextTemplateWithAll;
                }
                if (hasTooltip)
                {
                    return PlainTextTemplateWithTooltip;
                }
                if (hasPrefixImage)
                {
                    return PlainTextTemplateWithPrefixImage;
                }
                // If the cell has no tooltip and no prefix image, it returns null rather than a
                // basic plain-text template. The plain-text path therefore leaves the control with
                // no template.
                return null;
            }
        }

        /// <summary>
        /// Find the best template for the cell.
        /// </summary>
        /// <param name="key">Key to look for.</param>
        /// <returns>Found template (or null if not found)</returns>
        private ControlTemplate FindTemplate(string key)
        {
            return this[key] as ControlTemplate;
        }

        static ControlTemplate GetResolvedBoolTypeTemplate(IDataCell cell)
        {
            if (cell == null)
            {
                return null;
            }
            if (cell.NormalTemplate != null)
            {
                return cell.NormalTemplate;
            }
            return CheckBoxTemplate;
        }


        #endregion Private Methods

        #region Content Template Lookups

        // ReSharper disable InconsistentNaming
        static readonly CellControlTemplates Default = new CellControlTemplates();
        /// <summary>
        /// Static initializers run in textual order, so Default must stay declared above these
        /// lookups; moving it below would make FindTemplate run on a null instance. A missing key
        /// yields null, not an exception, because FindTemplate uses "as".
        /// </summary>
        static readonly ControlTemplate PlainTextTemplateWithTooltip = Default.FindTemplate("plainTextTemplateWithTooltip");
        static readonly ControlTemplate PlainTextTemplateWithPrefixImage = Default.FindTemplate("plainTextTemplateWithPrefixImage");
        static readonly ControlTemplate PlainTextTemplateWithAll = Default.FindTemplate("plainTextTemplateWithAll");
        static readonly ControlTemplate CheckBoxTemplate = Default.FindTemplate("checkBoxTemplate");
        static readonly ControlTemplate ComboBoxTemplate = Default.FindTemplate("comboBoxTemplate");
        static readonly ControlTemplate IntegerEditorTemplate = Default.FindTemplate("integerEditorTemplate");
        static readonly ControlTemplate DoubleEditorTemplate = Default.FindTemplate("doubleEditorTemplate");
        static readonly ControlTemplate TextEditorTemplate = Default.FindTemplate("textEditorTemplate");
        static readonly ControlTemplate GenericEditorTemplate = Default.FindTemplate("genericEditTemplate");

        // ReSharper restore InconsistentNaming

        #endregion Content Template Lookups
    }
}
