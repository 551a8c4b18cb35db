/*
 * Wraps the Google Mobile Ads plugin behind IAdsService, keeping one banner, one interstitial and
 * a subscription to the shared rewarded-video instance. Initialize starts the SDK once and
 * requests a rewarded ad right away, while the interstitial loads only through CacheInterstitial
 * and the banner only through ShowBanner. Each Show call for a full-screen ad stores a Completer
 * in a field and returns that completer's future. The plugin's event handlers run their work on
 * the game thread, resolve that completer, and then reload or drop the ad. A non-null completer
 * field marks a show in progress and blocks a second Show until it settles, and failed
 * interstitial and rewarded loads are retried after a fixed delay.
 */
using System;
using DraneTro.Async;
using DraneTro.Logging;
using GoogleMobileAds.Api;
using DraneTro.Unity;

namespace DraneTro.Ads.AdMob {

	public sealed class AdMobAdsService :IAdsService {

		/// <summary>
		/// Seconds that HandleRewardBasedVideoFailedToLoad waits before requesting a rewarded ad
		/// again.
		/// </summary>
		private const int REWARDED_RELOAD_AFTER_FAIL_DELAY_SEC = 60;
		/// <summary>
		/// Seconds that OnInterstitialFailedToLoad waits before retrying through CacheInterstitial.
		/// </summary>
		private const int INTERSTITIAL_RELOAD_AFTER_FAIL_DELAY_SEC = 60;
		private static readonly ILog m_log = LogManager.GetLogger(typeof(AdMobAdsService));

		private readonly string m_appId;
		private readonly AdMobAdUnitIDs m_adUnitIDs;
		private readonly bool m_testMode;
		private readonly bool m_autocacheInterstitial;

		/// <summary>
		/// Set at the start of Initialize and never cleared. The Show, Hide and Cache methods check
		/// it, directly or through the is* properties, before touching the plugin.
		/// </summary>
		private bool m_isInitialized;

		/// <summary>
		/// Each ad field is null when no ad of that kind is held. Load* assigns it and subscribes,
		/// and Destroy* unsubscribes before nulling it, so a non-null field always has this
		/// service's handlers attached.
		/// </summary>
		private BannerView m_bannerView = null;
		private InterstitialAd m_interstitialAd = null;
		private RewardBasedVideoAd m_rewardedAd = null;

		/// <summary>
		/// Non-null from a Show call until the matching close, reward or leave event completes it,
		/// and also serves as the "already showing" flag.
		/// </summary>
		private Completer<InterstitialShowResult> m_interstitialCompleter = null;
		private Completer<RewardedAdShowResult> m_rewardedCompleter = null;

		public AdMobAdsService(string appId, AdMobAdUnitIDs adUnitIDs, bool testMode) {
			m_appId = appId;
			m_adUnitIDs = adUnitIDs;
			m_testMode = testMode;
		}

		/// <summary>
		/// True only once a cached interstitial has finished loading. It is false before
		/// CacheInterstitial, while loading, and after a completed show destroys the ad.
		/// </summary>
		public bool isInterstitialAdAvailable {
			get {
				return isInitialized && (m_interstitialAd != null) && m_interstitialAd.IsLoaded();
			}
		}

		public bool isRewardedAdAvailable {
			get {
				return isInitialized && (m_rewardedAd != null) && m_rewardedAd.IsLoaded();
			}
		}

		/// <summary>
		/// True whenever the rewarded instance is held, whether loaded or not, so it is false only
		/// before Initialize and between a load failure and its delayed retry.
		/// </summary>
		public bool isRewardedAdLoading {
			get {
				return isInitialized && (m_rewardedAd != null);
			}
		}

		/// <summary>
		/// The banner view is created on demand by ShowBanner, so availability depends on
		/// initialization alone.
		/// </summary>
		public bool isBannerAdAvailable {
			get {
				return isInitialized;
			}
		}

		/// <summary>
		/// Stays true after HideBanner(false), which hides the view without dropping it.
		/// </summary>
		public bool isBannerShown {
			get {
				return isInitialized && (m_bannerView != null);
			}
		}

