/*
 * Draws the drag pointer while the model reports it pressed; otherwise it hides m_root. It
 * converts the start and end screen points into m_root's local space using the camera cached in
 * Activate. It then places the two end markers and spaces the m_line markers between them.
 */
using DraneTro.Async;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.game.views.game
{
    public class GamePointerView : UIView<IGamePointerViewModel>
    {
        public RectTransform m_root;
        public RectTransform m_startPoint;
        public RectTransform m_endPoint;
        public RectTransform[] m_line;

        private Camera m_camera;

        protected override void Activate()
        {
            base.Activate();
            m_camera = Camera.main;
        }
        protected override void Render()
        {
            base.Render();
            var pressed = model.isPointerPressed.value;
            if (!pressed)
            {
                m_root.gameObject.SetActive(false);
                return;
            }

            var sp = model.pointerStartPoint.value;
            var ep = model.pointerEndPoint.value;
            Vector2 localSp;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(m_root, sp, m_camera, out localSp))
            {
                m_startPoint.anchoredPosition = localSp;
            }

            Vector2 localEp;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(m_root, ep, m_camera, out localEp))
            {
                m_endPoint.anchoredPosition = localEp;
            }

            var delta = localEp - localSp;
            for (int i = 0; i < m_line.Length; i++)
            {
                // Each marker sits at the centre of one of m_line.Length equal segments. With 4
                // markers the fractions are 0.125, 0.375, 0.625 and 0.875, so no marker lands on
                // an end point.
                var p = localSp + delta * ((0.5f + i) / m_line.Length);
                m_line[i].anchoredPosition = p;
            }
            m_root.gameObject.SetActive(true);
        }
    }
}
