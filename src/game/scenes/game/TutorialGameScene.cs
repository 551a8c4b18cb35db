/*
 * Runs the knife-flip tutorial on top of the normal game scene as a timed state machine of hint
 * steps. Input and throw callbacks pick the next step. Until a flip succeeds, the hints follow
 * pressing and releasing, and a failure asks for more force. The first success starts a chained
 * praise sequence. Three more flips must then land. While flips remain, results are replaced by a
 * game restart. After the last flip, the closing steps complete the tutorial, grant the first
 * daily bonus and let the results return to the main menu.
 */
using Assets.game.logic.analytics;
using Assets.game.logic.playground;
using Assets.game.logic.playground.unity;
using Assets.game.logic.tutorial;
using Assets.game.scenes.game.inputModules;
using Assets.game.views.gameTutorial;
using DraneTro.Async;
using DraneTro.Logging;
using System.Collections.Generic;
using UnityEngine;
using Assets.game.logic.dailyBonus;
using DraneTro.Localization;
using Assets.game.logic;

namespace Assets.game.scenes.game {
	class TutorialGameScene : GameScene {
		readonly Tutorial m_tutorial = DraneTro.Unity.Locator.Resolve<Tutorial>();
		readonly DailyBonus m_dailyBonus = DraneTro.Unity.Locator.Resolve<DailyBonus>();
		static readonly ILog m_log = LogManager.GetLogger("Tutorial");

		readonly GameTutorialModel m_tutorialModel;
		readonly GameTutorialView m_tutorialView;
		/// <summary>
		/// Counts the successful flips still required. At 4 none has landed, and only then do input
		/// and failure hints react. 3 starts the praise sequence, 2 and 1 show a counter, and 0
		/// ends the tutorial.
		/// </summary>
		int m_remainingNoLoseFlips = 4;

		// states
		Timer m_transition;
		/// <summary>
		/// Earliest unscaled time at which the current step may give way to the next. It starts at
		/// 0, so the first Enter runs at once.
		/// </summary>
		float m_exitTime;
		/// <summary>
		/// Once set, Enter ignores every call, so late input or throw events cannot restart hints
		/// after completion.
		/// </summary>
		bool m_tutorialCompleted;
		/// <summary>
		/// Resolved by FinalState. ShowGameResults waits on its future before leaving for the main
		/// menu.
		/// </summary>
		Completer m_tutorialCompleter = new Completer();

		const string PRESS_AND_HOLD = "press and hold";
		const string RELEASE_TO_FLIP = "release to flip";
		const string MORE_COMPRESSED = "more compressed";
		const string GOLD_FOR_FLIP = "gold for flips";
		const string BRILLIANT = "brilliat";
		const string TRY_YOURSELF = "try yourself";
		const string CONGRADULATION = "confgradulations";
		const string NOW_TRY_YOUR_BEST = "now try your best";
		const string FINAL = "final";
		readonly Dictionary<string, State> m_states;

		string m_textKey;

		const float GAME_RESTART_TIME = 1f;

		public TutorialGameScene() {
			m_tutorialModel = new GameTutorialModel();
			// Tap input gets the tap tutorial layout, and every other module type gets the swipe
			// layout.
			var key = m_input.type == InputModuleType.Tap ? Defines.UI.GameTutorialTap : Defines.UI.GameTutorialSwipe;
			m_tutorialView = UIViews.Resolve<GameTutorialView, IGameTutorialModel>(key, m_tutorialModel, null);
			m_tutorialView.Show();
			m_input.stateChanged += OnInputStateChanged;

			// A lifetime is how long a step stays before a following Enter may replace it. Zero
			// lets the next step follow at once.
			m_states = new Dictionary<string, State>() {
				{PRESS_AND_HOLD, new State{action = PressAndHoldState, lifetime = 0f}},
				{RELEASE_TO_FLIP, new State{action = ReleaseToFlipState, lifetime = .5f}},
				{MORE_COMPRESSED, new State{action = MoreCompressedState, lifetime = 2f}},
				{GOLD_FOR_FLIP, new State{action = GoldForFlipState, lifetime = 2f}},
				{BRILLIANT, new State{action = BrilliantState, lifetime = 2f}},
				{TRY_YOURSELF, new State{action = TryYourselfState, lifetime = 2.4f}},
				{CONGRADULATION, new State{action = CongradulationState, lifetime = 1.6f}},
				{NOW_TRY_YOUR_BEST, new State{action = NowTryYourBestState, lifetime = 1.6f}},
				{FINAL, new State{action = FinalState, lifetime = 0}}
			};

			Enter(PRESS_AND_HOLD, dontUseAnimations: false);

			m_analytics.TutorialUpdate("TryFlip", TutorialStepState.Started);
		}

