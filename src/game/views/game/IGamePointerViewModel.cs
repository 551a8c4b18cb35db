/*
 * Pointer state as atoms: whether it is pressed, plus start and end points; the class is a
 * settable holder for the read-only interface.
 */
using DraneTro.Async;
using UnityEngine;

namespace Assets.game.views.game {
    public interface IGamePointerViewModel {
        IAtom<bool> isPointerPressed { get; }
        IAtom<Vector2> pointerStartPoint { get; }
        IAtom<Vector2> pointerEndPoint { get; }
    }

    public class GamePointerViewModel : IGamePointerViewModel {
        public IAtom<bool> isPointerPressed { get; set; }
        public IAtom<Vector2> pointerStartPoint { get; set; }
        public IAtom<Vector2> pointerEndPoint { get; set; }
    }
}
