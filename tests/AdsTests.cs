/*
 * Exercises the full AdMob ads service and its rewarded-only variant by calling them, running
 * engine frames with Headless.Frame, and reading the results their futures settle with. Each test
 * begins and ends with Headless.Reset. Each test also points GAME_DATA_DIR at a fresh temporary
 * directory, which it deletes afterwards, so Application.persistentDataPath resolves there.
 * MobileAds.SkipNextReward, LeaveAppOnNextShow and FailNextLoad arrange the next plug-in outcome,
 * so each is called before the step that should meet it.
 */
using System;
using System.IO;
using DraneTro.Ads;
using DraneTro.Ads.AdMob;
using DraneTro.Async;
using GoogleMobileAds.Api;
using UnityEngine;
using Xunit;

// The two AdMob services of the first commit over the plug-in stand-in, driven by engine frames.
public class AdsTests : IDisposable {
    /// <summary>
    /// The "N" format gives 32 hex digits without hyphens, so each test instance gets its own
    /// directory.
    /// </summary>
    readonly string m_dir = Path.Combine(Path.GetTempPath(), "ads-tests-" + Guid.NewGuid().ToString("N"));

    public AdsTests() {
        Headless.Reset();
        Directory.CreateDirectory(m_dir);
        // Application.persistentDataPath reads this variable and creates the directory, so
        // anything the services save lands under m_dir.
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", m_dir);
    }

    public void Dispose() {
        Headless.Reset();
        Directory.Delete(m_dir, true);
    }

    static void Wait(float seconds) {
        // Runs Math.Round(seconds * 30) frames of 1/30 s each; for example, Wait(0.1f) gives 3
        // frames, Wait(59f) gives 1770 and Wait(1.2f) gives 36.
        for(int i = 0; i < Math.Round(seconds * 30); i++) Headless.Frame(1 / 30f);
    }

    static AdMobAdsService Service() {
        return new AdMobAdsService("app", new AdMobAdUnitIDs(), true);
    }

    static AdMobRewardedOnlyAdsService RewardedOnly() {
        return new AdMobRewardedOnlyAdsService("app", new AdMobAdUnitIDs(), true);
    }

    static IAdsService Ready(IAdsService ads) {
        ads.Initialize();
        // Three frames are enough for initialization and the first rewarded load, as the first
        // test checks.
        Wait(0.1f);
        return ads;
    }

    sealed class Outcome<T> {
        public bool done;
        public T value;
        public Exception error;
    }

    /// <summary>
    /// Either callback marks the outcome done, so done staying false means the future has not
    /// settled yet.
    /// </summary>
    static Outcome<T> Watch<T>(Future<T> future) {
        var outcome = new Outcome<T>();
        future.Then(value => { outcome.done = true; outcome.value = value; })
            .Catch((Exception e) => { outcome.done = true; outcome.error = e; });
        return outcome;
    }

    static Outcome<T> Show<T>(Future<T> future) {
        var outcome = Watch(future);
        Wait(0.1f);
        // Requires the future to succeed within three frames, so a show that hangs or fails stops
        // the test here.
        Assert.True(outcome.done && outcome.error == null);
        return outcome;
    }

    [Fact]
    public void InitializeRunsOnceAndLoadsTheRewardedVideo() {
        var ads = Service();
        var output = new StringWriter();
        var console = Console.Out;
        // Console output is captured so the LoadAd log lines can be counted; the finally block
        // restores the console even if a call throws.
        Console.SetOut(output);
        try {
            ads.Initialize();
            ads.Initialize();
            Wait(0.1f);
        } finally {
            Console.SetOut(console);
        }
        Assert.True(ads.isInitialized);
        Assert.True(ads.isRewardedAdAvailable);
        // Exactly one LoadAd line shows that the second Initialize started no second load.
        Assert.Single(output.ToString().Split('\n'), line => line.Contains("RewardBasedVideoAd LoadAd"));
    }

    [Fact]
    public void RewardedVideoFinishesOrFailsUnrewardedThenTheNextLoads() {
        var ads = Ready(Service());
        Assert.Equal(RewardedAdShowResult.FINISHED, Show(ads.ShowRewardedAd()).value);
        Wait(0.1f);
        // The next show ends without a reward, so it reports FAILED rather than throwing.
        MobileAds.SkipNextReward();
        Assert.Equal(RewardedAdShowResult.FAILED, Show(ads.ShowRewardedAd()).value);
        Wait(0.1f);
        Assert.True(ads.isRewardedAdAvailable);
    }

