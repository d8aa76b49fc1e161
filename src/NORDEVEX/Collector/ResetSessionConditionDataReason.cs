/*
 * Two-value enum; NewFloor (0) is the default and NewRun is 1.
 */
namespace NORDEVEX.Collector
{
    public enum ResetSessionConditionDataReason
    {
        NewFloor,
        NewRun
    }
}
