using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.game;
using Assets.game.logic.tutorial;
using Assets.game.logic.weekBonus;
using Assets.game.scenes;
using DraneTro.Unity;
using UnityEngine;
using Xunit;

// Starts App in a fresh headless world with its own data folder and drives it as the example does
// (ScreenReader comes from example/).
sealed class AppDriver : IDisposable {
    const float FRAME = 1 / 30f;
    public readonly string dataDir = Path.Combine(Path.GetTempPath(), "app-tests-" + Guid.NewGuid().ToString("N"));
    public App app { get; private set; }

    public AppDriver() {
        Directory.CreateDirectory(dataDir);
        Start();
    }

    // A player past the game tutorial and the gift hint, with today's week bonus taken.
    public static AppDriver Returning() {
        var driver = new AppDriver();
        driver.Get<Tutorial>().Get(Defines.Tutorial.Game).Complete();
        driver.Get<Tutorial>().Get(Defines.Tutorial.GameGetGift).Complete();
        var weekBonus = driver.Get<WeekBonus>();
        if(weekBonus.currentDay.value == 0) weekBonus.ActivateNextBonus();
        weekBonus.Take();
        driver.Start();
        return driver;
    }

    // Starts (or restarts) App on this data folder, through the loader to the first scene.
    public void Start() {
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
        Clear();
        app = new GameObject("App").AddComponent<App>();
        for(int i = 0; i < 300 && app.router.top == null; i++) Headless.Frame(FRAME);
        Wait(0.5f);
    }

    public IAppScene top { get { return app.router.top; } }
    public T Get<T>() { return Locator.Resolve<T>(); }
    public string Screen() { return ScreenReader.Screen(); }
    public T View<T>() { return ScreenReader.Views().Select(v => v.GetComponent<T>()).First(v => v != null); }

    // What the run prints (the engine stand-in logs errors and exceptions to the console).
    public static string Output(Action run) {
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try { run(); } finally { Console.SetOut(console); }
        return output.ToString();
    }

    public void Wait(float seconds) {
        for(int i = 0; i < Math.Max(1, Math.Round(seconds / FRAME)); i++) Headless.Frame(FRAME);
    }

    public void Click(string name) {
        Assert.True(ScreenReader.Click(name), "no button " + name + " on\n" + Screen());
        Wait(0.5f);
    }

    public void Back() {
        Headless.PressEscape();
        Wait(0.5f);
    }

    public void Dispose() {
        Clear();
        Directory.Delete(dataDir, true);
    }

    // The view pool is static, so its objects of the last world go with it.
    static void Clear() {
        Headless.Reset();
        Locator.Clear();
        foreach(var field in typeof(UIViews).GetFields(BindingFlags.NonPublic | BindingFlags.Static)) {
            (field.GetValue(null) as IDictionary)?.Clear();
        }
    }
}
