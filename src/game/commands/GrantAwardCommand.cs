/*
 * Applies one AwardDef to the player's account: the award's type picks which account call runs,
 * using amount for currencies and awardKey for items.
 */
using System;
using Assets.game.logic.account;
using Assets.game.model.shared.award;
using DraneTro.Async;
using DraneTro.Unity;

namespace Assets.game.commands
{
    public class GrantAwardCommand : ICommand
    {
        private readonly IAccount m_account = Locator.Resolve<IAccount>();
        private readonly AwardDef m_award;

        public GrantAwardCommand(AwardDef award)
        {
            m_award = award;
        }

        public Future Execute()
        {
            return Future.Sync(() =>
            {
                switch(m_award.type)
                {
                    // Gold and Ticket add amount unchecked, so a negative amount subtracts.
                    case AwardType.Gold:
                        m_account.AddGold(m_award.amount);
                        break;
                    case AwardType.Ticket:
                        m_account.AddTickets(m_award.amount);
                        break;
                    // Knife and Level add awardKey; a key that is already owned leaves the list
                    // unchanged, because Account skips duplicates.
                    case AwardType.Knife:
                        m_account.AddKnife(m_award.awardKey);
                        break;
                    case AwardType.Level:
                        m_account.AddLevel(m_award.awardKey);
                        break;
                    default:
                        // Any other AwardType fails the command instead of granting nothing.
                        throw new ArgumentException("Unknown award type " + m_award.type);
                }
            });
        }
    }
}
