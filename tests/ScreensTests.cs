/*
 * Drives the whole app headlessly through AppDriver and checks what it shows: buttons are clicked
 * by name, and the screen is read as a text dump of views and their fields, checked together with
 * the account, tutorial and skinner box services. Every test opens a returning-player app in a
 * using block, so the app is disposed when the test ends. Helpers click buttons inside list items,
 * complete tutorial steps, read top-bar values and run a full roulette spin; router calls are
 * followed by a Wait so the screen has settled before it is checked.
 */
using System.Linq;
using Assets.game;
using Assets.game.logic.account;
using Assets.game.logic.skinnerBox;
using Assets.game.logic.tutorial;
using Assets.game.model.shared.award;
using Assets.game.scenes.main;
using Assets.game.scenes.roulette;
using Assets.game.views.roulette;
using DraneTro.Unity;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The menu screens through App: collection, knife details, roulette, starterpack,
// store, the award grab and the quest popups.
public class ScreensTests {
    // Clicks a button of a list item (a child object named by the item's key).
    static void ClickIn(AppDriver d, string item, string button) {
        // Searches every headless root for an active, interactable Button whose parent is named by
        // the item key; if none matches, the failure message includes the screen dump.
        var b = Headless.roots.SelectMany(r => r.GetComponentsInChildren<Button>(false))
            .FirstOrDefault(x => x.transform.parent.name == item && x.name == button && x.interactable);
        Assert.True(b != null, "no " + button + " in " + item + " on\n" + d.Screen());
        b.onClick.Invoke();
        // Half a second of frames lets the click's result appear before the next check.
        d.Wait(0.5f);
    }

    static void Complete(AppDriver d, params string[] steps) {
        // Completes the named tutorial steps so the test starts past them.
        foreach(var step in steps) d.Get<Tutorial>().Get(step).Complete();
    }

    [Fact]
    public void CollectionTabsCountAndSelectAndBuy() {
        using(var d = AppDriver.Returning()) {
            var account = d.Get<IAccount>();
            account.AddLevel("level01");
            d.Click("m_collectionButton");
            // The knives tab opens first and counts only the starting knife; the sets tab shows
            // set00 with one of its two knives; the levels tab counts two of three levels once
            // level01 is added.
            Assert.Contains("m_revealedTitle: Found 1 of 7", d.Screen());
            d.Click("m_setsTabButton");
            Assert.Contains("m_title: First steps\n  m_revealedTitle: Found 1 of 2", d.Screen());
            d.Click("m_levelsTabButton");
            Assert.Contains("Found 2 of 3", d.Screen());
            ClickIn(d, "LEVEL level01", "m_selectButton");
            Assert.Equal("level01", account.activeLevel.value);

            d.Click("m_knivesTabButton");
            // knife01 costs two ads and each buy click watches one, so the second click buys it
            // and the count becomes 2 of 7.
            Assert.Contains("m_price: Watch 2 ads", d.Screen());
            ClickIn(d, "knife01", "m_buyButton");
            Assert.Contains("m_price: Watch 1 ads", d.Screen());
            ClickIn(d, "knife01", "m_buyButton");
            Assert.True(account.HasKnife("knife01"));
            Assert.Contains("Found 2 of 7", d.Screen());
            ClickIn(d, "knife01", "m_selectButton");
            Assert.Equal("knife01", account.activeKnife.value);

            // knife03 sells for real money, and an unpaid purchase leaves it unowned.
            Assert.Contains("m_price: $0.99", d.Screen());
            ClickIn(d, "knife03", "m_buyButton");
            Assert.False(account.HasKnife("knife03"));

            d.Click("m_setsTabButton");
            d.Click("m_infoButton");
            // The set info button opens an alert, and its positive button closes it.
            Assert.Contains("m_title: Set bonus", d.Screen());
            d.Click("m_positioveButton");
            Assert.DoesNotContain("AlertBoxView", d.Screen());
        }
    }

