/*
 * Builds the quest list from the config's "quests" node and wraps each definition in a Quest that
 * points back to this owner, so its unlocked flag can read the shared progress. Throw and
 * game-over callbacks raise one stored counter according to the current quest's type. Complete
 * resets that counter and moves the stored index on, and it throws unless the current quest is
 * unlocked, so callers check unlocked or call Unlock first.
 */
using System;
using Assets.game.logic.playground;
using Assets.game.model.quest;
using Assets.game.model.shared.award;
using DraneTro.Async;
using DraneTro.Config;
using DraneTro.Storage;
using DraneTro.Unity;

namespace Assets.game.logic.quests
{
    /// <summary>
    /// The config's quests, one at a time in order; progress and the current number are kept in
    /// storage. After the last one there is no current quest.
    /// </summary>
    public class Quests
    {
        private readonly Quest[] m_quests;
        private readonly Atom<int> m_index;
        /// <summary>
        /// One counter is shared by all quests and only ever holds the current quest's progress.
        /// </summary>
        private readonly Atom<int> m_value;

        public Quests()
        {
            var storage = Locator.Resolve<IStorage>();
            var defs = Locator.Resolve<IConfig>().GetNode("quests").ToObject<QuestDef[]>();
            m_quests = Array.ConvertAll(defs, d => new Quest(d, this));
            m_index = AtomStorage.IntValue(storage, "questIndex", 0);
            m_value = AtomStorage.IntValue(storage, "questValue", 0);
        }

        public Quest currentQuest { get { return m_index.value < m_quests.Length ? m_quests[m_index.value] : null; } }
        public int currentQuestNum { get { return m_index.value + 1; } }
        public int totalQuestsNum { get { return m_quests.Length; } }
        public int currentQuestTotal { get { return currentQuest == null ? 0 : currentQuest.settings.goal; } }
        /// <summary>
        /// The stored value can pass the goal, because Flips keeps adding, so it is clamped for
        /// display: with goal 10 and 13 stored, this returns 10.
        /// </summary>
        public int currentQuestValue { get { return Math.Min(m_value.value, currentQuestTotal); } }

        /// <summary>
        /// questNumber is the 1-based number of the quest that grants the award.
        /// </summary>
        public bool IsQuestExtraAward(AwardDef award, out int questNumber)
        {
            // FindIndex gives -1 when nothing matches, so questNumber becomes 0 and the result is
            // false; the first matching quest wins.
            questNumber = Array.FindIndex(m_quests, q => award.IsSame(q.settings.extraAward)) + 1;
            return questNumber > 0;
        }

        public void OnThrowSuccess(ThrowInfo info)
        {
            var quest = currentQuest;
            if(quest == null)
                return;
            switch(quest.settings.type)
            {
                // Flips adds up across throws, while Score and Perfect keep the best value seen,
                // so a weaker throw never lowers progress.
                case QuestType.Flips:
                    m_value.value += info.flips;
                    break;
                case QuestType.Score:
                    m_value.value = Math.Max(m_value.value, info.score);
                    break;
                case QuestType.Perfect:
                    m_value.value = Math.Max(m_value.value, info.perfectRow);
                    break;
            }
        }

        public void OnGameOver(int score)
        {
            // The round's final score is counted here as well, in case it is higher than any score
            // reported with a throw.
            if(currentQuest != null && currentQuest.settings.type == QuestType.Score)
                m_value.value = Math.Max(m_value.value, score);
        }

        // The completion was bought: the current quest counts as reached.
        public void Unlock()
        {
            m_value.value = Math.Max(m_value.value, currentQuestTotal);
        }

        public void Complete()
        {
            // This check must come before the reset, because unlocked compares the counter that
            // the next line clears.
            if(currentQuest == null || !currentQuest.unlocked)
                throw new InvalidOperationException("Quest not completed");
            m_value.value = 0;
            m_index.value++;
        }

        public class Quest
        {
            private readonly Quests m_quests;

            public Quest(QuestDef settings, Quests quests)
            {
                this.settings = settings;
                m_quests = quests;
            }

            public QuestDef settings { get; private set; }

            // True once the goal is reached; the quest then waits for CompleteQuestCommand.
            public bool unlocked { get { return m_quests.currentQuest == this && m_quests.m_value.value >= settings.goal; } }
        }
    }
}
