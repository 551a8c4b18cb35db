/*
 * Simulates one knife throw in fixed-point math as a small state machine. Throw lifts a frozen
 * knife into Flying with an upward velocity, and each Update integrates position, gravity and a
 * decaying spin; once vertical velocity stops being positive the knife is Falling. Ground contact
 * is tested against a rectangle on every step, but only while Falling does it end the throw: the
 * landing tilt is scored against the proto's limits, and the knife then either freezes and raises
 * throwOver or goes Free. Every state change passes through SetState, which raises stateChanged.
 */
using Assets.flipTheKnife.core.collisions;
using Assets.flipTheKnife.core.math;

namespace Assets.flipTheKnife.game
{
    public class SimpleGame
    {
        private readonly KnifeProto m_proto;
        private GameState m_state;
        private FixedVector2 m_knifePosition;
        private FixedVector2 m_knifeVelocity;
        private Fixed m_knifeRotation;

        /// <summary>
        /// Multiplies every dt in Update; Throw sets it from ThrowData and Collide puts it back to
        /// One.
        /// </summary>
        private Fixed m_simulationSpeed = Fixed.One;

        private Fixed m_rotationSpeed;
        private Fixed m_rotationDecrease = Fixed.Zero;
        private Fixed m_rotationMinSpeed = Fixed.Zero;

        private FixedVector2 m_gravity;

        private Fixed m_rotationAfterThrow;
        private Fixed m_flipRotation;

        private PolygonShape m_knifeShape;
        private Rectangle m_groundShape;


        /// <summary>
        /// Uses the default world, whose ground top edge lies at y = 0.
        /// </summary>
        public SimpleGame(KnifeInfo knifeInfo)
            : this(knifeInfo, GetDefaultWorldInfo())
        {
        }

        /// <summary>
        /// Builds the collision shapes from the knife's vertices and the world's ground corners.
        /// </summary>
        public SimpleGame(KnifeInfo knifeInfo, WorldInfo worldInfo)
            : this(knifeInfo.proto, new PolygonShape(knifeInfo.vertices), new Rectangle(worldInfo.groundMin, worldInfo.groundMax))
        {
        }

        public SimpleGame(KnifeProto proto, PolygonShape knifeShape, Rectangle groundShape)
        {
            m_proto = proto;
            m_knifeShape = knifeShape;
            m_groundShape = groundShape;
        }


        public event GameStateChanged stateChanged;
        public event GameThrowOver throwOver;

        public GameState state => m_state;
        public FixedVector2 knifePosition => m_knifePosition;
        public Fixed knifeRotation => m_knifeRotation;

        public PolygonShape knifeShape => m_knifeShape;
        public Rectangle groundShape => m_groundShape;


        /// <summary>
        /// Puts the knife at the origin with no rotation or velocity and freezes it; spin settings
        /// stay until the next Throw replaces them, and stateChanged fires only if the game was not
        /// already frozen.
        /// </summary>
        public void Reset()
        {
            m_knifeRotation = Fixed.Zero;
            m_knifePosition = FixedVector2.Zero;
            m_knifeVelocity = FixedVector2.Zero;

            SetState(GameState.Freeze);
        }

        /// <summary>
        /// Ignored unless frozen, so a knife in flight can't be thrown again. The knife leaves
        /// straight up with speed force, gravity acts on Y only, and the rotation carries on from
        /// wherever the last throw ended.
        /// </summary>
        public void Throw(Fixed force, ThrowData data)
        {
            if (m_state != GameState.Freeze)
                return;


            m_rotationSpeed = data.rotationSpeed;
            m_rotationDecrease = data.rotationSpeedDecrease;
            m_rotationMinSpeed = data.rotationMinSpeed;

            m_gravity = new FixedVector2(Fixed.Zero, data.gravity);

            m_simulationSpeed = data.simulationSpeed;

            m_knifeVelocity = new FixedVector2(Fixed.Zero, force);

            SetState(GameState.Flying);
        }

        /// <summary>
        /// Only Flying and Falling move the knife, so Freeze and Free leave it where it is.
        /// </summary>
        public void Update(Fixed dt)
        {
            dt *= m_simulationSpeed;

            switch (m_state)
            {
                case GameState.Flying:

                    UpdatePosition(dt);

                    // After the apex, when vertical velocity is zero or negative, the knife
                    // becomes Falling; only from then can ground contact end the throw.
                    if (m_knifeVelocity.Y <= Fixed.Zero)
                        Fall();

                    break;

                case GameState.Falling:

                    UpdatePosition(dt);

                    break;
            }
        }