		protected override void OnDrop() {
			base.OnDrop();
			m_input.stateChanged -= OnInputStateChanged;
			m_tutorialView.HideAndDrop();
		}

		protected override void OnPause() {
			base.OnPause();
			m_tutorialView.Hide();
		}

		protected override void OnResume() {
			base.OnResume();
			// The stored key is rendered again, and re-localized, only while the game tutorial is
			// still incomplete.
			if(!m_tutorial.Get(Defines.Tutorial.Game).completed) {
				m_tutorialView.Show();
				RenderText();
			}
		}

		/// <summary>
		/// Regular game UI stays hidden until all required flips have landed.
		/// </summary>
		protected override void ShowGameUI() {
			if(m_remainingNoLoseFlips > 0)
				return;

			base.ShowGameUI();
		}

		protected override void CreateGameResultView() {
		}

		protected override Future ShowGameResults() {
			// Each throw during the tutorial ends with a restart one second later rather than a
			// results screen.
			if(m_remainingNoLoseFlips > 0) {
				Timer.Delayed(GAME_RESTART_TIME, () => m_game.Restart());
				return Future.Value();
			}
			// After the last flip, the menu opens only once FinalState resolves the completer,
			// which happens after the two 1.6 s congratulation steps.
			return m_tutorialCompleter.future
				.Then(() => m_gameView.Hide())
				.Then(() => Future.Delayed(0.2f))
				.Then(() => router.OpenMainMenu(SceneRefferer.GameTutorial));
		}

		void OnInputStateChanged(InputModuleState state) {
			// Hints follow the press only before the first success. RELEASE_TO_FLIP skips the wait
			// so the hint changes as soon as pressing starts.
			if(m_remainingNoLoseFlips == 4) {
				if(state == InputModuleState.Accelerating) {
					Enter(RELEASE_TO_FLIP, true);
				} else if(state == InputModuleState.None && m_game.knife.state == Knife.State.None) {
					Enter(PRESS_AND_HOLD);
				}
			}
		}

		protected override void OnKnifeThrowSuccess(ThrowInfo info) {
			base.OnKnifeThrowSuccess(info);

			if(m_remainingNoLoseFlips > 0) {

				m_remainingNoLoseFlips--;
				m_log.DebugFormat("Success flip: left {0} flips", m_remainingNoLoseFlips);

				// After the second success 2 remain, so the counter gets num 1 of total 3, and
				// after the third it gets num 2. At 3 and 0 the counter is cleared.
				if(m_remainingNoLoseFlips <= 2 && m_remainingNoLoseFlips > 0) {
					string counterText = Localization.Localize("TUTORIAL_FLIPS_COUNTER", "num", 3 - m_remainingNoLoseFlips, "total", 3);
					m_tutorialModel.SetCounter(counterText);
				} else {
					m_tutorialModel.SetCounter(string.Empty);
				}

				// The first success chains GOLD_FOR_FLIP, BRILLIANT and TRY_YOURSELF. The last
				// chains CONGRADULATION, NOW_TRY_YOUR_BEST and FINAL.
				if(m_remainingNoLoseFlips == 3) {
					Enter(GOLD_FOR_FLIP);
				} else if(m_remainingNoLoseFlips == 0) {
					Enter(CONGRADULATION);
				}
			}
		}

		protected override void OnKnifeThrowFail(float deltaAngle) {
			base.OnKnifeThrowFail(deltaAngle);
			// The failure hint is shown only before the first successful flip.
			if(m_remainingNoLoseFlips == 4) {
				Enter(MORE_COMPRESSED);
			}
		}

		#region States