    [Fact]
    public void CachedInterstitialFinishesOrIsClickedWhenThePlayerLeaves() {
        var ads = Ready(Service());
        ads.CacheInterstitial();
        Wait(0.1f);
        Assert.Equal(InterstitialShowResult.FINISHED, Show(ads.ShowInterstitialAd()).value);
        Wait(0.1f);
        // A shown interstitial is used up, and CacheInterstitial must run again before the next
        // show.
        Assert.False(ads.isInterstitialAdAvailable);
        ads.CacheInterstitial();
        Wait(0.1f);
        // Leaving the app during the show turns the result into AD_CLICKED.
        MobileAds.LeaveAppOnNextShow();
        Assert.Equal(InterstitialShowResult.AD_CLICKED, Show(ads.ShowInterstitialAd()).value);
    }

    [Fact]
    public void BannerShowsHidesKeptAndDestroyed() {
        var ads = Service();
        // Before Initialize, the banner call throws synchronously instead of failing a future.
        Assert.Throws<InvalidOperationException>(() => ads.ShowBanner());
        Ready(ads);
        ads.ShowBanner();
        Wait(0.1f);
        Assert.True(ads.isBannerShown);
        // Hiding with false leaves isBannerShown true; only HideBanner(true) clears it.
        ads.HideBanner(false);
        Assert.True(ads.isBannerShown);
        ads.HideBanner(true);
        Assert.False(ads.isBannerShown);
    }

    [Fact]
    public void FailedRewardedLoadIsRetriedAfterSixtySeconds() {
        var ads = Service();
        MobileAds.FailNextLoad("no fill");
        Ready(ads);
        // After the failed load nothing is loading, and at 0.1 + 59 = 59.1 s still nothing is; the
        // retry has loaded by 60.3 s.
        Assert.False(ads.isRewardedAdLoading);
        Wait(59f);
        Assert.False(ads.isRewardedAdLoading);
        Wait(1.2f);
        Assert.True(ads.isRewardedAdAvailable);
    }

    [Fact]
    public void RewardedOnlyServiceShowsRewardedVideosAndNoOtherFormat() {
        var ads = Ready(RewardedOnly());
        Assert.Equal(RewardedAdShowResult.FINISHED, Show(ads.ShowRewardedAd()).value);
        Wait(0.1f);
        MobileAds.SkipNextReward();
        Assert.Equal(RewardedAdShowResult.FAILED, Show(ads.ShowRewardedAd()).value);
        ads.CacheInterstitial();
        ads.ShowBanner();
        Wait(0.1f);
        Assert.False(ads.isInterstitialAdAvailable || ads.isBannerAdAvailable || ads.isBannerShown);
        // On the rewarded-only service this format gives a future that fails rather than a thrown
        // exception.
        Assert.IsType<InvalidOperationException>(Watch(ads.ShowInterstitialAd()).error);
    }

    [Fact]
    public void ShowFailsBeforeLoadAndWhileAShowIsPending() {
        var ads = Service();
        ads.Initialize();
        // No frame has run since Initialize, so no ad is loaded yet and every show fails at once.
        Assert.Contains("not available", Watch(ads.ShowRewardedAd()).error.Message);
        Assert.Contains("not available", Watch(ads.ShowInterstitialAd()).error.Message);
        Assert.Contains("not available", Watch(RewardedOnly().ShowRewardedAd()).error.Message);
        ads.CacheInterstitial();
        Wait(0.1f);
        var rewarded = Watch(ads.ShowRewardedAd());
        var interstitial = Watch(ads.ShowInterstitialAd());
        // While the first show of each format is pending, a second request for it fails
        // immediately.
        Assert.Contains("already shown", Watch(ads.ShowRewardedAd()).error.Message);
        Assert.Contains("already shown", Watch(ads.ShowInterstitialAd()).error.Message);
        Wait(0.1f);
        Assert.Equal(RewardedAdShowResult.FINISHED, rewarded.value);
        Assert.Equal(InterstitialShowResult.FINISHED, interstitial.value);
        // The engine state is reset mid-test so the rewarded-only service starts from a clean
        // state.
        Headless.Reset();
        var only = Ready(RewardedOnly());
        only.ShowRewardedAd();
        Assert.Contains("already shown", Watch(only.ShowRewardedAd()).error.Message);
    }

    [Fact]
    public void FailedInterstitialAndRewardedOnlyLoadsAreRetriedAfterSixtySeconds() {
        var ads = Ready(Service());
        MobileAds.FailNextLoad("no fill");
        ads.CacheInterstitial();
        Wait(59f);
        Assert.False(ads.isInterstitialAdAvailable);
        Wait(1.2f);
        Assert.True(ads.isInterstitialAdAvailable);
        Headless.Reset();
        MobileAds.FailNextLoad("no fill");
        var only = Ready(RewardedOnly());
        Assert.False(only.isRewardedAdLoading);
        // 61 s covers the 60-second retry, plus the 0.1 s already spent in Ready.
        Wait(61f);
        Assert.True(only.isRewardedAdAvailable);
    }
}
