using Assets.game.logic.playground.common;
using Assets.game.model.knife;
using System;

namespace Assets.game.logic.playground.unity {
    /// <summary>
    /// One knife's throws: it flies along its physics model, raising moved each frame, and is
    /// judged on landing by how far its angle is from upright.
    /// </summary>
    public class Knife {
        public enum State {
            None,
            Flying,
            Stuck,
            Fallen
        }

        KnifePhysicsModel m_model;
        float m_time;

        public Knife(KnifeDef def) {
            this.def = def;
        }

        public KnifeDef def { get; private set; }
        public State state { get; private set; }

        public event Action<State> stateChanged;
        public event Action onReset;
        public event Action throwing;
        public event Action<int, bool, SkillType> throwSuccess;
        public event Action<float> throwFail;
        public event Action<KnifePhysicsModel.Frame> moved;

        public void Reset() {
            SetState(State.None);
            onReset?.Invoke();
        }

        public void Throw(float force, KnifeMode mode) {
            m_model = new KnifePhysicsModel(force, mode);
            m_time = 0;
            SetState(State.Flying);
            throwing?.Invoke();
        }

        public void Update(float deltaTime) {
            if(state != State.Flying) {
                return;
            }
            // The last frame is clamped to the landing time, so the result depends on the force only.
            m_time = Math.Min(m_time + deltaTime, m_model.duration);
            var frame = m_model.Evaluate(m_time);
            moved?.Invoke(frame);
            if(m_time >= m_model.duration) {
                Land(frame.angle);
            }
        }

        /// <summary>
        /// A landing within successDeviation of upright after at least one flip sticks; within
        /// perfectDeviation it is perfect and fires the knife's skill. Example: 735 degrees is 2
        /// flips, 15 off.
        /// </summary>
        void Land(float angle) {
            var deviation = MathUtils.NormalizeAngle180(angle);
            var flips = (int)Math.Round(angle / 360);
            if(flips > 0 && Math.Abs(deviation) <= def.successDeviation) {
                var perfect = Math.Abs(deviation) <= def.perfectDeviation;
                SetState(State.Stuck);
                throwSuccess?.Invoke(flips, perfect, perfect ? def.skill : SkillType.None);
            } else {
                SetState(State.Fallen);
                throwFail?.Invoke(deviation);
            }
        }

        void SetState(State value) {
            if(state == value) {
                return;
            }
            state = value;
            stateChanged?.Invoke(value);
        }
    }
}
