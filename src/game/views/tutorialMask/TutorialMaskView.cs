using System;
using System.Collections.Generic;
using DraneTro.Async;
using DraneTro.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.game.views.tutorialMask {
    public interface ITutorialMaskCollectionViewModel {
    }

    public class TutorialMaskCollectionViewModel : ITutorialMaskCollectionViewModel {
        public static readonly TutorialMaskCollectionViewModel Instance = new TutorialMaskCollectionViewModel();
    }

    public class TutorialMaskViewModel {
        public Action onCompleted { get; set; }
    }

    /// <summary>
    /// A hint over one target button; pressing that button completes it.
    /// </summary>
    public class TutorialMaskView : UIAnimatedView<TutorialMaskViewModel> {
        public TMP_Text m_hint;
        private Button m_target;
        private UnityAction m_onClick;

        public void SetTargetBtn(Button button) {
            m_target = button;
        }

        /// <summary>
        /// While the mask is shown, only this button can be pressed.
        /// </summary>
        public Button target {
            get { return m_target; }
        }

        /// <summary>
        /// Shows the hint; the future completes once the target was pressed, onCompleted ran and the
        /// hint is hidden.
        /// </summary>
        public Future ShowAndHideAfterComplete() {
            var done = new Completer();
            var target = m_target;
            UnityAction onClick = null;
            onClick = () => {
                target.onClick.RemoveListener(onClick);
                if(model.onCompleted != null) {
                    model.onCompleted();
                }
                Hide().Then(() => done.Complete());
            };
            target.onClick.AddListener(m_onClick = onClick);
            m_hint.text = ("TUTORIAL_" + name.ToUpper()).Localize();
            m_hint.transform.position = target.transform.position;
            Show();
            return done.future;
        }

        // A mask hidden otherwise (its scene dropped) lets go of the target, a pooled view's button.
        private void OnDisable() {
            if(m_onClick != null) {
                m_target.onClick.RemoveListener(m_onClick);
                m_onClick = null;
            }
        }
    }

    /// <summary>
    /// Holds one tutorial mask per key, made from the template on first use.
    /// </summary>
    public class TutorialMaskCollectionView : UIView<ITutorialMaskCollectionViewModel> {
        public TutorialMaskView m_maskTemplate;
        private readonly Dictionary<string, TutorialMaskView> m_masks = new Dictionary<string, TutorialMaskView>();

        protected override void Awake() {
            base.Awake();
            m_maskTemplate.gameObject.SetActive(false);
        }

        public TutorialMaskView GetView(string key) {
            TutorialMaskView mask;
            if(!m_masks.TryGetValue(key, out mask)) {
                mask = Instantiate(m_maskTemplate, transform, false);
                mask.name = key;
                m_masks.Add(key, mask);
            }
            return mask;
        }
    }
}
