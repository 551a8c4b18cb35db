/*
 * View model for one roulette slot. A reward atom is written from outside, and derived atoms for
 * type key, localized amount, knife rarity key and knife sprite are read from it.
 */
using Assets.game.logic.knivesRepo;
using Assets.game.model.knife;
using Assets.game.model.shared.award;
using Assets.game.views.roulette;
using DraneTro.Async;
using DraneTro.Localization;
using DraneTro.resources;
using DraneTro.Unity;
using UnityEngine;

namespace Assets.game.scenes.roulette
{
	class RouletteRollerItemModel : IRouletteRollerItemModel
	{
		private readonly KnivesRepo m_knivesRepo = Locator.Resolve<KnivesRepo>();
		private readonly ResourcesService m_resources = Locator.Resolve<ResourcesService>();

		public RouletteRollerItemModel()
		{
			// The reward starts null, and every derived atom dereferences reward.value, so none
			// may be read before a reward is assigned.
			reward = Atom.Value((AwardDef)null);

			type = Atom.Func(() => AwardUtils.GetAwardTypeKey(reward.value.type));

			amount = Atom.Func(() => Localization.Localize("ROULETTE_AMOUNT", "num", reward.value.amount));
			knifeRarity = Atom.Func(() => {
				// Non-knife rewards get rarity key "default" and a null sprite; knife rewards look
				// up the knife by awardKey.
				if (reward.value.type!=AwardType.Knife)
					return "default";
				
				var knife = m_knivesRepo.GetKnife(reward.value.awardKey);
				return KnifeUtils.GetRarityKey(knife.rarity);
			});
			knifeSprite = Atom.Func(() => {
				if (reward.value.type!=AwardType.Knife)
					return null;
				
				var knife = m_knivesRepo.GetKnife(reward.value.awardKey);
				return m_resources.LoadSprite(knife.preview);
			});
		}

		/// <summary>
		/// Only the property is private-set; the atom's value stays writable, which is how pooled
		/// instances get a new reward.
		/// </summary>
		public Atom<AwardDef> reward
		{
			get;
			private set;
		}

		public IAtom<string> knifeRarity
		{
			get;
			private set;
		}

		public IAtom<Sprite> knifeSprite
		{
			get;
			private set;
		}

		public IAtom<string> amount
		{
			get;
			private set;
		}

        public IAtom<string> type
		{
			get;
			private set;
		}
	}
}
