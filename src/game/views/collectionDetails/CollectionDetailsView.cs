/*
 * Shows one knife of the collection with paging, buy and select controls, driven by atoms and
 * callbacks in a model. CollectionDetailsModel is a settable holder for ICollectionDetailsModel: a
 * caller fills its atoms and actions and hands it to the view. The view wires its buttons once in
 * Awake to the model's actions. Render copies every atom into the widgets and works out
 * visibility: paging from isFirst and isLast, the skill button from the icon, and buy versus
 * select from revealed and selected.
 */
using System;
using System.Collections.Generic;
using DraneTro.Async;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.game.views.collectionDetails {
    /// <summary>
    /// Read side the view binds to: each atom holds one shown value and each action is what one
    /// button calls.
    /// </summary>
    public interface ICollectionDetailsModel {
        IAtom<bool> isFirst { get; }
        IAtom<bool> isLast { get; }
        IAtom<bool> revealed { get; }
        IAtom<bool> selected { get; }
        IAtom<bool> canBuy { get; }
        IAtom<string> knife { get; }
        IAtom<string> knifeRarity { get; }
        IAtom<string> price { get; }
        IAtom<string> requirement { get; }
        IAtom<Sprite> knifeSprite { get; }
        IAtom<Sprite> skillIcon { get; }
        IAtom<bool[]> speeds { get; }
        Action onNext { get; }
        Action onPrev { get; }
        Action onClose { get; }
        Action onSelect { get; }
        Action onBuy { get; }
        Action onSkill { get; }
    }

    /// <summary>
    /// Render and the button handlers dereference every member, so each needs a value before the
    /// view renders or is clicked.
    /// </summary>
    public class CollectionDetailsModel : ICollectionDetailsModel {
        public IAtom<bool> isFirst { get; set; }
        public IAtom<bool> isLast { get; set; }
        public IAtom<bool> revealed { get; set; }
        public IAtom<bool> selected { get; set; }
        public IAtom<bool> canBuy { get; set; }
        public IAtom<string> knife { get; set; }
        public IAtom<string> knifeRarity { get; set; }
        public IAtom<string> price { get; set; }
        public IAtom<string> requirement { get; set; }
        public IAtom<Sprite> knifeSprite { get; set; }
        public IAtom<Sprite> skillIcon { get; set; }
        public IAtom<bool[]> speeds { get; set; }
        public Action onNext { get; set; }
        public Action onPrev { get; set; }
        public Action onClose { get; set; }
        public Action onSelect { get; set; }
        public Action onBuy { get; set; }
        public Action onSkill { get; set; }
    }

    /// <summary>
    /// One knife of a list with paging; next and prev show only where there is a knife to go to.
    /// </summary>
    public class CollectionDetailsView : UIAnimatedView<ICollectionDetailsModel> {
        public TMP_Text m_knife;
        public TMP_Text m_knifeRarity;
        public Image m_knifeSprite;
        public TMP_Text m_speeds;
        public Button m_skillButton;
        public Image m_skillIcon;
        public Button m_prevButton;
        public Button m_nextButton;
        public Button m_closeButton;
        public GameObject m_selectedMark;
        public Button m_selectButton;
        public Button m_buyButton;
        public TMP_Text m_price;
        public TMP_Text m_requirement;

        protected override void Awake() {
            base.Awake();
            // Handlers read model at click time, not when Awake runs, so they reach whichever
            // model is set at that moment.
            m_skillButton.onClick.AddListener(() => model.onSkill());
            m_prevButton.onClick.AddListener(() => model.onPrev());
            m_nextButton.onClick.AddListener(() => model.onNext());
            m_closeButton.onClick.AddListener(() => model.onClose());
            m_selectButton.onClick.AddListener(() => model.onSelect());
            m_buyButton.onClick.AddListener(() => model.onBuy());
        }

        protected override void Render() {
            m_knife.text = model.knife.value;
            m_knifeRarity.text = model.knifeRarity.value;
            m_knifeSprite.sprite = model.knifeSprite.value;
            // speeds holds one flag per speed, and set flags become 1-based numbers: {true, false,
            // true} shows "1 3", while an all-false or empty array shows an empty text.
            var speeds = new List<int>();
            var modes = model.speeds.value;
            for(int i = 0; i < modes.Length; i++) {
                if(modes[i]) {
                    speeds.Add(i + 1);
                }
            }
            m_speeds.text = string.Join(" ", speeds);
            var skill = model.skillIcon.value;
            // A null skill icon hides the skill button.
            m_skillButton.gameObject.SetActive(skill != null);
            m_skillIcon.sprite = skill;
            m_prevButton.gameObject.SetActive(!model.isFirst.value);
            m_nextButton.gameObject.SetActive(!model.isLast.value);

            var revealed = model.revealed.value;
            var selected = model.selected.value;
            // Three states: not revealed shows buy with price and requirement; revealed but not
            // selected shows select; selected shows only the mark.
            m_selectedMark.SetActive(selected);
            m_selectButton.gameObject.SetActive(revealed && !selected);
            m_buyButton.gameObject.SetActive(!revealed);
            // Interactability is set even while the buy button is hidden, so it already holds the
            // current value when the button shows again.
            m_buyButton.interactable = model.canBuy.value;
            m_price.text = revealed ? string.Empty : model.price.value;
            m_requirement.text = revealed ? string.Empty : model.requirement.value;
        }
    }
}
