/*
 * Landing tilt limits read by SimpleGame.Collide and compared strictly; the skill limits are tried
 * only when their flag is set and the plain limit failed. sides gives how many evenly spaced
 * orientations count as upright.
 */
using Assets.flipTheKnife.core.collisions;
using Assets.flipTheKnife.core.math;

namespace Assets.flipTheKnife.game
{
    public class KnifeProto
    {
        public int sides = 1;

        public int successDeflectionLeft;
        public int successDeflectionRight;

        public int perfectDeflectionLeft;
        public int perfectDeflectionRight;

        public bool hasSkillSuccessDeflection;

        public int skillSuccessDeflectionLeft;
        public int skillSuccessDeflectionRight;

        public bool hasSkillPerfectDeflection;

        public int skillPerfectDeflectionLeft;
        public int skillPerfectDeflectionRight;
    }
}
