/*
 * Defines one compile-time string constant holding the identifier of the score leaderboard.
 */
namespace Assets.game {
    public static class GPGSIds {
        public const string leaderboard_score = "LEADERBOARD_ID_PLACEHOLDER";
    }
}
