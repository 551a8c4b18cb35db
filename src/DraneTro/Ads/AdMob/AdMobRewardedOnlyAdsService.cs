/*
 * Implements IAdsService for rewarded video only. Its interstitial and banner members report
 * unavailable, do nothing, or return a failed future. Initialize starts the SDK once and requests
 * the first rewarded ad. ShowRewardedAd stores a Completer and returns its future, which the
 * reward or close event resolves on the game thread before the next rewarded ad is requested. A
 * load failure drops the subscription and retries after a fixed delay.
 */
using System;
using DraneTro.Async;
using DraneTro.Logging;
using GoogleMobileAds.Api;
using DraneTro.Unity;

namespace DraneTro.Ads.AdMob {

	public sealed class AdMobRewardedOnlyAdsService :IAdsService {

		/// <summary>
		/// Seconds that HandleRewardBasedVideoFailedToLoad waits before requesting again.
		/// </summary>
		private const int REWARDED_RELOAD_AFTER_FAIL_DELAY_SEC = 60;
		private static readonly ILog m_log = LogManager.GetLogger(typeof(AdMobAdsService));

		private readonly string m_appId;
		private readonly AdMobAdUnitIDs m_adUnitIDs;
		private readonly bool m_testMode;

		/// <summary>
		/// Set at the start of Initialize and never cleared.
		/// </summary>
		private bool m_isInitialized;

		/// <summary>
		/// Holds the shared RewardBasedVideoAd.Instance while subscribed. It is null before
		/// Initialize and between a load failure and its retry.
		/// </summary>
		private RewardBasedVideoAd m_rewardedAd = null;

		/// <summary>
		/// Non-null from ShowRewardedAd until the reward or close event completes it, and blocks a
		/// second show meanwhile.
		/// </summary>
		private Completer<RewardedAdShowResult> m_rewardedCompleter = null;

		public AdMobRewardedOnlyAdsService(string appId, AdMobAdUnitIDs adUnitIDs, bool testMode) {
			m_appId = appId;
			m_adUnitIDs = adUnitIDs;
			m_testMode = testMode;
		}

		/// <summary>
		/// Always false, so callers that check availability never reach ShowInterstitialAd.
		/// </summary>
		public bool isInterstitialAdAvailable {
			get {
				return false;
			}
		}

		public bool isRewardedAdAvailable {
			get {
				return isInitialized && (m_rewardedAd != null) && m_rewardedAd.IsLoaded();
			}
		}

		/// <summary>
		/// True whenever the rewarded instance is held, whether loaded or not.
		/// </summary>
		public bool isRewardedAdLoading {
			get {
				return isInitialized && (m_rewardedAd != null);
			}
		}

		public bool isBannerAdAvailable {
			get {
				return false;
			}
		}

		public bool isBannerShown {
			get {
				return false;
			}
		}

		public bool isInitialized {
			get {
				return m_isInitialized;
			}
		}

		/// <summary>
		/// The flag is set before the SDK call, so any later call returns at once.
		/// </summary>
		public Future Initialize() {
			return Future.Run(() => {
				if (isInitialized) {
					return;
				}

				m_isInitialized = true;

				m_log.DebugFormat("Initialize: testMode = {0}", m_testMode);
				MobileAds.Initialize(m_appId);

				LoadRewarded();
			});
		}

		/// <summary>
		/// Banner calls are accepted and ignored.
		/// </summary>
		public void HideBanner(bool destroy) {
		}

		public void ShowBanner() {
		}

		/// <summary>
		/// Returns an already failed future instead of throwing.
		/// </summary>
		public Future<InterstitialShowResult> ShowInterstitialAd() {
			return Future.Error<InterstitialShowResult>(new InvalidOperationException("Interstitial ad not available"));
		}

		public Future<RewardedAdShowResult> ShowRewardedAd() {
			return Future.Run<RewardedAdShowResult>(() => {
				if (!isRewardedAdAvailable) {
					throw new InvalidOperationException ("Rewarded ad not available");
				}

				if (m_rewardedCompleter != null) {
					throw new InvalidOperationException ("Rewarded already shown");
				}

				m_log.Debug("ShowRewardedAd");

				// The completer is stored before Show so the reward or close event finds it.
				m_rewardedCompleter = new Completer<RewardedAdShowResult> ();
				m_rewardedAd.Show ();

				return m_rewardedCompleter.future;
			});
		}

		public void CacheInterstitial() {
			// do nothing
		}

