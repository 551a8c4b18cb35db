/*
 * Drives the whole App through AppDriver's returning-player setup and checks scenes, screen text
 * and saved state after clicks, Back presses and waits. Each test opens its own driver in a using
 * block, so disposing it clears the process-wide Locator and view pool and deletes the temporary
 * data folder. Futures returned by router calls are read through Result, which sees only values
 * delivered by the time Then returns. Clicks already wait half a second inside AppDriver; the
 * longer explicit waits let timed screens, such as quest reveals and the delayed sign-in refusal,
 * run to their end.
 */
using System;
using System.Linq;
using Assets.game;
using Assets.game.commands;
using Assets.game.logic.account;
using Assets.game.logic.dailyBonus;
using Assets.game.logic.knivesRepo;
using Assets.game.logic.playground;
using Assets.game.logic.quests;
using Assets.game.model.knife;
using Assets.game.scenes;
using Assets.game.scenes.collection;
using Assets.game.scenes.commands;
using Assets.game.scenes.dailyBonus;
using Assets.game.scenes.helpers;
using Assets.game.scenes.main;
using Assets.game.scenes.pvp;
using Assets.game.scenes.roulette;
using Assets.game.scenes.settings;
using Assets.game.scenes.storeGrab;
using Assets.game.views.alertBox;
using Assets.game.views.mainMenu;
using Assets.game.views.settings;
using DraneTro.Ads;
using DraneTro.Async;
using DraneTro.Audio;
using DraneTro.Config;
using DraneTro.Localization;
using DraneTro.Storage;
using GoogleMobileAds.Api;
using UnityEngine;
using Xunit;

// The app as the example drives it: start, the main menu, settings, the lobby, rate us, the alert.
public class AppTests {
    /// <summary>
    /// Reads a future's value without blocking: if the callback has not run by the time Then
    /// returns, the caller's unset value comes back unchanged, so tests pass a value the future
    /// would not deliver (-1, or the opposite button) to tell "not resolved" apart from a real
    /// answer.
    /// </summary>
    static T Result<T>(Future<T> future, T unset) {
        var result = unset;
        future.Then(v => { result = v; });
        return result;
    }

    [Fact]
    public void ReturningPlayerGoesThroughTheLoaderToTheMainMenu() {
        // Returning() has completed the game tutorial and taken today's week bonus, so the loader
        // hands over straight to the main menu rather than to a tutorial or bonus scene.
        using(var d = AppDriver.Returning()) {
            Assert.IsType<MainMenuScene>(d.top);
            var screen = d.Screen();
            Assert.Contains("[MainMenuView]", screen);
            Assert.Contains("m_playButton", screen);
            Assert.Contains("[BackgroundView]", screen);
            Assert.DoesNotContain("[LoaderView]", screen);
        }
    }

    [Fact]
    public void MainMenuShowsBestScoreAndTheActiveKnife() {
        using(var d = AppDriver.Returning()) {
            // Score, knife and activation are changed on the logic side while the menu is already
            // open, so the short wait lets the menu pick up the new values before its labels are
            // read.
            d.Get<IAccount>().ReportScore(KnifeMode.PepperKnife, 7);
            d.Get<IAccount>().AddKnife("knife02");
            new ActivateKnifeCommand("knife02").Execute();
            d.Wait(0.1f);
            var menu = d.View<MainMenuView>();
            Assert.Equal("7", menu.m_bestScore.text);
            Assert.Equal(d.Get<KnivesRepo>().GetKnife("knife02").preview, menu.m_knifeImage.sprite.name);
        }
    }

    [Fact]
    public void TimeBonusCountsDownThenGrabGivesGoldAndOpensTheRoulette() {
        using(var d = AppDriver.Returning()) {
            var bonus = d.View<MainMenuView>().m_bonusView;
            Assert.False(bonus.m_button.interactable);
            Assert.NotEmpty(bonus.m_timeLeft.text);
            // Before the grant the bonus button is disabled and shows a countdown; granting makes
            // hasBonus true, and the grab then pays 100 gold, clears the flag and opens the
            // roulette.
            d.Get<DailyBonus>().GrantFirst();
            d.Wait(0.1f);
            d.Click("m_button");
            Assert.Equal(100, d.Get<IAccount>().gold.value);
            Assert.False(d.Get<DailyBonus>().hasBonus.value);
            Assert.IsType<RouletteScene>(d.top);
        }
    }

