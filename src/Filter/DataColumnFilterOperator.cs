/*
 * Comparison operators for column filters: equality, ordering, and prefix, suffix and substring
 * tests, mostly paired with their negation.
 */
namespace BelneLia.TorroRex.GridControls.Filter
{
    public enum DataColumnFilterOperator
    {
        Equal,
        NotEqual,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual,
        StartsWith,
        NotStartsWith,
        EndsWith,
        NotEndsWith,
        Contains,
        NotContains,
    }
}
