/*
 * Shows a rate-us prompt and reports the result through the given completer: the current star
 * value on rate, or null on cancel.
 */
using Assets.game.views.rateUs;
using DraneTro.Async;
using DraneTro.Localization;
using DraneTro.Logging;

namespace Assets.game.scenes.rateUs
{
	class RateUsScene : SingleViewScene<RateUsView, RateUsViewModel>
	{
		bool m_completed = false;
		Atom<int?> m_stars = Atom.Value<int?>(null);

		public RateUsScene(Completer<int?> completer)
		{
			CreateView(Defines.UI.RateUs, new RateUsViewModel{
				stars = m_stars,
				onRateUsClick = () => {
					m_completed = true;
					// The stars atom starts as null, so rating without picking stars also
					// completes with null.
					completer.Complete(m_stars.value);
				},
				onCancel = () => {
					m_completed = true;
					completer.Complete(null);
				}
			});
		}

		protected override void OnBack ()
		{
			// Back navigation is ignored until a button has completed the completer.
			if (!m_completed)
				return;
			
			base.OnBack ();
		}
	}
}
