/*
 * Shows a finished round's score, best score and gold as ready-made strings, with replay and menu
 * buttons. GameResultModel turns its two settable Action properties into the interface's click
 * methods, which the view's buttons call; Render only copies the three strings.
 */
using DraneTro.Async;
using System;
using TMPro;
using UnityEngine.UI;

namespace Assets.game.views.game {
    public interface IGameResultModel {
        IAtom<string> score { get; }
        IAtom<string> best { get; }
        IAtom<string> gold { get; }
        void OnReplayClick();
        void OnMenuClick();
    }

    /// <summary>
    /// Each click method invokes its action directly, so both actions need values before the
    /// buttons are used.
    /// </summary>
    public class GameResultModel : IGameResultModel {
        public IAtom<string> score { get; set; }
        public IAtom<string> best { get; set; }
        public IAtom<string> gold { get; set; }
        public Action onReplayClick { get; set; }
        public Action onMenuClick { get; set; }

        public void OnReplayClick() {
            onReplayClick();
        }

        public void OnMenuClick() {
            onMenuClick();
        }
    }

    /// <summary>
    /// The end of a round: its score, the best score and the gold won, with replay and menu.
    /// </summary>
    public class GameResultView : UIAnimatedView<IGameResultModel> {
        public TMP_Text m_scoreText;
        public TMP_Text m_bestText;
        public TMP_Text m_goldText;
        public Button m_replayButton;
        public Button m_menuButton;

        protected override void Awake() {
            base.Awake();
            m_replayButton.onClick.AddListener(() => model.OnReplayClick());
            m_menuButton.onClick.AddListener(() => model.OnMenuClick());
        }

        /// <summary>
        /// Values arrive already formatted, so no number formatting happens here.
        /// </summary>
        protected override void Render() {
            m_scoreText.text = model.score.value;
            m_bestText.text = model.best.value;
            m_goldText.text = model.gold.value;
        }
    }
}
