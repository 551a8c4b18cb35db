/*
 * Builds the PVP screen as a single view. Its model gets the account's owned knife-set count, the
 * repository's total set count and a back callback that opens the main menu; gold and tickets are
 * hidden.
 */
using Assets.game.views.pvp;
using Assets.game.logic.account;
using Assets.game.scenes;
using Assets.game.logic.knifeSetsRepo;
using DraneTro.Logging;
using DraneTro.Unity;
namespace Assets.game.scenes.pvp
{
	class PvpScene: SingleViewScene<PvpView,IPvpViewModel>
	{
		private readonly IAccount _account = Locator.Resolve<IAccount>();
		private readonly KnifeSetsRepo _knifeSetsRepo = Locator.Resolve<KnifeSetsRepo>();
		private readonly IAppRouter _router = Locator.Resolve<IAppRouter>();
		public PvpScene()
		{
			CreateView(Defines.UI.PvpView, new PvpViewModel(_account.knifeSets.value.Length, _knifeSetsRepo.setsCount,
				() => { _router.OpenMainMenu(SceneRefferer.Unknown); }));
			// The handler ignores its argument and only calls the view's AnyClick.
			view.FindRandomEnemy += v=>
			{
				view.AnyClick();
			};
		}

		protected override bool? goldVisible
		{
			get
			{
				return false;
			}
		}

	    protected override bool? ticketsVisible
	    {
            get { return false; }
	    }

		static readonly ILog _log = LogManager.GetLogger<PvpScene>();
	}
}
