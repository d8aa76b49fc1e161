using UnityEngine;

/// <summary>
/// The frame drawn around a highlighted grid slot. IGridSlotView hands it out through
/// GetHighlightFrame; the 3D slot views draw their highlight themselves and hand out none.
/// </summary>
public class InventoryHighlight : MonoBehaviour
{
}
