/*
 * Turns price and award definitions into purchase checks and localized labels. It pulls ad
 * progress, store products, quests, knives, knife sets and the roulette box from the service
 * locator. The price methods switch on the price type and throw ArgumentException for any type
 * they don't handle. The requirement method checks the award against each source in a fixed order.
 */
using System;
using Assets.game.logic.adsStore;
using Assets.game.logic.knifeSetsRepo;
using Assets.game.logic.knivesRepo;
using Assets.game.logic.quests;
using Assets.game.logic.skinnerBox;
using Assets.game.model.shared.award;
using Assets.game.model.shared.price;
using DraneTro.Localization;
using DraneTro.Purchasing;
using DraneTro.Unity;

namespace Assets.game.scenes.helpers
{
    class PriceHelper
    {
        private readonly AdsStore m_adsStore = Locator.Resolve<AdsStore>();
        private readonly IStore m_store = Locator.Resolve<IStore>();
        private readonly Quests m_quests = Locator.Resolve<Quests>();
        private readonly KnivesRepo m_knivesRepo = Locator.Resolve<KnivesRepo>();
        private readonly KnifeSetsRepo m_knifeSetsRepo = Locator.Resolve<KnifeSetsRepo>();
        private readonly SkinnerBox m_rouletteSkinnerBox = Locator.Resolve<SkinnerBox>(Defines.ServiceNames.RouletteSkinnerBox);

        /// <summary>
        /// Only a None price blocks buying. itemKey is not consulted for any type.
        /// </summary>
        public bool CanBuy(string itemKey, PriceDef priceDef)
        {
            switch (priceDef.type)
            {
                case PriceType.None:
                    return false;
                case PriceType.Ads:
                    // we can always show ads
                    return true;
                case PriceType.IAP:
                    // we can always buy any IAP item
                    return true;
                default:
                    throw new ArgumentException("Unknown price type " + priceDef.type);
            }
        }

        public string GetLocalizedPrice(string itemKey, PriceDef priceDef)
        {
            switch (priceDef.type)
            {
                case PriceType.Ads:
                    // The count of remaining ad views comes from the ads store, measured against
                    // the price amount.
                    int adsLeft = m_adsStore.Left(itemKey, priceDef.amount);
                    return Localization.Localize("PRICE_ADS", "num", adsLeft);
                case PriceType.IAP:
                    // When the store reports the product, the label becomes KNIFE_RESTORE instead
                    // of a price.
                    if (m_store.HasProduct(itemKey))
                        return Localization.Localize("KNIFE_RESTORE");

                    string result = m_store.GetProductPrice(itemKey);

                    // If the store returns no price string, PRICE_UNAVAILABLE is shown.
                    if (result == null)
                        return Localization.Localize("PRICE_UNAVAILABLE");

                    return result;
                case PriceType.None:
                    return string.Empty;
                default:
                    throw new ArgumentException("Unknown price type " + priceDef.type);
            }
        }

        /// <summary>
        /// Returns the first match in this order: a knife with a real price gives empty text, then
        /// a knife-set award, then a roulette box award, then a quest extra award, and otherwise
        /// COLLECTION_NOTHING_REQUIRED.
        /// </summary>
        public string GetLocalizedRequirement(AwardDef awardDef)
        {
            // A knife whose price type isn't None is bought rather than earned, so it gets no
            // requirement text.
            if (awardDef.type == AwardType.Knife && m_knivesRepo.GetKnife(awardDef.awardKey).price.type != PriceType.None)
                return string.Empty;

            // Only knife and level awards are checked against knife sets and the roulette box.
            // Other award types go straight to the quest check.
            if (awardDef.type == AwardType.Knife || awardDef.type == AwardType.Level)
            {
                if (m_knifeSetsRepo.IsAward(awardDef))
                    return Localization.Localize("COLLECTION_SET_AWARD");
            }

            if (awardDef.type == AwardType.Knife || awardDef.type == AwardType.Level)
            {
                if (m_rouletteSkinnerBox.IsAward(awardDef))
                    return Localization.Localize("COLLECTION_ROULETTE_BOX_AWARD");
            }

            int questNumber;
            // IsQuestExtraAward fills questNumber, which is inserted into the message as "num".
            if (m_quests.IsQuestExtraAward(awardDef, out questNumber))
                return Localization.Localize("COLLECTION_QUEST_REQUIRED", "num", questNumber);

            return Localization.Localize("COLLECTION_NOTHING_REQUIRED");
        }
    }
}
