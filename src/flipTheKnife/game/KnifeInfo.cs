/*
 * Pairs a knife's landing settings with the polygon vertices SimpleGame uses as its collision
 * shape.
 */
using Assets.flipTheKnife.core.math;
using System;

namespace Assets.flipTheKnife.game
{
    [Serializable]
    public class KnifeInfo
    {
        public KnifeProto proto;
        public FixedVector2[] vertices;
    }
}
