using UnityEngine;

namespace NORDEVEX.UI
{
    /// <summary>
    /// The picture of the current starting item on the starting-selection screen (see
    /// IStartingItemSetup).
    /// </summary>
    public class IllustrationItem : MonoBehaviour
    {
    }
}
