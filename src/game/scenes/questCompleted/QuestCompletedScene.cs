/*
 * Shows a quest-completed screen whose title comes from QuestHelper, then routes back from this
 * scene on its own after a fixed delay.
 */
using System;
using Assets.game.logic.account;
using Assets.game.logic.knifeSetsRepo;
using Assets.game.logic.roulette;
using Assets.game.model.roulette;
using Assets.game.model.shared.award;
using Assets.game.scenes.helpers;
using Assets.game.views.questCompleted;
using DraneTro.Async;
using DraneTro.Localization;
using DraneTro.resources;
using DraneTro.Unity;
using Random = UnityEngine.Random;

namespace Assets.game.scenes.questCompleted
{
	class QuestCompletedScene : SingleViewScene<QuestCompletedView, QuestCompletedViewModel>
	{
		private readonly QuestHelper m_questHelper = new QuestHelper();

		public QuestCompletedScene()
		{
			CreateView(Defines.UI.QuestCompleted, new QuestCompletedViewModel{
				questTitle = Atom.Func(() => m_questHelper.GetQuestLocalizedTitle())
			});

			// The two-second timer starts at construction, right after CreateView, so the screen
			// closes itself without any user input.
			Timer.Delayed(2.0f, () => router.RouteBack(this));
		}
	}
}
