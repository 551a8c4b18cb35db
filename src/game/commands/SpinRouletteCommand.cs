/*
 * Runs one roulette spin as a chain of futures: fee, caller hook, draw and grant, then analytics
 * and the result. Each step starts only after the previous future finishes. The drawn award is
 * kept in m_reward between steps, because the later steps take no arguments.
 */
using System;
using Assets.game.logic.account;
using Assets.game.logic.analytics;
using Assets.game.logic.knivesRepo;
using Assets.game.logic.roulette;
using Assets.game.model.shared.award;
using DraneTro.Async;
using DraneTro.Unity;

namespace Assets.game.commands
{
    public enum SpinType
    {
        Gold,
        Ticket
    }

    /// <summary>
    /// Charges the spin fee, runs onFeeTaked, then draws the reward, grants it and returns it.
    /// Without the fee it fails and charges nothing.
    /// </summary>
    public class SpinRouletteCommand : ICommand<AwardDef>
    {
        private readonly IAccount m_account = Locator.Resolve<IAccount>();
        private readonly Roulette m_roulette = Locator.Resolve<Roulette>();
        private readonly KnivesRepo m_knivesRepo = Locator.Resolve<KnivesRepo>();
        private readonly IAnalytics m_analytics = Locator.Resolve<IAnalytics>();
        private readonly SpinType m_type;
        /// <summary>
        /// Set by the draw step and read by the last step; null until a draw has happened.
        /// </summary>
        private AwardDef m_reward;

        public SpinRouletteCommand(SpinType type)
        {
            m_type = type;
        }

        /// <summary>
        /// Optional hook; when it is null, the chain continues at once with an empty future.
        /// </summary>
        public Func<Future> onFeeTaked { get; set; }

        public Future<AwardDef> Execute()
        {
            return Future.Sync(() => TakeFee())
                .Then(() => onFeeTaked != null ? onFeeTaked() : Future.Value())
                .Then(() =>
                {
                    // Item amounts are refreshed from the gold fee before every draw, ticket spins
                    // included.
                    m_roulette.UpdateItemsAmounts(m_account.spinGoldFee.value);
                    m_reward = m_roulette.Draw();
                    return new GrantAwardCommand(m_reward).Execute();
                })
                .Then(() =>
                {
                    // Only knife wins are reported, with the knife's rarity looked up in
                    // KnivesRepo by the drawn key.
                    if(m_reward.type == AwardType.Knife)
                        m_analytics.RouletteWinKnife(m_knivesRepo.GetKnife(m_reward.awardKey).rarity, m_reward.awardKey);
                    return Future.Value(m_reward);
                });
        }

        private void TakeFee()
        {
            if(m_type == SpinType.Gold)
            {
                // Example: with 100 gold and a fee of 30, the check passes and 70 gold remains;
                // with 20 gold it throws before anything is taken.
                int fee = m_account.spinGoldFee.value;
                if(m_account.gold.value < fee)
                    throw new InvalidOperationException("Not enough gold to spin");
                m_account.AddGold(-fee);
                m_analytics.SpinRouletteGold(fee);
            }
            else
            {
                // Mirrors the gold path, but the analytics call for tickets takes no fee amount.
                int fee = m_account.spinTicketsFee.value;
                if(m_account.tickets.value < fee)
                    throw new InvalidOperationException("Not enough tickets to spin");
                m_account.AddTickets(-fee);
                m_analytics.SpinRouletteTicket();
            }
        }
    }
}
