/*
 * Feature ids; ExtraTemporarySlot is the only one, at 0.
 */
namespace NORDEVEX
{
    public enum FeatureID
    {
        ExtraTemporarySlot = 0,
    }
}