		public bool isInitialized {
			get {
				return m_isInitialized;
			}
		}

		/// <summary>
		/// The flag is set before the SDK call, so any later Initialize returns at once. Later
		/// rewarded requests are chained by CompleteRewarded and by the failure retry.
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
		/// With destroy the view is disposed, so the next ShowBanner builds and requests a new one.
		/// Without it the view is only hidden, and the next ShowBanner shows the same view with no
		/// new request.
		/// </summary>
		public void HideBanner(bool destroy) {
			if (!isInitialized) {
				return;
			}

			m_log.Debug("HideBanner");

			if (destroy) {
				DestroyBanner();
			} else {
				if (m_bannerView != null) {
					m_bannerView.Hide();
				}
			}
		}

		public void ShowBanner() {
			if (!isBannerAdAvailable) {
				throw new InvalidOperationException("Banner ad not available");
			}

			// LoadBanner does nothing if a view already exists, so after this call m_bannerView is
			// non-null either way.
			LoadBanner();

			m_log.Debug("ShowBanner");

			// Show is called right after the load request was sent, without waiting for
			// OnBannerLoaded.
			m_bannerView.Show();
		}

		public Future<InterstitialShowResult> ShowInterstitialAd() {
			return Future.Run<InterstitialShowResult>(() => {

				if (!isInterstitialAdAvailable) {
					throw new InvalidOperationException("Interstitial ad not available");
				}

				// A pending completer means an earlier interstitial has not yet closed or left the
				// app.
				if (m_interstitialCompleter != null) {
					throw new InvalidOperationException("Interstitial already shown");
				}

				m_log.Debug("ShowInterstitialAd");

				// The completer is stored before Show so the later close or leave event finds it.
				// The returned future settles in CompleteInterstitial.
				m_interstitialCompleter = new Completer<InterstitialShowResult> ();
				m_interstitialAd.Show();

				return m_interstitialCompleter.future;
			});
		}

		public Future<RewardedAdShowResult> ShowRewardedAd() {
			return Future.Run<RewardedAdShowResult>(() => {
				if (!isRewardedAdAvailable) {
					throw new InvalidOperationException ("Rewarded ad not available");
				}

				// Rejected while an earlier rewarded show has not been resolved by its reward or
				// close event.
				if (m_rewardedCompleter != null) {
					throw new InvalidOperationException ("Rewarded already shown");
				}

				m_log.Debug("ShowRewardedAd");

				// CompleteRewarded resolves this with FINISHED on the reward event or FAILED on
				// close, whichever runs first.
				m_rewardedCompleter = new Completer<RewardedAdShowResult> ();
				m_rewardedAd.Show ();

				return m_rewardedCompleter.future;
			});
		}

		public void CacheInterstitial() {
			if (!isInitialized) {
				return;
			}

			m_log.Debug("CacheInterstitial");

			// Loads only when no interstitial is held, so repeated calls neither restart a load in
			// progress nor discard a loaded ad.
			if (m_interstitialAd == null) {
				LoadInterstitial();
			}
		}

		private void LoadBanner() {
			if (m_bannerView != null) {
				return;
			}

			m_log.Debug("LoadBanner");

			// In test mode the second argument replaces the configured banner ID, otherwise the ID
			// from m_adUnitIDs is used.
			string adUnitId = GetPlatformDependant(m_adUnitIDs.banner, "ca-app-pub-3940256099942544/6300978111", "ca-app-pub-3940256099942544/2934735716");
			// Smart-sized banner anchored at the bottom. Handlers are attached before LoadAd so
			// the load events reach them.
			m_bannerView = new BannerView(adUnitId, AdSize.SmartBanner, AdPosition.Bottom);

			m_bannerView.OnAdLoaded += OnBannerLoaded;
			m_bannerView.OnAdFailedToLoad += OnBannerFailedToLoad;
			m_bannerView.OnAdOpening += OnBannerOpening;
			m_bannerView.OnAdClosed += OnBannerViewClosed;
			m_bannerView.OnAdLeavingApplication += OnBannerViewLeavingApplication;

			AdRequest request = new AdRequest.Builder()
				.Build();

			m_bannerView.LoadAd(request);
		}

