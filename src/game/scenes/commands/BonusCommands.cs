using Assets.game.commands;
using Assets.game.logic.dailyBonus;
using Assets.game.model.shared.award;
using DraneTro.Async;
using DraneTro.Unity;

namespace Assets.game.scenes.commands
{
    // Takes the time bonus and grants its gold; fails when no bonus is ready.
    public class GrabAdsTimeBonusAwardCommand : ICommand
    {
        private readonly DailyBonus m_bonus = Locator.Resolve<DailyBonus>();

        public Future Execute()
        {
            return m_bonus.Take().Then(reward => new GrantAwardCommand(AwardDef.NewGoldAward(reward.gold)).Execute());
        }
    }
}
