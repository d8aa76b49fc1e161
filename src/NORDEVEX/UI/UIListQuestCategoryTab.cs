/*
 * Tab strip whose tab values are UIQuestCategory entries; all behaviour comes from UIListTab.
 */
using UnityEngine;
using NORDEVEX.Collector;


namespace NORDEVEX.UI
{
    public class UIListQuestCategoryTab : UIListTab<UIQuestCategory>
    {
    }
}
