using System;
using System.Linq;
using Assets.game.model.roulette;
using Assets.game.model.shared.award;
using DraneTro.Async;
using DraneTro.Config;
using DraneTro.Storage;
using DraneTro.Unity;

namespace Assets.game.logic.skinnerBox
{
    /// <summary>
    /// A row of chests from the config section named like the box: each opens after its number
    /// of steps. Past the last chest the last one repeats.
    /// </summary>
    public class SkinnerBox
    {
        private readonly SkinnerBoxStepDef[] m_chests;
        private readonly Atom<int> m_chest;
        private readonly Atom<int> m_step;

        public SkinnerBox(string name)
        {
            var storage = Locator.Resolve<IStorage>();
            m_chests = Locator.Resolve<IConfig>().GetNode(name).ToObject<SkinnerBoxStepDef[]>();
            m_chest = AtomStorage.IntValue(storage, name + "Chest", 0);
            m_step = AtomStorage.IntValue(storage, name + "Step", 0);
            totalSteps = Atom.Func(() => current.steps);
            hasNextAward = Atom.Func(() => m_step.value >= totalSteps.value);
            nextAwardKey = Atom.Func(() => current.key);
        }

        private SkinnerBoxStepDef current { get { return m_chests[Math.Min(m_chest.value, m_chests.Length - 1)]; } }

        public IAtom<int> currentStep { get { return m_step; } }
        public IAtom<int> totalSteps { get; private set; }
        public IAtom<bool> hasNextAward { get; private set; }
        public IAtom<string> nextAwardKey { get; private set; }

        public void Increment()
        {
            if(m_step.value < totalSteps.value)
                m_step.value++;
        }

        /// <summary>
        /// Opens the full chest and moves on to the next one; the caller grants the award.
        /// </summary>
        public AwardDef NextAward()
        {
            if(!hasNextAward.value)
                throw new InvalidOperationException("Chest not full");
            var award = current.award;
            m_step.value = 0;
            m_chest.value++;
            return award;
        }

        public bool IsAward(AwardDef award)
        {
            return m_chests.Any(c => c.award.IsSame(award));
        }
    }
}
