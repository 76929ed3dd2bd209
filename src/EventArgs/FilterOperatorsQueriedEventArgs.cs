/*
 * Carries the column whose filter operators are being set up, plus a list of operators that
 * handlers may change before the filter stores it.
 */
namespace BelneLia.TorroRex.GridControls.EventArgs
{
    using System.Collections.Generic;
    using System.Windows;

    public class FilterOperatorsQueriedEventArgs : System.Windows.RoutedEventArgs
    {
        public DataColumn Column { get; private set; }

        public IList<Filter.DataColumnFilterOperator> Operators { get; private set; }

        public FilterOperatorsQueriedEventArgs(DataColumn column, IEnumerable<Filter.DataColumnFilterOperator> operators, RoutedEvent routedEvent, object source)
			: base(routedEvent, source)
		{
            if (column == null)
                throw new System.ArgumentNullException("column");

		    this.Column = column;

			// Operators is always a new list. A null input gives an empty list, and handlers that
			// edit it leave the caller's sequence untouched.
			if (operators == null)
				this.Operators = new List<Filter.DataColumnFilterOperator>();
			else
                this.Operators = new List<Filter.DataColumnFilterOperator>(operators);
		}
	}
}
