/*
 * Orders arbitrary cell values for sorting. Nulls come first, and two values of the same runtime
 * type use their own IComparable. Two values whose types IsNumberType accepts are compared as
 * doubles parsed from their text, and anything else falls back to comparing ToString results.
 * ParseCompare applies the same rules to a value and a string, and Default is the one shared
 * instance.
 */
using System;
using System.Collections.Generic;

namespace BelneLia.TorroRex.GridControls.Internal
{
    internal class GenericObjectComparer : IComparer<object>
    {
        private GenericObjectComparer() { }

        public int Compare(object x, object y)
        {
            if (x == null && y == null)
            {
                return 0;
            }
            if (x == null)
            {
                return -1;
            }
            if (y == null)
            {
                return 1;
            }
            Type xType = x.GetType();
            Type yType = y.GetType();
            if (xType == yType)
            {
                // Values of the same runtime type must implement IComparable, or this cast throws.
                return ((IComparable)x).CompareTo(y);
            }

            // Mixed numeric types are compared by value: texts "10" and "9" give 10 > 9, where the
            // string fallback below would put "10" before "9".
            if (IsNumberType(xType) && IsNumberType(yType))
            {
                double xD = double.Parse(x.ToString());
                double yD = double.Parse(y.ToString());
                return xD.CompareTo(yD);
            }
            
            return x.ToString().CompareTo(y.ToString());
        }

        public static int ParseCompare(object x, string y)
        {
            if (x == null && y == null)
            {
                return 0;
            }
            if (x == null)
            {
                return -1;
            }
            if (y == null)
            {
                return 1;
            }

            if (IsNumberType(x.GetType()))
            {
                double yValue = 0d;
                // If y does not parse as a number, control falls through to the string comparison
                // below.
                if (double.TryParse(y, out yValue))
                {
                    return double.Parse(x.ToString()).CompareTo(yValue);
                }
            }
            
            return x.ToString().CompareTo(y);
        }

        private static bool IsNumberType(Type type)
        {
            return type == DataRow.Int32Type || type == DataRow.DoubleType || type == DataRow.Double || type == DataRow.Int64Type || type == DataRow.Int16Type || type == DataRow.FloatType|| type == DataRow.DecimalType;
        }

        public static readonly GenericObjectComparer Default = new GenericObjectComparer();
    }
}
