/*
 * Plays the boss laugh animation and sound while the boss is charged, invulnerable and
 * untargetable. StopLaugh reverses those flags, and the isDoingLaugh flag keeps both calls from
 * repeating.
 */
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class FinalBossLaugh : MonoBehaviour
    {
        [SerializeField]
        private ActionAnimConfigCombine anim;

        [SerializeField]
        private AudioBundle sfx;

        [CasterProvider(true)]
        private IMovementProvider _movementProvider;

        [CasterProvider(true)]
        private IAnimationProvider _animationProvider;

        private ISoundPlayer _soundPlayer;

        private bool isDoingLaugh = false;

        private void Start()
        {
            // The sound player is resolved in Start, so DoLaugh must not run before Start.
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
        }

        public void DoLaugh()
        {
            if (isDoingLaugh) return;

            _movementProvider.SetCharge(true);
            _movementProvider.SetInvulnerable(true);
            _movementProvider.SetUntargetable(true);

            _animationProvider.PlayAnim(anim);
            _soundPlayer.PlayThrottledSFXSound(sfx);

            isDoingLaugh = true;
        }

        public void StopLaugh()
        {
            if (!isDoingLaugh) return;

            _movementProvider.SetCharge(false);
            _movementProvider.SetInvulnerable(false);
            _movementProvider.SetUntargetable(false);

            isDoingLaugh = false;
        }
    }
}
