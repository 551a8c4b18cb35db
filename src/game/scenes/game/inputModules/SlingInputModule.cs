/*
 * Turns a single-touch pull and release into a sling throw. A touch that begins while idle starts
 * Accelerating and records start and end points. Moving updates the end point and the live force.
 * Lifting with force at or above minForce reports Throw. While Accelerating, the touch is read
 * with UI hits ignored, and isPointerPressed is computed from the state being Accelerating.
 */
using Assets.game.model.knife;
using DraneTro.Async;
using System;
using UnityEngine;

namespace Assets.game.scenes.game.inputModules {
	public class SlingInputModule : IPointerInputModule {
		readonly float m_referenceHeight;
		readonly float m_heightMultiplier;
		readonly float m_minForce;
		readonly float m_maxForce;
		bool m_active;

		Atom<InputModuleState> m_state;
		Atom<float> m_force;
		Atom<bool> m_isPointerPressed;
		Atom<Vector2> m_startPoint;
		Atom<Vector2> m_endPoint;

		public SlingInputModule(float referenceHeight, float heightMultiplier, float minForce, float maxForce) {
			this.m_referenceHeight = referenceHeight;
			this.m_heightMultiplier = heightMultiplier;
			this.m_minForce = minForce;
			this.m_maxForce = maxForce;
			m_state = Atom.New(next => next.GetValueOrDefault(InputModuleState.None), pingAnyway: false);
			m_isPointerPressed = Atom.New(next => m_state.value == InputModuleState.Accelerating, pingAnyway: false);
			m_startPoint = Atom.New(next => next.GetValueOrDefault(Vector2.zero), pingAnyway: false);
			m_endPoint = Atom.New(next => next.GetValueOrDefault(Vector2.zero), pingAnyway: false);
			m_force = Atom.Value(0f);
			force01 = Atom.Func(() => Mathf.InverseLerp(m_minForce, m_maxForce, m_force.value));
		}

		public IAtom<float> force01 { get; private set; }

		public IAtom<float> force { get { return m_force; } }

		public InputModuleState state {
			get { return m_state.value; }
		}

		public event Action<InputModuleState> stateChanged;

		public InputModuleType type { get { return InputModuleType.Sling; } }

		public IAtom<bool> isPointerPressed { get { return m_isPointerPressed; } }

		public IAtom<Vector2> startPoint { get { return m_startPoint; } }

		public IAtom<Vector2> endPoint { get { return m_endPoint; } }

		public void Update() {
			if(!m_active) {
				SetState(InputModuleState.None);
				m_force.value = 0f;
				return;
			}
			var state = m_state.value;
			// During a drag, UI hits are ignored so the touch is not lost when it crosses a UI
			// element.
			var isFingerIgnoreUI = state == InputModuleState.Accelerating;
			switch(FingerUtils.GetFingerState(isFingerIgnoreUI)) {
				case FingerState.None:
					// Losing the touch cancels any state and zeroes force. This also returns Throw
					// to None on the first frame after release.
					if(state != InputModuleState.None) {
						m_force.value = 0f;
						SetState(InputModuleState.None);
					}
					break;
				case FingerState.Down:
					if(state == InputModuleState.None) {
						SetState(InputModuleState.Accelerating);
						m_startPoint.value = Input.mousePosition;
						m_endPoint.value = Input.mousePosition;
					}
					break;
				case FingerState.Up:
					// A release below minForce stays Accelerating until the next touchless frame
					// resets it to None.
					if(state == InputModuleState.Accelerating) {
						m_endPoint.value = Input.mousePosition;
						m_force.value = GetForce(m_startPoint.value, m_endPoint.value);
						if(m_force.value >= m_minForce) {
							SetState(InputModuleState.Throw);
							return;
						}
					}
					break;
				case FingerState.Pressed:
					// The end point follows any held touch, but force is recomputed only while
					// Accelerating.
					m_endPoint.value = Input.mousePosition;
					if(state == InputModuleState.Accelerating) {
						m_force.value = GetForce(m_startPoint.value, m_endPoint.value);
					}
					break;
			}
		}

		/// <summary>
		/// Force comes from vertical pull alone. Example: referenceHeight 1920 on a 1080 px screen
		/// gives refPoint 0.5625, and a 90 px upward pull gives 90 / 0.5625 = 160, divided by 200 =
		/// 0.8, times heightMultiplier. Results below minForce become 0, and results above maxForce
		/// are capped.
		/// </summary>
		float GetForce(Vector2 startPoint, Vector2 endPoint) {
			var dir = endPoint - startPoint;
			float refPoint = Screen.height / m_referenceHeight;
			float force = (dir.y / refPoint) / 200f * m_heightMultiplier;
			if(force < m_minForce) {
				force = 0f;
			}
			if(force > m_maxForce) {
				force = m_maxForce;
			}
			return force;
		}

		public void Activate() {
			m_active = true;
		}

		public void Deactivate() {
			m_active = false;
		}

		public void SetKnifeMode(KnifeMode knifeMode) { }

		void SetState(InputModuleState state) {
			if(m_state.value == state) {
				return;
			}
			m_state.value = state;
			if(stateChanged != null) {
				stateChanged(state);
			}
		}
	}
}