		private void DestroyBanner() {
			if (m_bannerView == null) {
				return;
			}

			m_log.Debug("DestroyBanner");

			// Detaching first means events raised by the old view after this point no longer reach
			// this service.
			m_bannerView.OnAdLoaded -= OnBannerLoaded;
			m_bannerView.OnAdFailedToLoad -= OnBannerFailedToLoad;
			m_bannerView.OnAdOpening -= OnBannerOpening;
			m_bannerView.OnAdClosed -= OnBannerViewClosed;
			m_bannerView.OnAdLeavingApplication -= OnBannerViewLeavingApplication;

			m_bannerView.Destroy();
			m_bannerView = null;
		}
		
		private void LoadInterstitial() {
			// Dropping any previous instance first keeps a single interstitial with one set of
			// handlers.
			DestroyInterstitial();

			m_log.Debug("LoadInterstitial");

			string adUnitId = GetPlatformDependant(m_adUnitIDs.interstitial, "ca-app-pub-3940256099942544/1033173712", "ca-app-pub-3940256099942544/4411468910");
			m_interstitialAd = new InterstitialAd(adUnitId);

			m_interstitialAd.OnAdLeavingApplication += OnInterstitialLeavingApplication;
			m_interstitialAd.OnAdFailedToLoad += OnInterstitialFailedToLoad;
			m_interstitialAd.OnAdOpening += OnInterstitialOpening;
			m_interstitialAd.OnAdClosed += OnInterstitialClosed;
			m_interstitialAd.OnAdLoaded += OnInterstitialAdLoaded;

			AdRequest request = new AdRequest.Builder().Build();
			m_interstitialAd.LoadAd(request);
		}

		private void DestroyInterstitial() {
			if (m_interstitialAd == null) {
				return;
			}

			m_log.Debug("DestroyInterstitial");

			m_interstitialAd.OnAdLeavingApplication -= OnInterstitialLeavingApplication;
			m_interstitialAd.OnAdFailedToLoad -= OnInterstitialFailedToLoad;
			m_interstitialAd.OnAdOpening -= OnInterstitialOpening;
			m_interstitialAd.OnAdClosed -= OnInterstitialClosed;
			m_interstitialAd.OnAdLoaded -= OnInterstitialAdLoaded;

			m_interstitialAd.Destroy();
			m_interstitialAd = null;
		}

