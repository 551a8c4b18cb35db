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
    public AdsTests() {
        Headless.Reset();
        var dir = Path.Combine(Path.GetTempPath(), "ads-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
    }

    public void Dispose() {
        Headless.Reset();
    }

    static void Wait(float seconds) {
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
        Wait(0.1f);
        return ads;
    }

    sealed class Outcome<T> {
        public bool done;
        public T value;
        public Exception error;
    }

    static Outcome<T> Watch<T>(Future<T> future) {
        var outcome = new Outcome<T>();
        future.Then(value => { outcome.done = true; outcome.value = value; })
            .Catch((Exception e) => { outcome.done = true; outcome.error = e; });
        return outcome;
    }

    static Outcome<T> Show<T>(Future<T> future) {
        var outcome = Watch(future);
        Wait(0.1f);
        Assert.True(outcome.done);
        return outcome;
    }

    [Fact]
    public void InitializeRunsOnceAndLoadsTheRewardedVideo() {
        var ads = Service();
        var output = new StringWriter();
        var console = Console.Out;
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
        Assert.Single(output.ToString().Split('\n'), line => line.Contains("RewardBasedVideoAd LoadAd"));
    }

    [Fact]
    public void RewardedVideoFinishesWhenRewardedThenTheNextLoads() {
        var ads = Ready(Service());
        Assert.Equal(RewardedAdShowResult.FINISHED, Show(ads.ShowRewardedAd()).value);
        Assert.True(ads.isRewardedAdLoading);
        Wait(0.1f);
        Assert.True(ads.isRewardedAdAvailable);
    }

    [Fact]
    public void RewardedVideoClosedUnrewardedFailsThenTheNextLoads() {
        var ads = Ready(Service());
        MobileAds.SkipNextReward();
        Assert.Equal(RewardedAdShowResult.FAILED, Show(ads.ShowRewardedAd()).value);
        Wait(0.1f);
        Assert.True(ads.isRewardedAdAvailable);
    }

    [Fact]
    public void CachedInterstitialFinishesAndIsNotReloaded() {
        var ads = Ready(Service());
        Assert.False(ads.isInterstitialAdAvailable);
        ads.CacheInterstitial();
        Wait(0.1f);
        Assert.True(ads.isInterstitialAdAvailable);
        Assert.Equal(InterstitialShowResult.FINISHED, Show(ads.ShowInterstitialAd()).value);
        Wait(0.1f);
        Assert.False(ads.isInterstitialAdAvailable);
    }

    [Fact]
    public void InterstitialLeftForTheAdIsClicked() {
        var ads = Ready(Service());
        ads.CacheInterstitial();
        Wait(0.1f);
        MobileAds.LeaveAppOnNextShow();
        Assert.Equal(InterstitialShowResult.AD_CLICKED, Show(ads.ShowInterstitialAd()).value);
    }

    [Fact]
    public void BannerShowsHidesKeptAndDestroyed() {
        var ads = Service();
        Assert.Throws<InvalidOperationException>(() => ads.ShowBanner());
        Ready(ads);
        ads.ShowBanner();
        Wait(0.1f);
        Assert.True(ads.isBannerShown);
        ads.HideBanner(false);
        Assert.True(ads.isBannerShown);
        ads.ShowBanner();
        ads.HideBanner(true);
        Assert.False(ads.isBannerShown);
    }

    [Fact]
    public void FailedRewardedLoadIsRetriedAfterSixtySeconds() {
        var ads = Service();
        MobileAds.FailNextLoad("no fill");
        Ready(ads);
        Assert.False(ads.isRewardedAdLoading);
        Wait(59f);
        Assert.False(ads.isRewardedAdLoading);
        Wait(1.2f);
        Assert.True(ads.isRewardedAdAvailable);
    }

    [Fact]
    public void RewardedOnlyServiceShowsRewardedVideos() {
        var ads = Ready(RewardedOnly());
        Assert.True(ads.isRewardedAdAvailable);
        Assert.Equal(RewardedAdShowResult.FINISHED, Show(ads.ShowRewardedAd()).value);
        MobileAds.SkipNextReward();
        Wait(0.1f);
        Assert.Equal(RewardedAdShowResult.FAILED, Show(ads.ShowRewardedAd()).value);
    }

    [Fact]
    public void RewardedOnlyServiceHasNoOtherFormats() {
        var ads = Ready(RewardedOnly());
        ads.CacheInterstitial();
        ads.ShowBanner();
        Wait(0.1f);
        Assert.False(ads.isInterstitialAdAvailable);
        Assert.False(ads.isBannerAdAvailable);
        Assert.False(ads.isBannerShown);
        Assert.IsType<InvalidOperationException>(Watch(ads.ShowInterstitialAd()).error);
    }

    [Fact]
    public void ShowBeforeLoadFails() {
        var ads = Service();
        ads.Initialize();
        Assert.IsType<InvalidOperationException>(Watch(ads.ShowRewardedAd()).error);
        Assert.IsType<InvalidOperationException>(Watch(ads.ShowInterstitialAd()).error);
        Assert.IsType<InvalidOperationException>(Watch(RewardedOnly().ShowRewardedAd()).error);
    }

    [Fact]
    public void SecondShowWhilePendingFailsAndTheFirstFinishes() {
        var ads = Ready(Service());
        var first = Watch(ads.ShowRewardedAd());
        Assert.IsType<InvalidOperationException>(Watch(ads.ShowRewardedAd()).error);
        ads.CacheInterstitial();
        Wait(0.1f);
        Assert.Equal(RewardedAdShowResult.FINISHED, first.value);
        var interstitial = Watch(ads.ShowInterstitialAd());
        Assert.IsType<InvalidOperationException>(Watch(ads.ShowInterstitialAd()).error);
        Wait(0.1f);
        Assert.Equal(InterstitialShowResult.FINISHED, interstitial.value);
    }

    [Fact]
    public void FailedInterstitialLoadIsRetriedAfterSixtySeconds() {
        var ads = Ready(Service());
        MobileAds.FailNextLoad("no fill");
        ads.CacheInterstitial();
        Wait(59f);
        Assert.False(ads.isInterstitialAdAvailable);
        Wait(1.2f);
        Assert.True(ads.isInterstitialAdAvailable);
    }

    [Fact]
    public void RewardedOnlyFailedLoadIsRetriedAfterSixtySeconds() {
        MobileAds.FailNextLoad("no fill");
        var ads = Ready(RewardedOnly());
        Assert.False(ads.isRewardedAdLoading);
        Wait(61f);
        Assert.True(ads.isRewardedAdAvailable);
    }
}
