/*
 * Keeps app scenes in a list used as a stack. Each entry holds its scene, a completer for its
 * drop, whether it was paused and the locale current when it was pushed. Open and Remove are the
 * only places that change the list. RouteBack can remove a scene from any position, but it resumes
 * the scene below only when the removed one was on top. Alerts, rate-us and grab scenes arrange
 * their own removal, and the alert scene is its own view model.
 */
using System;
using System.Collections.Generic;
using Assets.game.logic.tutorial;
using Assets.game.model.shared.award;
using Assets.game.scenes.collection;
using Assets.game.scenes.dailyBonus;
using Assets.game.scenes.game;
using Assets.game.scenes.knifeDetails;
using Assets.game.scenes.main;
using Assets.game.scenes.pvp;
using Assets.game.scenes.questCompleted;
using Assets.game.scenes.questNext;
using Assets.game.scenes.rateUs;
using Assets.game.scenes.roulette;
using Assets.game.scenes.settings;
using Assets.game.scenes.starterpack;
using Assets.game.scenes.store;
using Assets.game.scenes.storeGrab;
using Assets.game.views.alertBox;
using Assets.game.views.authors;
using DraneTro.Async;
using DraneTro.Localization;
using DraneTro.Unity;

namespace Assets.game.scenes {
    /// <summary>
    /// The scene stack: opening pauses the scene below (an overlay leaves it running), routing back
    /// drops the scene and resumes the one below. Each open future completes when its scene drops.
    /// </summary>
    internal class AppRouter : IAppRouter {
        private class Entry {
            public AppSceneBase scene;
            public Completer dropped;
            public bool paused;
            /// <summary>
            /// Captured when the entry is created, so a language change made while the scene was
            /// covered can be detected on return.
            /// </summary>
            public string locale = Localization.currentLocale;
        }

        private readonly App m_app;
        private readonly List<Entry> m_stack = new List<Entry>();

        public AppRouter(App app) {
            m_app = app;
        }

        public IAppScene top {
            get { return m_stack.Count > 0 ? m_stack[m_stack.Count - 1].scene : null; }
        }

        public void Back() {
            if(top != null) {
                // Back only asks the top scene, which decides for itself: the base scene routes
                // back, while a non-cancellable alert ignores it.
                top.Back();
            }
        }

        /// <summary>
        /// The entry is pushed before SetApp, so a scene whose first queued step routes back during
        /// SetApp is already in the stack and can be found.
        /// </summary>
        private Future Open(AppSceneBase scene, bool overlay = false) {
            var entry = new Entry { scene = scene, dropped = new Completer() };
            // The same screen opened over itself is rebuilt in its place.
            if(!overlay && m_stack.Count > 0 && top.GetType() == scene.GetType()) {
                Remove(m_stack.Count - 1);
            }
            // The paused flag keeps Pause from being called twice on the same scene.
            if(!overlay && m_stack.Count > 0 && !m_stack[m_stack.Count - 1].paused) {
                m_stack[m_stack.Count - 1].paused = true;
                m_stack[m_stack.Count - 1].scene.Pause();
            }
            m_stack.Add(entry);
            scene.SetApp(m_app);
            return entry.dropped.future;
        }

        /// <summary>
        /// The entry leaves the list before its drop runs and its open future completes, so code
        /// reacting to either sees the stack without it.
        /// </summary>
        private void Remove(int index) {
            var entry = m_stack[index];
            m_stack.RemoveAt(index);
            entry.scene.Drop();
            entry.dropped.Complete();
        }

        public void RouteBack(IAppScene scene) {
            // Scenes are matched by reference, and a scene that is already removed, for example
            // one routed back twice, is ignored.
            var index = m_stack.FindIndex(e => e.scene == scene);
            if(index < 0) {
                return;
            }
            // After the removal, index equals Count only if the removed scene was on top. From
            // [Menu, Store], removing Store at 1 leaves Count 1, so Menu resumes if it is paused;
            // removing Menu at 0 leaves Count 1, and nothing resumes.
            Remove(index);
            // Nothing under the last scene: the menu is the way home.
            if(m_stack.Count == 0) {
                OpenMainMenu();
            } else if(index == m_stack.Count && m_stack[index - 1].paused) {
                var below = m_stack[index - 1];
                // The menu comes back rebuilt when the language changed meanwhile.
                if(below.scene is MainMenuScene && below.locale != Localization.currentLocale) {
                    OpenMainMenu();
                    return;
                }
                // Clearing the flag before Resume lets a later Open pause this scene again.
                below.paused = false;
                below.scene.Resume();
            }
        }

        public Future OpenMainMenu(SceneRefferer refferer = SceneRefferer.Unknown) {
            // Every scene is dropped top first and has its future completed, so the menu always
            // opens on an empty stack with nothing paused under it.
            while(m_stack.Count > 0) {
                Remove(m_stack.Count - 1);
            }
            return Open(new MainMenuScene(refferer));
        }

