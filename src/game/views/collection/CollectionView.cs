/*
 * Views of the collection screen. CollectionView binds three page views in Activate, resets them
 * in Deactivate, and switches between them with SetTab. Each page fills panel views from its
 * panels atom through ViewList.Fill. Each panel clones one of four item templates per item, picked
 * by the item model's type, and rebuilds only when the items array changes. Item views render
 * their model's atoms and pass button clicks to the model's actions.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.game.views.collection {
    public class CollectionKnifeView : UIView<CollectionKnifeViewModel> {
        public Image m_sprite;
        public TMP_Text m_rarity;
        public TMP_Text m_speeds;
        public Image m_skillIcon;
        public GameObject m_activeMark;
        public GameObject m_newMark;
        public TMP_Text m_requirement;
        public Button m_openButton;
        public Button m_selectButton;
        public Button m_buyButton;
        public TMP_Text m_price;

        protected override void Awake() {
            base.Awake();
            // Listeners are added once in Awake and read model at click time, so they follow
            // whichever model SetModel set last.
            m_openButton.onClick.AddListener(() => model.onOpenClick());
            m_selectButton.onClick.AddListener(() => model.onSelectClick());
            m_buyButton.onClick.AddListener(() => model.onBuyClick());
        }

        protected override void Render() {
            m_sprite.sprite = model.sprite.value;
            m_rarity.text = model.rarity.value;
            // Speeds are joined with spaces: [1, 2] shows as "1 2".
            m_speeds.text = string.Join(" ", model.speeds.value);
            var skill = model.skillIcon.value;
            // A null skill sprite hides the icon.
            m_skillIcon.gameObject.SetActive(skill != null);
            m_skillIcon.sprite = skill;
            var active = model.active.value;
            var revealed = model.revealed.value;
            m_activeMark.SetActive(active);
            m_newMark.SetActive(model.isNew.value);
            // Select shows only for a revealed knife that is not active, and Buy only for an
            // unrevealed one. Price and requirement are blank once the knife is revealed.
            m_selectButton.gameObject.SetActive(revealed && !active);
            m_buyButton.gameObject.SetActive(!revealed);
            m_buyButton.interactable = model.canBuy.value;
            m_price.text = revealed ? string.Empty : model.price.value;
            m_requirement.text = revealed ? string.Empty : model.requirement.value;
        }
    }

    public class CollectionLevelView : UIView<CollectionLevelViewModel> {
        public Image m_preview;
        public GameObject m_activeMark;
        public GameObject m_newMark;
        public TMP_Text m_requirement;
        public Button m_selectButton;

        protected override void Awake() {
            base.Awake();
            m_selectButton.onClick.AddListener(() => model.onSelectClick());
        }

        protected override void Render() {
            var active = model.active.value;
            var revealed = model.revealed.value;
            m_preview.sprite = model.preview.value;
            m_activeMark.SetActive(active);
            m_newMark.SetActive(model.isNew.value);
            m_selectButton.gameObject.SetActive(revealed && !active);
            m_requirement.text = revealed ? string.Empty : model.requirement.value;
        }
    }

    public class CollectionCurrencyView : UIView<CollectionCurrencyViewModel> {
        public TMP_Text m_amount;
        public TMP_Text m_type;

        protected override void Render() {
            m_amount.text = model.amount.value.ToString();
            m_type.text = model.type.value;
        }
    }

    /// <summary>
    /// A set's award before it is taken: grabbable once the set is complete.
    /// </summary>
    public class CollectionBonusView : UIView<CollectionBonusViewModel> {
        public Button m_grabButton;
        public Button m_infoButton;

        protected override void Awake() {
            base.Awake();
            m_grabButton.onClick.AddListener(() => model.onGrabClick());
            m_infoButton.onClick.AddListener(() => model.onInfoClick());
        }

        // Runs once the item is first shown, after its scene has had the chance to set OnConstruct.
        private void Start() {
            // Does nothing if no model or no callback has been set by then.
            if(model != null && model.OnConstruct != null) {
                model.OnConstruct(this);
            }
        }

        protected override void Render() {
            // The grab button appears only once the model reports revealed.
            m_grabButton.gameObject.SetActive(model.revealed.value);
        }
    }

    /// <summary>
    /// A titled group of items; its items are rebuilt from the matching templates when the list
    /// changes.
    /// </summary>
    public class CollectionPanelView : UIView<ICollectionPanelViewModel> {
        public TMP_Text m_title;
        public TMP_Text m_revealedTitle;
        public GameObject m_revealedMark;
        public CollectionKnifeView m_knifeTemplate;
        public CollectionLevelView m_levelTemplate;
        public CollectionCurrencyView m_currencyTemplate;
        public CollectionBonusView m_bonusTemplate;

        /// <summary>
        /// m_items holds the clones. m_shown is the items array they were built from, compared by
        /// reference.
        /// </summary>
        private readonly List<IView> m_items = new List<IView>();
        private ICollectionItemViewModel[] m_shown;

        protected override void Awake() {
            base.Awake();
            // Templates stay hidden as clone sources. Clones are placed beside them under the same
            // parent.
            m_knifeTemplate.gameObject.SetActive(false);
            m_levelTemplate.gameObject.SetActive(false);
            m_currencyTemplate.gameObject.SetActive(false);
            m_bonusTemplate.gameObject.SetActive(false);
        }

        protected override void Render() {
            m_title.text = model.title.value;
            m_revealedTitle.text = model.revealedTitle.value;
            m_revealedMark.SetActive(model.revealed.value);
            var items = model.items.value;
            // The comparison is by reference: the same array instance skips the rebuild even if
            // its contents changed, while a new array rebuilds every item. The title fields above
            // still update on every render.
            if(items == m_shown) {
                return;
            }
            Clear();
            m_shown = items;
            foreach(var item in items) {
                switch(item) {
                    // An item whose type matches no case gets no view.
                    case CollectionKnifeViewModel knife: Add(m_knifeTemplate, knife); break;
                    case CollectionLevelViewModel level: Add(m_levelTemplate, level); break;
                    case CollectionCurrencyViewModel currency: Add(m_currencyTemplate, currency); break;
                    case CollectionBonusViewModel bonus: Add(m_bonusTemplate, bonus); break;
                }
            }
        }

        protected override void Deactivate() {
            base.Deactivate();
            Clear();
        }

        private void Add<TView, TModel>(TView template, TModel item) where TView : UIView<TModel> where TModel : ICollectionItemViewModel {
            // The clone is named after the item key. SetModel activates it and starts its
            // rendering.
            var view = Instantiate(template, template.transform.parent, false);
            view.name = item.key;
            view.SetModel(item);
            m_items.Add(view);
        }

        private void Clear() {
            foreach(var item in m_items) {
                // Tracking stops before the object is destroyed. m_shown is cleared so the next
                // Render builds the items again.
                item.ResetModel();
                Destroy(item.rectTransform.gameObject);
            }
            m_items.Clear();
            m_shown = null;
        }
    }

    public class CollectionPageView : UIView<ICollectionPageViewModel> {
        public CollectionPanelView m_panelTemplate;
        private readonly List<CollectionPanelView> m_panels = new List<CollectionPanelView>();

        protected override void Render() {
            // The panel views list, the template and the current panels go to ViewList.Fill.
            ViewList.Fill(m_panels, m_panelTemplate, model.panels.value);
        }

        protected override void Deactivate() {
            base.Deactivate();
            // An empty array is passed on deactivation.
            ViewList.Fill(m_panels, m_panelTemplate, new ICollectionPanelViewModel[0]);
        }
    }

    /// <summary>
    /// Three tabs: levels (0), knives (1) and knife sets (2), each with its count of new items.
    /// </summary>
    public class CollectionView : UIAnimatedView<ICollectionViewModel> {
        public Button m_levelsTabButton;
        public Button m_knivesTabButton;
        public Button m_setsTabButton;
        public TMP_Text m_newLevels;
        public TMP_Text m_newKnives;
        public TMP_Text m_newKnifeSets;
        public CollectionPageView m_levelsPage;
        public CollectionPageView m_knivesPage;
        public CollectionPageView m_setsPage;

        protected override void Awake() {
            base.Awake();
            // Tab indexes: 0 levels, 1 knives, 2 sets.
            m_levelsTabButton.onClick.AddListener(() => SetTab(0));
            m_knivesTabButton.onClick.AddListener(() => SetTab(1));
            m_setsTabButton.onClick.AddListener(() => SetTab(2));
        }

        protected override void Activate() {
            base.Activate();
            // Pages are bound only while the collection view is active and reset in Deactivate.
            m_levelsPage.SetModel(model.levels);
            m_knivesPage.SetModel(model.knives);
            m_setsPage.SetModel(model.sets);
        }

        protected override void Deactivate() {
            base.Deactivate();
            m_levelsPage.ResetModel();
            m_knivesPage.ResetModel();
            m_setsPage.ResetModel();
        }

        protected override void Render() {
            m_newLevels.text = model.newLevels.value;
            m_newKnives.text = model.newKnives.value;
            m_newKnifeSets.text = model.newKnifeSets.value;
        }

        public void SetTab(int tab) {
            // Only the chosen page is active, and its button is the only one not clickable. An
            // index outside 0 to 2 hides all pages and leaves all buttons clickable.
            m_levelsPage.gameObject.SetActive(tab == 0);
            m_knivesPage.gameObject.SetActive(tab == 1);
            m_setsPage.gameObject.SetActive(tab == 2);
            m_levelsTabButton.interactable = tab != 0;
            m_knivesTabButton.interactable = tab != 1;
            m_setsTabButton.interactable = tab != 2;
        }
    }
}
