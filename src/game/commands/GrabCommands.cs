/*
 * Commands that turn an available reward into a granted award: the award of a completed knife set,
 * or today's week bonus. Both pass the award to GrantAwardCommand and return its future from
 * inside Future.Run.
 */
using System;
using Assets.game.logic.account;
using Assets.game.logic.analytics;
using Assets.game.logic.knifeSetsRepo;
using Assets.game.logic.weekBonus;
using DraneTro.Async;
using DraneTro.Unity;

namespace Assets.game.commands
{
    /// <summary>
    /// Takes the award of a fully owned set once; the set then counts as revealed.
    /// </summary>
    public class GrabKnifeSetAwardCommand : ICommand
    {
        private readonly IAccount m_account = Locator.Resolve<IAccount>();
        private readonly KnifeSetsRepo m_knifeSetsRepo = Locator.Resolve<KnifeSetsRepo>();
        private readonly IAnalytics m_analytics = Locator.Resolve<IAnalytics>();
        private readonly string m_key;

        public GrabKnifeSetAwardCommand(string setKey)
        {
            m_key = setKey;
        }

        public Future Execute()
        {
            return Future.Run(() =>
            {
                // A set qualifies only while every one of its knives is owned and its award has
                // not been taken; if either check fails, the command throws before anything
                // changes.
                if(!m_account.HasKnifeSet(m_key) || m_account.HasRevealedKnifeSet(m_key))
                    throw new InvalidOperationException("No award to grab for set " + m_key);
                // Revealing happens before the grant, so the same set cannot pass the check a
                // second time.
                m_account.RevealKnifeSet(m_key);
                m_analytics.GrabCollectionReward(m_key);
                return new GrantAwardCommand(m_knifeSetsRepo.GetKnifeSet(m_key).award).Execute();
            });
        }
    }

    // Grants today's week bonus; fails when it is not available.
    public class GrabWeekBonusCommand : ICommand
    {
        private readonly WeekBonus m_weekBonus = Locator.Resolve<WeekBonus>();

        public Future Execute()
        {
            // Take is called once per Execute, and its award goes straight to GrantAwardCommand.
            return Future.Run(() => new GrantAwardCommand(m_weekBonus.Take()).Execute());
        }
    }
}
