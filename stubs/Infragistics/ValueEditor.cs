// Stand-in for Infragistics.Windows.Editors.ValueEditor (Infragistics WPF editors are served by no
// package registry). Only the members that BelneLia.TorroRex.GridControls calls are here.
namespace Infragistics.Windows.Editors
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// A control that edits one value.
    /// </summary>
    public class ValueEditor : Control
    {
        /// <summary>
        /// Identifies the <see cref="Value"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(ValueEditor),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Gets or sets the edited value.
        /// </summary>
        public object Value
        {
            get { return this.GetValue(ValueProperty); }
            set { this.SetValue(ValueProperty, value); }
        }
    }
}
