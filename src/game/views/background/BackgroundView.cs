using DraneTro.Async;
using UnityEngine;

namespace Assets.game.views.background {
    public interface IBackgroundModel {
        IAtom<bool> isGroundVisible { get; }
        IAtom<bool> isShadowVisible { get; }
    }

    public class BackgroundModel : IBackgroundModel {
        public IAtom<bool> isGroundVisible { get; set; }
        public IAtom<bool> isShadowVisible { get; set; }
    }

    /// <summary>
    /// A level's backdrop; each level names its own prefab of this view.
    /// </summary>
    public class BackgroundView : UIAnimatedView<IBackgroundModel> {
        public GameObject m_ground;
        public GameObject m_shadow;

        // The menu never calls Show, so the backdrop shows with its model.
        protected override void OnSetModel() {
            gameObject.SetActive(true);
        }

        protected override void Render() {
            m_ground.SetActive(model.isGroundVisible.value);
            m_shadow.SetActive(model.isShadowVisible.value);
        }
    }
}
