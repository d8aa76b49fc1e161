/*
 * Starting item selector: Setup by next index, with an OnSetup event and the current data exposed.
 */
using System;

namespace NORDEVEX.UI
{
    public interface IStartingItemSetup
    {
        InventoryItemData CurrentData { get; }
        IllustrationItem IllustrationItem { get;  }

        void Setup(int nextIndex);

        event Action OnSetup;
    }
}
