/*
 * Builds the input module named by the knife_flip_mode setting. "tap" gives a
 * StandaloneInputModule with tap settings resolved from the config, and "sling" gives a
 * SlingInputModule. Any other value, including a missing key, gives a MobileInputModule. Each
 * numeric setting falls back to 0 when absent.
 */
using Assets.game.scenes.game.inputModules;
using DraneTro.Config;
using OEPFramework;

namespace Assets.game.scenes.game {
	static class InputModuleFactory {
		public static IInputModule Create(RawNode settings) {
			float minForce = settings.GetFloat("knife_min_force", 0f);
			float maxForce = settings.GetFloat("knife_max_force", 0f);
			string flipMode = settings.GetString("knife_flip_mode", string.Empty);
			if(flipMode == "tap") {
				var tapSettings = DraneTro.Unity.Locator.Resolve<IConfig>().GetScriptableObject<StandaloneInputModuleSettings>(Defines.Config.StandaloneInputSettings);
				return new StandaloneInputModule(minForce, maxForce, tapSettings);
			}else if(flipMode == "sling") {
				float referenceHeight = settings.GetFloat("reference_height", 0f);
				float heightMultiplier = settings.GetFloat("height_multiplier", 0f);
				return new SlingInputModule(referenceHeight, heightMultiplier, minForce, maxForce);
			} else {
				float referenceHeight = settings.GetFloat("reference_height", 0f);
				float heightMultiplier = settings.GetFloat("height_multiplier", 0f);
				return new MobileInputModule(referenceHeight, heightMultiplier, minForce, maxForce);
			}
		}
	}
}
