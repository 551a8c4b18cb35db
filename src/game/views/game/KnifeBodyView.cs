/*
 * Drives a knife's 2D rigidbody from events on a Knife model. Init stores the cached components
 * and offset, subscribes to the knife's reset, throw, success, fail and move events, and computes
 * the knife's local centre. During a throw the body is kinematic and Move places it from
 * physics-model frames. A successful throw freezes the knife, and a failed one makes it dynamic
 * and knocks it upward with a random impulse and a deviation-based spin. Reset puts the knife back
 * at its start pose.
 */
using Assets.game.logic.playground.common;
using Assets.game.logic.playground;
using Assets.game.logic.playground.unity;
using Assets.game.model.knife;
using UnityEngine;

namespace Assets.game.views.game
{
    public class KnifeBodyView : MonoBehaviour
    {
        /// <summary>
        /// Converts every collider vertex to world space and keeps the one with the lowest Y. It
        /// returns that vertex's X and Z with Y replaced by m_worldDiviation.y. Needs a non-empty
        /// polygon, and Awake must have run.
        /// </summary>
        public Vector3 GetCollisionPoint()
        {
            var points = m_poly.points;
            var lowest = LocalPointToWorldSpace(points[0]);
            foreach (var colliderPoint in points)
            {
                var newPoint = LocalPointToWorldSpace(colliderPoint);
                if (newPoint.y < lowest.y)
                {
                    lowest = newPoint;
                }
            }

            return new Vector3(lowest.x, m_worldDiviation.y, lowest.z);
        }

        private Vector3 LocalPointToWorldSpace(Vector2 point)
        {
            return transform.TransformPoint(new Vector3(point.x, point.y));
        }

        private CachedComponents m_cc;
        private KnifeDef m_def;
        private Knife m_knife;
        /// <summary>
        /// X gives the local X used on reset; Y is the collision-point height and is also added to
        /// the target position in Move.
        /// </summary>
        private Vector2 m_worldDiviation;
        /// <summary>
        /// The knife centre as an offset from this transform's position, before rotation.
        /// </summary>
        private Vector2 m_localCenter;
        private Transform m_bladeSide;
        private Transform m_handleSide;
        private PolygonCollider2D m_poly;

        public void Init(Knife knife, CachedComponents cc, Vector2 worldDiviation)
        {
            m_worldDiviation = worldDiviation;
            m_knife = knife;
            m_def = m_knife.def;
            m_cc = cc;
            // This switches on automatic 2D physics simulation globally, not just for this knife.
            Physics2D.autoSimulation = true;
            m_knife.onReset += ResetBody;
            m_knife.throwing += OnThrowKnife;
            m_knife.throwSuccess += Knife_throwSuccess;
            m_knife.throwFail += Free;
            m_knife.moved += Knife_moved;
            m_bladeSide = m_cc.transform.Find("bladeSide");
            m_handleSide = m_cc.transform.Find("handleSide");
            // Must come after the bladeSide and handleSide lookups, since the centre calculation
            // uses them.
            m_localCenter = CalcilateCenterOfKnife();
        }

        private Vector2 CalcilateCenterOfKnife()
        {
            var center = Vector2.zero;
            if (m_bladeSide != null && m_handleSide != null)
            {
                // The midpoint of the two child markers, taken relative to this transform's
                // position in world units.
                center = ((Vector2)m_bladeSide.position + (Vector2)m_handleSide.position)/2 - (Vector2)transform.position;
            }
            else {
                // Fallback: the centre is the midpoint of the two polygon points farthest apart,
                // scaled by lossyScale.x. For example, points (0,-1) and (0,3) at scale 0.5 are 2
                // apart, giving a centre of (0, 0.5).
                var poly = GetComponent<PolygonCollider2D>();

                var points = poly.points;
                var scale = transform.lossyScale.x;

                var maxDist = 0.0f;
                foreach (var point in points)
                {
                    foreach (var other in points)
                    {
                        var dist = Vector2.Distance(point, other) * scale;
                        if (dist > maxDist)
                        {
                            maxDist = dist;
                            center = (point + other) * scale / 2;
                        }
                    }
                }
            }
            return center;
        }

