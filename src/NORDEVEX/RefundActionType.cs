/*
 * Three refund choices: RandomInCooldown 0, the default, FirstInCooldown 1 and All 2.
 */
namespace NORDEVEX
{
    public enum RefundActionType
    {
        RandomInCooldown,
        FirstInCooldown,
        All
    }
}