    [Fact]
    public void CollectionFullSetAwardIsGrabbedThroughItsMask() {
        using(var d = AppDriver.Returning()) {
            var account = d.Get<IAccount>();
            // With these steps done and knife02 completing set00, the GrabKnifeSet step comes up;
            // opening the collection on tab 2 shows its hint, and the grab button both completes
            // the step and takes the 200 gold.
            Complete(d, Defines.Tutorial.SpinRoulette, Defines.Tutorial.GameSpeed);
            account.AddKnife("knife02");
            d.app.router.OpenCollection(2);
            d.Wait(0.5f);
            Assert.Contains("m_hint: Grab the set award", d.Screen());
            d.Click("m_grabButton");
            Assert.True(d.Get<Tutorial>().Get(Defines.Tutorial.GrabKnifeSet).completed);
            Assert.True(account.HasRevealedKnifeSet("set00"));
            Assert.Equal(200, account.gold.value);
            Assert.DoesNotContain("m_hint", d.Screen());
            Assert.Contains("m_title: First steps\n  m_revealedTitle: Found!", d.Screen());
        }
    }

    [Fact]
    public void KnifeDetailsPageSelectBuyAndSkill() {
        using(var d = AppDriver.Returning()) {
            var account = d.Get<IAccount>();
            // From the main menu the knife button shows the active knife alone, with no next
            // button.
            d.Click("m_knifeButton");
            Assert.Contains("m_knife: knife00", d.Screen());
            Assert.DoesNotContain("m_nextButton", d.Screen());
            d.Click("m_closeButton");

            d.Click("m_collectionButton");
            d.Click("m_setsTabButton");
            // Opening knife03 from the sets tab pages through that set's knives: next reaches
            // knife04, the last, and two prevs reach knife01, the first.
            ClickIn(d, "knife03", "m_openButton");
            Assert.Contains("buttons: m_skillButton m_prevButton m_nextButton m_closeButton m_buyButton", d.Screen());
            d.Click("m_skillButton");
            Assert.Contains("m_message: Double gold: a perfect landing doubles the gold of that throw", d.Screen());
            d.Click("m_positioveButton");
            d.Click("m_nextButton");
            Assert.Contains("m_knife: knife04", d.Screen());
            Assert.DoesNotContain("m_nextButton", d.Screen());
            d.Click("m_prevButton");
            d.Click("m_prevButton");
            Assert.Contains("m_knife: knife01", d.Screen());
            Assert.DoesNotContain("m_prevButton", d.Screen());
            // The two buy clicks watch the two ads for knife01.
            d.Click("m_buyButton");
            d.Click("m_buyButton");
            Assert.True(account.HasKnife("knife01"));
            d.Click("m_selectButton");
            Assert.Equal("knife01", account.activeKnife.value);
            // Closing returns to the collection the page was opened from.
            d.Click("m_closeButton");
            Assert.Contains("[CollectionView]", d.Screen());
        }
    }

    // A value the top bar shows, e.g. m_gold.
    static string TopBar(AppDriver d, string text) {
        // Takes the dump after the [CurrenciesView] header and returns the trimmed text after the
        // colon of the first line naming the field, e.g. "m_gold: 150" gives "150".
        var bar = d.Screen().Split("[CurrenciesView]")[1];
        return bar.Split('\n').First(l => l.Contains(text + ":")).Split(':')[1].Trim();
    }

    // Spins with the button; the balances stay as after the fee until the award is grabbed.
    static void Spin(AppDriver d, RouletteScene scene, string button, int goldFee, int ticketFee) {
        var account = d.Get<IAccount>();
        // The expected balances are taken before the click so the top bar can be checked right
        // after the fee is charged.
        var gold = account.gold.value - goldFee;
        var tickets = account.tickets.value - ticketFee;
        d.Click(button);
        Assert.Equal(gold.ToString(), TopBar(d, "m_gold"));
        Assert.Equal(tickets.ToString(), TopBar(d, "m_tickets"));
        // The pressed button shows as off while the strip spins.
        Assert.Contains(button + "(off)", d.Screen());
        d.Wait(2.5f);
        var roller = Headless.roots.SelectMany(r => r.GetComponentsInChildren<RouletteRollerView>(true)).Single();
        // After 2.5 s the strip has stopped, and the won item must sit in the third slot (index 2)
        // of the roller view.
        Assert.Same(scene.roller.GetLastWinnedItem(), roller.m_items[2].model);
        Assert.Contains("m_title: Your award", d.Screen());
        d.Click("m_grabButton");
        d.Wait(0.5f);
        // After the grab the top bar matches the account again, reward included.
        Assert.Equal(account.gold.value.ToString(), TopBar(d, "m_gold"));
    }

