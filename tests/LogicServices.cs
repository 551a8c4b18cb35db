using System;
using System.IO;
using Assets.game;
using Assets.game.logic.account;
using Assets.game.logic.ads;
using Assets.game.logic.adsStore;
using Assets.game.logic.analytics;
using Assets.game.logic.dailyBonus;
using Assets.game.logic.knifeSetsRepo;
using Assets.game.logic.knivesRepo;
using Assets.game.logic.levelsRepo;
using Assets.game.logic.quests;
using Assets.game.logic.roulette;
using Assets.game.logic.skinnerBox;
using Assets.game.logic.starterpack;
using Assets.game.logic.storeRepo;
using Assets.game.logic.tutorial;
using Assets.game.logic.weekBonus;
using Assets.game.model.dailyBonus;
using DraneTro.Ads;
using DraneTro.Ads.AdMob;
using DraneTro.Async;
using DraneTro.Config;
using DraneTro.Purchasing;
using DraneTro.resources;
using DraneTro.Social;
using DraneTro.Storage;
using DraneTro.Unity;
using Platform;
using UnityEngine;

// Registers the logic services in Locator the way App.Awake does, for tests without the UI.
static class LogicServices
{
    static string s_dir;

    // A fresh world with its own data folder, then the services.
    public static void Start()
    {
        s_dir = Path.Combine(Path.GetTempPath(), "logic-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(s_dir);
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", s_dir);
        Headless.Reset();
        Register();
    }

    public static void Stop()
    {
        Headless.Reset();
        Locator.Clear();
        Directory.Delete(s_dir, true);
    }

    // Also used to restart on the same data folder.
    public static void Register()
    {
        Locator.Clear();
        Locator.Register<IStorage>(new JsonStorage("storage.json"));
        Locator.Register<IStorage>(new JsonStorage("local.json"), Defines.ServiceNames.LocalStorage);
        Locator.Register<IConfig>(new JsonConfig());
        Locator.Register(new ResourcesService());
        Locator.Register<IAnalytics>(new Assets.game.logic.analytics.UnityAnalytics.UnityAnalytics());
        Locator.Register<IStore>(new StoreStandIn());
        Locator.Register<ISocialManager>(new SocialStandIn());
        var ads = Locator.Resolve<IConfig>().GetNode("ads");
        Locator.Register<IAdsService>(new AdMobAdsService(ads.GetString("appId", null), ads.ToObject<AdMobAdUnitIDs>(), true));
        Locator.Register(new KnivesRepo());
        Locator.Register(new LevelsRepo());
        Locator.Register(new KnifeSetsRepo());
        Locator.Register(new StoreRepo());
        Locator.Register<IAccount>(new Account());
        Locator.Register(new Tutorial());
        Locator.Register(new Quests());
        Locator.Register(new WeekBonus());
        Locator.Register(new Starterpack());
        Locator.Register(new SkinnerBox(Defines.ServiceNames.RouletteSkinnerBox), Defines.ServiceNames.RouletteSkinnerBox);
        Locator.Register(new AdsStore());
        Locator.Register(new Ads());
        Locator.Register(new Roulette());
        Locator.Register(new DailyBonus(Locator.Resolve<IConfig>().GetNode("dailyBonus").ToObject<DailyBonusDef>()));
    }

    public static T Get<T>() { return Locator.Resolve<T>(); }

    public static void Wait(float seconds)
    {
        for(int i = 0; i < Math.Round(seconds * 30); i++) Headless.Frame(1 / 30f);
    }

    // Initializes the ad service and lets the first rewarded video load.
    public static void LoadAds()
    {
        Get<IAdsService>().Initialize();
        Wait(0.2f);
    }

    public static T Value<T>(Future<T> future)
    {
        T result = default(T);
        future.Then(v => { result = v; });
        return result;
    }

    public static Exception Error(Future future)
    {
        Exception error = null;
        future.Catch((Exception e) => error = e);
        return error;
    }
}
