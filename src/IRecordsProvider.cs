/*
 * Paged record source: a total count, plus a slice of count records starting at startIndex.
 */
using System.Collections.Generic;

namespace BelneLia.TorroRex.GridControls
{
    public interface IRecordsProvider<T>
    {
        int Count();
        IList<T> GetRange(int startIndex, int count);
    }
}
