// Stand-in for the platform sign-in (DraneTro.Social.ISocialManager): sign-in never succeeds, so the player stays signed out.
using System;
using DraneTro.Async;
using DraneTro.Social;

namespace Platform
{
    public class SocialStandIn : ISocialManager
    {
        public bool isAuthenticated { get { return false; } }

        // The platform's sign-in takes a moment before it declines.
        public Future Login()
        {
            return Future.Delayed(1f).Then(() => Future.Error(new OperationCanceledException("Sign-in declined")));
        }

        public Future Logout()
        {
            return Future.Value();
        }

        public Future ReportScore(string leaderboardId, long score)
        {
            return Future.Error(new OperationCanceledException("Not signed in"));
        }

        public Future ShowNativeLeaderboardUI(string leaderboardId)
        {
            return Future.Error(new OperationCanceledException("Not signed in"));
        }
    }
}
