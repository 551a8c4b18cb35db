/*
 * Declares the navigation contract that scenes use to move between screens and dialogs. Nearly
 * every call returns a DraneTro Future. Alert's future carries the pressed AlertButton, and
 * OpenRateUs's future carries a nullable int. RouteBack takes the scene that is asking to go back.
 */
using Assets.game.model.shared.award;
using Assets.game.scenes.knifeDetails;

namespace Assets.game.scenes {

    /// <summary>
    /// Tells OpenMainMenu which scene led to it; Unknown is the default when the caller passes
    /// nothing.
    /// </summary>
    internal enum SceneRefferer {
        Unknown,
        Preloader,
        GameTutorial
    }

    internal enum AlertButton {
        Cancel,
        Positive,
        Negative
    }


    internal interface IAppRouter {
        void RouteBack(IAppScene scene);
        DraneTro.Async.Future OpenGrab(string title, AwardDef awardDef, bool overlay = true);
        /// <summary>
        /// Positive and negative button labels default to null when omitted.
        /// </summary>
        DraneTro.Async.Future<AlertButton> Alert(string title, string message, bool cancellable, string positive = null, string negative = null);
        DraneTro.Async.Future ShowQuestCompleted();
        DraneTro.Async.Future ShowQuestNext();
        DraneTro.Async.Future ShowKnifeDetails(KnifeDetailsProps props);
        DraneTro.Async.Future OpenAuthors();
        DraneTro.Async.Future OpenSettings();
        DraneTro.Async.Future OpenStore();
        DraneTro.Async.Future OpenPlayground();
        DraneTro.Async.Future OpenMainMenu(SceneRefferer refferer = SceneRefferer.Unknown);
        DraneTro.Async.Future OpenRoulette();
        /// <summary>
        /// The tab index defaults to 1 when the caller passes none.
        /// </summary>
        DraneTro.Async.Future OpenCollection(int tab=1);
        DraneTro.Async.Future OpenStarterpack();
        DraneTro.Async.Future OpenWeekBonus();
        DraneTro.Async.Future<int?> OpenRateUs();
        DraneTro.Async.Future OpenPvpView();
        
    }
}
