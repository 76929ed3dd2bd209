/*
 * Loads the column header template dictionary once, through a private constructor, into a static
 * instance, and exposes its nine templates as static fields. UpdateColumnHeaderTemplate assigns a
 * template to a header control. A control without a column gets the generic template. Otherwise
 * the template is picked by header kind (custom header content, header items, or plain text), then
 * by whether the header is the last column span slaver, and finally by whether its filter is
 * visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BelneLia.TorroRex.GridControls
{
    public sealed partial class GridControlTemplates : ResourceDictionary
    {

        #region General properties and methods

        /// <summary>
        /// This field holds the default singleton instance of GridControlTemplates
        /// </summary>
        static GridControlTemplates Default = new GridControlTemplates();

        GridControlTemplates()
        {
            // Loads this dictionary's XAML resources so the template keys can be looked up by
            // FindControlTemplate.
            InitializeComponent();
        }

        public static void UpdateColumnHeaderTemplate(DataColumnHeaderControl control)
        {
            // A null control is rejected before any template is read.
            if (control == null) { throw new ArgumentNullException("control"); }

            if (control.Column != null)
            {
                control.Template = GetColumnHeaderTemplate(control);
            }
            else
            {
                // Without a data column there is nothing to choose by, so only the generic
                // template is used.
                control.Template = GenericColumnHeaderTemplate;
            }
        } 

        #endregion

        #region Private Methods

        private static ControlTemplate GetColumnHeaderTemplate(DataColumnHeaderControl control)
        {
            DataColumn dataColumn = control.Column;
            if (dataColumn == null)
                return null;

            // Header kind is tested in order: custom header content first, then header items, then
            // plain text. Within each kind, the column span case takes precedence over the filter.
            // Example: a column with HeaderItems and a visible filter that is not the last span
            // slaver gets ComboColumnHeaderTemplateWithFilter.
            if (dataColumn.HeaderContentTemplate != null)
            {
                if (IsLastColumnSpanSlaverHeader(control))
                {
                    return GenericColumnHeaderTemplateForColumnSpan;
                }
                else
                {
                    if (dataColumn.Filter.Visibility == Visibility.Visible)
                    {
                        return GenericColumnHeaderTemplateWithFilter;
                    }
                    else
                    {
                        return GenericColumnHeaderTemplate;
                    }
                }
            }

            // Reached only when no HeaderContentTemplate is set.
            if (dataColumn.HeaderItems != null)
            {
                if (IsLastColumnSpanSlaverHeader(control))
                {
                    return ComboColumnHeaderTemplateForColumnSpan;
                }
                else
                {
                    if (dataColumn.Filter.Visibility == Visibility.Visible)
                    {
                        return ComboColumnHeaderTemplateWithFilter;
                    }
                    else
                    {
                        return ComboColumnHeaderTemplate;
                    }
                }
            }

            // Plain text headers: neither a header content template nor header items are set.
            if (IsLastColumnSpanSlaverHeader(control))
            {
                return TextColumnHeaderTemplateForColumnSpan;
            }
            else
            {
                if (dataColumn.Filter.Visibility == Visibility.Visible)
                {
                    return TextColumnHeaderTemplateWithFilter;
                }
                else
                {
                    return TextColumnHeaderTemplate;
                }
            }
        }
        #endregion

        private static bool IsLastColumnSpanSlaverHeader(DataColumnHeaderControl control)
        {
            // Each link from the control to the owner's span helper is checked for null first, and
            // && stops at the first null. A header with no leader column or no grid column is
            // therefore never treated as a span slaver.
            if (control.Column != null && control.LeaderColumn != null && control.Column.TargetGridColumn != null &&
                control.Column.TargetGridColumn.GridControlOwner.InternalHeaderColumnSpanHelper.IsLastColumnSpanSlaver(control.Column))
            {
                return true;
            }

            return false;
        }

        private ControlTemplate FindControlTemplate(string key)
        {
            // The as cast returns null rather than throwing when the resource is not a
            // ControlTemplate.
            return this[key] as ControlTemplate;
        }

        /// <summary>
        /// These initializers run after Default, which is declared above them, so the dictionary is
        /// already loaded when each template is fetched. A resource that is not a ControlTemplate
        /// leaves its field null.
        /// </summary>
        public static readonly ControlTemplate TextColumnHeaderTemplate = Default.FindControlTemplate("textColumnHeaderTemplate");
        public static readonly ControlTemplate ComboColumnHeaderTemplate = Default.FindControlTemplate("comboColumnHeaderTemplate");
        public static readonly ControlTemplate GenericColumnHeaderTemplate = Default.FindControlTemplate("genericColumnHeaderTemplate");
        public static readonly ControlTemplate TextColumnHeaderTemplateWithFilter = Default.FindControlTemplate("textColumnHeaderTemplateWithFilter");
        public static readonly ControlTemplate ComboColumnHeaderTemplateWithFilter = Default.FindControlTemplate("comboColumnHeaderTemplateWithFilter");
        public static readonly ControlTemplate GenericColumnHeaderTemplateWithFilter = Default.FindControlTemplate("genericColumnHeaderTemplateWithFilter");
        public static readonly ControlTemplate TextColumnHeaderTemplateForColumnSpan = Default.FindControlTemplate("textColumnHeaderTemplateForColumnSpan");
        public static readonly ControlTemplate ComboColumnHeaderTemplateForColumnSpan = Default.FindControlTemplate("comboColumnHeaderTemplateForColumnSpan");
        public static readonly ControlTemplate GenericColumnHeaderTemplateForColumnSpan = Default.FindControlTemplate("genericColumnHeaderTemplateForColumnSpan");
    }
}
