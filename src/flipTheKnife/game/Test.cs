/*
 * Drives a SimpleGame from Unity through a scripted sequence of throws. Each frame, whenever the
 * game is frozen, the next force in m_forces is thrown with tuning copied from m_config. The
 * simulation advances in fixed 1/30 s steps fed from unscaled frame time, and the knife's rotation
 * at the end of each throw is appended to m_expectedRotation for throws not yet recorded.
 * OnDrawGizmos draws the knife polygon and the ground rectangle for inspection.
 */
using Assets.flipTheKnife.core.collisions;
using Assets.flipTheKnife.core.math;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.flipTheKnife.game
{
    public class Test : MonoBehaviour
    {
        /// <summary>
        /// Float step length for the time accumulator; FixedDT is the same value converted once for
        /// the game.
        /// </summary>
        private static readonly float DT = 1f / 30f;
        private static readonly Fixed FixedDT = new Fixed(DT);

        public PolygonSO knife;

        private SimpleGame m_game;
        private int m_currentThrow;
        public Config m_config = new Config();
        public Fixed[] m_forces;

        public List<Fixed> m_expectedRotation = new List<Fixed>();
        private float m_simulationTimer;

        private void Start()
        {
            m_game = new SimpleGame(new KnifeInfo()
            {
                vertices = knife.vertices,
            });

            m_game.throwOver += OnGameThrowOver;
        }

        private void OnDestroy()
        {
            m_game.throwOver -= OnGameThrowOver;
        }

        private void OnGameThrowOver(GameThrowResult result)
        {
            // m_currentThrow is already incremented when a throw starts, so during throw n it
            // equals n; a rotation is added only while fewer than n entries exist, so entries
            // already in the list stay as they are.
            if (m_expectedRotation.Count < m_currentThrow)
            {
                m_expectedRotation.Add(m_game.knifeRotation);
            }
        }

        private void OnDrawGizmos()
        {
            if (m_game != null)
            {
                DrawPoly(m_game.knifeShape, m_game.knifePosition, FixedQuaternion.CreateFromAxisAngle(FixedVector3.Forward, m_game.knifeRotation));

                DrawRectangle(m_game.groundShape, FixedVector2.Zero);
            }
        }

        private void Update()
        {
            // A new throw starts only once the previous one froze the knife, and stops when all
            // forces are used; a knife left Free is never thrown again, so the sequence halts
            // there.
            if (m_game.state == GameState.Freeze)
            {
                if (m_currentThrow < m_forces.Length)
                {
                    ThrowData data = new ThrowData()
                    {
                        rotationSpeed = m_config.rotationSpeed,
                        rotationSpeedDecrease = m_config.rotationSpeedDecrease,
                        rotationMinSpeed = m_config.rotationMinSpeed,
                        simulationSpeed = m_config.simulationSpeed,
                        gravity = m_config.gravity,
                    };

                    m_game.Throw(m_forces[m_currentThrow++], data);
                }
            }

            // Unscaled time keeps Time.timeScale out of the simulation; as many whole steps run as
            // fit, carrying the remainder. E.g. a 0.05 s frame runs one step and keeps about
            // 0.0167, so a second 0.05 s frame runs two.
            m_simulationTimer += Time.unscaledDeltaTime;
            while (m_simulationTimer >= DT)
            {
                m_simulationTimer -= DT;
                m_game.Update(FixedDT);
            }
        }

        private static void DrawRectangle(Rectangle rect, FixedVector2 pos)
        {
            if (rect != null)
            {
                // Min and Max are opposite corners; the other two corners mix their coordinates,
                // and the four lines trace the outline.
                FixedVector2 topLeft = pos + rect.Min;
                FixedVector2 topRight = pos + new FixedVector2(rect.Min.X, rect.Max.Y);

                FixedVector2 bottomRight = pos + rect.Max;
                FixedVector2 bottomLeft = pos + new FixedVector2(rect.Max.X, rect.Min.Y);

                Gizmos.DrawLine(UniVec(topLeft), UniVec(topRight));
                Gizmos.DrawLine(UniVec(topRight), UniVec(bottomRight));
                Gizmos.DrawLine(UniVec(bottomRight), UniVec(bottomLeft));
                Gizmos.DrawLine(UniVec(bottomLeft), UniVec(topLeft));
            }
        }

        private static void DrawPoly(PolygonShape poly, FixedVector2 pos, FixedQuaternion rot)
        {

            FixedVector2 center = poly.Center;

            if (poly != null && poly.Vertices.Length > 0)
            {
                // Joins each vertex to the previous one after rotating both around the polygon's
                // center and shifting them by pos.
                for (int x = 1; x < poly.Vertices.Length; x++)
                {
                    FixedVector2 a = pos +poly.Vertices[x - 1].Rotate(center, rot);
                    FixedVector2 b = pos +poly.Vertices[x].Rotate(center, rot);

                    Gizmos.DrawLine(UniVec(a), UniVec(b));
                }

                // Closes the outline with the edge from the last vertex back to the first.
                FixedVector2 lastA = pos + poly.Vertices[poly.Vertices.Length - 1].Rotate(center, rot);
                FixedVector2 lastB = pos + poly.Vertices[0].Rotate(center, rot);

                Gizmos.DrawLine(UniVec(lastA), UniVec(lastB));
            }
        }

        /// <summary>
        /// Converts to float for Unity drawing, with z fixed at 0.
        /// </summary>
        private static Vector3 UniVec(FixedVector2 vec)
        {
            return new Vector3(vec.X.ToSingle(), vec.Y.ToSingle(), 0);
        }

        /// <summary>
        /// Serialized for inspector editing; its values are copied into a new ThrowData on every
        /// throw, so edits take effect from the next throw.
        /// </summary>
        [System.Serializable]
        public class Config
        {
            public Fixed rotationSpeed;
            public Fixed rotationSpeedDecrease;
            public Fixed rotationMinSpeed;
            public Fixed simulationSpeed;
            public Fixed gravity;
        }
    }
}
