/*
 * Config data for the starter pack: its key, name, offer length in hours and awards.
 */
using Assets.game.model.shared.award;

namespace Assets.game.model.starterpack
{
    public class StarterpackDef
    {
        public string key;
        public string name;
        public double durationHours;
        public AwardDef[] awards;
    }
}
