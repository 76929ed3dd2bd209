/*
 * Choices for whether clipboard copy is off and whether column headers are copied with cells.
 */
namespace BelneLia.TorroRex.GridControls
{
    public enum GridControlClipboardCopyMode
    {
        None,
        ExcludeHeader,
        IncludeHeader,
        IncludeHeaderOnlyWhenColumnSelected
    }
}
