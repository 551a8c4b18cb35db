/*
 * Drives the game logic services and commands that App.RegisterServices sets up, with no UI, and
 * checks their effect on the shared account: gold, tickets, knives, levels, sets and scores. Each
 * test starts from a fresh data folder via LogicServices.Start, and calling Register mid-test
 * rebuilds every service on that same folder, which is how surviving a restart is checked. Command
 * futures are read at once with Value and Error, so a failure shows up as the exception Error
 * returns rather than a throw, and Wait steps headless frames at 30 per second so timers and ad
 * loading can run.
 */
using System;
using System.Linq;
using Assets.game;
using Assets.game.commands;
using Assets.game.logic.account;
using Assets.game.logic.ads;
using Assets.game.logic.dailyBonus;
using Assets.game.logic.roulette;
using Assets.game.logic.skinnerBox;
using Assets.game.logic.starterpack;
using Assets.game.logic.weekBonus;
using Assets.game.model.dailyBonus;
using Assets.game.model.knife;
using Assets.game.model.shared.award;
using Assets.game.model.shared.price;
using Assets.game.scenes.commands;
using Assets.game.scenes.roulette;
using DraneTro.Ads;
using DraneTro.Async;
using DraneTro.Storage;
using DraneTro.Unity;
using GoogleMobileAds.Api;
using Xunit;
using static LogicServices;

// The logic services and commands as App joins them, on the account.
public class LogicTests : IDisposable
{
    /// <summary>
    /// Resolved once in the constructor; tests that call Register resolve IAccount again instead of
    /// using this field.
    /// </summary>
    readonly IAccount m_account;

    public LogicTests()
    {
        Start();
        m_account = Get<IAccount>();
    }

    public void Dispose()
    {
        Stop();
    }

    [Fact]
    public void DailyBonusCountsDownAndGrantsGold()
    {
        var bonus = Get<DailyBonus>();
        Assert.False(bonus.hasBonus.value);
        var left = bonus.timeLeft.value;
        // A new player waits about five minutes for the first bonus; the range leaves room for the
        // time spent registering.
        Assert.InRange(left.TotalMinutes, 4.9, 5);
        int renders = 0;
        // Atom.Track reruns the lambda when a value it read changes; at least three runs over 2.5
        // s show that timeLeft is republished as time passes.
        using(Atom.Track(() => { var _ = bonus.timeLeft.value; renders++; }))
            Wait(2.5f);
        Assert.True(renders >= 3);
        Assert.True(bonus.timeLeft.value < left);
        // With no bonus available, the grab command fails inside its future with
        // InvalidOperationException.
        Assert.IsType<InvalidOperationException>(Error(new GrabAdsTimeBonusAwardCommand().Execute()));

        bonus.GrantFirst();
        Assert.True(bonus.hasBonus.value);
        Assert.Null(Error(new GrabAdsTimeBonusAwardCommand().Execute()));
        // First award: max(50, 100 fee x 1).
        Assert.Equal(100, m_account.gold.value);
        Assert.False(bonus.hasBonus.value);
        // After a grab the next bonus is 240 minutes away, and a second GrantFirst does not bring
        // the bonus back.
        Assert.InRange(bonus.timeLeft.value.TotalMinutes, 239.9, 240);
        bonus.GrantFirst();
        Assert.False(bonus.hasBonus.value);
    }

    [Fact]
    public void FirstBonusSurvivesARestartAndDefaultAwardHasItsMinimum()
    {
        // The granted first bonus is stored, so the rebuilt service set still offers it.
        Get<DailyBonus>().GrantFirst();
        Register();
        Assert.True(Get<DailyBonus>().hasBonus.value);
        new GrabAdsTimeBonusAwardCommand().Execute();
        // Setting the stored "dbl" value five hours back, beyond the 240-minute wait, makes a
        // bonus due once Register rebuilds the services.
        Get<IStorage>().Set("dbl", DateTime.Now.AddHours(-5));
        Register();
        var reward = Value(Get<DailyBonus>().Take());
        // Default award: 100 fee x 0.25 = 25, below the minimum 50.
        Assert.Equal(50, reward.gold);
    }

    [Fact]
    public void GrantedItemsAreNewUntilActivated()
    {
        // A granted knife or level counts as new until it is activated, which clears the mark and
        // makes it the active one.
        new GrantAwardCommand(AwardDef.NewKnifeAward("knife02")).Execute();
        new GrantAwardCommand(AwardDef.NewLevelAward("level01")).Execute();
        Assert.Equal(1, m_account.GetNewKnives());
        Assert.Equal(1, m_account.GetNewLevels());
        new ActivateKnifeCommand("knife02").Execute();
        new ActivateLevelCommand("level01").Execute();
        Assert.Equal("knife02", m_account.activeKnife.value);
        Assert.Equal("level01", m_account.activeLevel.value);
        Assert.Equal(0, m_account.GetNewKnives() + m_account.GetNewLevels());
        // knife00 is owned from the start, and knife02 follows it in the list.
        Assert.Equal(new[] { "knife00", "knife02" }, m_account.knives.value);
    }

