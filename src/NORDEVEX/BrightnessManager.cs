/*
 * Applies a brightness setting to the post-exposure of the global volume's Color Adjustments
 * override and stores it in PlayerPrefs under "Brightness". Awake finds the override and registers
 * for changes of the shared float variable. Start then seeds that variable from the saved value or
 * from a default. Each change flows through OnBrightnessChange into the Brightness setter, which
 * applies the value and saves it.
 */
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace NORDEVEX
{
    public class BrightnessManager : MonoBehaviour
    {
        private static BrightnessManager _Instance;

        [SerializeField] private UnityEngine.Rendering.Volume globalVolume;
        [SerializeField] private FloatVariable _brightness;
        [SerializeField] private FloatConstant _maxBrightness;
        [SerializeField]
        [Range(0f,1f)]
        private float brightnessDefaultPercent;
        
        private ColorAdjustments _colorAdjustments;
        
        public static BrightnessManager Instance => _Instance;
        public bool IsBrightness => _colorAdjustments != null;

        private void Awake()
        {
            // Only the first instance becomes Instance, but every instance still looks up the
            // override and registers its own handler.
            if (_Instance == null)
            {
                _Instance = this;
            }

            if (globalVolume.profile.TryGet(out ColorAdjustments colorAdjustments))
            {
                _colorAdjustments = colorAdjustments;
            }
            
            _brightness.Changed.Register(OnBrightnessChange);
        }

        private void Start()
        {
            if(PlayerPrefs.HasKey("Brightness"))
            {
                var brightness = PlayerPrefs.GetFloat("Brightness");
                _brightness.Value = brightness;
            }
            else
            {
                // With no saved value the default is the max times the percent, e.g. max 2 and
                // percent 0.5 give a brightness of 1.
                _brightness.Value = _maxBrightness.Value * brightnessDefaultPercent;
            }
        }

        public float Brightness
        {
            get
            {
                // Without a Color Adjustments override the getter reports 0, and the setter
                // neither applies nor saves anything.
                if (_colorAdjustments == null)
                {
                    return 0;
                }
                return _colorAdjustments.postExposure.value; 
            }
            set
            {
                if (_colorAdjustments == null)
                {
                    return;
                }
                _colorAdjustments.postExposure.value = value;
                PlayerPrefs.SetFloat("Brightness", value);
                PlayerPrefs.Save();
            }
        }

        public void OnBrightnessChange(float value)
        {
            Brightness = value;
        }

        private void OnDestroy()
        {
            // Matches the registration in Awake, so the variable stops calling into this component
            // once it is destroyed.
            _brightness.Changed.Unregister(OnBrightnessChange);
        }
    }
    
}