		private void LoadRewarded() {
			if (m_rewardedAd == null) {
				// The instance is shared, so handlers are attached only when the field was null,
				// and reloads after a show keep a single subscription.
				m_rewardedAd = RewardBasedVideoAd.Instance;

				m_rewardedAd.OnAdLoaded += HandleRewardBasedVideoLoaded;
				m_rewardedAd.OnAdFailedToLoad += HandleRewardBasedVideoFailedToLoad;
				m_rewardedAd.OnAdOpening += HandleRewardBasedVideoOpened;
				m_rewardedAd.OnAdStarted += HandleRewardBasedVideoStarted;
				m_rewardedAd.OnAdRewarded += HandleRewardBasedVideoRewarded;
				m_rewardedAd.OnAdClosed += HandleRewardBasedVideoClosed;
				m_rewardedAd.OnAdLeavingApplication += HandleRewardBasedVideoLeftApplication;
			}

			m_log.Debug("LoadRewarded");

			// In test mode the second argument replaces the configured rewarded ID.
			string adUnitId = GetPlatformDependant(m_adUnitIDs.rewarded, "ca-app-pub-3940256099942544/5224354917", "ca-app-pub-3940256099942544/1712485313");
			AdRequest request = new AdRequest.Builder().Build();

			m_rewardedAd.LoadAd(request, adUnitId);
		}

		private void DestroyRewarded() {
			if (m_rewardedAd == null) {
				return;
			}

			m_log.Debug("DestroyRewarded");

			m_rewardedAd.OnAdLoaded -= HandleRewardBasedVideoLoaded;
			m_rewardedAd.OnAdFailedToLoad -= HandleRewardBasedVideoFailedToLoad;
			m_rewardedAd.OnAdOpening -= HandleRewardBasedVideoOpened;
			m_rewardedAd.OnAdStarted -= HandleRewardBasedVideoStarted;
			m_rewardedAd.OnAdRewarded -= HandleRewardBasedVideoRewarded;
			m_rewardedAd.OnAdClosed -= HandleRewardBasedVideoClosed;
			m_rewardedAd.OnAdLeavingApplication -= HandleRewardBasedVideoLeftApplication;

			// Only the handlers and the reference are dropped, and the next LoadRewarded
			// subscribes again.
			m_rewardedAd = null;
		}

		/// <summary>
		/// Returns when no show is pending, so only the first of the reward and close events sets
		/// the result. The completer is cleared so a new show can start, and a new rewarded ad is
		/// then requested.
		/// </summary>
		private void CompleteRewarded(RewardedAdShowResult result) {
			if (m_rewardedCompleter == null) {
				return;
			}

			m_log.DebugFormat("CompleteRewarded: result = {0}", result);

			m_rewardedCompleter.Complete (result);
			m_rewardedCompleter = null;

			LoadRewarded();
		}

		private string GetPlatformDependant(string release, string android, string ios) {
			if (m_testMode) {
				return android;
			}
			return release;
		}


		#region Rewarded Ad events

		public void HandleRewardBasedVideoLoaded(object sender, EventArgs e) {
			Engine.RunOnGameThread(() => {
				m_log.Debug("HandleRewardBasedVideoLoaded");
			});
		}

		/// <summary>
		/// Unsubscribes and nulls the instance, making isRewardedAdLoading false, then requests
		/// again after REWARDED_RELOAD_AFTER_FAIL_DELAY_SEC.
		/// </summary>
		public void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs e) {
			Engine.RunOnGameThread(() => {
				m_log.WarnFormat("HandleRewardBasedVideoFailedToLoad: reason = {0}", e.Message);

				DestroyRewarded();
				Timer.Delayed(REWARDED_RELOAD_AFTER_FAIL_DELAY_SEC, () => {
					LoadRewarded();
				});
			});
		}

		public void HandleRewardBasedVideoOpened(object sender, EventArgs e) {
			Engine.RunOnGameThread(() => {
				m_log.Debug("HandleRewardBasedVideoOpened");
			});
		}

		public void HandleRewardBasedVideoStarted(object sender, EventArgs e) {
			Engine.RunOnGameThread(() => {
				m_log.Debug("HandleRewardBasedVideoStarted");
			});
		}

		/// <summary>
		/// FAILED applies only if the reward event has not already completed this show.
		/// </summary>
		public void HandleRewardBasedVideoClosed(object sender, EventArgs e) {
			Engine.RunOnGameThread(() => {
				m_log.Debug("HandleRewardBasedVideoClosed");

				CompleteRewarded(RewardedAdShowResult.FAILED);
			});
		}

		/// <summary>
		/// FINISHED wins when the reward arrives before close.
		/// </summary>
		public void HandleRewardBasedVideoRewarded(object sender, Reward e) {
			Engine.RunOnGameThread(() => {
				m_log.Debug("HandleRewardBasedVideoRewarded");

				CompleteRewarded(RewardedAdShowResult.FINISHED);
			});
		}

		public void HandleRewardBasedVideoLeftApplication(object sender, EventArgs e) {
			Engine.RunOnGameThread(() => {
				m_log.Debug("HandleRewardBasedVideoLeftApplication");
			});
		}
		#endregion
	}
}