    [Fact]
    public void QuestSkipPlaysAVideoThenGrantsTheAwardAndShowsTheNextQuest() {
        using(var d = AppDriver.Returning()) {
            Assert.Contains(new QuestHelper().GetQuestLocalizedDescription(), d.Screen());
            // Skipping a quest plays a video first; after three seconds the grab screen for the
            // quest award is on top.
            d.Click("m_skipQuestButton");
            d.Wait(3);
            Assert.IsType<StoreGrabScene>(d.top);
            d.Click("m_grabButton");
            // Grabbing pays the 50-gold award and the menu shows the next quest's description at
            // once; 2.5 more seconds let the reveal finish before the menu is back on top.
            Assert.Equal(50, d.Get<IAccount>().gold.value);
            Assert.Contains(new QuestHelper().GetQuestLocalizedDescription(), d.Screen());
            d.Wait(2.5f);
            Assert.IsType<MainMenuScene>(d.top);
            Assert.Equal("QUEST_SCORE_20", d.Get<Quests>().currentQuest.settings.localization);
        }
    }

    [Fact]
    public void BoughtQuestCompletionNeedsAWatchedVideo() {
        using(var d = AppDriver.Returning()) {
            // The shown video's reload fails, so no video can be shown.
            MobileAds.FailNextLoad("no fill");
            // Shows a video now so that its reload, set to fail, leaves nothing to show when the
            // skip button asks for the next one.
            d.Get<IAdsService>().ShowRewardedAd();
            d.Wait(1);
            // Output captures what the engine logs during the skip, so an exception thrown inside
            // the failed video path would show up as "[exception]" text.
            var output = AppDriver.Output(() => { d.Click("m_skipQuestButton"); d.Wait(3); });
            Assert.DoesNotContain("[exception]", output);
            // The quest number staying at 1 shows the skip granted nothing without a watched
            // video.
            Assert.Equal(1, d.Get<Quests>().currentQuestNum);
            Assert.IsType<MainMenuScene>(d.top);
        }
    }

    [Fact]
    public void QuestIsCompletedWithItsAwardsThenTheNextShows() {
        using(var d = AppDriver.Returning()) {
            var quests = d.Get<Quests>();
            var account = d.Get<IAccount>();
            // Completing before the quest's throws are reported yields a failed future whose error
            // is an InvalidOperationException.
            Assert.IsType<InvalidOperationException>(LogicServices.Error(new CompleteQuestCommand().Execute()));
            // Two successful throws of 6 and 4 flips are reported, after which the same command
            // succeeds and runs its screens.
            quests.OnThrowSuccess(new ThrowInfo { flips = 6 });
            quests.OnThrowSuccess(new ThrowInfo { flips = 4 });
            var completed = false;
            new CompleteQuestCommand().Execute().Then(() => completed = true);
            d.Wait(0.5f);
            // The completed view appears after half a second; two more seconds reveal the x50
            // award before it can be grabbed.
            Assert.Contains("[QuestCompletedView]\n  m_questTitle: Quest 1 of 3", d.Screen());
            d.Wait(2);
            Assert.Contains("m_currencyAmount: x50", d.Screen());
            d.Click("m_grabButton");
            Assert.Equal(50, account.gold.value);
            Assert.Contains("[QuestNextView]\n  m_questDesc: " + new QuestHelper().GetQuestLocalizedDescription(), d.Screen());
            d.Wait(2);
            // The command's future resolves only after the next-quest view has had its time and
            // the menu is back, which is why completed is checked after the final wait.
            Assert.True(completed);
            Assert.Equal(2, quests.currentQuestNum);
            Assert.IsType<MainMenuScene>(d.top);

            // The score quest grants its extra level too, with a grab screen each.
            quests.OnGameOver(25);
            // The second quest takes a game-over score of 25; its completion needs two grabs, one
            // for the gold and one for the level.
            new CompleteQuestCommand().Execute();
            d.Wait(2.5f);
            d.Click("m_grabButton");
            d.Click("m_grabButton");
            Assert.True(account.HasLevel("level01"));
            // Gold goes from 50 to 150 across the two grabs, and level01 is owned.
            Assert.Equal(150, account.gold.value);
            Assert.Contains("[QuestNextView]", d.Screen());
        }
    }

    [Fact]
    public void LeaderboardsEndQuietlyWhenSignInIsDeclined() {
        using(var d = AppDriver.Returning()) {
            // The sign-in stand-in declines 1 s after the click.
            var output = AppDriver.Output(() => { d.Click("m_topButton"); d.Wait(1); });
            Assert.DoesNotContain("[exception]", output);
            Assert.DoesNotContain("[error]", output);
            Assert.IsType<MainMenuScene>(d.top);
            Assert.DoesNotContain("[AlertBoxView]", d.Screen());
        }
    }

    [Fact]
    public void PvpLobbyHidesTheCurrenciesAndGoesBackToTheMenu() {
        using(var d = AppDriver.Returning()) {
            d.Click("m_pvpButton");
            Assert.IsType<PvpScene>(d.top);
            // The lobby hides the gold counter; going back to the menu makes it visible again.
            Assert.False(d.app.currencies.goldModel.visible.value);
            Assert.Contains("m_sets: 0/", d.Screen());
            d.Click("m_findEnemyButton");
            // Looking for an opponent only shows the localized coming-soon text; the scene stays
            // the lobby until Back is clicked.
            Assert.Contains("PVP_COMING_SOON".Localize(), d.Screen());
            d.Click("m_backButton");
            Assert.IsType<MainMenuScene>(d.top);
            Assert.True(d.app.currencies.goldModel.visible.value);
        }
    }

