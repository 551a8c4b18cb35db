/*
 * Serialized asset holding the minimum hold time for a throw and the oscillation settings for each
 * knife mode. GetSettings returns the first entry whose knifeMode matches and throws
 * ArgumentException when none does, including when the array is empty.
 */
using Assets.game.model.knife;
using System;
using UnityEngine;

namespace Assets.game.scenes.game.inputModules {
	public sealed class StandaloneInputModuleSettings : ScriptableObject {
		[SerializeField]
		float m_tapTime = 0.08f;
		[SerializeField]
		Setting[] m_settings = new Setting[] { };

		public float tapTime { get { return m_tapTime; } }

		public Setting[] items { get { return m_settings; } }

		public Setting GetSettings(KnifeMode knifeMode) {
			for(int i = 0; i < m_settings.Length; i++) {
				if(m_settings[i].knifeMode == knifeMode) {
					return m_settings[i];
				}
			}
			throw new ArgumentException("Unknown knifeMode " + knifeMode);
		}

		[Serializable]
		public struct Setting {
			public KnifeMode knifeMode;
			public float period;
			public AnimationCurve curve;
		}
	}
}
