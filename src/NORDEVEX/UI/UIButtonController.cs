using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    /// <summary>
    /// One entry of a controller hint bar: the pad button's sprite and the translated action name.
    /// </summary>
    public class UIButtonController : MonoBehaviour
    {
        [SerializeField] private Image image;
        [SerializeField] private TextMeshProUGUI text;

        private TypeUIControllerButton _typeUI;

        public TypeUIControllerButton TypeUI => _typeUI;

        public void SetText(TypeUIControllerButton type)
        {
            _typeUI = type;
            text.text = TranslationUtil.GetTermTranslationSafe($"UI_Controller_{type}", type.ToString());
        }

        public void SetSpriteForImage(Sprite sprite)
        {
            image.sprite = sprite;
        }
    }
}
