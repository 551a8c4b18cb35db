/*
 * Turns a press and hold into a tap throw. Holding a single touch swings force01 along a
 * per-knife-mode curve. Lifting after at least tapTime reports Throw with the force reached, and a
 * shorter press returns to None. force is derived from force01 by lerping between minForce and
 * maxForce.
 */
using Assets.game.model.knife;
using DraneTro.Async;
using System;
using UnityEngine;

namespace Assets.game.scenes.game.inputModules {
	public class StandaloneInputModule : IInputModule {
		readonly float m_minForce;
		readonly float m_maxForce;
		readonly StandaloneInputModuleSettings m_settings;
		bool m_active;

		float m_startTime;
		KnifeMode m_currentKnifeMode;
		StandaloneInputModuleSettings.Setting m_currentSettings;
		InputModuleState m_state;
		Atom<float> m_force01;

		public event Action<InputModuleState> stateChanged;

		public StandaloneInputModule(float minForce, float maxForce, StandaloneInputModuleSettings settings) {
			m_minForce = minForce;
			m_maxForce = maxForce;
			m_settings = settings;
			m_state = InputModuleState.None;
			m_force01 = Atom.Value(0f);
			force = Atom.Func(() => Mathf.Lerp(m_minForce, m_maxForce, force01.value));
		}

		public InputModuleType type { get { return InputModuleType.Tap; } }

		public InputModuleState state {
			get { return m_state; }
		}

		public IAtom<float> force { get; private set; }

		public IAtom<float> force01 { get { return m_force01; } }

		public void Update() {
			if(!m_active) {
				// Force is zeroed, and the state event raised, only on leaving a non-None state.
				if(m_state != InputModuleState.None) {
					m_force01.value = 0f;
					SetState(InputModuleState.None);
				}
				return;
			}
			// Without ignoreUI, a hold that moves over UI reads as None and cancels.
			switch(FingerUtils.GetFingerState()) {
				case FingerState.None:
					if(m_state != InputModuleState.None) {
						m_force01.value = 0f;
						SetState(InputModuleState.None);
					}
					break;
				case FingerState.Down:
					if(m_state == InputModuleState.None) {
						SetState(InputModuleState.Accelerating);
						m_startTime = Time.unscaledTime;
						// Settings are read once per press, so SetKnifeMode during a hold applies
						// from the next press. A mode without an entry makes GetSettings throw.
						m_currentSettings = m_settings.GetSettings(m_currentKnifeMode);
					}
					break;
				case FingerState.Up:
					if(m_state == InputModuleState.Accelerating) {
						var tooShort = Time.unscaledTime - m_startTime < m_settings.tapTime;
						// force01 keeps its last value here, so a Throw carries the force reached
						// while holding.
						SetState(tooShort ? InputModuleState.None : InputModuleState.Throw);
					}
					break;
				case FingerState.Pressed:
					if(m_state == InputModuleState.Accelerating) {
						var time = Time.unscaledTime - m_startTime;
						// Example: with a period of 1 s and 1.3 s held, PingPong gives 0.7. The
						// curve is sampled at 0.7 and the result is clamped to 0..1.
						time = Mathf.PingPong(time, m_currentSettings.period);
						time = m_currentSettings.curve.Evaluate(time / m_currentSettings.period);
						time = Mathf.Clamp01(time);
						m_force01.value = time;
					}
					break;
			}
		}

		public void Activate() {
			m_active = true;
		}

		public void Deactivate() {
			m_active = false;
		}

		public void SetKnifeMode(KnifeMode knifeMode) {
			m_currentKnifeMode = knifeMode;
		}

		bool SetState(InputModuleState state) {
			if(m_state == state) {
				return false;
			}
			m_state = state;
			if(stateChanged != null) {
				stateChanged(state);
			}
			return true;
		}
	}
}