        /// <summary>
        /// One explicit Euler step: position moves by the velocity from the start of the step and
        /// velocity then gains gravity*dt. Spin speed first drops by rotationDecrease*dt but never
        /// below rotationMinSpeed. E.g. speed 720, decrease 600, dt 1/30: 720 - 20 = 700, so this
        /// step turns about 23.3.
        /// </summary>
        private void UpdatePosition(Fixed dt)
        {
            m_rotationSpeed -= m_rotationDecrease * dt;
            if (m_rotationSpeed < m_rotationMinSpeed)
                m_rotationSpeed = m_rotationMinSpeed;

            Fixed rotationOffset = m_rotationSpeed * dt;
            m_rotationAfterThrow += rotationOffset;
            m_flipRotation += rotationOffset;

            Fixed currentRotation = m_knifeRotation + rotationOffset;
            FixedVector2 currentPosition = m_knifePosition + m_knifeVelocity * dt;
            FixedVector2 currentVelocity = m_knifeVelocity + m_gravity * dt;

            FixedQuaternion rotation = FixedQuaternion.CreateFromAxisAngle(FixedVector3.Forward, currentRotation);

            // Measures the overlap between the ground, placed at the origin, and the knife at its
            // new position and rotation along the vertical axis; null means no contact.
            Fixed? nullableOffset = Shape.IntersectMTVAlongAxis(m_groundShape, m_knifeShape, FixedVector2.Zero, currentPosition, rotation, new FixedVector2(Fixed.Zero, Fixed.One));
            // A negative offset is applied as an upward push so the knife rests on the ground
            // instead of sinking in; a positive one is not applied but still counts as contact.
            if (nullableOffset.HasValue && nullableOffset.Value < Fixed.Zero)
                currentPosition -= new FixedVector2(Fixed.Zero, nullableOffset.Value);

            m_knifeRotation = currentRotation;
            m_knifePosition = currentPosition;
            m_knifeVelocity = currentVelocity;

            // Wraps by at most 360 per step, so it stays below 360 only while one step turns less
            // than a full circle.
            if (m_flipRotation >= 360)
                m_flipRotation -= 360;

            // Runs after the new pose is stored, so Collide scores the pushed-out rotation; while
            // Flying, Collide returns at once.
            if (nullableOffset.HasValue)
                Collide();
        }

        /// <summary>
        /// Scores a landing, only while Falling. The rotation is checked once per side, each turned
        /// a further angleOffset; left keeps the smallest tilt among negative angles and right the
        /// smallest among zero or positive ones, both starting at 180. E.g. sides = 2 gives
        /// angleOffset 180, so a knife at 170 is also checked as 350 passed through
        /// NormalizeAngle180.
        /// </summary>
        private void Collide()
        {
            if (m_state != GameState.Falling)
                return;

            // Later Update calls run at normal speed until the next Throw sets a new speed.
            m_simulationSpeed = Fixed.One;

            // Integer division: sides 1 gives 360, so only the knife's own angle is checked; sides
            // 7 gives 51, not 51.43.
            int angleOffset = 360 / m_proto.sides; // angle offset to north within side or height
            m_knifeRotation = FixedMath.NormalizeAngle180(m_knifeRotation);

            Fixed left = 180;
            Fixed right = 180;

            for (int i = 0; i < m_proto.sides; i++)
            {
                Fixed rotation = FixedMath.NormalizeAngle180(m_knifeRotation + angleOffset * i);

                if (rotation < 0)
                    left = FixedMath.Min(-rotation, left);
                else
                    right = FixedMath.Min(rotation, right);
            }

            SkillType skill = SkillType.None;

            // A tilt equal to a limit fails; a left tilt need only beat the left limit and a right
            // tilt the right one.
            bool success = left < m_proto.successDeflectionLeft || right < m_proto.successDeflectionRight;

            // Skill limits are tried only after the plain limit failed, and passing them sets the
            // matching skill flag.
            if (!success && m_proto.hasSkillSuccessDeflection)
            {
                bool skillSuccess = left < m_proto.skillSuccessDeflectionLeft || right < m_proto.skillSuccessDeflectionRight;
                if (skillSuccess)
                {
                    skill |= SkillType.SuccessDeflection;
                    success = true;
                }
            }

            // Judged apart from success; if success is false the knife is freed and perfect is
            // never reported.
            bool perfect = left < m_proto.perfectDeflectionLeft || right < m_proto.perfectDeflectionRight;

            if (!perfect && m_proto.hasSkillPerfectDeflection)
            {
                bool skillPerfect = left < m_proto.skillPerfectDeflectionLeft || right < m_proto.skillPerfectDeflectionRight;
                if (skillPerfect)
                {
                    skill |= SkillType.PerfectDeflection;

                    perfect = true;
                }
            }

            // An unaccepted landing frees the knife; an accepted one freezes it and ends the throw.
            if (!success)
            {
                Free();
            }
            else
            {
                Freeze();
                // Only skill and perfectRow are set, so flips, score, extraStep and every gold
                // field stay zero.
                throwOver?.Invoke(new GameThrowResult() { skill = skill, perfectRow = perfect ? 1 : 0 });
            }
        }

        private void Fall()
        {
            SetState(GameState.Falling);
        }

        private void Free()
        {
            SetState(GameState.Free);
        }

        /// <summary>
        /// Unlike Free, also clears spin speed and velocity along with the state change.
        /// </summary>
        private void Freeze()
        {
            SetState(GameState.Freeze);

            m_rotationSpeed = Fixed.Zero;
            m_knifeVelocity = FixedVector2.Zero;
        }

        /// <summary>
        /// Raises stateChanged only on a real change; setting the current state again does nothing.
        /// </summary>
        private void SetState(GameState state)
        {
            if (m_state == state)
                return;

            m_state = state;

            stateChanged?.Invoke(m_state);
        }

        private static WorldInfo GetDefaultWorldInfo()
        {
            // Ground spans x -500..500 and y -1000..0, so its top edge is y = 0, where a reset
            // knife starts.
            return new WorldInfo()
            {
                groundMin = new FixedVector2(-500, -1000),
                groundMax = new FixedVector2(500, 0)
            };
        }
    }
}
