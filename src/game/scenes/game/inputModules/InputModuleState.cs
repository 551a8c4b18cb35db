/*
 * Enumerations for a gesture's state, the kind of input module, and a finger's phase.
 */
namespace Assets.game.scenes.game.inputModules {
	public enum InputModuleState {
		None,
		Accelerating,
		Throw
	}

	public enum InputModuleType {
		Tap,
		Swipe,
		Sling
	}

	public enum FingerState {
		None,
		Down,
		Up,
		Pressed
	}
}
