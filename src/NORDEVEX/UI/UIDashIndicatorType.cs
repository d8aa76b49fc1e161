namespace NORDEVEX.UI
{
    /// <summary>
    /// The style of the dash indicators; UIDashIndicatorContainerController applies the skin of
    /// this type.
    /// </summary>
    public enum UIDashIndicatorType
    {
        Default = 0,
    }
}
