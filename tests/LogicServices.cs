using System;
using System.IO;
using DraneTro.Ads;
using DraneTro.Async;
using DraneTro.Unity;
using UnityEngine;

// Registers the game's services through App, for tests without the UI.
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
        Assets.game.scenes.App.RegisterServices();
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
