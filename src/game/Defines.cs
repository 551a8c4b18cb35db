/*
 * String keys grouped by area: view paths under "ui/", tutorial step names, service names, audio
 * clip names and tags, a config key and leaderboard ids. Every member is a const, so C# copies its
 * value into each place that uses it, and code in another assembly sees a change only after that
 * assembly is rebuilt.
 */
namespace Assets.game
{
    public static class Defines
    {
        public static class UI
        {
            /// <summary>
            /// Each value here is "ui/" followed by the constant's own name.
            /// </summary>
            public const string Collection = "ui/Collection";
            public const string CollectionDetails = "ui/CollectionDetails";
            public const string GameTutorialSwipe = "ui/GameTutorialSwipe";
            public const string GameTutorialTap = "ui/GameTutorialTap";
            public const string Loader = "ui/Loader";
            public const string MainMenu = "ui/MainMenu";
            public const string PvpView = "ui/PvpView";
            public const string QuestCompleted = "ui/QuestCompleted";
            public const string QuestGrab = "ui/QuestGrab";
            public const string QuestNext = "ui/QuestNext";
            public const string RateUs = "ui/RateUs";
            public const string Roulette = "ui/Roulette";
            public const string Settings = "ui/Settings";
            public const string Starterpack = "ui/Starterpack";
            public const string Store = "ui/Store";
            public const string StoreGrab = "ui/StoreGrab";
            public const string Tutorial = "ui/Tutorial";
            public const string WeekBonus = "ui/WeekBonus";
        }

        public static class Tutorial
        {
            /// <summary>
            /// Step names; each value is the constant's name in lower camel case.
            /// </summary>
            public const string Game = "game";
            public const string GameGetGift = "gameGetGift";
            public const string GameSpeed = "gameSpeed";
            public const string GrabKnifeSet = "grabKnifeSet";
            public const string RouletteAds = "rouletteAds";
            public const string SpinRoulette = "spinRoulette";
        }

        public static class ServiceNames
        {
            /// <summary>
            /// LocalStorage maps to the short name "local" rather than to its constant's name.
            /// </summary>
            public const string LocalStorage = "local";
            public const string RouletteSkinnerBox = "rouletteSkinnerBox";
        }

        public static class Audio
        {
            /// <summary>
            /// Clip keys are snake case and differ from the constant names only by letter case.
            /// </summary>
            public const string ROULETTE_THEME = "roulette_theme";
            public const string STORE_GRAB = "store_grab";
        }

        public static class AudioTags
        {
            /// <summary>
            /// Two tags that split audio into music and effects.
            /// </summary>
            public const string MUSIC = "music";
            public const string EFFECTS = "effects";
        }

        public static class Config
        {
            public const string StandaloneInputSettings = "StandaloneInputSettings";
        }

        public static class Leaderboards
        {
            /// <summary>
            /// Score takes its id from the constant GPGSIds.leaderboard_score, which must itself be
            /// a const for this declaration to compile; the other four hold literal strings.
            /// </summary>
            public const string Score = GPGSIds.leaderboard_score;
            public const string ScoreByKM1 = "LEADERBOARD_KM1_PLACEHOLDER";
            public const string ScoreByKM2 = "LEADERBOARD_KM2_PLACEHOLDER";
            public const string ScoreByKM3 = "LEADERBOARD_KM3_PLACEHOLDER";
            public const string ScoreByKM4 = "LEADERBOARD_KM4_PLACEHOLDER";
        }
    }
}
