/*
 * Builds the main menu from a model of atoms and click actions, plus a nested bonus view.
 * MainMenuView wires its ten buttons to the model's actions in Awake. It hands the bonus atom's
 * current model to MainMenuBonusView on Activate and clears it on Deactivate. In Render it copies
 * score, knife, roulette, collection, starterpack and quest values into widgets. MainMenuModel is
 * the settable holder a caller fills before the view uses it.
 */
using System;
using DraneTro.Async;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.game.views.mainMenu {
    /// <summary>
    /// Bonus timer state: ready says whether the bonus can be grabbed now, and timeLeft is the text
    /// shown otherwise.
    /// </summary>
    public interface IMainMenuBonusViewModel {
        IAtom<bool> ready { get; }
        IAtom<string> timeLeft { get; }
        void OnGrab();
    }

    /// <summary>
    /// Every member is dereferenced either by a click handler or by Render, so all need values
    /// before the menu shows or is clicked.
    /// </summary>
    public interface IMainMenuModel {
        IAtom<int> bestScore { get; }
        IAtom<Sprite> knifeSprite { get; }
        IAtom<IMainMenuBonusViewModel> bonus { get; }
        IAtom<bool> canSpin { get; }
        IAtom<string> newCollection { get; }
        IAtom<string> questTitle { get; }
        IAtom<string> questText { get; }
        IAtom<string> questNumber { get; }
        IAtom<float> questProgress { get; }
        IAtom<bool> questCanClose { get; }
        IAtom<bool> starterpackActive { get; }
        IAtom<Sprite> starterpackKnife { get; }
        IAtom<string> starterpackTimeLeft { get; }
        Action onKnifeClick { get; }
        Action onPlayClick { get; }
        Action onRouletteClick { get; }
        Action onCollectionClick { get; }
        Action onSettingsClick { get; }
        Action onStarterpackClick { get; }
        Action onFbClick { get; }
        Action onPvpClick { get; }
        Action onSkipQuestClick { get; }
        Action onTopButtonClick { get; }
    }

    public class MainMenuModel : IMainMenuModel {
        public IAtom<int> bestScore { get; set; }
        public IAtom<Sprite> knifeSprite { get; set; }
        public IAtom<IMainMenuBonusViewModel> bonus { get; set; }
        public IAtom<bool> canSpin { get; set; }
        public IAtom<string> newCollection { get; set; }
        public IAtom<string> questTitle { get; set; }
        public IAtom<string> questText { get; set; }
        public IAtom<string> questNumber { get; set; }
        public IAtom<float> questProgress { get; set; }
        public IAtom<bool> questCanClose { get; set; }
        public IAtom<bool> starterpackActive { get; set; }
        public IAtom<Sprite> starterpackKnife { get; set; }
        public IAtom<string> starterpackTimeLeft { get; set; }
        public Action onKnifeClick { get; set; }
        public Action onPlayClick { get; set; }
        public Action onRouletteClick { get; set; }
        public Action onCollectionClick { get; set; }
        public Action onSettingsClick { get; set; }
        public Action onStarterpackClick { get; set; }
        public Action onFbClick { get; set; }
        public Action onPvpClick { get; set; }
        public Action onSkipQuestClick { get; set; }
        public Action onTopButtonClick { get; set; }
    }

    /// <summary>
    /// The time bonus button: grabbable while the bonus is ready, otherwise it shows the time left.
    /// </summary>
    public class MainMenuBonusView : UIView<IMainMenuBonusViewModel> {
        public Button m_button;
        public TMP_Text m_timeLeft;

        protected override void Awake() {
            base.Awake();
            m_button.onClick.AddListener(() => model.OnGrab());
        }

        /// <summary>
        /// When ready, the button is enabled and the time text is blank; when not ready, the button
        /// is disabled and timeLeft is shown.
        /// </summary>
        protected override void Render() {
            var ready = model.ready.value;
            m_button.interactable = ready;
            m_timeLeft.text = ready ? string.Empty : model.timeLeft.value;
        }
    }

    public class MainMenuView : UIAnimatedView<IMainMenuModel> {
        public TMP_Text m_bestScore;
        public Image m_knifeImage;
        public Button m_knifeButton;
        public Button m_playButton;
        public MainMenuBonusView m_bonusView;

        public Button m_rouletteButton;
        public GameObject m_canSpinMark;
        public Button m_collectionButton;
        public TMP_Text m_newCollection;
        public Button m_settingsButton;
        public Button m_fbButton;
        public Button m_pvpButton;
        public Button m_topButton;

        /// <summary>
        /// Header only groups fields in the inspector and changes nothing at run time.
        /// </summary>
        [Header("Starterpack")]
        public Button m_starterpackButton;
        public Image m_starterpackKnife;
        public TMP_Text m_starterpackTimeLeft;

        [Header("Quest")]
        public TMP_Text m_questTitle;
        public TMP_Text m_questText;
        public TMP_Text m_questNumber;
        public Slider m_questSlider;
        public Button m_skipQuestButton;

        protected override void Awake() {
            base.Awake();
            // Handlers read model at click time, so they follow whichever model is set then.
            m_knifeButton.onClick.AddListener(() => model.onKnifeClick());
            m_playButton.onClick.AddListener(() => model.onPlayClick());
            m_rouletteButton.onClick.AddListener(() => model.onRouletteClick());
            m_collectionButton.onClick.AddListener(() => model.onCollectionClick());
            m_settingsButton.onClick.AddListener(() => model.onSettingsClick());
            m_fbButton.onClick.AddListener(() => model.onFbClick());
            m_pvpButton.onClick.AddListener(() => model.onPvpClick());
            m_topButton.onClick.AddListener(() => model.onTopButtonClick());
            m_starterpackButton.onClick.AddListener(() => model.onStarterpackClick());
            m_skipQuestButton.onClick.AddListener(() => model.onSkipQuestClick());
        }

        /// <summary>
        /// bonus is read only here, so a bonus model placed in the atom later reaches the nested
        /// view only at the next activation.
        /// </summary>
        protected override void Activate() {
            base.Activate();
            m_bonusView.SetModel(model.bonus.value);
        }

        /// <summary>
        /// Pairs with Activate: the nested view gives up the bonus model when the menu deactivates.
        /// </summary>
        protected override void Deactivate() {
            base.Deactivate();
            m_bonusView.ResetModel();
        }

        protected override void Render() {
            // Best score is an int atom shown as plain digits, so 120 shows "120".
            m_bestScore.text = model.bestScore.value.ToString();
            m_knifeImage.sprite = model.knifeSprite.value;
            m_canSpinMark.SetActive(model.canSpin.value);
            m_newCollection.text = model.newCollection.value;

            // While the starterpack is inactive, only the button is hidden; its knife and time
            // texts keep their last values until it becomes active again and they are refreshed.
            var starterpack = model.starterpackActive.value;
            m_starterpackButton.gameObject.SetActive(starterpack);
            if(starterpack) {
                m_starterpackKnife.sprite = model.starterpackKnife.value;
                m_starterpackTimeLeft.text = model.starterpackTimeLeft.value;
            }

            m_questTitle.text = model.questTitle.value;
            m_questText.text = model.questText.value;
            m_questNumber.text = model.questNumber.value;
            // The slider clamps questProgress to its own min and max, so the model's scale has to
            // match the slider's range.
            m_questSlider.value = model.questProgress.value;
            // Skipping needs a quest in progress.
            m_skipQuestButton.gameObject.SetActive(model.questCanClose.value);
        }
    }
}