    [Fact]
    public void ExitAlertNoStaysAndOkQuits() {
        using(var d = AppDriver.Returning()) {
            // Back on the main menu opens the exit alert instead of closing the app.
            d.Back();
            Assert.Contains("EXITGAME_POPUP_TITLE".Localize(), d.Screen());
            // While the alert is open, Click reports false for the menu's play button: the alert
            // covers the menu.
            Assert.False(ScreenReader.Click("m_playButton"));
            // The positive button closes the alert without asking to quit; the negative button on
            // a second alert sets quitRequested.
            d.Click("m_positioveButton");
            Assert.False(Headless.quitRequested);
            Assert.IsType<MainMenuScene>(d.top);
            Assert.DoesNotContain("[AlertBoxView]", d.Screen());
            d.Back();
            d.Click("m_negativeButton");
            Assert.True(Headless.quitRequested);
        }
    }

    [Fact]
    public void WeekBonusPopsUpOnANewDay() {
        using(var d = AppDriver.Returning()) {
            // Storing a time one day back makes the restarted App treat this as a new day, so the
            // week bonus scene opens with Day 2, 100 gold, before the menu.
            d.Get<IStorage>().Set("weekBonusTime", DateTime.Now.AddDays(-1));
            d.Start();
            Assert.IsType<WeekBonusScene>(d.top);
            Assert.Contains("m_day: Day 2\n  m_type: gold\n  m_amount: x100", d.Screen());
            d.Click("m_grabButton");
            Assert.Equal(100, d.Get<IAccount>().gold.value);
            Assert.IsType<MainMenuScene>(d.top);
        }
    }

    [Fact]
    public void MenuReopensWhenTheLevelChanged() {
        using(var d = AppDriver.Returning()) {
            var menu = d.top;
            d.Click("m_collectionButton");
            Assert.IsType<CollectionScene>(d.top);
            // The level is added and activated while the collection is on top, so the menu has to
            // notice the change when it comes back.
            d.Get<IAccount>().AddLevel("level01");
            new ActivateLevelCommand("level01").Execute();
            d.Back();
            Assert.IsType<MainMenuScene>(d.top);
            // A different scene object proves the router built a new main menu instead of showing
            // the old one again.
            Assert.NotSame(menu, d.top);
        }
    }

    [Fact]
    public void SettingsLanguageRelabelsAndStaysAfterRestart() {
        using(var d = AppDriver.Returning()) {
            var menu = d.top;
            d.Click("m_settingsButton");
            Assert.Equal("LANG_EN".Localize(), d.View<SettingsView>().m_lang.text);
            // One click on the language button switches the locale from en to ru, and the settings
            // labels are relabelled in place.
            d.Click("m_langButton");
            Assert.Equal("ru", Localization.currentLocale);
            Assert.Equal("LANG_RU".Localize(), d.View<SettingsView>().m_lang.text);
            Assert.Contains("SETTINGS_ON".Localize(), d.Screen());
            d.Back();
            Assert.IsType<MainMenuScene>(d.top);
            Assert.Contains(new QuestHelper().GetQuestLocalizedDescription(), d.Screen());
            // The menu is rebuilt after the language change, so its quest text is in the new
            // locale.
            Assert.NotSame(menu, d.top);
            // Start restarts App on the same data folder, so the locale read after it must have
            // come from saved storage.
            d.Start();
            Assert.Equal("ru", Localization.currentLocale);
        }
    }

    [Fact]
    public void SoundAndEffectsTogglesAreKeptAfterRestart() {
        using(var d = AppDriver.Returning()) {
            d.Click("m_settingsButton");
            // Only the sound setting is turned off here; the effects label stays on.
            d.Click("m_soundButton");
            Assert.Equal("SETTINGS_OFF".Localize(), d.View<SettingsView>().m_sound.text);
            Assert.Equal("SETTINGS_ON".Localize(), d.View<SettingsView>().m_effects.text);
            d.Start();
            d.Click("m_settingsButton");
            // After the restart the music audio group is muted again, and the settings view shows
            // sound as off.
            Assert.True(Audio.isGroupMuted(Defines.AudioTags.MUSIC));
            Assert.Equal("SETTINGS_OFF".Localize(), d.View<SettingsView>().m_sound.text);
            // Each button flips only its own setting: effects goes off and sound comes back on.
            d.Click("m_effectsButton");
            d.Click("m_soundButton");
            Assert.Equal("SETTINGS_OFF".Localize(), d.View<SettingsView>().m_effects.text);
            Assert.Equal("SETTINGS_ON".Localize(), d.View<SettingsView>().m_sound.text);
        }
    }

