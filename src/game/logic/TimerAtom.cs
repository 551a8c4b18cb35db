using DraneTro.Async;

namespace Assets.game.logic
{
    /// <summary>
    /// Ticks every interval while it is read: an atom that calls Get() is evaluated again after
    /// each tick. A tick that nobody read since the previous one stops the timer until the next
    /// Get().
    /// </summary>
    public class TimerAtom
    {
        private readonly float m_seconds;
        private readonly Atom<int> m_tick = Atom.Value(0);
        private bool m_running;
        private bool m_read;

        public TimerAtom(float seconds)
        {
            m_seconds = seconds;
        }

        public int Get()
        {
            m_read = true;
            if(!m_running)
                Start();
            return m_tick.value;
        }

        private void Start()
        {
            m_running = true;
            Timer.Delayed(m_seconds, Tick);
        }

        private void Tick()
        {
            m_running = false;
            bool read = m_read;
            m_read = false;
            m_tick.value++;
            if(read && !m_running)
                Start();
        }
    }
}