    [Fact]
    public void RouletteSpinsForGoldAndTicketAndOpensTheChest() {
        using(var d = AppDriver.Returning()) {
            var account = d.Get<IAccount>();
            var box = Locator.Resolve<SkinnerBox>(Defines.ServiceNames.RouletteSkinnerBox);
            Complete(d, Defines.Tutorial.GrabKnifeSet);
            account.AddGold(100);
            account.AddTickets(1);
            // Three increments put the chest at 3/5; each of the two spins below adds one step,
            // reaching 5/5.
            box.Increment();
            box.Increment();
            box.Increment();
            d.Click("m_rouletteButton");
            var scene = (RouletteScene)d.top;
            Assert.Contains("m_hint: Spin the roulette", d.Screen());
            Assert.Contains("m_goldFee: Spin for 100 gold", d.Screen());
            Assert.Contains("m_ticketFee: Spin for 1 ticket", d.Screen());
            Assert.Contains("m_progressTitle: 3/5", d.Screen());

            Spin(d, scene, "m_playGoldButton", 100, 0);
            Assert.True(d.Get<Tutorial>().Get(Defines.Tutorial.SpinRoulette).completed);
            Assert.DoesNotContain("m_hint", d.Screen());
            Assert.Contains("m_progressTitle: 4/5", d.Screen());
            Spin(d, scene, "m_playTicketButton", 0, 1);
            Assert.Contains("m_progressTitle: 5/5", d.Screen());

            // At 5/5 the chest opens in a grab view; grabbing knife05 also makes it active, and
            // the box moves to its next chest with 10 steps.
            d.Click("m_openChestButton");
            Assert.Contains("[StoreGrabView]", d.Screen());
            d.Click("m_grabButton");
            Assert.Equal("knife05", account.activeKnife.value);
            d.Wait(0.5f);
            Assert.Contains("m_progressTitle: 0/10", d.Screen());
        }
    }

    [Fact]
    public void RouletteWithoutGoldOffersTheAdElseTheAlert() {
        using(var d = AppDriver.Returning()) {
            Complete(d, Defines.Tutorial.GrabKnifeSet);
            d.Click("m_rouletteButton");
            // With no gold the fee label offers an ad for the missing 100; accepting the alert
            // plays the ad, and the spin goes on to the award.
            Assert.Contains("m_goldFee: Spin for 0 gold + ad for 100", d.Screen());
            d.Click("m_playGoldButton");
            Assert.Contains("m_message: Watch an ad to get the missing gold?", d.Screen());
            d.Click("m_positioveButton");
            d.Wait(3f);
            Assert.Contains("m_title: Your award", d.Screen());
            d.Click("m_grabButton");
        }
        using(var d = AppDriver.Returning()) {
            // In the second app, calling ShowRewardedAd after FailNextLoad leaves no rewarded ad,
            // so the label asks for 100 gold, the alert suggests playing instead, and declining
            // stays on the roulette.
            MobileAds.FailNextLoad("no fill");
            d.Get<DraneTro.Ads.IAdsService>().ShowRewardedAd();
            d.Wait(1f);
            d.Click("m_rouletteButton");
            Assert.Contains("m_goldFee: Need 100 gold", d.Screen());
            d.Click("m_playGoldButton");
            Assert.Contains("m_message: Play to earn more gold.", d.Screen());
            d.Click("m_negativeButton");
            Assert.IsType<RouletteScene>(d.top);
        }
    }

    [Fact]
    public void StarterpackOffersItsPackAndStaysUnpaid() {
        using(var d = AppDriver.Returning()) {
            // The 48-hour offer is shown rounded down to 47 h 59 min; buying without payment
            // grants neither knife06 nor tickets and returns to the main menu.
            Assert.Contains("m_starterpackTimeLeft: 47 h 59 min", d.Screen());
            d.Click("m_starterpackButton");
            Assert.Contains("[StarterpackView]\n  m_title: Starter pack\n  m_tickets: x5\n  m_price: $", d.Screen());
            d.Click("m_buyButton");
            Assert.False(d.Get<IAccount>().HasKnife("knife06"));
            Assert.Equal(0, d.Get<IAccount>().tickets.value);
            Assert.IsType<MainMenuScene>(d.top);
            d.Click("m_starterpackButton");
            d.Click("m_closeButton");
            Assert.IsType<MainMenuScene>(d.top);
        }
    }

