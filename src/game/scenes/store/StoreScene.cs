/*
 * Lists ticket packs from StoreRepo, each showing a localized amount and a real-money price from
 * PriceHelper. Buying a pack runs BuyItemCommand with a ticket award of that amount and reports
 * analytics only on success. Afterwards it asks Ads to check the banner. The scene stays open
 * after a purchase and turns on the back button and the ticket and gold indicators.
 */
using System.Linq;
using Assets.game.logic;
using Assets.game.logic.ads;
using Assets.game.logic.analytics;
using Assets.game.logic.storeRepo;
using Assets.game.model.shared.award;
using Assets.game.model.shared.price;
using Assets.game.model.store;
using Assets.game.scenes.commands;
using Assets.game.scenes.helpers;
using Assets.game.views.store;
using DraneTro.Async;
using DraneTro.Unity;
using OEPFramework;

namespace Assets.game.scenes.store {
    internal sealed class StoreScene : SingleViewScene<StoreView, IStoreViewModel> {
        private readonly StoreRepo m_storeRepo = Locator.Resolve<StoreRepo>();
        private readonly IAnalytics m_analytics = Locator.Resolve<IAnalytics>();
        private readonly Ads m_ads = Locator.Resolve<Ads>();
        private readonly PriceHelper m_priceHelper = new PriceHelper();
        private readonly RawNode m_settings;

        public StoreScene() {
            CreateView(Defines.UI.Store, new StoreViewModel() {
                items = m_storeRepo.items.Select(item => CreateItemModel(item)).ToArray()
            });
            m_analytics.OpenStore();
        }

        /// <summary>
        /// Returning true switches on the back button and the ticket and gold indicators while this
        /// scene is shown.
        /// </summary>
        protected override bool? backButtonVisible => true;
        protected override bool? ticketsVisible => true;
        protected override bool? goldVisible => true;

        private IStoreItemModel CreateItemModel(Assets.game.model.store.StoreItemDef def) => new StoreItemModel() {
            amount = Atom.Func(() => DraneTro.Localization.Localization.Localize("AWARD_AMOUNT", "num", def.amount)),
            price = Atom.Func(() => m_priceHelper.GetLocalizedPrice(def.key, PriceDef.NewReal())),
            onBuy = () => BuyTickets(def)
        };

        private void BuyTickets(Assets.game.model.store.StoreItemDef def) {
            // The banner check follows the analytics step even for non-successful results, because
            // the early return only skips analytics.
            new BuyItemCommand(def.key, PriceDef.NewReal(), new[] {AwardDef.NewTicketAward(def.amount)})
                .Execute()
                .Then(result => {
                    if(result != BuyItemCommandResult.Success) {
                        return;
                    }
                    m_analytics.PurchaseTicket(def.key);
                })
                .Then(() => m_ads.CheckBanner());
        }
    }
}
