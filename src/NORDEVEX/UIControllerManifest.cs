/*
 * Describes controller button icons as an asset. controlMappings is a flat lookup from a
 * ControllerMapType to one sprite per button type. list is a deeper tree that runs from
 * ControllerMapType to InventoryState to Region to button type. It ends in several sprites, each
 * with its own color, so an icon can vary by inventory state and region.
 */
using UnityEngine;
using System.Collections.Generic;

namespace NORDEVEX
{
    [System.Serializable]
    public class ControllerButtonMapping
    {
        public TypeUIControllerButton buttonType;
        public Sprite sprite;
    }

    [System.Serializable]
    public class ControllerButtonMap
    {
        public ControllerMapType mapType;
        public List<ControllerButtonMapping> mappings;
    }
    
    [CreateAssetMenu(menuName = "Database/UI Controller/UI Controller Manifest")]
    public class UIControllerManifest : ScriptableObject
    {
        public const int X = 0;

        public List<UIControllerType> list;
        public List<ControllerButtonMap> controlMappings;
    }
    
    [System.Serializable]
    public struct UIControllerType
    {
        public ControllerMapType type;
        public List<UIInventoryState> listInventoryState;

        public UIControllerType(ControllerMapType _type, List<UIInventoryState> _listInventoryState)
        {
            type = _type;
            listInventoryState = _listInventoryState;
        }
    }

    [System.Serializable]
    public struct UIInventoryState
    {
        public InventoryState type;
        public List<UIControllerState> listControllerState;

        public UIInventoryState(InventoryState _type, List<UIControllerState> _listControllerState)
        {
            type = _type;
            listControllerState = _listControllerState;
        }
    }

    [System.Serializable]
    public struct UIControllerState
    {
        public Region state;
        public List<UIControllerTypeButton> listTypeButton;

        public UIControllerState(Region _state, List<UIControllerTypeButton> _list)
        {
            state = _state;
            listTypeButton = _list;
        }
    }

    [System.Serializable]
    public struct UIControllerTypeButton
    {
        public TypeUIControllerButton type;
        public List<SpriteButton> sprites;

        public UIControllerTypeButton(TypeUIControllerButton _type, List<SpriteButton> _sprites)
        {
            type = _type;
            sprites = _sprites;
        }
    }

    /// <summary>
    /// Leaf of the nested tree: each sprite carries its own tint in colorStyle.
    /// </summary>
    [System.Serializable]
    public struct SpriteButton
    {
        public Sprite sprite;
        public Color colorStyle;

        public SpriteButton(Sprite _sprite, Color _colorStyle)
        {
            sprite = _sprite;
            colorStyle = _colorStyle;
        }
    }
}
