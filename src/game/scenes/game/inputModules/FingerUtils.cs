using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.game.scenes.game.inputModules {
	public static class FingerUtils {
		public static FingerState GetFingerState(bool ignoreUI = false) {
			// Zero or several touches count as no input, so a second finger cancels the gesture.
			if(Input.touchCount != 1) {
				return FingerState.None;
			}
			// Checks the touch's finger id against the UI; ignoreUI lets a drag already in progress
			// continue over UI elements.
			if(!ignoreUI && EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId)) {
				return FingerState.None;
			}
			switch(Input.GetTouch(0).phase) {
				case TouchPhase.Began:
					return FingerState.Down;
				case TouchPhase.Ended:
					return FingerState.Up;
				case TouchPhase.Canceled:
					return FingerState.None;
				case TouchPhase.Moved:
				case TouchPhase.Stationary:
					return FingerState.Pressed;
			}
			// Reached only if Unity reports a touch phase not listed above.
			throw new System.InvalidProgramException();
		}
	}
}
