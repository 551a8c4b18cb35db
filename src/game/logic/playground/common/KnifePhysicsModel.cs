using Assets.game.model.knife;

namespace Assets.game.logic.playground.common {
    /// <summary>
    /// A throw straight up: force is the launch speed, the knife spins at its mode's speed and
    /// lands back at height 0 after duration seconds.
    /// </summary>
    public class KnifePhysicsModel {
        public const float GRAVITY = 40f;
        /// <summary>Degrees per second for each speed number, so speed 2 spins at 1080.</summary>
        public const float SPIN_PER_SPEED = 540f;

        public struct Frame {
            public float angle;
            public float senterOfMassY;
        }

        readonly float m_force;
        readonly float m_spin;

        public KnifePhysicsModel(float force, KnifeMode mode) {
            m_force = force;
            m_spin = SPIN_PER_SPEED * (int)mode;
            duration = 2 * force / GRAVITY;
        }

        public float duration { get; private set; }

        public Frame Evaluate(float time) {
            return new Frame { angle = m_spin * time, senterOfMassY = m_force * time - GRAVITY * time * time / 2 };
        }
    }
}
