/*
 * Data-only config shapes: two award setting blocks, each an interval in minutes, a minimum and a
 * roulette percent, plus a gold reward.
 */
namespace Assets.game.model.dailyBonus
{
    public class DailyBonusDef
    {
        public DailyBonusAwardDef firstAward;
        public DailyBonusAwardDef defaultAward;
    }

    public class DailyBonusAwardDef
    {
        public double intervalMinutes;
        public int awardMin;
        public float awardRoulettePercent;
    }

    public class DailyBonusReward
    {
        public int gold;
    }
}
