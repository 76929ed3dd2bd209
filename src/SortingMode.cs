namespace BelneLia.TorroRex.GridControls
{
    /// <summary>
    /// Sets how many columns can sort at once.
    /// </summary>
    public enum SortingMode
    { 
        NotAllowed,     // can't sort
        AllowSingleColumnSorting,   // can sort by single column
        AllowMultipleColumnsSorting,   // can sort by multiple columns
    }
}
