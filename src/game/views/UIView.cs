using System;
using DraneTro.Async;
using UnityEngine;

namespace Assets.game.views {
    /// <summary>
    /// A view bound to one model: SetModel activates and renders it, and it renders again whenever
    /// an atom read in Render changes, until ResetModel.
    /// </summary>
    public class UIView<T> : MonoBehaviour, IView<T> {
        private IDisposable m_watch;

        public T model { get; private set; }

        public RectTransform rectTransform {
            get { return (RectTransform)transform; }
        }

        protected virtual void Awake() {
        }

        public void SetModel(T model) {
            StopRender();
            this.model = model;
            OnSetModel();
            Activate();
            m_watch = Atom.Track(Render);
        }

        public void ResetModel() {
            StopRender();
            Deactivate();
            model = default(T);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// A plain view shows itself with its model; an animated view waits for Show.
        /// </summary>
        protected virtual void OnSetModel() {
            gameObject.SetActive(true);
        }

        protected virtual void Activate() {
        }

        protected virtual void Deactivate() {
        }

        protected virtual void Render() {
        }

        private void StopRender() {
            if(m_watch != null) {
                m_watch.Dispose();
                m_watch = null;
            }
        }
    }
}
