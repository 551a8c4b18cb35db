/*
 * An alert box model: title and message atoms, a positive and a negative button, each with text
 * and a click handler, and a close callback.
 */
using DraneTro.Async;

namespace Assets.game.views.alertBox {
    public interface IAlertBoxModel {
        IAtom<string> title { get; }
        IAtom<string> message { get; }
        IAlertButtonModel positive { get; }
        IAlertButtonModel negative { get; }
        void OnClose();
    }

    public interface IAlertButtonModel {
        IAtom<string> text { get; }
        void OnClick();
    }
}
