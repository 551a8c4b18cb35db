using System;
using Assets.game.commands;
using Assets.game.logic.ads;
using Assets.game.logic.analytics;
using Assets.game.logic.quests;
using DraneTro.Async;
using DraneTro.Localization;
using DraneTro.Unity;

namespace Assets.game.scenes.commands
{
    /// <summary>
    /// Completes the current quest once its goal is reached: shows it completed, grants its award
    /// (and extra award) with a grab screen each, then shows the next quest. With try-buy, a
    /// quest not yet reached is first bought with a rewarded video; a cancelled video ends
    /// quietly.
    /// </summary>
    class CompleteQuestCommand : ICommand
    {
        private readonly Quests m_quests = Locator.Resolve<Quests>();
        private readonly IAppRouter m_router = Locator.Resolve<IAppRouter>();
        private readonly Ads m_ads = Locator.Resolve<Ads>();
        private readonly IAnalytics m_analytics = Locator.Resolve<IAnalytics>();
        private bool m_tryBuy;

        public CompleteQuestCommand SetTryBuyCompletion(bool tryBuy)
        {
            m_tryBuy = tryBuy;
            return this;
        }

        public Future Execute()
        {
            var quest = m_quests.currentQuest;
            if(quest == null)
                return Future.Value();
            if(quest.unlocked)
                return Complete(quest);
            if(!m_tryBuy)
                return Future.Error(new InvalidOperationException("Quest not completed"));
            return FutureUtils.CatchCancel(m_ads.ShowRouletteRewarded().Then(() =>
            {
                m_analytics.WatchGameRewardedAd(quest.settings.award.amount);
                m_quests.Unlock();
                return Complete(quest);
            }));
        }

        private Future Complete(Quests.Quest quest)
        {
            var awards = quest.settings.extraAward == null
                ? new[] { quest.settings.award }
                : new[] { quest.settings.award, quest.settings.extraAward };
            var result = m_router.ShowQuestCompleted().Then(() =>
            {
                m_quests.Complete();
                Future granted = Future.Value();
                foreach(var award in awards)
                {
                    var command = new GrantAwardCommand(award);
                    granted = granted.Then(() => command.Execute());
                }
                return granted;
            });
            foreach(var award in awards)
                result = result.Then(() => m_router.OpenGrab(Localization.Localize("YOUR_AWARD"), award, false));
            return result.Then(() => m_quests.currentQuest != null ? m_router.ShowQuestNext() : Future.Value());
        }
    }
}
