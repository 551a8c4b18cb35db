/*
 * Runs one round with the account's active knife on its active level. The constructor builds the
 * game, the input module, the background, the knife body and the views, then wires the knife and
 * game events, restarts the game and subscribes to the engine update last. Each frame, OnUpdate
 * polls input and advances the game, and does nothing while paused. A successful throw pays gold,
 * reports to quests and bumps m_questVersion. A failed throw reports the score and shows the
 * result view. OnDrop unsubscribes and tears down everything the constructor made.
 */
using Assets.game.logic.account;
using Assets.game.logic.analytics;
using Assets.game.logic.knivesRepo;
using Assets.game.logic.levelsRepo;
using Assets.game.logic.playground;
using Assets.game.logic.playground.common;
using Assets.game.logic.playground.unity;
using Assets.game.logic.quests;
using Assets.game.model.knife;
using Assets.game.scenes.game.inputModules;
using Assets.game.scenes.helpers;
using Assets.game.views.background;
using Assets.game.views.game;
using DraneTro.Async;
using DraneTro.Config;
using DraneTro.Localization;
using DraneTro.resources;
using DraneTro.Unity;
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.game.scenes.game {
	/// <summary>
	/// A round with the active knife on the active level: each frame feeds the input module and
	/// throws on its Throw state; successes pay gold, a fail ends the round with the results.
	/// </summary>
	class GameScene : AppSceneBase {
		/// <summary>
		/// Resource paths: the two views are resolved through UIViews, and the knife body prefab is
		/// loaded from Resources.
		/// </summary>
		const string GAME_VIEW = "ui/Game";
		const string RESULT_VIEW = "ui/GameResult";
		const string KNIFE_BODY = "ui/KnifeBody";
		/// <summary>The config section holding the throw settings of InputModuleFactory.</summary>
		const string THROW_SETTINGS = "throw";

		protected readonly IAnalytics m_analytics = Locator.Resolve<IAnalytics>();
		readonly IAccount m_account = Locator.Resolve<IAccount>();
		readonly Quests m_quests = Locator.Resolve<Quests>();
		readonly QuestHelper m_questHelper = new QuestHelper();
		protected readonly IInputModule m_input;
		protected readonly Game m_game;
		protected readonly GameView m_gameView;
		readonly BackgroundView m_backgroundView;
		readonly GameObject m_knifeBody;
		GameResultView m_resultView;
		/// <summary>
		/// Gates the score text, the speed picker and closing the quest. ShowGameUI sets it to
		/// true, and nothing in this class sets it back to false.
		/// </summary>
		readonly Atom<bool> m_uiVisible = Atom.Value(false);
		// Quests are plain values: bumping this after a report makes the quest atoms read them again.
		readonly Atom<int> m_questVersion = Atom.Value(0);
		/// <summary>
		/// Gold earned in the current round, shown on the result view and set back to zero when the
		/// knife resets.
		/// </summary>
		readonly Atom<int> m_roundGold = Atom.Value(0);
		/// <summary>
		/// The whole-flip count already announced for the current throw, reset when the knife
		/// starts throwing, so each flip is announced once.
		/// </summary>
		int m_flipsShown;
		/// <summary>
		/// While set, OnUpdate returns at once, so neither input nor game time advances.
		/// </summary>
		bool m_paused;

		public GameScene() {
			m_game = new Game(Locator.Resolve<KnivesRepo>().GetKnife(m_account.activeKnife.value));
			m_input = InputModuleFactory.Create(Locator.Resolve<IConfig>().GetNode(THROW_SETTINGS));
			// The input module takes the knife's starting mode so the gesture matches the game.
			m_input.SetKnifeMode(m_game.knifeMode);

			var level = Locator.Resolve<LevelsRepo>().GetLevel(m_account.activeLevel.value);
			m_backgroundView = UIViews.Resolve<BackgroundView, IBackgroundModel>(level.prefab, new BackgroundModel {
				isGroundVisible = Atom.Value(true),
				isShadowVisible = Atom.Value(true),
			});
			m_backgroundView.Show();

			// Created under the UI root, hidden on pause and destroyed in OnDrop.
			m_knifeBody = Object.Instantiate(Resources.Load<GameObject>(KNIFE_BODY), UIViews.root, false);
			m_knifeBody.GetComponent<KnifeBodyView>().Init(m_game.knife, new CachedComponents(m_knifeBody), Vector2.zero);

			m_gameView = UIViews.Resolve<GameView, IGameModel>(GAME_VIEW, CreateGameModel());
			m_gameView.Show();

			// A new throw restarts the flip count, and a knife reset zeroes the round's gold.
			m_game.knife.throwing += () => m_flipsShown = 0;
			m_game.knife.onReset += () => m_roundGold.value = 0;
			m_game.knife.moved += OnKnifeMoved;
			// ShowGameUI follows the hook, so the tutorial has counted this flip when it decides.
			m_game.throwSuccess += info => {
				OnKnifeThrowSuccess(info);
				ShowGameUI();
			};
			// The throw is reported before the result view shows.
			m_game.throwFail += deltaAngle => {
				OnKnifeThrowFail(deltaAngle);
				ShowGameResults();
			};
			// Order: the game is restarted, input activated and UI shown. The result view is
			// created hidden, before the update subscription, so a failed throw always finds it.
			m_game.Restart();
			m_input.Activate();
			ShowGameUI();
			CreateGameResultView();
			Engine.update += OnUpdate;
		}

		protected override bool? backButtonVisible { get { return false; } }
		protected override bool? ticketsVisible { get { return false; } }
		protected override bool? goldVisible { get { return true; } }

		protected override void OnDrop() {
			base.OnDrop();
			// Unsubscribed first, so no frame runs against views that are being dropped.
			Engine.update -= OnUpdate;
			m_input.Deactivate();
			m_gameView.HideAndDrop();
			m_resultView.HideAndDrop();
			m_backgroundView.Drop();
			Object.Destroy(m_knifeBody);
		}

		protected override void OnPause() {
			base.OnPause();
			m_paused = true;
			// Pausing turns off input and hides the game view and the knife. m_paused keeps
			// OnUpdate from advancing the game.
			m_input.Deactivate();
			m_gameView.Hide();
			m_knifeBody.SetActive(false);
		}

		protected override void OnResume() {
			base.OnResume();
			m_paused = false;
			m_input.Activate();
			m_gameView.Show();
			m_knifeBody.SetActive(true);
		}

		/// <summary>
		/// Shows the score, the speed picker and the quest panel.
		/// </summary>
		protected virtual void ShowGameUI() {
			m_uiVisible.value = true;
		}

		protected virtual void CreateGameResultView() {
			// The result view gets its own score atom, separate from the one the game model uses.
			var score = new ScoreAtom(m_game);
			m_resultView = UIViews.Resolve<GameResultView, IGameResultModel>(RESULT_VIEW, new GameResultModel {
				score = Atom.Func(() => score.value.ToString()),
				best = Atom.Func(() => m_account.bestScore.value.ToString()),
				gold = Atom.Func(() => m_roundGold.value.ToString()),
				onReplayClick = () => {
					// Replay hides the results, restarts the same game and shows the game view
					// again, without building the scene again.
					m_resultView.Hide();
					m_game.Restart();
					m_gameView.Show();
				},
				onMenuClick = () => router.OpenMainMenu(),
			});
		}

		protected virtual Future ShowGameResults() {
			m_gameView.Hide();
			return m_resultView.Show();
		}

		protected virtual void UpdateInput() {
			m_input.Update();
			// A throw needs the Throw state and the game's consent. The speed picker is closed
			// before the knife is thrown.
			if(m_input.state == InputModuleState.Throw && m_game.canThrow) {
				m_gameView.SetSpeedsOpened(false);
				m_game.Throw(m_input.force.value);
			}
		}

		protected virtual void OnKnifeThrowSuccess(ThrowInfo info) {
			// The four gold parts are summed: flipsGold 3 and perfectGold 2 with no step or skill
			// gold give 5, added both to the account and to the round total.
			var gold = info.flipsGold + info.perfectGold + info.extraStepGold + info.skillGold;
			m_account.AddGold(gold);
			m_roundGold.value += gold;
			m_quests.OnThrowSuccess(info);
			// Quests hold plain values, so bumping this makes the quest atoms read them again.
			m_questVersion.value++;
			if(info.perfectRow > 0) {
				// The flip count shown for a perfect throw is capped at 3: 5 flips with a perfect
				// row of 2 give OnPerfectFlip(3, 2).
				m_gameView.OnPerfectFlip(Math.Min(info.flips, 3), info.perfectRow);
			} else {
				m_gameView.OnSuccessFlip();
			}
			if(info.skill != SkillType.None) {
				m_gameView.OnSkillUsed();
			}
			if(info.extraStep > 0) {
				m_gameView.OnScoreStep(info.extraStep);
			}
			m_gameView.OnAward(Localization.Localize("GAME_AWARD", "gold", gold));
		}

		/// <summary>
		/// Ends the round: the best scores, quests and analytics take its score.
		/// </summary>
		protected virtual void OnKnifeThrowFail(float deltaAngle) {
			m_gameView.OnFailFlip();
			// A miss by less than twice the allowed deviation counts as close.
			if(Math.Abs(deltaAngle) < m_game.knifeDef.successDeviation * 2) {
				m_gameView.OnSoClose();
			}
			m_account.ReportScore(m_game.knifeMode, m_game.score);
			m_quests.OnGameOver(m_game.score);
			m_questVersion.value++;
			m_analytics.GameOver(m_game.score);
		}

		void OnUpdate() {
			if(m_paused) {
				return;
			}
			UpdateInput();
			m_game.Update(Time.deltaTime);
		}

		void OnKnifeMoved(KnifePhysicsModel.Frame frame) {
			// Each full 360 degrees of the frame angle counts as one flip: 725 degrees gives 2,
			// announced only when the count rises.
			var flips = (int)(frame.angle / 360);
			if(flips > m_flipsShown) {
				m_flipsShown = flips;
				m_gameView.OnFlip(flips);
			}
		}

		void SelectSpeed(KnifeMode mode) {
			// Picking the current mode only closes the picker, with no mode change or analytics
			// event.
			if(mode != m_game.knifeMode) {
				m_game.SetKnifeMode(mode);
				m_input.SetKnifeMode(mode);
				m_analytics.ChangeSpeed(mode);
			}
			m_gameView.SetSpeedsOpened(false);
		}

		IGameModel CreateGameModel() {
			var def = m_game.knifeDef;
			var knifeState = new KnifeStateAtom(m_game.knife);
			var knifeMode = new KnifeModeAtom(m_game);
			var score = new ScoreAtom(m_game);
			// Null when the input module takes no pointer drags. The pointer fields then fall back
			// to constant atoms.
			var sling = m_input as IPointerInputModule;
			return new GameModel {
				canChangeSpeed = Atom.Func(() => m_uiVisible.value && def.modes.Length > 1 && knifeState.value != Knife.State.Flying),
				score = Atom.Func(() => m_uiVisible.value ? score.value.ToString() : string.Empty),
				skillIcon = Atom.Value(def.skillIcon == null ? null : Locator.Resolve<ResourcesService>().LoadSprite(def.skillIcon)),
				speeds = KnifeUtils.AllKnifeModes.Select(mode => (ISpeedModel)new SpeedModel {
					// Every knife mode is listed. A mode the knife's definition lacks is shown as
					// unavailable.
					available = Atom.Value(def.modes.Contains(mode)),
					selected = Atom.Func(() => knifeMode.value == mode),
					onClick = () => SelectSpeed(mode),
				}).ToArray(),
				force = m_input.force01,
				forceBarEnabled = Atom.Value(m_input.type != InputModuleType.Swipe),
				pointer = new GamePointerViewModel {
					isPointerPressed = sling != null ? sling.isPointerPressed : Atom.Value(false),
					pointerStartPoint = sling != null ? sling.startPoint : Atom.Value(Vector2.zero),
					pointerEndPoint = sling != null ? sling.endPoint : Atom.Value(Vector2.zero),
				},
				questTitle = QuestAtom(() => m_questHelper.GetQuestLocalizedTitle()),
				questText = QuestAtom(() => m_questHelper.GetQuestLocalizedDescription()),
				questNumber = QuestAtom(() => m_questHelper.GetQuestLocalizedProgress()),
				questProgress = QuestAtom(() => m_questHelper.GetQuestProgress01()),
				questCanClose = QuestAtom(() => m_uiVisible.value && m_questHelper.CanClose()),
				onSettingsClick = () => router.OpenSettings(),
				onSkillClick = () => router.Alert(Localization.Localize("GAME_SKILL_TITLE"), def.skillTooltip.Localize(), true),
			};
		}

		/// <summary>
		/// Reading m_questVersion inside the function makes the atom depend on it, so each bump
		/// recomputes read() even though the quest data it reads is not atoms.
		/// </summary>
		IAtom<T> QuestAtom<T>(Func<T> read) {
			return Atom.Func(() => {
				var version = m_questVersion.value;
				return read();
			});
		}
	}
}
