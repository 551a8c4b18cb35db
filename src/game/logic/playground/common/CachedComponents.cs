using UnityEngine;

namespace Assets.game.logic.playground.common {
    /// <summary>
    /// The knife body's object with its transform and physics body, looked up once.
    /// </summary>
    public class CachedComponents {
        public readonly GameObject gameObject;
        public readonly Transform transform;
        public readonly Rigidbody2D rigidbody2D;

        public CachedComponents(GameObject gameObject) {
            this.gameObject = gameObject;
            transform = gameObject.transform;
            rigidbody2D = gameObject.GetComponent<Rigidbody2D>();
        }
    }
}
