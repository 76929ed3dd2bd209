using System;
using System.Collections.Generic;

namespace BelneLia.TorroRex.GridControls.Internal
{
    /// <summary>
    /// Reads the cell values that sorting, filtering and copying work on, through the data
    /// source's <see cref="DataTable.GetDirectCellValue"/>, and keeps each value until the cache is
    /// cleared: on every rebind and whenever a cell value changes.
    /// </summary>
    internal class CellValueHelper
    {
        private readonly GridControl _gc;
        private readonly Dictionary<DataCellInfo, object> _cache = new Dictionary<DataCellInfo, object>();

        public CellValueHelper(GridControl gc)
        {
            if (gc == null)
            {
                throw new ArgumentNullException("gc");
            }

            _gc = gc;
        }

        /// <summary>
        /// Gets the value of the cell, or null when the grid has no data source.
        /// </summary>
        public object GetCellValue(DataRow row, DataColumn column)
        {
            var key = new DataCellInfo(row, column);
            object value;
            if (!_cache.TryGetValue(key, out value))
            {
                if (_gc.DataSource == null)
                {
                    return null;
                }

                value = _gc.DataSource.GetDirectCellValue(row, column);
                _cache.Add(key, value);
            }

            return value;
        }

        public void ClearCache()
        {
            _cache.Clear();
        }
    }
}
