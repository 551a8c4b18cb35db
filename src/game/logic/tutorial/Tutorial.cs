/*
 * Keeps each tutorial step's completion flag in storage under "tutorial_" plus the step name, and
 * hands out one cached step object per name.
 */
using System.Collections.Generic;
using DraneTro.Async;
using DraneTro.Storage;
using DraneTro.Unity;

namespace Assets.game.logic.tutorial
{
    public class Tutorial
    {
        private readonly IStorage m_storage = Locator.Resolve<IStorage>();
        private readonly Dictionary<string, TutorialStep> m_steps = new Dictionary<string, TutorialStep>();

        public TutorialStep Get(string step)
        {
            TutorialStep result;
            // A name seen for the first time gets its stored flag, which defaults to false,
            // wrapped once; later calls return that same object and so share the flag.
            if(!m_steps.TryGetValue(step, out result))
                m_steps[step] = result = new TutorialStep(AtomStorage.BoolValue(m_storage, "tutorial_" + step, false));
            return result;
        }
    }

    public class TutorialStep
    {
        private readonly Atom<bool> m_completed;

        public TutorialStep(Atom<bool> completed)
        {
            m_completed = completed;
        }

        public bool completed { get { return m_completed.value; } }

        public void Complete()
        {
            m_completed.value = true;
        }
    }
}
