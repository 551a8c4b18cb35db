/*
 * Carries the banner, interstitial and rewarded ad unit IDs for the AdMob services.
 */
namespace DraneTro.Ads.AdMob {
	public class AdMobAdUnitIDs {

		public string banner {
			get;
			set;
		}

		public string interstitial {
			get;
			set;
		}

		public string rewarded {
			get;
			set;
		}
	}
}
