/*
 * Rating dialog: star buttons write into a nullable atom the model owns, and rate and cancel call
 * its actions. Render shows the pick as a fraction of the star button count.
 */
using System;
using DraneTro.Async;
using TMPro;
using UnityEngine.UI;

namespace Assets.game.views.rateUs {
    public class RateUsViewModel {
        public Atom<int?> stars { get; set; }
        public Action onRateUsClick { get; set; }
        public Action onCancel { get; set; }
    }

    /// <summary>
    /// Star buttons pick the rating 1 to 5; rate passes it on, cancel gives none.
    /// </summary>
    public class RateUsView : UIAnimatedView<RateUsViewModel> {
        public Button[] m_starButtons;
        public TMP_Text m_stars;
        public Button m_rateButton;
        public Button m_cancelButton;

        protected override void Awake() {
            base.Awake();
            for(int i = 0; i < m_starButtons.Length; i++) {
                // Copied into a local on each pass so each handler keeps its own number: button 0
                // sets 1 and button 4 sets 5.
                var stars = i + 1;
                m_starButtons[i].onClick.AddListener(() => model.stars.value = stars);
            }
            m_rateButton.onClick.AddListener(() => model.onRateUsClick());
            m_cancelButton.onClick.AddListener(() => model.onCancel());
        }

        protected override void Render() {
            var stars = model.stars.value;
            // Null means nothing is picked yet and shows blank; with five buttons, a pick of 3
            // shows "3/5".
            m_stars.text = stars.HasValue ? stars.Value + "/" + m_starButtons.Length : string.Empty;
        }
    }
}
