/*
 * Binds the settings screen to an ISettingsViewModel in two directions: Awake hooks each button to
 * the matching model handler, and Render copies every atom's current value onto its label, slider
 * or skip button. The button lambdas read model when clicked, not when added, so they reach
 * whichever model the view holds at that moment. In the quest block only the skip button can be
 * hidden, and questCanClose decides it.
 */
using DraneTro.Async;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.game.views.settings {
    /// <summary>
    /// The view formats nothing, so each string atom must already hold the final text to show.
    /// </summary>
    public interface ISettingsViewModel {
        IAtom<string> lang { get; }
        IAtom<string> effects { get; }
        IAtom<string> sound { get; }
        IAtom<string> social { get; }
        IAtom<string> vk { get; }
        IAtom<string> versionInfo { get; }
        IAtom<string> questTitle { get; }
        IAtom<string> questText { get; }
        IAtom<string> questNumber { get; }
        /// <summary>
        /// Set straight on the slider, whose value setter clamps it to the slider's min and max.
        /// </summary>
        IAtom<float> questProgress { get; }
        IAtom<bool> questCanClose { get; }
        void OnSocialClick();
        void OnResetClick();
        void OnAuthorsClick();
        void OnSoundClick();
        void OnEffectsClick();
        void OnRestoreClick();
        void OnLangClick();
        void OnHomeClick();
        void OnSkipQuestClick();
    }

    public class SettingsView : UIAnimatedView<ISettingsViewModel> {
        public Button m_langButton;
        public TMP_Text m_lang;
        public Button m_soundButton;
        public TMP_Text m_sound;
        public Button m_effectsButton;
        public TMP_Text m_effects;
        public Button m_socialButton;
        public TMP_Text m_social;
        public TMP_Text m_vk;
        public Button m_restoreButton;
        public Button m_resetButton;
        public Button m_authorsButton;
        public TMP_Text m_versionInfo;

        [Header("Quest")]
        public TMP_Text m_questTitle;
        public TMP_Text m_questText;
        public TMP_Text m_questNumber;
        public Slider m_questSlider;
        public Button m_skipQuestButton;

        protected override void Awake() {
            base.Awake();
            m_langButton.onClick.AddListener(() => model.OnLangClick());
            m_soundButton.onClick.AddListener(() => model.OnSoundClick());
            m_effectsButton.onClick.AddListener(() => model.OnEffectsClick());
            m_socialButton.onClick.AddListener(() => model.OnSocialClick());
            m_restoreButton.onClick.AddListener(() => model.OnRestoreClick());
            m_resetButton.onClick.AddListener(() => model.OnResetClick());
            m_authorsButton.onClick.AddListener(() => model.OnAuthorsClick());
            m_skipQuestButton.onClick.AddListener(() => model.OnSkipQuestClick());
        }

        /// <summary>
        /// Each call overwrites all widgets from current values, so the result never depends on
        /// earlier renders. SetActive hides the skip button's whole object rather than just making
        /// it unclickable.
        /// </summary>
        protected override void Render() {
            m_lang.text = model.lang.value;
            m_sound.text = model.sound.value;
            m_effects.text = model.effects.value;
            m_social.text = model.social.value;
            m_vk.text = model.vk.value;
            m_versionInfo.text = model.versionInfo.value;
            m_questTitle.text = model.questTitle.value;
            m_questText.text = model.questText.value;
            m_questNumber.text = model.questNumber.value;
            m_questSlider.value = model.questProgress.value;
            // Skipping needs a quest in progress.
            m_skipQuestButton.gameObject.SetActive(model.questCanClose.value);
        }
    }
}
