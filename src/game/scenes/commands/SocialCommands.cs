/*
 * Signs in and out through the social manager. Login turns a cancelled sign-in into a completed
 * future through CatchCancel, while logout passes the manager's future through unchanged.
 */
using Assets.game.commands;
using DraneTro.Async;
using DraneTro.Social;
using DraneTro.Unity;

namespace Assets.game.scenes.commands
{
    // A declined sign-in still completes; callers read isAuthenticated afterwards.
    public class LoginCommand : ICommand
    {
        private readonly ISocialManager m_social = Locator.Resolve<ISocialManager>();

        public Future Execute()
        {
            return FutureUtils.CatchCancel(m_social.Login());
        }
    }

    public class LogoutCommand : ICommand
    {
        private readonly ISocialManager m_social = Locator.Resolve<ISocialManager>();

        public Future Execute()
        {
            return m_social.Logout();
        }
    }
}
