/*
 * Tracks a repeating gold bonus that becomes available a set time after it was last taken, and
 * persists that time and a first-award flag in storage. Two derived atoms drive it: timeLeft
 * computes the remaining wait, and hasBonus is true once that wait reaches zero. Take checks
 * hasBonus, resets the clock, clears the first flag and computes gold from the account's spin fee.
 */
using System;
using Assets.game.logic.account;
using Assets.game.logic.analytics;
using Assets.game.model.dailyBonus;
using DraneTro.Async;
using DraneTro.Storage;
using DraneTro.Unity;

namespace Assets.game.logic.dailyBonus
{
    public class DailyBonus
    {
        public IAtom<bool> hasBonus { get; private set; }
        public IAtom<TimeSpan> timeLeft { get; private set; }
        private readonly DailyBonusDef m_def;
        private TimerAtom m_timer;
        private Atom<bool> m_isFirst;
        private readonly IStorage m_storage = Locator.Resolve<IStorage>();
        private readonly IAnalytics m_analytics = Locator.Resolve<IAnalytics>();
        private readonly IAccount m_account = Locator.Resolve<IAccount>();
        private Atom<DateTime> m_lastTime;

        public DailyBonus(DailyBonusDef def)
        {
            m_def = def;
            m_timer = new TimerAtom(1f);
            m_isFirst = AtomStorage.BoolValue(m_storage, "dbf", true);
            m_lastTime = AtomStorage.DateTimeValue(m_storage, "dbl", new DateTime());

            // When nothing is stored under "dbl", the clock starts now, so the first bonus waits
            // the first award's full interval unless GrantFirst is called.
            if (m_storage.Get<DateTime?>("dbl", null) == null)
                m_lastTime.value = DateTime.Now;
            
            hasBonus = Atom.Func(() => timeLeft.value == TimeSpan.Zero);
            timeLeft = Atom.Func(() =>
            {
                var timePassed = DateTime.Now - m_lastTime.value;
                var interval = TimeSpan.FromMinutes(GetAward().intervalMinutes);
                if (timePassed >= interval)
                    return TimeSpan.Zero;

                // The timer atom is read only while time remains, which ties the countdown to it;
                // for example, a 60-minute interval with 45 minutes passed returns 15 minutes.
                m_timer.Get();
                return interval - timePassed;
            });
        }

        private DailyBonusAwardDef GetAward()
        {
            return m_isFirst.value ? m_def.firstAward : m_def.defaultAward;
        }

        public void GrantFirst()
        {
            if (!m_isFirst.value)
                return;
            
            // DateTime.MinValue makes timePassed exceed any interval, so the first award becomes
            // available at once.
            m_lastTime.value = DateTime.MinValue;
        }

        public Future<DailyBonusReward> Take()
        {
            return Future.Sync(() =>
            {
                if (!hasBonus.value) throw new InvalidOperationException("No bonus");

                // The award is read before the first flag is cleared, so the first take uses
                // firstAward.
                var award = GetAward();
                m_lastTime.value = DateTime.Now;

                if (m_isFirst.value)
                    m_isFirst.value = false;

                m_analytics.GrabDailyBonus();

                // Gold is the truncated product of spin fee and percent, floored at awardMin: a
                // fee of 100 at 0.5 gives 50, and an awardMin of 80 raises that to 80.
                var gold = Math.Max(award.awardMin, (int)(m_account.spinGoldFee.value * award.awardRoulettePercent));
                return new DailyBonusReward
                {
                    gold = gold,
                };
            });
        }
    }
}
