/*
 * Config data for a set of knives, named by key, with its award.
 */
using Assets.game.model.shared.award;

namespace Assets.game.model.knifeSet
{
    public class KnifeSetDef
    {
        public string key;
        public string name;
        public string[] knives;
        public AwardDef award;
    }
}
