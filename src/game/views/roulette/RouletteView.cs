/*
 * Draws the roulette: play buttons with fees, an animated strip of award items and a progress box
 * toward a chest. RouletteView wires the play buttons in Awake. It attaches the roller and the box
 * to the top model's parts on Activate and detaches them on Deactivate, so SetModel runs before
 * ResetModel. The roller listens to the roller model's roll event and then shifts items slot by
 * slot in a coroutine, taking new item models from the model and returning the ones that leave.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.game.views.roulette {
    public class RouletteRollerItemView : UIView<IRouletteRollerItemModel> {
        public Image m_knifeSprite;
        public TMP_Text m_knifeRarity;
        public TMP_Text m_amount;
        public TMP_Text m_type;

        /// <summary>
        /// A sprite marks a knife award: the image and rarity show and the amount is blank. Without
        /// a sprite, the image hides and the amount shows instead. Type text shows in both cases.
        /// </summary>
        protected override void Render() {
            var sprite = model.knifeSprite.value;
            m_knifeSprite.gameObject.SetActive(sprite != null);
            m_knifeSprite.sprite = sprite;
            m_knifeRarity.text = sprite != null ? model.knifeRarity.value : string.Empty;
            m_amount.text = sprite != null ? string.Empty : model.amount.value;
            m_type.text = model.type.value;
        }
    }

    /// <summary>
    /// The strip of awards: a roll shifts random items past the middle slot for a while, then stops
    /// with the won item there.
    /// </summary>
    public class RouletteRollerView : MonoBehaviour {
        public RouletteRollerItemView[] m_items;
        /// <summary>
        /// The defaults give 20 shifts of 0.1 s each, a two-second roll.
        /// </summary>
        public int m_steps = 20;
        public float m_stepTime = 0.1f;

        private IRouletteRollerModel m_model;
        /// <summary>
        /// The item model in each slot, kept so it can be handed back with ReuseModel when it
        /// leaves.
        /// </summary>
        private IRouletteRollerItemModel[] m_shown;

        /// <summary>
        /// Subscribes to roll and fills every slot with a random item; ResetModel undoes both.
        /// </summary>
        public void SetModel(IRouletteRollerModel model) {
            m_model = model;
            m_model.roll += OnRoll;
            m_shown = new IRouletteRollerItemModel[m_items.Length];
            for(int i = 0; i < m_items.Length; i++) {
                Show(i, m_model.GetRandomItem());
            }
        }

        /// <summary>
        /// Needs an earlier SetModel, since it unsubscribes from m_model and returns items to it.
        /// </summary>
        public void ResetModel() {
            m_model.roll -= OnRoll;
            for(int i = 0; i < m_items.Length; i++) {
                m_items[i].ResetModel();
                m_model.ReuseModel(m_shown[i]);
            }
            m_model = null;
        }

        private void Show(int slot, IRouletteRollerItemModel item) {
            m_shown[slot] = item;
            m_items[slot].SetModel(item);
        }

        /// <summary>
        /// The model hears that the roll began before the first shift, which comes one step time
        /// later.
        /// </summary>
        private void OnRoll() {
            m_model.OnRollBegin();
            StartCoroutine(Rolling());
        }

        private IEnumerator Rolling() {
            var last = m_items.Length - 1;
            // The won item enters at the end so that it stops in the middle slot on the last step.
            var winStep = m_steps - 1 - (last - m_items.Length / 2);
            // With 5 slots, last is 4 and the middle is 2, so winStep is 20 - 1 - 2 = 17, and
            // steps 18 and 19 carry the item from slot 4 to slot 2. If m_steps is no more than
            // last minus the middle index, winStep is below zero and no step places it.
            for(int step = 0; step < m_steps; step++) {
                yield return new WaitForSeconds(m_stepTime);
                // The item leaving slot 0 goes back to the model before the others shift left over
                // it.
                m_model.ReuseModel(m_shown[0]);
                for(int i = 0; i < last; i++) {
                    Show(i, m_shown[i + 1]);
                }
                // Only winStep brings the won item; every other step brings a random one.
                Show(last, step == winStep ? m_model.GetLastWinnedItem() : m_model.GetRandomItem());
            }
            // Called after the last shift has finished.
            m_model.OnRollEnd();
        }
    }

    /// <summary>
    /// Progress toward a chest: the slider and title come from atoms, and the open-chest button
    /// shows only while hasNextAward is true.
    /// </summary>
    public class RouletteSkinnerBoxView : UIView<IRouletteSkinnerBoxViewModel> {
        public Slider m_progress;
        public TMP_Text m_progressTitle;
        public Button m_infoButton;
        public Button m_openChestButton;

        protected override void Awake() {
            base.Awake();
            m_infoButton.onClick.AddListener(() => model.onInfoClick());
            m_openChestButton.onClick.AddListener(() => model.onOpenChest());
        }

        protected override void Render() {
            m_progress.value = model.progress.value;
            m_progressTitle.text = model.progressTitle.value;
            m_openChestButton.gameObject.SetActive(model.hasNextAward.value);
        }
    }

    public class RouletteView : UIAnimatedView<IRouletteModel> {
        public Button m_playGoldButton;
        public TMP_Text m_goldFee;
        public GameObject m_goldAdsMark;
        public Button m_playTicketButton;
        public TMP_Text m_ticketFee;
        public RouletteRollerView m_roller;
        public RouletteSkinnerBoxView m_skinnerBox;

        protected override void Awake() {
            base.Awake();
            m_playGoldButton.onClick.AddListener(() => model.OnGoldPlay());
            m_playTicketButton.onClick.AddListener(() => model.OnTicketPlay());
        }

        protected override void Activate() {
            base.Activate();
            m_roller.SetModel(model.roller);
            m_skinnerBox.SetModel(model.skinnerBox);
        }

        protected override void Deactivate() {
            base.Deactivate();
            m_roller.ResetModel();
            m_skinnerBox.ResetModel();
        }

        protected override void Render() {
            m_playGoldButton.interactable = model.goldRollInteractable.value;
            m_goldFee.text = model.goldFee.value;
            // The mark shows only when a gold roll isn't possible but an ads roll is.
            m_goldAdsMark.SetActive(!model.canGoldRoll.value && model.canAdsRoll.value);
            m_playTicketButton.interactable = model.ticketRollInteractable.value;
            m_ticketFee.text = model.ticketFee.value;
        }
    }
}