        private void Knife_moved(KnifePhysicsModel.Frame frame)
        {
            Move(frame);
        }

        private void Knife_throwSuccess(int flips, bool isPerfect, SkillType skill)
        {
            Freeze();
        }

        private Vector2 KnifeCenter
        {
            get
            {
                // Rotates the local centre by the current rotation and adds the position to get
                // the world centre.
                return transform.position + transform.rotation*m_localCenter;
            }
        }

        public Transform BladeSide
        {
            get
            {
                return m_bladeSide;
            }
        }

        private void Awake()
        {
            m_poly = GetComponent<PolygonCollider2D>();
        }

        public void OnThrowKnife()
        {
            m_cc.rigidbody2D.constraints = RigidbodyConstraints2D.None;
            m_cc.rigidbody2D.bodyType = RigidbodyType2D.Kinematic;
        }

        public void ResetBody()
        {
            m_cc.gameObject.SetActive(false);
            // Local X comes from m_worldDiviation.x, while Y and Z are zero.
            m_cc.transform.localPosition = Vector3.zero + new Vector3(m_worldDiviation.x, 0, 0);
            m_cc.transform.localRotation = Quaternion.identity;
            Freeze();
            m_cc.gameObject.SetActive(true);

            // Freeze has already called SetKinematic; this repeats it after reactivation.
            SetKinematic();
        }

        public void SetKinematic()
        {
            m_cc.rigidbody2D.simulated = true;
            m_cc.rigidbody2D.bodyType = RigidbodyType2D.Kinematic;
        }

        private void Free(float deviation)
        {
            m_cc.rigidbody2D.simulated = true;
            m_cc.rigidbody2D.bodyType = RigidbodyType2D.Dynamic;
            // A uniform angle between 120° and 60° gives a direction always pointing upward within
            // 30° of vertical, with length bounceMultiplier × 1.1.
            var angle = Mathf.Lerp(Mathf.PI * 2f/3f, Mathf.PI * 1f / 3f, UnityEngine.Random.value);
            var dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
            dir *= m_def.bounceMultiplier * 1.1f;
            m_cc.rigidbody2D.constraints = RigidbodyConstraints2D.None;
            // Velocities are cleared so the impulse alone sets the new motion.
            m_cc.rigidbody2D.velocity = Vector2.zero;
            m_cc.rigidbody2D.angularVelocity = 0;
            m_cc.rigidbody2D.gravityScale = 1.7F;
            m_cc.rigidbody2D.AddForce(dir, ForceMode2D.Impulse);
            float factor = 0.01f;
            // Spin is proportional to the deviation; for example, deviation 50 gives a torque
            // impulse of 0.5.
            m_cc.rigidbody2D.AddTorque(deviation * factor, ForceMode2D.Impulse);
        }

        private void OnThowSucces()
        {

        }

        private void Freeze()
        {
            // Locks X position and rotation, leaving Y movement free.
            m_cc.rigidbody2D.constraints = RigidbodyConstraints2D.FreezePositionX | RigidbodyConstraints2D.FreezeRotation;
            m_cc.rigidbody2D.velocity = Vector2.zero;
            m_cc.rigidbody2D.angularVelocity = 0;
            SetKinematic();
        }

        void FixCenterOfMassDiviation(float dt)
        {
            var c = m_cc.rigidbody2D.worldCenterOfMass;
            // Shifts the body toward world X = 0 by a step proportional to the centre of mass's X
            // and dt.
            m_cc.rigidbody2D.position += Vector2.left * c.x * dt;
        }

        public void Move(KnifePhysicsModel.Frame frame)
        {
            m_cc.transform.rotation = Quaternion.Euler(0, 0, frame.angle);
            // The shift is the target (0, senterOfMassY) + m_worldDiviation minus KnifeCenter, and
            // rotation is set before KnifeCenter is read. For example, target (0.2, 3) with centre
            // (0.5, 2.5) moves the knife by (-0.3, 0.5).
            var centerDiv = new Vector2(0, frame.senterOfMassY) + m_worldDiviation - KnifeCenter;
            m_cc.transform.position = m_cc.transform.position + (Vector3)centerDiv;
        }
    }
}
