/*
 * Holds the outcome of one throw: counters, skill flags and gold per category. SimpleGame fills
 * only skill and perfectRow, and ToString leaves out every gold field.
 */
namespace Assets.flipTheKnife.game
{
    public struct GameThrowResult
    {
        public int flips;
        public int score;
        public int perfectRow;
        public SkillType skill;
        public int extraStep;


        public int flipsGold;
        public int perfectGold;
        public int extraStepGold;
        public int skillGold;

        public override string ToString()
        {
            return $"[score={score}, flips={flips}, perfect={perfectRow}, skill={skill}, extraStepAward={extraStep}]";
        }
    }
}
