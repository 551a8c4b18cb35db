/*
 * Describes an award by type, amount and optional key, with a factory for each type; the knife and
 * level factories always set amount 1 and a key.
 */
namespace Assets.game.model.shared.award
{
    public enum AwardType
    {
        Gold,
        Ticket,
        Knife,
        Level
    }

    public class AwardDef
    {
        public AwardType type;
        public int amount;
        /// <summary>
        /// The gold and ticket factories leave this null.
        /// </summary>
        public string awardKey;

        public static AwardDef NewGoldAward(int amount)
        {
            return new AwardDef { type = AwardType.Gold, amount = amount };
        }

        public static AwardDef NewTicketAward(int amount)
        {
            return new AwardDef { type = AwardType.Ticket, amount = amount };
        }

        public static AwardDef NewKnifeAward(string knifeKey)
        {
            return new AwardDef { type = AwardType.Knife, amount = 1, awardKey = knifeKey };
        }

        public static AwardDef NewLevelAward(string levelKey)
        {
            return new AwardDef { type = AwardType.Level, amount = 1, awardKey = levelKey };
        }

        /// <summary>
        /// Same type and key; amounts are not compared, so it matches knife and level awards.
        /// </summary>
        public bool IsSame(AwardDef other)
        {
            // A null other gives false. Gold 10 and gold 50 from the factories both have a null
            // key, so they count as the same award.
            return other != null && other.type == type && other.awardKey == awardKey;
        }
    }
}
