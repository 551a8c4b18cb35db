/*
 * IGameModel exposes in-game HUD state as atoms plus two click callbacks, and GameModel implements
 * it by forwarding clicks to optional Action delegates. GameView binds that model. Activate hands
 * the pointer and speed sub-models to child views, and Deactivate resets them. Render copies atom
 * values into texts, buttons, the skill icon and the quest panel, and Update eases the force bar
 * toward the force that Render recorded. Game events arrive through public On* methods that set
 * texts, forward flip events to FlipCounterAnimator and raise UnityEvents.
 */
using Assets.game.views.game;
using DraneTro.Async;
using DraneTro.Tweening;
using DraneTro.Tweening.Unity;
using DraneTro.UIManager;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.game.views.game
{
    public interface IGameModel
    {
        IAtom<bool> canChangeSpeed { get; set; }
        IAtom<string> score { get; set; }
        IAtom<Sprite> skillIcon { get; set; }
        /// <summary>
        /// Activate pairs entry i with m_speedViews[i], so this array needs at least as many
        /// entries as there are speed views.
        /// </summary>
        ISpeedModel[] speeds { get; set; }
        IAtom<float> force { get; set; }
        IAtom<bool> forceBarEnabled { get; set; }
        IGamePointerViewModel pointer { get; set; }
        IAtom<string> questTitle { get; set; }
        IAtom<string> questText { get; set; }
        IAtom<string> questNumber { get; set; }
        IAtom<float> questProgress { get; set; }
        IAtom<bool> questCanClose { get; set; }

        void OnSettingsClick();
        void OnSkillClick();
    }

    public class GameModel : IGameModel
    {
        public IAtom<bool> canChangeSpeed { get; set; }
        public IAtom<string> score { get; set; }
        public IAtom<Sprite> skillIcon { get; set; }
        public ISpeedModel[] speeds { get; set; }
        public IAtom<float> force { get; set; }
        public IAtom<bool> forceBarEnabled { get; set; }
        public IGamePointerViewModel pointer { get; set; }
        public IAtom<string> questTitle { get; set; }
        public IAtom<string> questText { get; set; }
        public IAtom<string> questNumber { get; set; }
        public IAtom<float> questProgress { get; set; }
        public IAtom<bool> questCanClose { get; set; }
        public Action onSettingsClick { get; set; }
        public Action onSkillClick { get; set; }

        public void OnSettingsClick()
        {
            // Both handlers are optional; a null one makes the click do nothing.
            if (onSettingsClick != null)
            {
                onSettingsClick();
            }
        }

        public void OnSkillClick()
        {
            if (onSkillClick != null)
            {
                onSkillClick();
            }
        }
    }

    public sealed class GameView : UIAnimatedView<IGameModel>
    {
        [Header("Children")]
        public GamePointerView m_pointerView;

        public TMP_Text m_scoreTitle;
        public TMP_Text m_scoreText;

        public TMP_Text m_speedsTitle;
        public Button m_speedsButton;
        public Button m_settingsButton;

        public SpeedView[] m_speedViews;
        public RectTransform m_speedsIcon;
        public float m_speedsAnimDuration = 0.2f;
        public float m_speedsOpenedAngle = -180f;
        public float m_speedsAnimScale = 0.8f;

        public TMP_Text m_perfectText;
        public TMP_Text m_awardText;
      
        public FlipCounterAnimator m_flipCountAnimator;

        public GameObject m_skillRoot;
        public Image m_skillImage;
        public Transform m_skillPoint;
        public Button m_skillButton;

        public GameObject m_forceBarRoot;
        public RectTransform m_forceBar;
        public RectTransform m_forceBarMask;
        public float m_forceBarSpeed = 100f;

        [Header("Quest")]
        public GameObject m_questRoot;
        public TMP_Text m_questTitle;
        public TMP_Text m_questText;
        public TMP_Text m_questNumber;
        public Slider m_questSlider;

        [Header("Animations")]
        public DraneTro.Tweening.Unity.UIAnimation m_questsShowAniamtion;
        public DraneTro.Tweening.Unity.UIAnimation m_questsHideAnimation;
        
        [Header("Events")]
        public UnityEvent m_onPerfectFlip = new UnityEvent();
        public UnityEvent m_onAward = new UnityEvent();
        public UnityEvent m_onSkill = new UnityEvent();
        public UnityEvent m_onSoClose = new UnityEvent();
        public UnityIntEvent m_onScoreStep = new UnityIntEvent();
        /// <summary>
        /// A state that was never set counts as closed.
        /// </summary>
        public bool isSpeedsOpened { get { return m_speedsOpened.GetValueOrDefault(); } }
        public Vector2 skillWorldPosition { get { return m_skillPoint.position; } }

        /// <summary>
        /// Null means no state has been applied yet, so the first SetSpeedsOpened call always takes
        /// effect, even when it asks for closed.
        /// </summary>
        private bool? m_speedsOpened;
        private TweenBase m_currentTween;
        /// <summary>
        /// Set in Render and read every frame by Update; a value of 1 fills the full bar height.
        /// </summary>
        private float m_currentForce = 0f;
        private TweenBase m_speedsIconTween = Tween.idle();

        protected override void Awake()
        {
            base.Awake();
            m_speedsButton.onClick.AddListener(OpenSpeedsClick);
            m_settingsButton.onClick.AddListener(() => {
                model.OnSettingsClick();
            });
            m_skillButton.onClick.AddListener(() =>
            {
                model.OnSkillClick();
            });
        }

        private void Update()
        {
            // A positive force sets the mask height directly, for example 0.5 × 200 = 100. At zero
            // or below, the mask shrinks toward that height at m_forceBarSpeed units per second,
            // so a drop to zero happens gradually rather than instantly.
            float height = m_currentForce * m_forceBar.sizeDelta.y;
            var barSize = m_forceBarMask.sizeDelta;
            float newHeight = height > 0 ? height : Mathf.MoveTowards(barSize.y, height, Time.deltaTime * m_forceBarSpeed);
            // An idle bar is not reassigned every frame.
            if (!Mathf.Approximately(barSize.y, newHeight))
            {
                barSize.y = newHeight;
                m_forceBarMask.sizeDelta = barSize;
            }
        }

        protected override void Activate()
        {
            base.Activate();
            m_pointerView.SetModel(model.pointer);
            for (int i = 0; i < m_speedViews.Length; i++)
            {
                // Extra entries in model.speeds beyond the view count are ignored.
                m_speedViews[i].SetModel(model.speeds[i]);
            }
        }

        protected override void Deactivate()
        {
            base.Deactivate();
            m_pointerView.ResetModel();
            for (int i = 0; i < m_speedViews.Length; i++)
            {
                m_speedViews[i].ResetModel();
            }
            // Clearing the state lets the next activation's first SetSpeedsOpened apply.
            m_speedsOpened = null;
        }

        protected override void Render()
        {
            m_scoreText.text = model.score.value;
            m_speedsButton.interactable = model.canChangeSpeed.value;
            RenderSkillIcon();
            m_currentForce = model.force.value;
            m_forceBarRoot.SetActive(model.forceBarEnabled.value);
            // The quest panel is shown only while questCanClose is true.
            m_questRoot.SetActive(model.questCanClose.value);
            m_questTitle.text = model.questTitle.value;
            m_questText.text = model.questText.value;
            m_questNumber.text = model.questNumber.value;
            m_questSlider.value = model.questProgress.value;
        }

        private void RenderSkillIcon()
        {
            var icon = model.skillIcon.value;
            var hasIcon = icon != null;
            // The root is toggled only when its state differs from the icon's presence.
            if (hasIcon != m_skillRoot.activeSelf)
            {
                m_skillRoot.SetActive(hasIcon);
            }
            if (hasIcon)
            {
                // With no icon the old sprite is kept, but its root is hidden.
                m_skillImage.sprite = icon;
            }
        }

        public void OnScoreStep(int index)
        {
            m_onScoreStep.Invoke(index);
        }

        public void OnSoClose()
        {
            m_onSoClose.Invoke();
        }

        public void OnFlip(int count)
        {
            m_flipCountAnimator.OnFlip(count);
        }

        public void OnFailFlip()
        {
            m_flipCountAnimator.OnFailFlip();
        }

        public void OnSuccessFlip()
        {
            m_flipCountAnimator.OnSuccessFlip();
        }

        public void OnPerfectFlip(int count, int combo)
        {     
            // For example, count 2 with combo 3 gives the key "PERFECT2_COMBO", while combo 1
            // gives "PERFECT2". The combo value is passed as the "combo" parameter of the
            // localized string.
            var key = "PERFECT" + count;
            if (combo > 1)
            {
                key += "_COMBO";
            }
            m_perfectText.text = DraneTro.Localization.Localization.Localize(key, "combo", combo);
            // A perfect flip also fades out and resets the counter.
            m_flipCountAnimator.OnPerfectFlip();
            m_onPerfectFlip.Invoke();
        }

        /// <summary>
        /// Reuses the perfect text and event for arbitrary text without touching the counter.
        /// </summary>
        public void OnCustomText(string text)
        {            
            m_perfectText.text = text;
            m_onPerfectFlip.Invoke();
        }


        public void OnAward(string awardText)
        {          
            m_awardText.text = awardText;
            m_onAward.Invoke();
        }

        public void OnSkillUsed()
        {
            m_onSkill.Invoke();
        }

        public void SetSpeedsOpened(bool opened)
        {
            // A repeated request for the current state returns early, so the animations do not
            // restart.
            if (m_speedsOpened.HasValue && m_speedsOpened.Value == opened)
            {
                return;
            }
            m_speedsOpened = opened;
            // The quest panel is shown while the speeds are closed and hidden while they are open.
            PlayQuestsAnimations(!opened);
            foreach (var speedView in m_speedViews)
            {
                speedView.SetOpened(opened);
            }

            var targetRotation = Quaternion.Euler(0, 0, m_speedsOpenedAngle);
            var defaultRotation = Quaternion.Euler(0, 0, 0);

            // Cancelling the previous rotation stops two rotations from driving the icon at once;
            // the field starts idle, so Cancel always has a target.
            m_speedsIconTween.Cancel();
            // Rotates about local Z to m_speedsOpenedAngle (-180° by default) when opening, and
            // back to 0 when closing.
            m_speedsIconTween = Tween.rotateTo(m_speedsIcon, opened ? targetRotation : defaultRotation, m_speedsAnimDuration, Space.Self);
            m_speedsIcon.gameObject.StartTween(m_speedsIconTween);
        }

        private void PlayQuestsAnimations(bool visible)
        {
            var toEnableAnimation = visible ? m_questsShowAniamtion : m_questsHideAnimation;
            var toDisableAnimation = visible ? m_questsHideAnimation : m_questsShowAniamtion;
            // The opposite animation is stopped before the new one plays.
            toDisableAnimation.Stop();
            toEnableAnimation.Play();
        }

        private void OpenSpeedsClick()
        {
            // The click is ignored when speed changes are not allowed; Render also sets the
            // button's interactable state from the same atom.
            if (model.canChangeSpeed.value)
            {
                SetSpeedsOpened(!isSpeedsOpened);
            }
        }
    }

}
