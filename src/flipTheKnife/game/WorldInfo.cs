/*
 * Opposite corners of the ground rectangle SimpleGame collides the knife against.
 */
using Assets.flipTheKnife.core.math;
using System;

namespace Assets.flipTheKnife.game
{
    [Serializable]
    public class WorldInfo
    {
        public FixedVector2 groundMin;
        public FixedVector2 groundMax;
    }
}
