/*
 * Runs the game scene as a speed tutorial that takes the player through each of the knife's modes
 * in turn. The constructor skips the tutorial when the knife has fewer than two modes; otherwise
 * it shows the mask for the first mode. When a round ends, ShowGameResults either hides the game
 * view, waits, then shows the next mask and restarts, or, after the last mode, marks the tutorial
 * complete and falls back to the normal results. m_tutorialShown blocks game input while a mask is
 * on screen, and the mask's completion callback clears it.
 */
using System;
using Assets.game.logic.analytics;
using Assets.game.logic.tutorial;
using Assets.game.model.knife;
using Assets.game.views.game;
using Assets.game.views.tutorialMask;
using DraneTro.Unity;

namespace Assets.game.scenes.game
{
    internal partial class TutorialSpeedGameScene : GameScene
    {
        private readonly Tutorial m_tutorial = Locator.Resolve<Tutorial>();
        private TutorialMaskCollectionView m_tutorialMaskCollectionView;
        private KnifeMode[] m_tutorialModes;
        /// <summary>
        /// Number of masks shown so far. Zero means the tutorial is not running, either never
        /// started or already completed, so ShowGameResults treats the round as an ordinary game.
        /// </summary>
        private int m_currentModeNum;
        private bool m_tutorialShown;

        private const float GAME_RESTART_TIME = 1.0f;

        public TutorialSpeedGameScene()
        {
            // With fewer than two modes there is nothing to choose between. The tutorial fields
            // stay unset and m_currentModeNum stays 0, so the scene plays as a normal game.
            if (m_game.knifeDef.modes.Length < 2)
                return;

            m_tutorialModes = GetTutorialModes();
            m_tutorialMaskCollectionView = UIViews.Resolve<TutorialMaskCollectionView, ITutorialMaskCollectionViewModel>(Defines.UI.Tutorial, TutorialMaskCollectionViewModel.Instance, null);
            m_analytics.TutorialUpdate(Defines.Tutorial.GameSpeed, TutorialStepState.Started);
            ShowNextSpeedTutorial();
        }

        protected override void OnDrop()
        {
            base.OnDrop();
            m_tutorialMaskCollectionView.Drop();
        }

        protected override void UpdateInput()
        {
            if (m_tutorialShown)
                return;

            base.UpdateInput();
        }

        protected override DraneTro.Async.Future ShowGameResults()
        {
            // Example with three modes: after the first and second rounds the count is 1 and then
            // 2, both below 3, so the next mask follows. After the third round the count equals 3,
            // so the tutorial completes.
            if (m_currentModeNum != 0)
            {
                if (m_currentModeNum < m_tutorialModes.Length)
                {
                    m_gameView.Hide();
                    // After GAME_RESTART_TIME seconds the next mask appears before the game
                    // restarts, so input is already blocked when play resumes. Returning an
                    // already resolved future skips the results screen.
                    DraneTro.Async.Timer.Delayed(GAME_RESTART_TIME, () =>
                    {
                        ShowNextSpeedTutorial();
                        m_gameView.Show();
                        m_game.Restart();
                    });

                    return DraneTro.Async.Future.Value();
                }

                m_tutorial.Get(Defines.Tutorial.GameSpeed).Complete();
                // Resetting to 0 sends every later round straight to the base results.
                m_currentModeNum = 0;
                m_analytics.TutorialUpdate(Defines.Tutorial.GameSpeed, TutorialStepState.Completed);
            }

            return base.ShowGameResults();
        }

        private void ShowNextSpeedTutorial()
        {
            if (m_currentModeNum == m_tutorialModes.Length)
                throw new InvalidOperationException("All tutorials completed");

            if (m_tutorialShown)
                throw new InvalidOperationException("Already shown");

            m_gameView.SetSpeedsOpened(true);

            m_currentModeNum++;
            // Mode values serve as 1-based speed numbers. For example, mode value 2 picks mask
            // "gameChooseSpeed2" and button m_speedViews[1].
            int speedNum = (int) m_tutorialModes[m_currentModeNum - 1];

            var model = new TutorialMaskViewModel
            {
                onCompleted = () => m_tutorialShown = false
            };

            TutorialMaskView view = m_tutorialMaskCollectionView.GetView("gameChooseSpeed" + speedNum);
            view.SetModel(model);
            view.SetTargetBtn(m_gameView.m_speedViews[speedNum - 1].m_button);
            view.ShowAndHideAfterComplete();

            // Input stays blocked until the mask's onCompleted callback clears this flag.
            m_tutorialShown = true;
        }

        /// <summary>
        /// The knife's modes, in the order it lists them.
        /// </summary>
        private KnifeMode[] GetTutorialModes()
        {
            return m_game.knifeDef.modes;
        }
    }
}