    [Fact]
    public void FullSetAwardIsGrabbedOnce()
    {
        // With no set complete, grabbing set00 fails.
        Assert.IsType<InvalidOperationException>(Error(new GrabKnifeSetAwardCommand("set00").Execute()));
        var sets = m_account.knifeSets;
        // knife02 alone completes set00 here, so the set list gains set00 and counts it as new.
        new GrantAwardCommand(AwardDef.NewKnifeAward("knife02")).Execute();
        Assert.Equal(new[] { "set00" }, sets.value);
        Assert.Equal(1, m_account.GetNewKnifeSets());
        Assert.Null(Error(new GrabKnifeSetAwardCommand("set00").Execute()));
        // The set award adds 200 gold to the empty balance and reveals the set; a second grab
        // fails and leaves gold at 200.
        Assert.Equal(200, m_account.gold.value);
        Assert.True(m_account.HasRevealedKnifeSet("set00"));
        Assert.Equal(0, m_account.GetNewKnifeSets());
        Assert.NotNull(Error(new GrabKnifeSetAwardCommand("set00").Execute()));
        Assert.Equal(200, m_account.gold.value);
    }

    [Fact]
    public void WeekBonusIsTakenOncePerDay()
    {
        var week = Get<WeekBonus>();
        // No week bonus is available until ActivateNextBonus moves to day 1; while one is
        // available timeToNextBonus is null, and after the grab (50 gold) it counts down and a
        // second grab fails.
        Assert.False(week.canGetNextBonus.value);
        week.ActivateNextBonus();
        Assert.Equal(1, week.currentDay.value);
        Assert.True(week.canGetNextBonus.value);
        Assert.Null(week.timeToNextBonus.value);
        Assert.Null(Error(new GrabWeekBonusCommand().Execute()));
        Assert.Equal(50, m_account.gold.value);
        Assert.False(week.canGetNextBonus.value);
        Assert.NotNull(week.timeToNextBonus.value);
        Assert.IsType<InvalidOperationException>(Error(new GrabWeekBonusCommand().Execute()));
        Assert.Equal(50, m_account.gold.value);
    }

    [Fact]
    public void GoldSpinChargesTheFeeThenGrantsTheReward()
    {
        m_account.AddGold(150);
        int goldAtFee = -1;
        // 150 gold covers the 100 fee; onFeeTaked runs after the charge and before the grant, so
        // it records 50.
        var spin = new SpinRouletteCommand(SpinType.Gold) { onFeeTaked = () => Future.Sync(() => goldAtFee = m_account.gold.value) };
        var reward = Value(spin.Execute());
        Assert.Equal(50, goldAtFee);
        Assert.NotNull(reward);
        // The reward is one of three kinds: gold from 50 to 200 added to the 50 left, tickets
        // added to the empty balance, or a knife now owned and shown in the roulette.
        switch(reward.type)
        {
            case AwardType.Gold: Assert.Equal(50 + reward.amount, m_account.gold.value); Assert.InRange(reward.amount, 50, 200); break;
            case AwardType.Ticket: Assert.Equal(reward.amount, m_account.tickets.value); break;
            case AwardType.Knife: Assert.True(m_account.HasKnife(reward.awardKey)); Assert.True(Get<Assets.game.logic.knivesRepo.KnivesRepo>().GetKnife(reward.awardKey).visibleInRoulette); break;
            default: Assert.Fail("unexpected " + reward.type); break;
        }
    }

    [Fact]
    public void SpinWithoutTheFeeFails()
    {
        // 99 gold is one short of the 100 fee and there are no tickets, so both spin types fail
        // before the fee callback and nothing is charged.
        m_account.AddGold(99);
        Assert.False(m_account.CanSpin());
        bool feeTaken = false;
        var spin = new SpinRouletteCommand(SpinType.Gold) { onFeeTaked = () => Future.Sync(() => feeTaken = true) };
        Assert.IsType<InvalidOperationException>(Error(spin.Execute()));
        Assert.IsType<InvalidOperationException>(Error(new SpinRouletteCommand(SpinType.Ticket).Execute()));
        Assert.False(feeTaken);
        Assert.Equal(99, m_account.gold.value);
        // One ticket is enough to spin; a ticket spin may award gold, so gold is only checked not
        // to drop.
        m_account.AddTickets(1);
        Assert.True(m_account.CanSpin());
        Assert.Null(Error(new SpinRouletteCommand(SpinType.Ticket).Execute()));
        Assert.True(m_account.gold.value >= 99);
    }

