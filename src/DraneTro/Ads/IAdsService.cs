/*
 * Declares an ad service whose show calls return futures that finish with how the interstitial or
 * rewarded ad ended.
 */
using DraneTro.Async;

namespace DraneTro.Ads {

	public interface IAdsService {
		bool isInterstitialAdAvailable { get; }
		bool isRewardedAdAvailable { get; }
		bool isRewardedAdLoading { get; }
		bool isBannerAdAvailable { get; }
		bool isBannerShown { get; }
		Future Initialize();
		void HideBanner(bool destroy);
		void ShowBanner();
		void CacheInterstitial();
		/// <summary>
		/// Results arrive later as futures, so callers chain Then or Catch on them.
		/// </summary>
		Future<InterstitialShowResult> ShowInterstitialAd();
		Future<RewardedAdShowResult> ShowRewardedAd();
	}

	public enum InterstitialShowResult {
		FINISHED,
		AD_CLICKED
	}

	public enum RewardedAdShowResult {
		FINISHED,
		FAILED
	}
}
