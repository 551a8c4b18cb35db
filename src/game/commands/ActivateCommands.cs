/*
 * Two commands that change what the account marks as active, one for knives and one for levels.
 * Each accepts a def or a bare key, resolves IAccount when it is constructed, and on Execute wraps
 * the single account call in Future.Sync; through Account, activating also reveals the item.
 */
using Assets.game.logic.account;
using Assets.game.model.knife;
using Assets.game.model.level;
using DraneTro.Async;
using DraneTro.Unity;

namespace Assets.game.commands
{
    // Makes a knife the one played with.
    public class ActivateKnifeCommand : ICommand
    {
        /// <summary>
        /// Resolved in a field initializer, so IAccount must be registered before the command is
        /// created, not just before Execute.
        /// </summary>
        private readonly IAccount m_account = Locator.Resolve<IAccount>();
        private readonly string m_key;

        public ActivateKnifeCommand(KnifeDef def) : this(def.key) { }

        public ActivateKnifeCommand(string knifeKey)
        {
            m_key = knifeKey;
        }

        public Future Execute()
        {
            return Future.Sync(() => m_account.SetActiveKnife(m_key));
        }
    }

    // Makes a level the background of the menu and the game.
    public class ActivateLevelCommand : ICommand
    {
        private readonly IAccount m_account = Locator.Resolve<IAccount>();
        private readonly string m_key;

        public ActivateLevelCommand(LevelDef def) : this(def.key) { }

        public ActivateLevelCommand(string levelKey)
        {
            m_key = levelKey;
        }

        public Future Execute()
        {
            return Future.Sync(() => m_account.SetActiveLevel(m_key));
        }
    }
}
