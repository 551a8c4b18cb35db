/*
 * Defines the scenes the router handles: each takes the App and supports Back.
 */
using DraneTro.Unity;

namespace Assets.game.scenes {
    internal interface IAppScene : IScene, IDroppable {
        void SetApp(App app);
        void Back();

    }
}
