/*
 * Checks PriceHelper and QuestHelper against the services that LogicServices registers, with no
 * UI. Each test gets a fresh data folder and service set, so ad counts, paid items and quest
 * progress never carry over between tests. Expected strings are built with Localization.Localize
 * from the same keys and arguments, so the checks hold whatever text the localization returns.
 */
using System;
using Assets.game.logic.adsStore;
using Assets.game.logic.playground;
using Assets.game.logic.quests;
using Assets.game.model.shared.award;
using Assets.game.model.shared.price;
using Assets.game.scenes.helpers;
using DraneTro.Localization;
using DraneTro.Purchasing;
using DraneTro.Unity;
using Platform;
using UnityEngine;
using Xunit;
using static LogicServices;

// PriceHelper and QuestHelper over the registered services.
public class HelpersTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every fact, so Start runs once per test and registers the
    /// services on an empty folder.
    /// </summary>
    public HelpersTests()
    {
        Start();
    }

    /// <summary>
    /// Runs after every fact; Stop clears the locator and deletes the folder that Start made.
    /// </summary>
    public void Dispose()
    {
        Stop();
    }

    [Fact]
    public void PriceLabelsAndCanBuy()
    {
        var helper = new PriceHelper();
        // An ad price counts down by ad: with amount 2 the label asks for 2, and after one
        // AdsStore.Add for knife01 it asks for 1.
        var ads = new PriceDef { type = PriceType.Ads, amount = 2 };
        Assert.Equal(Localization.Localize("PRICE_ADS", "num", 2), helper.GetLocalizedPrice("knife01", ads));
        Get<AdsStore>().Add("knife01");
        Assert.Equal(Localization.Localize("PRICE_ADS", "num", 1), helper.GetLocalizedPrice("knife01", ads));
        Assert.Equal("$0.99", helper.GetLocalizedPrice("knife03", PriceDef.NewReal()));
        ((StoreStandIn)Get<IStore>()).MarkPaid("knife03");
        // Once the store reports knife03 as paid, its real price shows the restore label instead
        // of the amount.
        Assert.Equal(Localization.Localize("KNIFE_RESTORE"), helper.GetLocalizedPrice("knife03", PriceDef.NewReal()));
        Assert.Equal(string.Empty, helper.GetLocalizedPrice("knife02", new PriceDef()));
        Assert.True(helper.CanBuy("knife01", ads));
        Assert.True(helper.CanBuy("knife03", PriceDef.NewReal()));
        Assert.False(helper.CanBuy("knife02", new PriceDef()));
        // A price type outside the known values is rejected with ArgumentException.
        Assert.Throws<ArgumentException>(() => helper.CanBuy("x", new PriceDef { type = (PriceType)7 }));
    }

    [Fact]
    public void RequirementFollowsItsOrderOfPrecedence()
    {
        var helper = new PriceHelper();
        // knife05 is both a set award and a chest award; level02 both a chest and a quest award.
        Assert.Equal(Localization.Localize("COLLECTION_SET_AWARD"), helper.GetLocalizedRequirement(AwardDef.NewKnifeAward("knife05")));
        Assert.Equal(Localization.Localize("COLLECTION_ROULETTE_BOX_AWARD"), helper.GetLocalizedRequirement(AwardDef.NewLevelAward("level02")));
        Assert.Equal(Localization.Localize("COLLECTION_QUEST_REQUIRED", "num", 2), helper.GetLocalizedRequirement(AwardDef.NewLevelAward("level01")));
        Assert.Equal(Localization.Localize("COLLECTION_NOTHING_REQUIRED"), helper.GetLocalizedRequirement(AwardDef.NewKnifeAward("knife02")));
        Assert.Equal(string.Empty, helper.GetLocalizedRequirement(AwardDef.NewKnifeAward("knife01")));
    }

    [Fact]
    public void QuestTextsFollowProgressUntilComingSoon()
    {
        var helper = new QuestHelper();
        var quests = Get<Quests>();
        Assert.Equal(Localization.Localize("QUEST_TITLE", "current", 1, "total", 3), helper.GetQuestLocalizedTitle());
        Assert.Equal("QUEST_FLIPS_10".Localize(), helper.GetQuestLocalizedDescription());
        // One successful throw with 4 flips gives 4 of 10, which GetQuestProgress01 reports as
        // 0.4, compared to 3 decimals.
        quests.OnThrowSuccess(new ThrowInfo { flips = 4 });
        Assert.Equal(Localization.Localize("QUEST_PROGRESS", "current", 4, "total", 10), helper.GetQuestLocalizedProgress());
        Assert.Equal(0.4f, helper.GetQuestProgress01(), 3);
        Assert.True(helper.CanClose());
        // Three unlock-and-complete rounds finish all three quests; with none left the texts go
        // empty or coming soon, progress reads 1 and the popup can no longer close.
        for(int i = 0; i < 3; i++)
        {
            quests.Unlock();
            quests.Complete();
        }
        Assert.Equal(string.Empty, helper.GetQuestLocalizedTitle());
        Assert.Equal(Localization.Localize("NEW_QUEST_COMING_SOON"), helper.GetQuestLocalizedDescription());
        Assert.Equal(string.Empty, helper.GetQuestLocalizedProgress());
        Assert.Equal(1f, helper.GetQuestProgress01());
        Assert.False(helper.CanClose());
    }
}
