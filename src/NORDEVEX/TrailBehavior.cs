/*
 * Base component for weapon trails. Its serialized fields set the pattern, update mode, start
 * delay, early end and optional material settings. OnTrailConfigure stores the info provider that
 * later hooks can read. The activate, stop and update hooks do nothing here, so subclasses
 * override them.
 */
using UnityEngine;

namespace NORDEVEX {
    public abstract class TrailBehavior : MonoBehaviour {

        /// <summary>
        /// Setting this only changes the flag. Subclasses can also read isHidden directly.
        /// </summary>
        public bool IsHidden {
            get => isHidden;
            set => isHidden = value;
        }

        /// <summary>
        /// Has no setter, so this value is set only through serialization.
        /// </summary>
        public TrailUpdateMode UpdateMode {
            get => updateMode;
        }

        public TrailPattern TrailPattern {
            get => trailPattern;
        }

        [SerializeField]
        TrailPattern trailPattern;
        [SerializeField]
        TrailUpdateMode updateMode;
        [SerializeField]
        public float trailStartDelay;
        [SerializeField]
        public float trailEndEarly;
        [Header("Material Control")]
        [SerializeField]
        public bool enableMaterialControl;
        public MaterialConfiguration materialConfiguration;

        protected bool isHidden = false;

        protected IWeaponTrailInfoProvider _provider;

        /// <summary>
        /// An override that does not call base leaves _provider null for later hooks.
        /// </summary>
        public virtual void OnTrailConfigure(IWeaponTrailInfoProvider provider) {
            _provider = provider;
        }

        public virtual void OnTrailActivate() {
            
        }
        
        public virtual void OnTrailStop() {

        }

        public virtual void OnTrailUpdate(AttackState attackState, float progress) {
            
        }

    }
}
