/*
 * Holds one throw's flips, score, perfect streak, skill, extra step and the gold earned for each.
 */
namespace Assets.game.logic.playground
{
    public struct ThrowInfo
    {
        public int flips, score;
        public int perfectRow;
        public SkillType skill;
        public int extraStep;

        // gold
        public int flipsGold, perfectGold, extraStepGold, skillGold;

        /// <summary>
        /// The gold fields are left out of this text.
        /// </summary>
        public override string ToString()
        {
            return $"[{nameof(score)}={score}, {nameof(flips)}={flips}, perfect={perfectRow}, {nameof(skill)}={skill}, extraStepAward={extraStep}]";
        }
    }
}
