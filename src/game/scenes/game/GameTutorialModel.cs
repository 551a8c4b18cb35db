/*
 * Holds the tutorial overlay's text and counter as atoms that start empty. SetText stores the
 * localized string for a key, while SetCounter stores its argument unchanged, so callers localize
 * counters themselves.
 */
using DraneTro.Async;
using DraneTro.Localization;

namespace Assets.game.scenes.game {
	class GameTutorialModel : views.gameTutorial.IGameTutorialModel {
		readonly Atom<string> m_text;
		readonly Atom<string> m_counter;
		public GameTutorialModel() {
			m_text = Atom.Value(string.Empty);
			m_counter = Atom.Value(string.Empty);
		}

		public IAtom<string> text { get { return m_text; } }
		public IAtom<string> conter { get { return m_counter; } }

		public void SetText(string textKey) {
			m_text.value = Localization.Localize(textKey);
		}

		public void SetCounter(string counter) {
			m_counter.value = counter;
		}
	}
}
