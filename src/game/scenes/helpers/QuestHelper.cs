/*
 * Builds the title, description, progress text and progress fraction for the current quest from
 * the Quests service. When no quest is active it falls back to an empty title and progress text, a
 * coming-soon description, and a full progress bar.
 */
using System;
using Assets.game.logic.quests;
using DraneTro.Localization;
using DraneTro.Unity;

namespace Assets.game.scenes.helpers
{
    class QuestHelper
    {
        private readonly Quests m_quests = Locator.Resolve<Quests>();


        public String GetQuestLocalizedTitle()
        {
            if (m_quests.currentQuest == null)
                return string.Empty;
            
            return Localization.Localize("QUEST_TITLE", "current", m_quests.currentQuestNum, "total", m_quests.totalQuestsNum);
        }

        public String GetQuestLocalizedDescription()
        {
            if (m_quests.currentQuest == null)
                return Localization.Localize("NEW_QUEST_COMING_SOON");

            return m_quests.currentQuest.settings.localization.Localize();
        }

        public String GetQuestLocalizedProgress()
        {
            if (m_quests.currentQuest == null)
                return string.Empty;

            return Localization.Localize("QUEST_PROGRESS", "current", m_quests.currentQuestValue, "total",
                m_quests.currentQuestTotal);
        }

        /// <summary>
        /// Returns a value from 0 to 1 for a progress bar. It is 1 when no quest is active.
        /// </summary>
        public float GetQuestProgress01()
        {
            if (m_quests.currentQuest == null)
                return 1.0f;

            // Example: 3 of 4 done gives 0.75. Casting to float avoids integer division, which
            // would give 0.
            return m_quests.currentQuestValue/(float) m_quests.currentQuestTotal;
        }

        /// <summary>
        /// Closing is allowed only while a quest is active.
        /// </summary>
        public Boolean CanClose()
        {
            return m_quests.currentQuest != null;
        }
    }
}
