/*
 * Draws roulette rewards from the categories in the "roulette" config node, first weighing the
 * categories and then picking uniformly among a category's items.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.game.logic.account;
using Assets.game.logic.knivesRepo;
using Assets.game.model.knife;
using Assets.game.model.roulette;
using Assets.game.model.shared.award;
using DraneTro.Config;
using DraneTro.Unity;
using Random = UnityEngine.Random;

namespace Assets.game.logic.roulette
{
    public class Roulette
    {
        private readonly RouletteCategoryDef[] m_categories = Locator.Resolve<IConfig>().GetNode("roulette").ToObject<RouletteCategoryDef[]>();
        private readonly KnivesRepo m_knivesRepo = Locator.Resolve<KnivesRepo>();
        private readonly IAccount m_account = Locator.Resolve<IAccount>();

        /// <summary>
        /// Calls Update with the gold fee on every item of every category; SpinRouletteCommand does
        /// this before each Draw.
        /// </summary>
        public void UpdateItemsAmounts(int spinGoldFee)
        {
            foreach(var item in m_categories.SelectMany(c => c.items))
                item.amount.Update(spinGoldFee);
        }

        public IEnumerable<RouletteCategoryDef> GetCategories()
        {
            return m_categories;
        }

        public IEnumerable<RouletteItem> GetItems(RouletteCategoryDef category)
        {
            return category.items;
        }

        /// <summary>
        /// A category by weight, then one of its items; a knife item gives a random roulette knife
        /// of its rarity that the player lacks, and items with no such knife are left out.
        /// </summary>
        public AwardDef Draw()
        {
            // Candidate knives are those shown in the roulette and not yet owned, computed once
            // per draw.
            var knives = m_knivesRepo.GetKnives().Where(k => k.visibleInRoulette && !m_account.HasKnife(k.key)).ToArray();
            System.Func<RouletteItem, KnifeDef[]> pool = item => knives.Where(k => k.rarity.GetRarityKey() == item.knifeRarity).ToArray();
            System.Func<RouletteItem, bool> available = item => item.type != "knife" || pool(item).Length > 0;
            // A category none of whose items are available drops out, and its weight leaves the
            // total.
            var categories = m_categories.Where(c => c.items.Any(available)).ToArray();
            int roll = Random.Range(0, categories.Sum(c => c.weight));
            // Each category's weight is subtracted until the roll goes below zero. With weights 3
            // and 1, rolls 0 to 2 pick the first category and roll 3 picks the second. If no
            // category is left, First throws.
            var category = categories.First(c => (roll -= c.weight) < 0);
            var items = category.items.Where(available).ToArray();
            // Items within the chosen category are equally likely, whatever their amounts.
            var chosen = items[Random.Range(0, items.Length)];
            string knifeKey = null;
            if(chosen.type == "knife")
            {
                var candidates = pool(chosen);
                knifeKey = candidates[Random.Range(0, candidates.Length)].key;
            }
            // awardKey stays null for awards that are not knives; the amount comes from the item's
            // amount.Get().
            return new AwardDef { type = AwardUtils.GetAwardType(chosen.type), amount = chosen.amount.Get(), awardKey = knifeKey };
        }
    }
}
