/*
 * Shows the current starter pack offer. Title, store price, ticket amount and knife preview are
 * atoms read from Starterpack.currentItem, and opening the scene is reported to analytics. Buying
 * runs BuyItemCommand with a real-money price and the pack's awards, reports the purchase only on
 * success, and routes back once the chain completes, non-successful results included.
 */
using System;
using System.Linq;
using Assets.game.model.shared.award;
using Assets.game.model.shared.price;
using Assets.game.scenes.commands;
using Assets.game.views.starterpack;
using DraneTro.Async;
using DraneTro.Localization;
using DraneTro.Purchasing;
using DraneTro.Unity;
using Assets.game.logic.starterpack;
using Assets.game.logic.knivesRepo;
using DraneTro.resources;
using UnityEngine;
using Assets.game.logic.analytics;

namespace Assets.game.scenes.starterpack {
    internal class StarterpackScene : SingleViewScene<StarterpackView, IStarterpackViewModel> {
        private readonly Assets.game.logic.starterpack.Starterpack m_starterpack = Locator.Resolve<Assets.game.logic.starterpack.Starterpack>();
        private readonly ResourcesService m_resources = Locator.Resolve<ResourcesService>();
        private readonly KnivesRepo m_knivesRepo = Locator.Resolve<KnivesRepo>();
        private readonly IStore m_store = Locator.Resolve<IStore>();
        private readonly IAnalytics m_analytics = Locator.Resolve<IAnalytics>();

        public StarterpackScene() {
            CreateView(Defines.UI.Starterpack, new StarterpackViewModel() {
                title = Atom.Func(() => {
                    var key = m_starterpack.currentItem.name;
                    return DraneTro.Localization.Localization.Localize(key);
                }),
                price = Atom.Func(() => m_store.GetProductPrice(m_starterpack.currentItem.key)),
                tickets = Atom.Func(() => {
                    // First throws InvalidOperationException when no Ticket award exists, so the
                    // pack must contain a ticket award, and likewise a knife award below.
                    var amount = m_starterpack.currentItem.awards.First(a => a.type == AwardType.Ticket).amount;
                    return DraneTro.Localization.Localization.Localize("AWARD_AMOUNT", "num", amount);
                }),
                knifeIcon = Atom.Func(() => {
                    var key = m_starterpack.currentItem.awards.First(a => a.type == AwardType.Knife).awardKey;
                    return m_resources.LoadSprite(m_knivesRepo.GetKnife(key).preview);
                }),
                onCloseClick = () => router.RouteBack(this),
                onBuyClick = Buy
            });

            // Reported after CreateView, using the item key current at opening.
            m_analytics.OpenStarterpack(m_starterpack.currentItem.key);
        }

        private void Buy() {
            new BuyItemCommand(m_starterpack.currentItem.key, PriceDef.NewReal(), m_starterpack.currentItem.awards)
                .Execute()
                .Then(result => {
                    // The early return only skips analytics, so WhenComplete still routes back
                    // after a failed or cancelled purchase.
                    if(result != BuyItemCommandResult.Success) {
                        return;
                    }
                    m_analytics.PurchaseStarterpack(m_starterpack.currentItem.key);
                })
                .WhenComplete(() => router.RouteBack(this));
        }
    }
}
