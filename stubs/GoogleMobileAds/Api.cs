// Stand-in for the Google Mobile Ads plug-in: test ads that answer on a later frame (Headless.onFrame) and print each event.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleMobileAds.Api;

public class MobileAds {
	static readonly List<Action> s_queue = new List<Action>();
	internal static string s_failNext;
	internal static bool s_skipReward, s_leaveApp, s_hooked;
	/// <summary>
	/// Only prints here; the real plug-in starts the native ads SDK with the app id.
	/// </summary>
	public static void Initialize(string appId) => Console.WriteLine("[ads] MobileAds.Initialize " + appId);
	// Stand-in-only test hooks.
	public static void FailNextLoad(string message) => s_failNext = message;
	public static void SkipNextReward() => s_skipReward = true;
	public static void LeaveAppOnNextShow() => s_leaveApp = true;
	internal static void Later(Action action) {
		if(!s_hooked) Headless.onFrame += () => {
			var now = s_queue.ToArray();
			s_queue.Clear();
			foreach(var a in now) a();
		};
		s_hooked = true;
		s_queue.Add(action);
	}
	internal static void ResetAll() {
		s_queue.Clear();
		s_failNext = null;
		s_skipReward = s_leaveApp = false;
		RewardBasedVideoAd.s_instance = null;
	}
}

public class AdRequest {
	public class Builder {
		public AdRequest Build() => new AdRequest();
	}
}

public class AdSize {
	public static readonly AdSize SmartBanner = new AdSize();
}

/// <summary>
/// Only Bottom exists here; the real plug-in also has Top, the corners and Center.
/// </summary>
public enum AdPosition { Bottom }

public class AdFailedToLoadEventArgs : EventArgs {
	public string Message { get; set; }
}

public class Reward : EventArgs { }

public abstract class AdBase {
	protected string m_unitId;
	bool m_loaded;
	public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed, OnAdLeavingApplication;
	public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
	protected void Raise<T>(string name, EventHandler<T> handler, T args) {
		Console.WriteLine("[ads] " + GetType().Name + " " + name);
		handler?.Invoke(this, args);
	}
	protected void Load(string unitId) {
		Console.WriteLine("[ads] " + GetType().Name + " LoadAd " + (m_unitId = unitId));
		var fail = MobileAds.s_failNext;
		MobileAds.s_failNext = null;
		MobileAds.Later(() => {
			m_loaded = fail == null;
			if(fail == null) Raise("OnAdLoaded", OnAdLoaded, EventArgs.Empty);
			else Raise("OnAdFailedToLoad " + fail, OnAdFailedToLoad, new AdFailedToLoadEventArgs { Message = fail });
		});
	}
	public bool IsLoaded() => m_loaded;
	// Opening, the format's own events, leaving (after LeaveAppOnNextShow), closing; the ad stays loaded until it closes.
	protected void Play(Action middle) {
		Console.WriteLine("[ads] " + GetType().Name + " Show");
		if(!m_loaded) return;
		var leave = MobileAds.s_leaveApp;
		MobileAds.s_leaveApp = false;
		MobileAds.Later(() => {
			Raise("OnAdOpening", OnAdOpening, EventArgs.Empty);
			middle?.Invoke();
			if(leave) Raise("OnAdLeavingApplication", OnAdLeavingApplication, EventArgs.Empty);
			m_loaded = false;
			Raise("OnAdClosed", OnAdClosed, EventArgs.Empty);
		});
	}
	public void Destroy() {
		m_loaded = false;
		Console.WriteLine("[ads] " + GetType().Name + " Destroy");
	}
}

// A loaded banner shows itself; Show plays a click only after LeaveAppOnNextShow.
public class BannerView : AdBase {
	/// <summary>
	/// Size and position are ignored here; the real banner uses them to size and place itself.
	/// </summary>
	public BannerView(string adUnitId, AdSize adSize, AdPosition position) { m_unitId = adUnitId; }
	/// <summary>
	/// The request is ignored here; the real plug-in sends it with the load.
	/// </summary>
	public void LoadAd(AdRequest request) => Load(m_unitId);
	public void Show() { if(MobileAds.s_leaveApp) Play(null); else Console.WriteLine("[ads] BannerView Show"); }
	public void Hide() => Console.WriteLine("[ads] BannerView Hide");
}

public class InterstitialAd : AdBase {
	public InterstitialAd(string adUnitId) { m_unitId = adUnitId; }
	public void LoadAd(AdRequest request) => Load(m_unitId);
	public void Show() => Play(null);
}

public class RewardBasedVideoAd : AdBase {
	internal static RewardBasedVideoAd s_instance;
	public static RewardBasedVideoAd Instance => s_instance ?? (s_instance = new RewardBasedVideoAd());
	public event EventHandler<EventArgs> OnAdStarted;
	public event EventHandler<Reward> OnAdRewarded;
	public void LoadAd(AdRequest request, string adUnitId) => Load(adUnitId);
	public void Show() {
		var skip = MobileAds.s_skipReward;
		MobileAds.s_skipReward = false;
		Play(() => {
			Raise("OnAdStarted", OnAdStarted, EventArgs.Empty);
			if(!skip) Raise("OnAdRewarded", OnAdRewarded, new Reward());
		});
	}
}
