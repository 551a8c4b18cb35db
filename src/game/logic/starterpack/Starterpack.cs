using System;
using Assets.game.model.starterpack;
using DraneTro.Async;
using DraneTro.Config;
using DraneTro.Storage;
using DraneTro.Unity;

namespace Assets.game.logic.starterpack
{
    /// <summary>
    /// The config's one pack, offered for durationHours from the first start.
    /// </summary>
    public class Starterpack
    {
        private readonly TimerAtom m_timer = new TimerAtom(1f);
        private readonly Atom<DateTime> m_start;

        public Starterpack()
        {
            currentItem = Locator.Resolve<IConfig>().GetNode("starterpack").ToObject<StarterpackDef>();
            m_start = AtomStorage.DateTimeValue(Locator.Resolve<IStorage>(), "starterpackStart", new DateTime());
            if(m_start.value == new DateTime())
                m_start.value = DateTime.Now;
        }

        public StarterpackDef currentItem { get; private set; }

        public bool isCurrentActive { get { return currentActiveTimeLeft != null; } }

        // Null once the offer has ended; read inside an atom it refreshes every second.
        public TimeSpan? currentActiveTimeLeft
        {
            get
            {
                var left = m_start.value.AddHours(currentItem.durationHours) - DateTime.Now;
                if(left <= TimeSpan.Zero)
                    return null;
                m_timer.Get();
                return left;
            }
        }
    }
}
