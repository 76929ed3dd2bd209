/*
 * States of a row group, with None as the zero default.
 */
namespace BelneLia.TorroRex.GridControls
{
    public enum RowGroupingState
    {
        None, Collapsed, Expanded
    }
}
