using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// Put on a final-boss sword wave when it is spawned: the first time its trigger touches the
    /// hero, the hero takes Damage at the wave's position. Each wave hits at most once.
    /// </summary>
    public class FinalBossCheckWeaponCollider : MonoBehaviour
    {
        private IGameStateProvider _gameStateProvider;
        private bool _hasHit;

        public float Damage { get; set; }

        private void OnTriggerEnter(Collider other)
        {
            if (_hasHit || other.gameObject.GetComponent<Hero>() == null) return;
            _hasHit = true;

            _gameStateProvider ??= CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _gameStateProvider.AddDamage(Damage, 1, transform.position);
        }
    }
}
