/*
 * Renders an alert with a title, a message and optional positive and negative buttons. A button
 * group is hidden when its model entry is null. Click listeners are added once and read the model
 * at click time, so they follow whichever model is bound when a pooled view is reused.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.game.views.alertBox {
    public class AlertBoxView : UIAnimatedView<IAlertBoxModel> {
        public Button m_closeButton;

        [Header("Texts")]
        public TMP_Text m_title;
        public TMP_Text m_message;

        [Header("Positive")]
        public GameObject m_positiveRoot;
        public Button m_positioveButton;
        public TMP_Text m_positiveText;

        [Header("Negative")]
        public GameObject m_negativeRoot;
        public Button m_negativeButton;
        public TMP_Text m_negativeText;

        protected override void Awake() {
            base.Awake();
            m_closeButton.onClick.AddListener(() => model.OnClose());

            m_positioveButton.onClick.AddListener(() => model.positive.OnClick());
            // A null negative entry hides its root in Render, so this listener cannot fire without
            // a model entry; the same holds for positive.
            m_negativeButton.onClick.AddListener(() => model.negative.OnClick());
        }

        protected override void Render() {
            m_title.text = model.title.value;
            m_message.text = model.message.value;

            // A null entry is the only thing that hides a button group; text is read only when the
            // group is visible.
            var positiveVisible = model.positive != null;
            m_positiveRoot.SetActive(positiveVisible);
            if(positiveVisible) {
                m_positiveText.text = model.positive.text.value;
            }

            var negativeVisible = model.negative != null;
            m_negativeRoot.SetActive(negativeVisible);
            if(negativeVisible) {
                m_negativeText.text = model.negative.text.value;
            }
        }
    }
}
