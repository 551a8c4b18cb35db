using System;
using Assets.game.model.shared.award;
using DraneTro.Async;
using DraneTro.Config;
using DraneTro.Storage;
using DraneTro.Unity;

namespace Assets.game.logic.weekBonus
{
    /// <summary>
    /// One award a day for days 1..daysCount, then again from day 1. Day 0 means not started. A
    /// taken day's bonus is followed by the next one on the next calendar day.
    /// </summary>
    public class WeekBonus
    {
        private readonly AwardDef[] m_days = Locator.Resolve<IConfig>().GetNode("weekBonus").ToObject<AwardDef[]>();
        private readonly IStorage m_storage = Locator.Resolve<IStorage>();
        private readonly TimerAtom m_timer = new TimerAtom(1f);
        private readonly Atom<bool> m_taken;
        private readonly Atom<DateTime> m_takenTime;

        public WeekBonus()
        {
            currentDay = AtomStorage.IntValue(m_storage, "weekBonusDay", 0);
            m_taken = AtomStorage.BoolValue(m_storage, "weekBonusTaken", false);
            m_takenTime = AtomStorage.DateTimeValue(m_storage, "weekBonusTime", new DateTime());
            timeToNextBonus = Atom.Func<TimeSpan?>(() =>
            {
                if(currentDay.value == 0 || !m_taken.value)
                    return null;
                var left = m_takenTime.value.Date.AddDays(1) - DateTime.Now;
                if(left <= TimeSpan.Zero)
                    return null;
                m_timer.Get();
                return left;
            });
            canGetNextBonus = Atom.Func(() => currentDay.value > 0 && timeToNextBonus.value == null);
            // A new day since the last grab shows the next day's bonus as today's.
            if(m_taken.value && canGetNextBonus.value)
                ActivateNextBonus();
        }

        public Atom<int> currentDay { get; private set; }
        public IAtom<bool> canGetNextBonus { get; private set; }
        public IAtom<TimeSpan?> timeToNextBonus { get; private set; }
        public int daysCount { get { return m_days.Length; } }

        public AwardDef GetAwardByDay(int day)
        {
            return m_days[day - 1];
        }

        public string GetTypeByDay(int day)
        {
            return GetAwardByDay(day).type.GetAwardTypeKey();
        }

        public void ActivateNextBonus()
        {
            currentDay.value = currentDay.value % daysCount + 1;
            m_taken.value = false;
        }

        /// <summary>
        /// Marks the current day's bonus taken and returns its award; GrabWeekBonusCommand grants
        /// it.
        /// </summary>
        public AwardDef Take()
        {
            if(!canGetNextBonus.value)
                throw new InvalidOperationException("No week bonus");
            if(m_taken.value)
                ActivateNextBonus();
            m_taken.value = true;
            m_takenTime.value = DateTime.Now;
            return GetAwardByDay(currentDay.value);
        }
    }
}