		private void LoadRewarded() {
			if (m_rewardedAd == null) {
				// RewardBasedVideoAd.Instance is one shared object, so handlers are attached only
				// when the field was null. Reloads after a completed show reuse the subscription
				// without doubling it.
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

			// Only the handlers and the reference are dropped and the shared instance itself is
			// not destroyed. The next LoadRewarded subscribes again.
			m_rewardedAd = null;
		}

		/// <summary>
		/// Returns when no show is pending, so a second ending event for the same show does
		/// nothing. The completer is cleared right after completion so a new show can start. The
		/// interstitial is then either replaced by a fresh load or destroyed, which leaves
		/// isInterstitialAdAvailable false until CacheInterstitial runs.
		/// </summary>
		private void CompleteInterstitial(InterstitialShowResult result) {
			if (m_interstitialCompleter == null) {
				return;
			}

			m_log.DebugFormat("CompleteInterstitial: result = {0}", result);

			m_interstitialCompleter.Complete(result);
			m_interstitialCompleter = null;

			if (m_autocacheInterstitial) {
				LoadInterstitial();
			} else {
				DestroyInterstitial();
			}
		}

		/// <summary>
		/// Unlike interstitials, the rewarded ad is re-requested after every completed show, with
		/// no caller action needed.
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

		/// <summary>
		/// Test mode picks the second argument, otherwise the configured release ID is returned.
		/// </summary>
		private string GetPlatformDependant(string release, string android, string ios) {
			if (m_testMode) {
				return android;
			}
			return release;
		}


		#region Rewarded Ad events

		/// <summary>
		/// Every handler below hands its work to Engine.RunOnGameThread, so completing futures and
		/// reloading happen there rather than on the thread that raised the plugin event.
		/// </summary>
		public void HandleRewardBasedVideoLoaded(object sender, EventArgs e) {
			Engine.RunOnGameThread(() => {
				m_log.Debug("HandleRewardBasedVideoLoaded");
			});
		}

		/// <summary>
		/// The instance is unsubscribed and nulled, making isRewardedAdLoading false, and a new
		/// request follows after REWARDED_RELOAD_AFTER_FAIL_DELAY_SEC.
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
		/// Completes with FAILED only if no reward event has completed the show already. After a
		/// reward the completer is null and this call does nothing.
		/// </summary>
		public void HandleRewardBasedVideoClosed(object sender, EventArgs e) {
			Engine.RunOnGameThread(() => {
				m_log.Debug("HandleRewardBasedVideoClosed");

				CompleteRewarded(RewardedAdShowResult.FAILED);
			});
		}

		/// <summary>
		/// Completes with FINISHED, and CompleteRewarded then requests the next rewarded ad.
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


		#region Interstitial callback handlers

		/// <summary>
		/// A normal close counts as FINISHED.
		/// </summary>
		private void OnInterstitialClosed(object sender, EventArgs e) {
			Engine.RunOnGameThread(() => {
				m_log.Debug("OnInterstitialClosed");

				CompleteInterstitial(InterstitialShowResult.FINISHED);
			});
		}

		/// <summary>
		/// The failed instance is dropped, and CacheInterstitial retries after the delay. It
		/// reloads only if the service is initialized and nothing was cached meanwhile.
		/// </summary>
		private void OnInterstitialFailedToLoad(object sender, AdFailedToLoadEventArgs e) {
			Engine.RunOnGameThread(() => {
				m_log.WarnFormat("OnInterstitialFailedToLoad: reason = {0}", e.Message);

				DestroyInterstitial();
				Timer.Delayed(INTERSTITIAL_RELOAD_AFTER_FAIL_DELAY_SEC, () => {
					CacheInterstitial();
				});
			});
		}

		/// <summary>
		/// Leaving the app counts as AD_CLICKED. Since CompleteInterstitial then destroys or
		/// replaces the ad, the old ad's later close no longer reaches this service.
		/// </summary>
		private void OnInterstitialLeavingApplication(object sender, EventArgs e) {
			Engine.RunOnGameThread(() => {
				m_log.Debug("OnInterstitialLeavingApplication");

				CompleteInterstitial(InterstitialShowResult.AD_CLICKED);
			});
		}

		private void OnInterstitialAdLoaded(object sender, EventArgs e) {
			Engine.RunOnGameThread(() => {
				m_log.Debug("OnInterstitialAdLoaded");
			});
		}

		private void OnInterstitialOpening(object sender, EventArgs e) {
			Engine.RunOnGameThread(() => {
				m_log.Debug("OnInterstitialOpening");
			});
		}

		#endregion


		#region Banner callback handlers

		private void OnBannerViewLeavingApplication(object sender, EventArgs e) {
			Engine.RunOnGameThread(() => {
				m_log.Debug("OnBannerViewLeavingApplication");
			});
		}

		private void OnBannerViewClosed(object sender, EventArgs e) {
			Engine.RunOnGameThread(() => {
				m_log.Debug("OnBannerViewClosed");
			});
		}

		private void OnBannerOpening(object sender, EventArgs e) {
			Engine.RunOnGameThread(() => {
				m_log.Debug("OnBannerOpening");
			});
		}

		/// <summary>
		/// Banner load failures are only logged and no retry is scheduled. The view stays in place,
		/// so isBannerShown remains true.
		/// </summary>
		private void OnBannerFailedToLoad(object sender, AdFailedToLoadEventArgs e) {
			Engine.RunOnGameThread(() => {
				m_log.WarnFormat("OnBannerFailedToLoad: reason={0}", e.Message);
			});
		}

		private void OnBannerLoaded(object sender, EventArgs e) {
			Engine.RunOnGameThread(() => {
				m_log.Debug("OnBannerLoaded");
			});
		}

		#endregion

	}
}