    [Fact]
    public void StoreListsTicketsBuysAndChecksTheBanner() {
        using(var d = AppDriver.Returning()) {
            d.Click("m_addTicketsButton");
            var screen = d.Screen();
            // Three ticket packs are listed, x5 first; an unpaid buy click grants nothing and
            // stays in the store.
            Assert.Contains("m_amount: x5\n  m_price: $", screen);
            Assert.Contains("m_amount: x12", screen);
            Assert.Contains("m_amount: x30", screen);
            d.Click("m_buyButton");
            Assert.Equal(0, d.Get<IAccount>().tickets.value);
            Assert.Contains("[StoreView]", d.Screen());
            // The banner check follows every result: unpaid shows it, a paid purchase removes it.
            var ads = d.Get<DraneTro.Ads.IAdsService>();
            Assert.True(ads.isBannerShown);
            ((Platform.StoreStandIn)d.Get<DraneTro.Purchasing.IStore>()).MarkPaid("tickets_small");
            // With tickets_small marked paid, the same button grants the 5 tickets of the x5 pack.
            d.Click("m_buyButton");
            Assert.Equal(5, d.Get<IAccount>().tickets.value);
            Assert.False(ads.isBannerShown);
            d.Click("m_backButton");
            Assert.IsType<MainMenuScene>(d.top);
        }
    }

    [Fact]
    public void GrabShowsEachAwardAndActivatesKnivesAndLevels() {
        using(var d = AppDriver.Returning()) {
            var account = d.Get<IAccount>();
            account.AddKnife("knife02");
            account.AddLevel("level01");
            var awards = new[] { AwardDef.NewGoldAward(30), AwardDef.NewTicketAward(2), AwardDef.NewKnifeAward("knife02"), AwardDef.NewLevelAward("level01") };
            var shown = new[] { "m_currencyAmount: x30\n  m_currencyIcon: gold", "m_currencyAmount: x2\n  m_currencyIcon: ticket", "m_title: Quest award\n", "m_title: Quest award\n" };
            for(int i = 0; i < awards.Length; i++) {
                var grabbed = false;
                // Each award opens through the router with the third argument alternating true and
                // false; gold and tickets show an amount and icon, knives and levels only the
                // title, and every grab resolves the router's future.
                d.app.router.OpenGrab("Quest award", awards[i], i % 2 == 0).Then(() => grabbed = true);
                d.Wait(0.5f);
                Assert.Contains(shown[i], d.Screen());
                Assert.Equal(i < 2, d.Screen().Contains("m_currencyAmount"));
                d.Click("m_grabButton");
                Assert.True(grabbed);
            }
            // Grabbing the knife and level awards made them the active ones.
            Assert.Equal("knife02", account.activeKnife.value);
            Assert.Equal("level01", account.activeLevel.value);
        }
    }

    [Fact]
    public void QuestPopupsCloseAfterTwoSeconds() {
        using(var d = AppDriver.Returning()) {
            d.app.router.ShowQuestCompleted();
            d.Wait(0.5f);
            // Each popup closes itself within two more seconds; the first quest shows as 1 of 3.
            Assert.Contains("[QuestCompletedView]\n  m_questTitle: Quest 1 of 3", d.Screen());
            d.Wait(2f);
            Assert.DoesNotContain("QuestCompletedView", d.Screen());
            d.app.router.ShowQuestNext();
            d.Wait(0.5f);
            // The next-quest popup shows the first quest's 10 flips at 0/10, and once it closes
            // the main menu is on top again.
            Assert.Contains("[QuestNextView]\n  m_questDesc: Make 10 flips\n  m_questNumber: 0/10", d.Screen());
            d.Wait(2f);
            Assert.DoesNotContain("QuestNextView", d.Screen());
            Assert.IsType<MainMenuScene>(d.top);
        }
    }
}