    [Fact]
    public void SettingsConnectEndsDisconnectedAndShowsTheVersion() {
        using(var d = AppDriver.Returning()) {
            d.Click("m_settingsButton");
            var view = d.View<SettingsView>();
            Assert.Equal("SETTINGS_DISCONNECTED".Localize(), view.m_social.text);
            d.Click("m_socialButton");
            // The label changes to connecting as soon as the click lands; the sign-in is refused
            // one second later and the label goes back to disconnected.
            Assert.Equal("SETTINGS_CONNECTING".Localize(), view.m_social.text);
            d.Wait(1);
            Assert.Equal("SETTINGS_DISCONNECTED".Localize(), view.m_social.text);
            var config = d.Get<IConfig>();
            // The version line joins the application version with the config's build and version
            // numbers.
            Assert.Equal("v." + Application.version + " (" + config.build + "/" + config.version + ")", view.m_versionInfo.text);
        }
    }

    [Fact]
    public void ResetAlertCancelKeepsAndConfirmClearsSavesAndQuits() {
        using(var d = AppDriver.Returning()) {
            d.Click("m_settingsButton");
            d.Click("m_resetButton");
            Assert.Contains("RESETACCOUNT_DESC".Localize(), d.Screen());
            d.Click("m_negativeButton");
            Assert.IsType<SettingsScene>(d.top);
            // Cancelling the reset leaves saved data alone, as the tutorial_game key still reads
            // true.
            Assert.True(d.Get<IStorage>().Get("tutorial_game", false));
            d.Click("m_resetButton");
            d.Click("m_positioveButton");
            Assert.True(Headless.quitRequested);
            // Confirming the reset clears the saved tutorial key and asks the app to quit.
            Assert.False(d.Get<IStorage>().Get("tutorial_game", false));
        }
    }

    [Fact]
    public void RestorePurchasesAndAuthors() {
        using(var d = AppDriver.Returning()) {
            d.Click("m_settingsButton");
            d.Click("m_restoreButton");
            // With nothing bought, the restore alert reports 0 purchases.
            Assert.Contains("RESTOREPURCHASES_DESC".Localize("num", 0), d.Screen());
            d.Click("m_positioveButton");
            d.Click("m_authorsButton");
            Assert.Contains("[AuthorsView]", d.Screen());
            d.Back();
            Assert.IsType<SettingsScene>(d.top);
        }
    }

    [Fact]
    public void RateUsGivesTheStarsOrNullAndIgnoresBackUntilThen() {
        using(var d = AppDriver.Returning()) {
            // OpenRateUs returns a future of a nullable star count; it is resolved only by the
            // rate or cancel buttons.
            var rated = d.app.router.OpenRateUs();
            d.Wait(0.5f);
            // Back is ignored while the rate dialog is open, so the view is still on screen
            // afterwards.
            d.Back();
            Assert.Contains("[RateUsView]", d.Screen());
            d.Click("m_starButtons3");
            d.Click("m_rateButton");
            // m_starButtons3 is the fourth star, so rating after it resolves the future with 4.
            Assert.Equal(4, Result(rated, (int?)-1));
            Assert.IsType<MainMenuScene>(d.top);
            var cancelled = d.app.router.OpenRateUs();
            d.Wait(0.5f);
            d.Click("m_cancelButton");
            // Cancelling resolves with null rather than a star count.
            Assert.Null(Result(cancelled, (int?)-1));
        }
    }

    [Fact]
    public void AlertBoxGivesThePressedButton() {
        using(var d = AppDriver.Returning()) {
            var router = d.app.router;
            var cancelled = router.Alert("Title", "Text", true, "Yes", "No");
            d.Wait(0.5f);
            Assert.Contains("m_positiveText: Yes", d.Screen());
            // On a cancelable alert Back closes it and resolves Cancel; -1-like sentinels are not
            // needed since Positive serves as the unset value.
            d.Back();
            Assert.Equal(AlertButton.Cancel, Result(cancelled, AlertButton.Positive));
            var fixedAlert = router.Alert("Title", "Text", false);
            d.Wait(0.5f);
            // A non-cancelable alert ignores Back; it stays with only an OK button until that
            // button resolves Positive.
            d.Back();
            Assert.Contains("m_positiveText: " + "ALERT_OK".Localize(), d.Screen());
            Assert.DoesNotContain("m_negativeButton", d.Screen());
            d.Click("m_positioveButton");
            Assert.Equal(AlertButton.Positive, Result(fixedAlert, AlertButton.Cancel));
            Assert.DoesNotContain("[AlertBoxView]", d.Screen());
        }
    }
}
