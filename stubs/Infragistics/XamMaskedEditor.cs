// Stand-in for Infragistics.Windows.Editors.XamMaskedEditor (Infragistics WPF editors are served by
// no package registry). Only the members that BelneLia.TorroRex.GridControls calls are here.
namespace Infragistics.Windows.Editors
{
    using System.Windows.Controls;

    /// <summary>
    /// A value editor with a text part whose whole text can be selected.
    /// </summary>
    public class XamMaskedEditor : ValueEditor
    {
        /// <summary>
        /// Selects the whole text of the first text box inside the editor's template.
        /// </summary>
        public void SelectAll()
        {
            var textBox = Utilities.GetDescendantFromType(this, typeof(TextBox), true) as TextBox;
            if (textBox != null)
            {
                textBox.SelectAll();
            }
        }
    }
}
