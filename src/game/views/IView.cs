/*
 * View interfaces: a rect transform and ResetModel for every view, SetModel for a typed model, and
 * a Hide that returns a future.
 */
using DraneTro.Async;
using UnityEngine;

namespace Assets.game.views {
    public interface IView {
        RectTransform rectTransform { get; }
        void ResetModel();
    }

    public interface IView<T> : IView {
        void SetModel(T model);
    }

    public interface IAnimatedView : IView {
        Future Hide();
    }
}
