namespace NORDEVEX.UI
{
    /// <summary>
    /// The kind of a tooltip line; UITooltipStyleManifest gives each kind its prefab and
    /// UIItemInfo picks the panel it goes to.
    /// </summary>
    public enum UILineStyle
    {
        Default,
        Title,
        Subtitle,
        Custom,
        Description,
        TermsDescription,
        ScalingDescription,
        ScalingDescriptionBlock,
        Spacer
    }
}
