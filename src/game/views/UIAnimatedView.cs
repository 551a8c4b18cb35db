/*
 * Shows and hides the view by playing one animation and stopping the other. The returned future
 * completes after the animation's duration. A version counter makes sure a hide that finishes late
 * does not deactivate a view that was shown again in the meantime.
 */
using DraneTro.Async;
using DraneTro.Tweening.Unity;

namespace Assets.game.views {
    /// <summary>
    /// A view shown and hidden through its animations; without one it switches at once.
    /// </summary>
    public class UIAnimatedView<T> : UIView<T>, IAnimatedView {
        public UIAnimation m_showAnimation;
        public UIAnimation m_hideAnimation;

        private int m_version;

        /// <summary>
        /// The empty override keeps the view inactive after SetModel until Show is called.
        /// </summary>
        protected override void OnSetModel() {
        }

        public Future Show() {
            m_version++;
            gameObject.SetActive(true);
            return Play(m_showAnimation, m_hideAnimation);
        }

        public Future Hide() {
            if(!gameObject.activeSelf) {
                return Future.Value();
            }
            // A Show before the hide ends keeps the view active.
            var version = ++m_version;
            return Play(m_hideAnimation, m_showAnimation).Then(() => {
                if(version == m_version) {
                    gameObject.SetActive(false);
                }
            });
        }

        private static Future Play(UIAnimation animation, UIAnimation other) {
            // Stopping the opposite animation keeps a show and a hide from running at the same
            // time.
            if(other != null) {
                other.Stop();
            }
            if(animation == null) {
                return Future.Value();
            }
            animation.Play();
            // A zero or negative duration completes the future at once.
            return animation.duration > 0 ? Future.Delayed(animation.duration) : Future.Value();
        }
    }
}
