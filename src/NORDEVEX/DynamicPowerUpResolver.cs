using System.Collections.Generic;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
	/// <summary>
	/// Base for power-ups whose amount is worked out at runtime from the affected and source items
	/// rather than stored; subclasses supply Resolve and GetDescription.
	/// </summary>
	public abstract class DynamicPowerUpResolver : ScriptableObject
	{
		[SerializeField] public PowerUpStatID powerupStatID;
		[SerializeField] public ItemStatID itemStatID;
		[HideInInspector] public float value;
		[HideInInspector] public bool notUseI2Key;
		[HideInInspector] public bool resolverRuntime;
		[HideInInspector] public bool removeBonusValueWhenSold;
		protected bool isTranslate = false;

		// Calculate bonus value
		// If affectedInstancedItem is validated and sourceInstancedItem is not
		//		This powerup is used this way
		//			- Item has the powerups immediately affect to the item or relevant item
		//				for example, Sell/Weight type of bonus or powerup
		//		Change the target item
		//
		// If sourceInstancedItem is validated and affected Item is not
		//		This powerup is used this way
		//			- Item is being added to inventory
		//		Change inventory or character status
		//
		// If sourceInstancedItem and affectedInstancedItem are both validated
		//		This powerup is used only for powerup.
		// 
		// If both items are not validated, returns 0
		// return how much being affected
		public abstract float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem);

		// Get short description
		public abstract string GetDescription(PowerUpStatID powerUpStatID = PowerUpStatID.None);

		// Get infos for calc by value
		virtual public string GetValueDescription(out string formula)
		{
			formula = "";
			return "";
		}

		// dynamic delay to combination modify inventory
		virtual public bool isDelayModifyCharacterStat => false;
		/// <summary>
		/// This overload fetches the providers from CoreLifetimeScope.SharedContainer, so it works
		/// only once that container has been built and holds both services.
		/// </summary>
		virtual public float Resolve(InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
		{
			var statProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
			var moveProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroMovementProvider>();
			return this.Resolve(statProvider, moveProvider, affectedInstancedItem, sourceInstancedItem);
		}
		/// <summary>
		/// Same as Resolve above: it needs the shared container to be ready before the call.
		/// </summary>
		virtual public Dictionary<PowerUpStatID, float> ResolveRuntimeBonus( InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
		{
			var statProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
			var moveProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroMovementProvider>();
			return this.ResolveRuntimeBonus(statProvider, moveProvider, affectedInstancedItem, sourceInstancedItem);
		}
		// Used to calc dynamically added runtime bonus
		virtual public Dictionary<PowerUpStatID, float> ResolveRuntimeBonus(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
		{
			// The default returns null, not an empty dictionary, so callers must check for null.
			return null;
		}
		// Check if this powerup changes character status
		virtual public bool ModifyCharacterStat => false;
		virtual public float ResolveCharacterStat(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem) { return 0; }

		// Return dynamic item tag wheel resolver sets modified item tag
		virtual public ItemTag ResolveDynamicTag()
		{
			// Null means this resolver leaves the item's tag unchanged.
			return null;
		}
		// Returns whether the target item add set bonus should be modified or not
		virtual public int ResolveDynamicAddSetBonus(out float bonusEffectiveness, out List<ItemTag> affectCategories)
		{
			// The default changes no set bonus: it returns zero and zero effectiveness with an
			// empty, non-null category list.
			bonusEffectiveness = 0;
			affectCategories = new();
			return 0;
		}
        public bool IsTranslate => isTranslate;
		virtual public bool ModifyCharacterStatDynamically => false;
		virtual public bool FixedCharacterStat => false;
		/// <summary>
		/// The default ignores rarity and describes the configured powerupStatID.
		/// </summary>
		virtual public string GetDescription(PowerUpStatID powerUpStatID, ItemRarity rarity) { return GetDescription(powerupStatID); }
		virtual public void OnLevelStart(InstancedItem instancedItem)
		{

		}
		virtual public bool IsDynamicAddSetBonus => false;
        virtual public bool IsDescriptionInGame => false;
		virtual public string GetDescriptionInGame(InstancedItem instancedItem) { return ""; }
	}
}
