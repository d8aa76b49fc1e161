/*
 * Adds no members; all its behavior comes from the global UiEntranceFloor base class.
 */
using NORDEVEX;
using DuloGames.UI;
using MoreMountains.Tools;
using TMPro;
using UnityEngine;
using VContainer;
using I2.Loc;
using UnityAtoms.BaseAtoms;

namespace NORDEVEX
{
    public class UITextArmoryRoom : global::UiEntranceFloor
    {

    }
}
