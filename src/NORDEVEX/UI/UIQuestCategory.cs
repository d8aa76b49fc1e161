namespace NORDEVEX.UI
{
    /// <summary>
    /// The quest categories a UIListQuestCategoryTab switches between; each tab button's Type is
    /// one of them. No code names a category, so none is declared here.
    /// </summary>
    public enum UIQuestCategory
    {
    }
}
