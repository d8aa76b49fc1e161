/*
 * Base for sub-skills owned by a weapon skill. Setup stores the owner and injects the caster's
 * providers, and the guarded Init seeds the random source and calls OnInit only on the first
 * Setup.
 */
namespace NORDEVEX
{
    public class WeaponSubSkill
    {
        protected FBS_WeaponSkill _owner;
        private bool _initialized;
        protected URandom _uRandom;
        /// <summary>
        /// Spawner reads through _owner, so it can be used only after Setup.
        /// </summary>
        protected SkillObjectSpawner Spawner => _owner.SSOSpawner;

        public void Setup(FBS_WeaponSkill owner)
        {
            _owner = owner;
            this.InjectCasterProviderFrom(_owner.GetCaster());
            Init();
        }

        private void Init()
        {                       
            if (_initialized) return;
            _initialized = true;
            _uRandom = URandom.CreateSeeded();
            OnInit();
        }
        
        protected virtual void OnInit()
        {
        }
    }
}
