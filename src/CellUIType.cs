/*
 * Kinds of editor UI a cell can present, with Unknown as the zero default.
 */
namespace BelneLia.TorroRex.GridControls
{
    public enum CellUIType
    {
        Unknown,
        PlainText,
        CheckBox,
        ComboBox,
    }
}
