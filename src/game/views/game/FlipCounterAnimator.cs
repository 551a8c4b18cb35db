/*
 * Animates a flip-count label inside a CanvasGroup. The label grows and brightens as the count
 * rises, and it fades out when a throw fails or is perfect. Every animation goes through DoTween,
 * which cancels the stored tween before storing and starting the new one, so this component drives
 * one tween at a time. The hide and success tweens call Empty when they complete or are cancelled.
 * Empty zeroes scale and alpha, clears the text and restores the colour captured in Awake.
 * OnEnable also calls Empty, so the counter starts hidden.
 */
using DraneTro.Tweening;
using UnityEngine;
using TMPro;

namespace Assets.game.views.game
{
    public sealed class FlipCounterAnimator : MonoBehaviour
    {
        [Header("Show/Hide")]
        public float m_showDuration = 0.1f;
        public float m_hideDuration = 0.2f;

        [Header("Scales")]
        public Vector3[] m_scales = new Vector3[] { new Vector3(1, 1, 1), new Vector3(1.1f, 1.1f, 1), new Vector3(1.2f, 1.2f, 1) };

        [Header("Alpha")]
        public float[] m_alphas = new float[] { 0.2f, 0.5f, 0.8f };

        [Header("Transition")]
        public Vector3 m_transitionScale = new Vector3(1.3f, 1.3f, 1);
        public float m_transitionDuration = 0.05f;
        public float m_transitionAlpha = 0.1f;

        [Header("Success")]
        public Vector3 m_successScale = new Vector3(1.5f, 1.5f, 1);
        public float m_successAlpha = 1f;
        public float m_successDelay = 0.5f;
        public Color m_successColor = Color.yellow;

        public CanvasGroup m_group;
        public TMP_Text m_text;

        public string m_localizationKey = "FLIP_COUNT";

        /// <summary>
        /// Starts idle so the first DoTween can call Cancel without a null check.
        /// </summary>
        private TweenBase m_tween = Tween.idle();
        private Color m_initialColor;

        private void Awake()
        {
            // Captured once so that Empty can undo the success colour.
            m_initialColor = m_text.color;
        }

        private void OnEnable()
        {
            Empty();
        }
        public void OnFlip(int count)
        {
            // A single flip shows nothing; the label first appears at count 2.
            if (count == 1)
            {
                return;
            }
            var text = DraneTro.Localization.Localization.Localize(m_localizationKey, "num", count);
            // For example, count 3 gives index 2, which is scale (1.2, 1.2, 1) and alpha 0.8 with
            // the defaults.
            var scale = m_scales[Mathf.Clamp(count - 1, 0, m_scales.Length - 1)];
            var alpha = m_alphas[Mathf.Clamp(count - 1, 0, m_alphas.Length - 1)];

            // First appearance: the label grows from the zero scale left by Empty and fades in at
            // the same time.
            if (count == 2)
            {
                var seq = Tween.parallel(
                    Tween.scaleTo(m_group.transform, scale, m_showDuration),
                    Tween.fromTo(m_group.alpha, alpha, m_showDuration, update: v => m_group.alpha = v)
                );
                // Set after DoTween, since cancelling a fading tween empties the text.
                DoTween(seq);
                m_text.text = text;
            }
            else
            {
                // Higher counts pulse instead. Scale overshoots to the target multiplied per
                // component by m_transitionScale, for example (1.2, 1.2, 1) × (1.3, 1.3, 1) =
                // (1.56, 1.56, 1), while alpha dips to m_transitionAlpha, then both settle back.
                var peakScale = Vector3.Scale(scale, m_transitionScale);
                var seq = Tween.sequence(
                    Tween.parallel(
                        Tween.scaleTo(m_group.transform, peakScale, m_transitionDuration),
                        Tween.fromTo(m_group.alpha, m_transitionAlpha, m_transitionDuration, update: v => m_group.alpha = v)
                    ),
                    Tween.invoke(() =>
                    {
                        // The number swaps here, between the two halves, while the label is
                        // enlarged and dim.
                        m_text.text = text;
                    }),
                    Tween.parallel(
                        Tween.scaleTo(m_group.transform, scale, m_transitionDuration),
                        Tween.fromTo(m_transitionAlpha, alpha, m_transitionDuration, update: v => m_group.alpha = v)
                    )
                );
                DoTween(seq);
            }
        }

        public void OnFailFlip()
        {
            DoEmptyTween();
        }

        public void OnSuccessFlip()
        {
            // The peak is relative to the current localScale, so it compounds whatever scale the
            // count has reached.
            var peakScale = Vector3.Scale(m_group.transform.localScale, m_successScale);
            var seq = Tween.sequence(
                Tween.parallel(
                    Tween.scaleTo(m_group.transform, peakScale, m_showDuration),
                    Tween.fromTo(m_group.alpha, m_successAlpha, m_showDuration, update: v => m_group.alpha = v),
                    Tween.fromTo(m_text.color, m_successColor, m_showDuration, update: v => m_text.color = v)
                ),
                Tween.delay(m_successDelay),
                Tween.fromTo(m_successAlpha, 0, m_hideDuration, update: v => m_group.alpha = v)
            );
            // Empty runs whether the success animation finishes or is cancelled by a later
            // DoTween, so colour and text are reset in both cases.
            seq.externComplete = Empty;
            seq.externCancel = Empty;
            DoTween(seq);
        }

        public void OnPerfectFlip()
        {
            DoEmptyTween();
        }

        private void DoEmptyTween()
        {     
            // Fades from whatever alpha the group has now down to 0.
            var tween = Tween.fromTo(m_group.alpha, 0, m_hideDuration, update: v => m_group.alpha = v);
            tween.externComplete = Empty;
            tween.externCancel = Empty;
            DoTween(tween);
        }

        private void Empty()
        {
            // X and Y become zero while Z stays 1, so the count-2 show tween grows the label from
            // nothing.
            m_group.transform.localScale = new Vector3(0, 0, 1);
            m_group.alpha = 0;
            m_text.text = string.Empty;
            m_text.color = m_initialColor;
        }

        private void DoTween(TweenBase tween)
        {
            // Cancelling first lets the old tween's Empty callback run before the new tween starts
            // and before any text is assigned.
            m_tween.Cancel();
            m_tween = tween;
            gameObject.StartTween(m_tween);
        }
    }
}
