/*
 * Wraps the ads service for two uses: the rewarded video offered by the roulette, and the banner.
 * The banner opt-out is a stored flag under "noBanner"; once DisableBanner sets it, each later
 * CheckBanner hides the banner instead of showing it.
 */
using System;
using DraneTro.Ads;
using DraneTro.Async;
using DraneTro.Storage;
using DraneTro.Unity;

namespace Assets.game.logic.ads
{
    public class Ads
    {
        private readonly IAdsService m_ads = Locator.Resolve<IAdsService>();
        // Set by any real-money purchase: the banner is not shown again.
        private readonly Atom<bool> m_noBanner = AtomStorage.BoolValue(Locator.Resolve<IStorage>(), "noBanner", false);

        public bool IsRouletteRewardedReady { get { return m_ads.isRewardedAdAvailable; } }

        /// <summary>
        /// Fails with OperationCanceledException unless a video was ready and finished.
        /// </summary>
        public Future ShowRouletteRewarded()
        {
            // When no video is ready, this fails at once without asking the service to show
            // anything.
            if(!m_ads.isRewardedAdAvailable)
                return Future.Error(new OperationCanceledException("Rewarded ad not ready"));
            // Any result other than FINISHED counts as cancelled.
            return m_ads.ShowRewardedAd().Then(result => result == RewardedAdShowResult.FINISHED
                ? Future.Value()
                : Future.Error(new OperationCanceledException("Rewarded ad not finished")));
        }

        public void DisableBanner()
        {
            m_noBanner.value = true;
        }

        /// <summary>
        /// With the opt-out set, the banner is hidden. Otherwise it is shown only when the service
        /// has one ready, and nothing happens when it has none.
        /// </summary>
        public void CheckBanner()
        {
            if(m_noBanner.value)
                m_ads.HideBanner(true);
            else if(m_ads.isBannerAdAvailable)
                m_ads.ShowBanner();
        }
    }
}