        public Future OpenPlayground() {
            // The Game step is checked first and then GameSpeed; the normal game opens only when
            // both are complete.
            var tutorial = Locator.Resolve<Tutorial>();
            if(!tutorial.Get(Defines.Tutorial.Game).completed) {
                return Open(new TutorialGameScene());
            }
            if(!tutorial.Get(Defines.Tutorial.GameSpeed).completed) {
                return Open(new TutorialSpeedGameScene());
            }
            return Open(new GameScene());
        }

        public Future OpenGrab(string title, AwardDef awardDef, bool overlay = true) {
            StoreGrabScene scene = null;
            // The scene is declared first so that its close callback can route back this very
            // scene, read after construction.
            scene = new StoreGrabScene(title, awardDef, () => RouteBack(scene), overlay);
            return Open(scene);
        }

        public Future<AlertButton> Alert(string title, string message, bool cancellable, string positive = null, string negative = null) {
            // With no button text given, a single localized OK button is shown as the positive
            // button.
            if(positive == null && negative == null) {
                positive = Localization.Localize("ALERT_OK");
            }
            var scene = new AlertScene(title, message, cancellable, positive, negative);
            // As an overlay the alert leaves the scene underneath unpaused; callers get the
            // pressed button rather than the drop future.
            Open(scene, true);
            return scene.result.future;
        }

        public Future<int?> OpenRateUs() {
            var completer = new Completer<int?>();
            var scene = new RateUsScene(completer);
            Open(scene);
            // The scene reports its stars through the completer; only then is it routed back, and
            // the stars are passed on.
            return completer.future.Then(stars => {
                RouteBack(scene);
                return Future.Value(stars);
            });
        }

        public Future ShowQuestCompleted() { return Open(new QuestCompletedScene()); }
        public Future ShowQuestNext() { return Open(new QuestNextScene()); }
        public Future ShowKnifeDetails(KnifeDetailsProps props) { return Open(new KnifeDetailsScene(props)); }
        public Future OpenAuthors() { return Open(new AuthorsScene()); }
        public Future OpenSettings() { return Open(new SettingsScene()); }
        public Future OpenStore() { return Open(new StoreScene()); }
        public Future OpenRoulette() { return Open(new RouletteScene()); }
        public Future OpenCollection(int tab = 1) { return Open(new CollectionScene(tab)); }
        public Future OpenStarterpack() { return Open(new StarterpackScene()); }
        public Future OpenWeekBonus() { return Open(new WeekBonusScene()); }
        public Future OpenPvpView() { return Open(new PvpScene()); }
    }

    internal class AuthorsScene : SingleViewScene<AuthorsView, IAuthorsViewModel> {
        public AuthorsScene() {
            CreateView("ui/Authors", new AuthorsViewModel());
        }
    }

    /// <summary>
    /// The alert box over the current scene; it closes with the pressed button, and back or close
    /// give Cancel only when cancellable.
    /// </summary>
    internal class AlertScene : SingleViewScene<AlertBoxView, IAlertBoxModel>, IAlertBoxModel {
        private readonly bool m_cancellable;

        public readonly Completer<AlertButton> result = new Completer<AlertButton>();

        public AlertScene(string title, string message, bool cancellable, string positive, string negative) {
            m_cancellable = cancellable;
            this.title = Atom.Value(title);
            this.message = Atom.Value(message);
            // A null text means no button of that kind; each button closes the alert with its own
            // result.
            this.positive = positive == null ? null : new AlertButtonModel(positive, () => Close(AlertButton.Positive));
            this.negative = negative == null ? null : new AlertButtonModel(negative, () => Close(AlertButton.Negative));
            CreateView("ui/AlertBox", this);
        }

        public IAtom<string> title { get; private set; }
        public IAtom<string> message { get; private set; }
        public IAlertButtonModel positive { get; private set; }
        public IAlertButtonModel negative { get; private set; }

        /// <summary>
        /// The close control behaves like back, so it does nothing on a non-cancellable alert.
        /// </summary>
        public void OnClose() {
            OnBack();
        }

        protected override void OnBack() {
            if(m_cancellable) {
                Close(AlertButton.Cancel);
            }
        }

        /// <summary>
        /// Routing back first means the alert is already off the stack when the result is
        /// completed.
        /// </summary>
        private void Close(AlertButton button) {
            router.RouteBack(this);
            result.Complete(button);
        }
    }

    internal class AlertButtonModel : IAlertButtonModel {
        private readonly Action m_onClick;

        public AlertButtonModel(string text, Action onClick) {
            this.text = Atom.Value(text);
            m_onClick = onClick;
        }

        public IAtom<string> text { get; private set; }

        public void OnClick() {
            m_onClick();
        }
    }
}
