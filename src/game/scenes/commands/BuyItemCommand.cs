/*
 * Buys one item and, once it is fully paid, grants its awards. Execute calls Pay, which picks a
 * path by the price type. On Success it grants each award in turn, with every grant chained after
 * the previous one. Any other payment outcome skips the grants. An OperationCanceledException
 * becomes Cancelled and any other exception becomes Failed, so the returned future completes with
 * a result instead of failing.
 */
using System;
using Assets.game.commands;
using Assets.game.logic.ads;
using Assets.game.logic.adsStore;
using Assets.game.model.shared.award;
using Assets.game.model.shared.price;
using DraneTro.Async;
using DraneTro.Purchasing;
using DraneTro.Unity;

namespace Assets.game.scenes.commands
{
    public enum BuyItemCommandResult
    {
        // Paid in full; the awards are granted.
        Success,
        // A video was counted, more are needed before the awards.
        Processed,
        /// <summary>
        /// Set when paying or granting throws an OperationCanceledException.
        /// </summary>
        Cancelled,
        /// <summary>
        /// Set for an unknown price type or for any exception other than a cancellation.
        /// </summary>
        Failed
    }

    /// <summary>
    /// An ads price plays a rewarded video and counts it; the awards come with the last one. An
    /// IAP price buys through the store. The future always completes, with the outcome.
    /// </summary>
    public class BuyItemCommand : ICommand<BuyItemCommandResult>
    {
        private readonly IStore m_store = Locator.Resolve<IStore>();
        private readonly Ads m_ads = Locator.Resolve<Ads>();
        private readonly AdsStore m_adsStore = Locator.Resolve<AdsStore>();
        private readonly string m_itemKey;
        private readonly PriceDef m_price;
        private readonly AwardDef[] m_awards;

        public BuyItemCommand(string itemKey, PriceDef price, AwardDef[] awards)
        {
            m_itemKey = itemKey;
            m_price = price;
            m_awards = awards;
        }

        public Future<BuyItemCommandResult> Execute()
        {
            var completer = new Completer<BuyItemCommandResult>();
            var result = BuyItemCommandResult.Failed;
            Pay()
                .Then(paid =>
                {
                    // Stored before the grants run, so a grant that throws still replaces it with
                    // Cancelled or Failed through the catches below, even though payment went
                    // through.
                    result = paid;
                    if(paid != BuyItemCommandResult.Success)
                        return Future.Value();
                    Future granted = Future.Value();
                    // Each grant waits for the one before it: two awards give
                    // Value().Then(grant1).Then(grant2). The command sits in a per-iteration local
                    // so each closure runs its own award.
                    foreach(var award in m_awards)
                    {
                        var command = new GrantAwardCommand(award);
                        granted = granted.Then(() => command.Execute());
                    }
                    return granted;
                })
                .Catch((OperationCanceledException e) => result = BuyItemCommandResult.Cancelled)
                .Catch((Exception e) => result = BuyItemCommandResult.Failed)
                .Then(() => completer.Complete(result));
            return completer.future;
        }

        private Future<BuyItemCommandResult> Pay()
        {
            switch(m_price.type)
            {
                case PriceType.Ads:
                    // Each finished video counts one view for this item key. Left for the price
                    // amount decides the result: zero gives Success, anything else gives
                    // Processed.
                    return m_ads.ShowRouletteRewarded().Then(() =>
                    {
                        m_adsStore.Add(m_itemKey);
                        return Future.Value(m_adsStore.Left(m_itemKey, m_price.amount) == 0 ? BuyItemCommandResult.Success : BuyItemCommandResult.Processed);
                    });
                case PriceType.IAP:
                    return m_store.Purchase(m_itemKey).Then(() =>
                    {
                        // A successful store purchase also turns off the banner ad.
                        m_ads.DisableBanner();
                        return Future.Value(BuyItemCommandResult.Success);
                    });
                default:
                    // Unknown price types report Failed without throwing.
                    return Future.Value(BuyItemCommandResult.Failed);
            }
        }
    }
}
