/*
 * Exposes the game's knife mode and score, and a knife's state, as atoms. Each class passes its
 * base a getter for the current value plus callbacks that add or remove a handler on the matching
 * change event.
 */
using Assets.game.logic.playground.unity;
using DraneTro.Async;

namespace Assets.game.scenes.game {
	class KnifeModeAtom : EventAtomBase<Assets.game.model.knife.KnifeMode> {
		public KnifeModeAtom(Game game) :
			base(() => game.knifeMode, callback => game.knifeModeChanged += callback, callback => game.knifeModeChanged -= callback) { }
	}

	class KnifeStateAtom : EventAtomBase<Knife.State> {
		public KnifeStateAtom(Knife knife) :
			base(() => knife.state, callback => knife.stateChanged += callback, callback => knife.stateChanged -= callback) { }
	}

	class ScoreAtom : EventAtomBase<int> {
		public ScoreAtom(Game game) :
			base(() => game.score, callback => game.scoreChanged += callback, callback => game.scoreChanged -= callback) { }
	}
}
