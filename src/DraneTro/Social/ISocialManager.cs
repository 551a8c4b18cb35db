using DraneTro.Async;

namespace DraneTro.Social {

	public interface ISocialManager {
		bool isAuthenticated { get; }
		/// <summary>
		/// Fails with OperationCanceledException when the player declines.
		/// </summary>
		Future Login();
		Future Logout();
		Future ReportScore(string leaderboardId, long score);
		Future ShowNativeLeaderboardUI(string leaderboardId);
	}
}
