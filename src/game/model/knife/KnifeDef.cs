using Assets.game.logic.playground;
using Assets.game.model.shared.price;

namespace Assets.game.model.knife
{
    // Speed numbers 1 to 4, in the order of the speed views.
    public enum KnifeMode
    {
        PepperKnife = 1,
        NitroKnife = 2,
        SnowKnife = 3,
        CherryKnife = 4
    }

    public enum KnifeRarity
    {
        Common,
        Rare,
        Epic
    }

    public class KnifeDef
    {
        public string key;
        public PriceDef price;
        public KnifeRarity rarity;
        public KnifeMode[] modes;
        public string preview;
        public string skillIcon;
        public string skillTooltip;
        public SkillType skill;
        public bool visibleInCollection;
        public bool visibleInRoulette;
        public float bounceMultiplier;
        // Landing angle limits in degrees: within successDeviation the throw succeeds, within
        // perfectDeviation it is perfect.
        public float successDeviation;
        public float perfectDeviation;
    }
}
