using Assets.game.model.shared.award;

namespace Assets.game.model.quest
{
    public enum QuestType
    {
        // Flips added up over throws.
        Flips,
        // Best score reached in one round.
        Score,
        // Longest row of perfect throws.
        Perfect
    }

    public class QuestDef
    {
        public string localization;
        public QuestType type;
        public int goal;
        public AwardDef award;
        // A knife or level granted with the award; null for most quests.
        public AwardDef extraAward;
    }
}
