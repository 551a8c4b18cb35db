using Assets.game.model.knife;
using DraneTro.Async;
using System;
using UnityEngine;

namespace Assets.game.scenes.game.inputModules {
	/// <summary>
	/// A throw gesture read once per frame by Update: Accelerating while it builds, Throw when it
	/// fires with force.
	/// </summary>
	public interface IInputModule {
		IAtom<float> force01 { get; }
		IAtom<float> force { get; }
		InputModuleState state { get; }
		event Action<InputModuleState> stateChanged;
		InputModuleType type { get; }
		void Update();
		void Activate();
		void Deactivate();
		void SetKnifeMode(KnifeMode knifeMode);
	}

	/// <summary>
	/// A gesture with a drawn drag from startPoint to endPoint while the pointer is pressed.
	/// </summary>
	public interface IPointerInputModule : IInputModule {
		IAtom<bool> isPointerPressed { get; }
		IAtom<Vector2> startPoint { get; }
		IAtom<Vector2> endPoint { get; }
	}
}
