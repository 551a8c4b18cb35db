using DraneTro.Async;
using TMPro;
using UnityEngine;

namespace Assets.game.views.gameTutorial {
    public interface IGameTutorialModel {
        IAtom<string> text { get; }
        IAtom<string> conter { get; }
    }

    /// <summary>
    /// The first-run hints: a text, a flip counter and a finger playing one hint at a time
    /// (press and hold, swipe, release, more compressed, gold for flips).
    /// </summary>
    public class GameTutorialView : UIAnimatedView<IGameTutorialModel> {
        public TMP_Text m_text;
        public TMP_Text m_counter;
        public GameObject m_finger;
        public GameObject[] m_hints;

        protected override void Render() {
            m_text.text = model.text.value;
            m_counter.text = model.conter.value;
        }

        public void EnterPressAndHoldState() {
            EnterHint(0);
        }

        public void EnterSwipeState() {
            EnterHint(1);
        }

        public void EnterReleaseToFlipState() {
            EnterHint(2);
        }

        public void EnterMoreComperessedState() {
            EnterHint(3);
        }

        public void EnterGoldForFlipState() {
            EnterHint(4);
        }

        public void DisableFinger() {
            m_finger.SetActive(false);
        }

        void EnterHint(int index) {
            m_finger.SetActive(true);
            for(int i = 0; i < m_hints.Length; i++) {
                m_hints[i].SetActive(i == index);
            }
        }
    }
}
