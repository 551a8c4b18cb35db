/*
 * Turns a mouse-button press and release into a swipe throw. Force is the vertical drag distance,
 * scaled to a reference screen height, divided by the drag time in milliseconds and multiplied by
 * heightMultiplier. A release reaching minForce is capped at maxForce and reported as Throw.
 * stateChanged fires only when the state actually changes.
 */
using Assets.game.model.knife;
using DraneTro.Async;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.game.scenes.game.inputModules {
	public class MobileInputModule : IInputModule {
		readonly float m_referenceHeight;
		readonly float m_heightMultiplier;
		readonly float m_minForce;
		readonly float m_maxForce;

		bool m_active;
		Vector2 m_touchStartPoint;
		float m_touchStartTime;
		float m_touchDragTime;
		InputModuleState m_state;
		Atom<float> m_force;

		public MobileInputModule(float referenceHeight, float heightMultiplier, float minForce, float maxForce) {
			this.m_referenceHeight = referenceHeight;
			this.m_heightMultiplier = heightMultiplier;
			this.m_minForce = minForce;
			this.m_maxForce = maxForce;
			m_state = InputModuleState.None;
			m_force = Atom.Value(0f);
			// Mathf.InverseLerp clamps to 0..1, so a force at or below minForce reads as 0 and
			// maxForce reads as 1.
			force01 = Atom.Func(() => Mathf.InverseLerp(m_minForce, m_maxForce, m_force.value));
		}

		public IAtom<float> force01 { get; private set; }

		public IAtom<float> force { get { return m_force; } }

		public InputModuleState state {
			get { return m_state; }
		}

		public event Action<InputModuleState> stateChanged;

		public InputModuleType type { get { return InputModuleType.Swipe; } }

		public void Update() {
			// While inactive, the module reports None and zero force every frame.
			if(!m_active) {
				SetState(InputModuleState.None);
				m_force.value = 0f;
				return;
			}
			var mouseDown = Input.GetMouseButtonDown(0);
			if(mouseDown) {
				if(!EventSystem.current.IsPointerOverGameObject()) {
					m_touchStartPoint = Input.mousePosition;
					m_touchStartTime = Time.unscaledTime;
				}
			} else if(Input.GetMouseButtonUp(0) && !EventSystem.current.IsPointerOverGameObject()) {
				var touchEndPoint = (Vector2)Input.mousePosition;
				Vector2 vectorMouse = touchEndPoint - m_touchStartPoint;
				m_touchDragTime = Time.unscaledTime - m_touchStartTime;
				float refPoint = Screen.height / m_referenceHeight;
				// Example: referenceHeight 1920 on a 1080 px screen gives refPoint 0.5625. A 270
				// px upward drag over 0.3 s then gives 270 / 0.5625 = 480, divided by 300 = 1.6,
				// times heightMultiplier.
				m_force.value = (vectorMouse.y / refPoint) / (m_touchDragTime * 1000) * m_heightMultiplier;
				if(m_force.value >= m_minForce) {
					m_force.value = Mathf.Min(m_force.value, m_maxForce);
					SetState(InputModuleState.Throw);
					return;
				}
			}
			// Every frame without a qualifying release ends here, so Throw lasts only the release
			// frame and Accelerating is never reported.
			m_force.value = 0f;
			SetState(InputModuleState.None);
		}

		public void Activate() {
			m_active = true;
		}

		public void Deactivate() {
			m_active = false;
		}

		public void SetKnifeMode(KnifeMode knifeMode) { }

		void SetState(InputModuleState state) {
			if(m_state == state) {
				return;
			}
			m_state = state;
			if(stateChanged != null) {
				stateChanged(state);
			}
		}
	}
}
