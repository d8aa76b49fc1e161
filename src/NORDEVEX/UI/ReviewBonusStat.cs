/*
 * Stat change sign: None (0), Positive (1) or Negative (2).
 */
namespace NORDEVEX.UI
{
    public enum ReviewBonusStat
    {
        None,
        Positive,
        Negative
    }
}
