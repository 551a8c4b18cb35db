/*
 * Shows the next quest's description and progress, both taken from QuestHelper, then routes back
 * from this scene on its own after a fixed delay.
 */
using System;
using Assets.game.logic.account;
using Assets.game.logic.knifeSetsRepo;
using Assets.game.logic.roulette;
using Assets.game.model.roulette;
using Assets.game.model.shared.award;
using Assets.game.scenes.helpers;
using Assets.game.views.questNext;
using DraneTro.Async;
using DraneTro.Localization;
using DraneTro.resources;
using DraneTro.Unity;
using Random = UnityEngine.Random;

namespace Assets.game.scenes.questNext
{
	class QuestNextScene : SingleViewScene<QuestNextView, QuestNextViewModel>
	{
		private readonly QuestHelper m_questHelper = new QuestHelper();

		public QuestNextScene()
		{
			CreateView(Defines.UI.QuestNext, new QuestNextViewModel{
				questDesc = Atom.Func(() => m_questHelper.GetQuestLocalizedDescription()),
				questNumber = Atom.Func(() => m_questHelper.GetQuestLocalizedProgress())
			});

			// The timer starts in the constructor right after the view is created, so the screen
			// leaves about two seconds later with no user action.
			Timer.Delayed(2.0f, () => router.RouteBack(this));
		}
	}
}
