/*
 * Five comparison operators for a condition value, numbered 0 to 4 in declared order.
 */
namespace NORDEVEX.Collector
{
    public enum ConditionValueCompareOperator
    {
        GreaterEqual,
        Greater,
        LessEqual,
        Less,
        Equal
    }
}
