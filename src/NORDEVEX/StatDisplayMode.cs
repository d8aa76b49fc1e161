namespace NORDEVEX
{
    /// <summary>
    /// Controls how a stat value is formatted for display.
    /// </summary>
    public enum StatDisplayMode
    {
        Float,          // Contains up to 2 decimal
        Chance,         // Number is in percentage
        Time,           // Contains up to 1 decimal
        Range,          // Round to integer
        Percentage,     // Round to integer
        /// <summary>
        /// The last member, value 5.
        /// </summary>
        None,
        DecimalToPercent,
        Decimal,
        Multiplied,
        StatWithSuffixPercent,
        StatWithSuffixPercentAndFixedPrecision,
        OpacityFilled,
        Percent = Percentage,
        Float2DP = StatWithSuffixPercentAndFixedPrecision
    }
}