		void PressAndHoldState() {
			if(m_input.type == InputModuleType.Tap) {
				SetText("TUTORIAL_GAME_PRESSANDHOLD");
				m_tutorialView.EnterPressAndHoldState();
			} else {
				SetText("TUTORIAL_GAME_SWIPE");
				m_tutorialView.EnterSwipeState();
			}
		}

		void ReleaseToFlipState() {
			SetText("TUTORIAL_GAME_RELEASETOFLIP");
			m_tutorialView.EnterReleaseToFlipState();
		}

		void MoreCompressedState() {
			if(m_input.type == InputModuleType.Swipe) {
				SetText("TUTORIAL_GAME_MORESWIPE");
				m_tutorialView.EnterMoreComperessedState();
			} else {
				SetText("TUTORIAL_GAME_MORECOMPRESSED");
				m_tutorialView.EnterMoreComperessedState();
			}
			// Queues the press hint to return after this step's 2 s lifetime. A new press before
			// then replaces it, because Enter disposes the pending timer.
			Enter(PRESS_AND_HOLD);
		}

		void GoldForFlipState() {
			SetText("TUTORIAL_GAME_GOLDFORFLIP");
			m_tutorialView.EnterGoldForFlipState();
			Enter(BRILLIANT);
		}

		void BrilliantState() {
			m_tutorialView.DisableFinger();
			m_gameView.OnCustomText(Localization.Localize("TUTORIAL_BRILLIANT"));
			Enter(TRY_YOURSELF);
		}

		void TryYourselfState() {
			m_gameView.OnCustomText(Localization.Localize("TUTORIAL_TRYYOURSELF"));

			// Reached after the first success's sequence, when 3 flips remain, so the counter
			// starts at num 0 of total 3.
			var counterText = Localization.Localize("TUTORIAL_FLIPS_COUNTER", "num", 3 - m_remainingNoLoseFlips, "total", 3);
			m_tutorialModel.SetCounter(counterText);
		}

		void CongradulationState() {
			m_gameView.OnCustomText(Localization.Localize("TUTORIAL_CONGRATULATIONS"));
			Enter(NOW_TRY_YOUR_BEST);
		}

		void NowTryYourBestState() {
			m_gameView.OnCustomText(Localization.Localize("TUTORIAL_NOWTRYOURBEST"));
			Enter(FINAL);
		}

		void FinalState() {
			m_tutorialView.Hide();
			m_tutorialCompleter.Complete();
			m_tutorialCompleted = true;
			// Marks the game tutorial complete, which OnResume checks to keep the overlay hidden.
			m_tutorial.Get(Defines.Tutorial.Game).Complete();
			m_dailyBonus.GrantFirst();
			m_analytics.TutorialUpdate("TryFlip", TutorialStepState.Completed);
		}

		void SetText(string textKey) {
			// The key is kept so OnResume can render it again after a pause hid the view.
			m_textKey = textKey;
			RenderText();
		}

		void RenderText() {
			m_tutorialModel.SetText(m_textKey);
		}

		#endregion

		#region State machine

		class State {
			public float lifetime;
			public System.Action action;
		}

		/// <summary>
		/// Waits out the remaining lifetime of the current step before running the new one.
		/// Example: GOLD_FOR_FLIP entered at t=10 sets m_exitTime to 12, and its action calls
		/// Enter(BRILLIANT), which finds 2 s left and schedules it for t=12. A later Enter disposes
		/// any pending timer, so only the newest request runs.
		/// </summary>
		void Enter(string stateName, bool dontUseAnimations = false) {
			if(m_tutorialCompleted) {
				return;
			}
			if(m_transition != null) {
				m_transition.Dispose();
			}
			var callback = new System.Action(() => {
				m_log.DebugFormat("Enter <{0}> state", stateName);
				State state = m_states[stateName];
				m_exitTime = Time.unscaledTime + state.lifetime;
				state.action.Invoke();
			});
			var lifetime = m_exitTime - Time.unscaledTime;
			// An expired lifetime or dontUseAnimations skips the wait, and the callback goes
			// straight to Timer.Run.
			if(lifetime <= 0 || dontUseAnimations) {
				Timer.Run(callback);
			} else {
				m_transition = Timer.Delayed(lifetime, callback);
			}
		}
		#endregion
	}
}