    [Fact]
    public void RouletteDrawsNoOwnedKnife()
    {
        // The spinning strip leaves out a knife category of epic items once no epic knife is left.
        var roulette = Get<Roulette>();
        var knives = roulette.GetCategories().First(c => c.type == "knife");
        // Narrowing the knife category to its epic items and then owning knife05 leaves it empty,
        // so the roller model never returns a knife item.
        knives.items = knives.items.Where(o => o.knifeRarity == "epic").ToArray();
        m_account.AddKnife("knife05");
        var roller = new RouletteRollerModel();
        for(int i = 0; i < 100; i++)
            Assert.NotEqual("knife", roller.GetRandomItem().type.value);
        // Owning knife02, knife04 and knife05 and refreshing the amounts keeps Draw from giving a
        // knife in 100 draws.
        foreach(var knife in new[] { "knife02", "knife04", "knife05" })
            m_account.AddKnife(knife);
        roulette.UpdateItemsAmounts(100);
        for(int i = 0; i < 100; i++)
            Assert.NotEqual(AwardType.Knife, roulette.Draw().type);
    }

    [Fact]
    public void SkinnerBoxChestOpensAfterItsSteps()
    {
        var box = Locator.Resolve<SkinnerBox>(Defines.ServiceNames.RouletteSkinnerBox);
        Assert.Equal(5, box.totalSteps.value);
        Assert.Throws<InvalidOperationException>(() => box.NextAward());
        // Seven increments stop at 5 of 5; the step does not pass totalSteps.
        for(int i = 0; i < 7; i++) box.Increment();
        Assert.Equal(5, box.currentStep.value);
        Assert.True(box.hasNextAward.value);
        Assert.Equal("chest01", box.nextAwardKey.value);
        // Opening chest01 gives knife05, resets the step to 0 and moves on to chest02 with 10
        // steps.
        Assert.Equal("knife05", box.NextAward().awardKey);
        Assert.Equal(0, box.currentStep.value);
        Assert.Equal(10, box.totalSteps.value);
        Assert.Equal("chest02", box.nextAwardKey.value);
    }

    [Fact]
    public void ScoresAndProgressSurviveARestart()
    {
        // Each mode keeps its own best score, and bestScore reports 12, the higher of the two.
        m_account.ReportScore(KnifeMode.NitroKnife, 12);
        m_account.ReportScore(KnifeMode.PepperKnife, 7);
        m_account.AddGold(30);
        Get<Assets.game.logic.tutorial.Tutorial>().Get(Defines.Tutorial.Game).Complete();
        // After Register, scores, gold and the completed Game tutorial are read back from storage,
        // while GameSpeed stays incomplete.
        Register();
        var account = Get<IAccount>();
        Assert.Equal(12, account.bestScore.value);
        Assert.Equal(12, account.BestScoreByKnifeMode(KnifeMode.NitroKnife).value);
        Assert.Equal(7, account.BestScoreByKnifeMode(KnifeMode.PepperKnife).value);
        Assert.Equal(30, account.gold.value);
        Assert.True(Get<Assets.game.logic.tutorial.Tutorial>().Get(Defines.Tutorial.Game).completed);
        Assert.False(Get<Assets.game.logic.tutorial.Tutorial>().Get(Defines.Tutorial.GameSpeed).completed);
    }

    [Fact]
    public void StarterpackOfferEnds()
    {
        // The offer runs 48 hours from its stored start; moving "starterpackStart" 49 hours back
        // and restarting ends it and turns the time left to null.
        var pack = Get<Starterpack>();
        Assert.True(pack.isCurrentActive);
        Assert.InRange(pack.currentActiveTimeLeft.Value.TotalHours, 47.9, 48);
        Get<IStorage>().Set("starterpackStart", DateTime.Now.AddHours(-49));
        Register();
        Assert.False(Get<Starterpack>().isCurrentActive);
        Assert.Null(Get<Starterpack>().currentActiveTimeLeft);
    }

    [Fact]
    public void VideoFailsUnlessFinishedAndThenCountsNothing()
    {
        var ads = Get<Ads>();
        // Before initialization the roulette video is not ready, and showing it fails with
        // OperationCanceledException.
        Assert.False(ads.IsRouletteRewardedReady);
        Assert.IsType<OperationCanceledException>(Error(ads.ShowRouletteRewarded()));
        LoadAds();
        Assert.True(ads.IsRouletteRewardedReady);
        // SkipNextReward makes the next video end without a reward, so the ad purchase resolves
        // Cancelled, grants no knife and still leaves one ad to watch.
        MobileAds.SkipNextReward();
        var buy = new BuyItemCommand("knife01", new PriceDef { type = PriceType.Ads, amount = 1 }, new[] { AwardDef.NewKnifeAward("knife01") }).Execute();
        Wait(0.5f);
        Assert.Equal(BuyItemCommandResult.Cancelled, Value(buy));
        Assert.False(m_account.HasKnife("knife01"));
        Assert.Equal(1, Get<Assets.game.logic.adsStore.AdsStore>().Left("knife01", 1));
    }
}
