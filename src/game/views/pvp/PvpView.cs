/*
 * Shows the pvp lobby: owned knife sets out of the total, a message line, find-enemy and back.
 * PvpViewModel holds fixed counts and a back callback given at construction, and the view's back
 * button calls that callback. Find-enemy instead raises an event for whoever subscribed. Render
 * clears the message line, which AnyClick fills with a localized text.
 */
using System;
using DraneTro.Localization;
using TMPro;
using UnityEngine.UI;

namespace Assets.game.views.pvp {
    public interface IPvpViewModel {
        int ownedKnifeSets { get; }
        int setsCount { get; }
        void OnBack();
    }

    public class PvpViewModel : IPvpViewModel {
        private readonly Action m_back;

        /// <summary>
        /// Counts are plain ints, not atoms, so they stay as given for the model's life.
        /// </summary>
        public PvpViewModel(int ownedKnifeSets, int setsCount, Action back) {
            this.ownedKnifeSets = ownedKnifeSets;
            this.setsCount = setsCount;
            m_back = back;
        }

        public int ownedKnifeSets { get; private set; }
        public int setsCount { get; private set; }

        public void OnBack() {
            m_back();
        }
    }

    /// <summary>
    /// The pvp lobby: the owned knife sets out of all, a find-enemy button and back.
    /// </summary>
    public class PvpView : UIAnimatedView<IPvpViewModel> {
        public TMP_Text m_sets;
        public TMP_Text m_message;
        public Button m_findEnemyButton;
        public Button m_backButton;

        /// <summary>
        /// Raised with this view as the argument; with no subscribers a click does nothing.
        /// </summary>
        public event Action<PvpView> FindRandomEnemy;

        protected override void Awake() {
            base.Awake();
            m_findEnemyButton.onClick.AddListener(() => {
                if(FindRandomEnemy != null) {
                    FindRandomEnemy(this);
                }
            });
            m_backButton.onClick.AddListener(() => model.OnBack());
        }

        protected override void Render() {
            // With 3 sets owned of 10, this shows "3/10".
            m_sets.text = model.ownedKnifeSets + "/" + model.setsCount;
            // Each render clears any message AnyClick put there.
            m_message.text = string.Empty;
        }

        /// <summary>
        /// Matchmaking is not open yet, so any lobby action says so.
        /// </summary>
        public void AnyClick() {
            m_message.text = "PVP_COMING_SOON".Localize();
        }
    }
}
