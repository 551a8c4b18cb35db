/*
 * Scores one round. The caller drives the knife through Throw and Update, and each successful
 * landing becomes a ThrowInfo with the new score and its gold parts. Game subscribes to the
 * knife's events in its constructor and forwards failures unchanged.
 */
using Assets.game.model.knife;
using System;

namespace Assets.game.logic.playground.unity {
    /// <summary>
    /// One round with one knife: successful throws add flips to the score and fill ThrowInfo with
    /// the gold earned; a fail ends the round until Restart.
    /// </summary>
    public class Game {
        /// <summary>Every SCORE_STEP points of score give SCORE_STEP_GOLD extra gold.</summary>
        public const int SCORE_STEP = 10;
        public const int SCORE_STEP_GOLD = 5;

        /// <summary>
        /// Consecutive perfect landings; a non-perfect success or Restart resets it to 0, while a
        /// failed throw leaves it for Restart to clear.
        /// </summary>
        int m_perfectRow;

        public Game(KnifeDef knifeDef) {
            this.knifeDef = knifeDef;
            // The def needs at least one mode, because the first one is the starting mode.
            knifeMode = knifeDef.modes[0];
            knife = new Knife(knifeDef);
            knife.throwSuccess += OnThrowSuccess;
            knife.throwFail += deltaAngle => throwFail?.Invoke(deltaAngle);
        }

        public KnifeDef knifeDef { get; private set; }
        public Knife knife { get; private set; }
        public KnifeMode knifeMode { get; private set; }
        public int score { get; private set; }
        /// <summary>
        /// False while flying and after a fall, so a failed round needs Restart before the next
        /// throw.
        /// </summary>
        public bool canThrow { get { return knife.state == Knife.State.None || knife.state == Knife.State.Stuck; } }

        public event Action<KnifeMode> knifeModeChanged;
        public event Action<int> scoreChanged;
        public event Action<ThrowInfo> throwSuccess;
        public event Action<float> throwFail;

        public void SetKnifeMode(KnifeMode mode) {
            // Setting the current mode again raises no event.
            if(knifeMode == mode) {
                return;
            }
            knifeMode = mode;
            knifeModeChanged?.Invoke(mode);
        }

        public void Throw(float force) {
            // The mode is read at throw time, so a change made during flight applies from the next
            // throw.
            knife.Throw(force, knifeMode);
        }

        public void Update(float deltaTime) {
            knife.Update(deltaTime);
        }

        public void Restart() {
            m_perfectRow = 0;
            SetScore(0);
            knife.Reset();
        }

        void OnThrowSuccess(int flips, bool isPerfect, SkillType skill) {
            m_perfectRow = isPerfect ? m_perfectRow + 1 : 0;
            // Example: from score 8, three flips reach 11 and cross step 1.
            var step = (score + flips) / SCORE_STEP;
            var info = new ThrowInfo {
                flips = flips,
                perfectRow = m_perfectRow,
                skill = skill,
                extraStep = step > score / SCORE_STEP ? step : 0,
                flipsGold = flips,
                perfectGold = m_perfectRow,
            };
            info.extraStepGold = info.extraStep > 0 ? SCORE_STEP_GOLD : 0;
            // Example: 3 flips on the third perfect landing in a row with DoubleGold give
            // flipsGold 3, perfectGold 3 and skillGold 6.
            info.skillGold = skill == SkillType.DoubleGold ? info.flipsGold + info.perfectGold : 0;
            // The score is set after the step test, which needs the old score, so info.score then
            // holds the new one.
            SetScore(score + flips);
            info.score = score;
            throwSuccess?.Invoke(info);
        }

        void SetScore(int value) {
            score = value;
            scoreChanged?.Invoke(value);
        }
    }
}
