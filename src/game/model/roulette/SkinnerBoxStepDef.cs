using Assets.game.model.shared.award;

namespace Assets.game.model.roulette
{
    // One chest of the progress box: opened after `steps` spins.
    public class SkinnerBoxStepDef
    {
        public string key;
        public int steps;
        public AwardDef award;
    }
}
