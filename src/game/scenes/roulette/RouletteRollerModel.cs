/*
 * Supplies the roulette view with item models. Roll clears the recent history, sets a zero-gold
 * placeholder winner and raises roll; SetReward replaces the winner, and GetLastWinnedItem returns
 * it. GetRandomItem produces filler items that differ from the winner and from recent picks. Knife
 * rewards draw only from knives that are visible in the roulette and not owned. Item models are
 * pooled: ReuseModel returns them, and GetRouletteRollerItemModel takes from the pool before
 * allocating a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.game.logic.account;
using Assets.game.logic.knivesRepo;
using Assets.game.logic.roulette;
using Assets.game.model.knife;
using Assets.game.model.roulette;
using Assets.game.model.shared.award;
using Assets.game.views.roulette;
using DraneTro.Async;
using DraneTro.Localization;
using DraneTro.resources;
using DraneTro.Unity;
using Random = UnityEngine.Random;

namespace Assets.game.scenes.roulette
{
	class RouletteRollerModel : IRouletteRollerModel
	{
		public event Action roll;
		public Action onRollBegin;
		public Action onRollEnd;
		private AwardDef m_winnedReward;
		private RouletteRollerItemModel m_winnedItemModel;
		private IAtom<IEnumerable<KnifeDef>> m_visibleKnives;

        private readonly KnivesRepo m_knivesRepo = Locator.Resolve<KnivesRepo>();
		private readonly IAccount m_account = Locator.Resolve<IAccount>();
		private readonly Assets.game.logic.roulette.Roulette m_roulette = Locator.Resolve<Assets.game.logic.roulette.Roulette>();

		private SpinRewardHumanComparer m_rewardComparer = new SpinRewardHumanComparer();
		private Queue<AwardDef> m_lastRewards = new Queue<AwardDef>();
	    private Queue<RouletteRollerItemModel> m_modelsPool = new Queue<RouletteRollerItemModel>();

	    /// <summary>
	    /// Keyed by rarity key strings, which are the values RouletteItem.knifeRarity is looked up
	    /// by; each entry filters m_visibleKnives to one rarity.
	    /// </summary>
	    Dictionary<string, IAtom<IEnumerable<KnifeDef>>> m_visibleKnivesByRarity = new Dictionary<string, IAtom<IEnumerable<KnifeDef>>>();

		public RouletteRollerModel()
		{
			// Item amounts are refreshed from the account's spin fee once, at construction.
			m_roulette.UpdateItemsAmounts(m_account.spinGoldFee.value);

			m_visibleKnives = Atom.Func(() => m_knivesRepo.GetKnives().Where(k => k.visibleInRoulette).Where(k => !m_account.HasKnife(k.key))); 
			foreach (var rarity in KnifeUtils.AllKnifeRarities)
			{
				m_visibleKnivesByRarity.Add(KnifeUtils.GetRarityKey(rarity), Atom.Func(() => m_visibleKnives.value.Where(k => k.rarity == rarity)));
			}
		}

		public void SetReward(AwardDef reward)
		{
			m_winnedReward = reward;
			m_winnedItemModel = GetRouletteRollerItemModel(m_winnedReward);
		}

		public void Roll()
		{
			m_lastRewards.Clear();
			// The placeholder gives CanBeNextReward a winner to compare against until SetReward
			// supplies the real one.
			SetReward(AwardDef.NewGoldAward(0));

			if (roll != null)
				roll();
		}

		public IRouletteRollerItemModel GetLastWinnedItem()
		{
			return m_winnedItemModel;
		}

		public IRouletteRollerItemModel GetRandomItem()
		{
            AwardDef reward;
			// An item is usable unless it is a knife whose rarity has no eligible knives left, so
			// GetRandomElement never indexes an empty knife array.
			Func<RouletteItem, bool> available = o => o.type!="knife" || m_visibleKnivesByRarity[o.knifeRarity].value.Any();

		    for (int safeCounter = 0; ; ++safeCounter)
			{
				// Categories are dropped when none of their items has an eligible knife left, so an
				// empty pick cannot happen for them.
				var rouletteCategories = m_roulette.GetCategories().Where(c => m_roulette.GetItems(c).Any(available)).ToArray();
				// The integer Random.Range excludes its upper bound, so the index falls in
				// 0..Length-1.
				var category = rouletteCategories[Random.Range(0, rouletteCategories.Length)];
			
				var rouletteItems = m_roulette.GetItems(category).Where(available).ToArray();
                var item = rouletteItems[Random.Range(0, rouletteItems.Length)];
                reward = GetRandomElement(item);
                // The loop retries rejected candidates, but on the sixth pick (safeCounter 5) it
                // accepts the candidate anyway, so it always ends.
                if (safeCounter >= 5 || CanBeNextReward(reward))
                    break;
			}

			// The count is checked before enqueueing, so the history holds at most six rewards: at
			// count 6, one is dropped and the new one makes 6 again.
			if (m_lastRewards.Count > 5)
				m_lastRewards.Dequeue();
			m_lastRewards.Enqueue(reward);

			return GetRouletteRollerItemModel(reward);
		}

        private bool CanBeNextReward(AwardDef reward)
		{
            // A candidate equal to the current winner is always rejected, so filler items differ
            // from it by this comparer.
            if (m_rewardComparer.Equals(reward, m_winnedReward))
				return false;

			if (m_lastRewards.Count == 0)
				return true;

			// The newest recent reward is also ruled out by a type-and-amount match.
			if (m_rewardComparer.TypeAmountEquals(reward, m_lastRewards.Last()))
				return false;
			
			// Otherwise the candidate must differ from every reward in the history.
			return m_lastRewards.All(last => !m_rewardComparer.Equals(last, reward));
		}

        public void ReuseModel(IRouletteRollerItemModel model)
        {
            // Only models created by this class can be returned; any other implementation fails
            // the cast.
            m_modelsPool.Enqueue((RouletteRollerItemModel)model);
        }

		RouletteRollerItemModel GetRouletteRollerItemModel(AwardDef awardDef)
		{
			var item = m_modelsPool.Count > 0 ? m_modelsPool.Dequeue() : new RouletteRollerItemModel();
			// Writing the reward points a reused model's derived atoms at the new award.
			item.reward.value = awardDef;
			return item;
		}

		private AwardDef GetRandomElement(RouletteItem item)
		{
			string knifeKey = null;
			if (item.type=="knife")
			{
				// The available filter guarantees this array is non-empty for the item's rarity.
				var knives = m_visibleKnivesByRarity[item.knifeRarity].value.ToArray();
				knifeKey = knives[Random.Range(0, knives.Length)].key; 
			}

			return new AwardDef {
				type = AwardUtils.GetAwardType(item.type),
				amount = item.amount.Get(),
				awardKey = knifeKey
			};
		}

		public void OnRollBegin()
		{
			// The callbacks are optional; null means nothing is notified.
			if (onRollBegin!=null)
				onRollBegin();
		}

		public void OnRollEnd()
		{
			if (onRollEnd!=null)
				onRollEnd();
		}
	}
}
