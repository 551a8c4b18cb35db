/*
 * Asset holding a knife outline as fixed-point vertices, which Test passes into SimpleGame.
 */
using Assets.flipTheKnife.core.math;
using UnityEngine;

namespace Assets.flipTheKnife.game
{
    [CreateAssetMenu]
    public sealed class PolygonSO : ScriptableObject
    {
        public PolygonCollider2D collider;
        public FixedVector2[] vertices;
    }
}
