/*
 * Declares a contract that exposes a list of ItemPlayerBase weapon players.
 */
using System.Collections.Generic;
using UnityEngine;
using VContainer;


namespace NORDEVEX
{
    public interface IWeaponPlayerManager {
        public List<ItemPlayerBase> WeaponPlayers { get; }
    }
}
