/*
 * Builds and runs the main menu screen. The constructor resolves services, then creates the
 * background and menu views from models whose fields are mostly computed atoms over account,
 * quest, starterpack and bonus state. It then registers conditional follow-up steps: quest
 * completion, the gift tutorial and the week bonus popup. Pause hides the views and resume shows
 * them again, re-registers the quest and week bonus checks, and reopens the menu if the active
 * level changed. Menu button callbacks route to other screens through the router, and the daily
 * bonus tile gets its own view model built on the daily bonus service.
 */
namespace Assets.game.scenes.main
{
    using Assets.game.logic;
    using Assets.game.logic.account;
    using Assets.game.logic.ads;
    using Assets.game.logic.dailyBonus;
    using Assets.game.logic.analytics;
    using Assets.game.logic.knivesRepo;
    using Assets.game.logic.levelsRepo;
    using Assets.game.logic.quests;
    using Assets.game.logic.starterpack;
    using Assets.game.logic.tutorial;
    using Assets.game.logic.weekBonus;
    using Assets.game.model.knife;
    using Assets.game.model.level;
    using Assets.game.model.shared.award;
    using Assets.game.scenes;
    using Assets.game.scenes.commands;
    using Assets.game.scenes.helpers;
    using Assets.game.views.background;
    using Assets.game.views.mainMenu;
    using Assets.game.views.tutorialMask;
    using DraneTro.Async;
    using DraneTro.Localization;
    using DraneTro.resources;
    using DraneTro.Social;
    using DraneTro.Unity;
    using Shared.Utils;
    using System;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    class MainMenuScene : AppSceneBase
    {
        readonly IAnalytics m_analytics = Locator.Resolve<IAnalytics>();
        readonly ResourcesService m_resources = Locator.Resolve<ResourcesService>();
        readonly KnivesRepo m_knivesRepo = Locator.Resolve<KnivesRepo>();
        readonly LevelsRepo m_levelsRepo = Locator.Resolve<LevelsRepo>();
        readonly IAccount m_account = Locator.Resolve<IAccount>();
        readonly ISocialManager m_social = Locator.Resolve<ISocialManager>();
        readonly Ads m_ads = Locator.Resolve<Ads>();
        readonly Quests m_quests = Locator.Resolve<Quests>();
        readonly Starterpack m_starterpack = Locator.Resolve<Starterpack>();
        readonly Tutorial m_tutorial = Locator.Resolve<Tutorial>();
        readonly WeekBonus m_weekBonus = Locator.Resolve<WeekBonus>();
        readonly QuestHelper m_questHelper = new QuestHelper();
        /// <summary>
        /// Wraps a getter for the active level; its Changed() result in OnResume decides whether
        /// the whole menu is reopened, because the background prefab is chosen only once, in the
        /// constructor.
        /// </summary>
        PropertyTracker<string> m_levelTracker;
        readonly MainMenuView m_menuView;
        readonly BackgroundView m_backgroundView;
        /// <summary>
        /// A 60-second timer whose value is read and discarded inside the canSpin atom, so that
        /// atom also depends on the timer and can re-evaluate about once a minute.
        /// </summary>
        readonly TimerAtom m_minuteTimer = new TimerAtom(60f);
        /// <summary>
        /// Assigned only inside the gift-tutorial step registered by the constructor.
        /// </summary>
        TutorialMaskView m_tutorialMaskView;

        public MainMenuScene(SceneRefferer refferer)
        {
            // Created first so the tracker starts from the level the scene is built with.
            m_levelTracker = new PropertyTracker<string>(() => m_account.activeLevel.value);

            // The active level's definition picks the background prefab, so each level shows its
            // own backdrop behind the menu.
            var levelDef = m_levelsRepo.GetLevel(m_account.activeLevel.value);
            var backgroundModel = CreateBackgroundModel();
            m_backgroundView = UIViews.Resolve<BackgroundView,
                IBackgroundModel>(levelDef.prefab, backgroundModel);

            var menuModel = CreateMainMenuModel();
            m_menuView = UIViews.Resolve<MainMenuView, IMainMenuModel>(Defines.UI.MainMenu, menuModel);
            m_menuView.Show();

            // A week bonus still on day 0 is activated here, before the canGetNextBonus check
            // below is registered.
            if (m_weekBonus.currentDay.value == 0)
            {
                m_weekBonus.ActivateNextBonus();
            }

            // Each Execute pairs a condition with an action; they are registered in this order:
            // quest completion, then gift tutorial, then week bonus popup.
            Execute(() => m_quests.currentQuest != null && m_quests.currentQuest.unlocked,
                () => new CompleteQuestCommand().Execute());

            // The gift tutorial is shown only when the daily bonus is ready, the base game
            // tutorial is done and this tutorial is not yet completed, so it runs at most until
            // its onCompleted marks it done.
            Execute(() => menuModel.bonus.value.ready.value && m_tutorial.Get(Defines.Tutorial.Game).completed &&
                          !m_tutorial.Get(Defines.Tutorial.GameGetGift).completed,
                () =>
                {
                    var tutorMaskModel = new TutorialMaskViewModel()
                    {
                        onCompleted = () =>
                        {
                            m_tutorial.Get(Defines.Tutorial.GameGetGift).Complete();
                            m_analytics.TutorialUpdate(Defines.Tutorial.GameGetGift, TutorialStepState.Completed);
                        },
                    };

                    // The mask is taken from the shared tutorial collection by key and aimed at
                    // the bonus button; the returned future lets this step finish only after the
                    // mask completes and hides.
                    m_tutorialMaskView = UIViews.Resolve<TutorialMaskCollectionView, ITutorialMaskCollectionViewModel>(Defines.UI.Tutorial, TutorialMaskCollectionViewModel.Instance).GetView("mainmenuGetGift");
                    m_tutorialMaskView.SetModel(tutorMaskModel);
                    m_tutorialMaskView.SetTargetBtn(m_menuView.m_bonusView.m_button);
                    m_analytics.TutorialUpdate(Defines.Tutorial.GameGetGift, TutorialStepState.Started);
                    return m_tutorialMaskView.ShowAndHideAfterComplete();
                }
            );

            Execute(() => m_weekBonus.canGetNextBonus.value,
                () => Future.Run(() => router.OpenWeekBonus()));
        }

        /// <summary>
        /// The menu hides the back button but keeps the tickets and gold counters visible.
        /// </summary>
        protected override bool? backButtonVisible
        {
            get { return false; }
        }

        protected override bool? ticketsVisible
        {
            get { return true; }
        }

        protected override bool? goldVisible
        {
            get { return true; }
        }

        protected override void OnDrop()
        {
            // Base cleanup runs first, then the views this scene created are released.
            base.OnDrop();

            m_menuView.HideAndDrop();
            m_backgroundView.Drop();
            m_tutorialMaskView.HideAndDrop();
        }

        protected override void OnPause()
        {
            base.OnPause();

            // Views are hidden, not dropped, so OnResume can show the same instances again.
            m_menuView.Hide();
            m_backgroundView.Hide();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // The week bonus and quest checks run again because other scenes may have changed that
            // state while this one was paused.
            Execute(() => m_weekBonus.canGetNextBonus.value,
                () => Future.Run(() => router.OpenWeekBonus()));

            Execute(() => m_quests.currentQuest != null && m_quests.currentQuest.unlocked,
                () => new CompleteQuestCommand().Execute());

            m_menuView.Show();
            m_backgroundView.Show();

            // If the active level changed while paused, the main menu is reopened with an unknown
            // referrer, which rebuilds the background for the new level.
            Execute(() => m_levelTracker.Changed(), () => Future.Sync(() => router.OpenMainMenu(SceneRefferer.Unknown)));
        }

        /// <summary>
        /// Asks for exit confirmation; the "no" text is passed as the positive button and the "ok"
        /// text as the negative one, so only a Negative result quits the application.
        /// </summary>
        protected override void OnBack()
        {
            Execute(() =>
            {
                var title = Localization.Localize("EXITGAME_POPUP_TITLE");
                var desc = Localization.Localize("EXITGAME_POPUP_DESC");
                var confirm = Localization.Localize("EXITGAME_POPUP_OK");
                var cancel = Localization.Localize("EXITGAME_POPUP_NO");

                return router.Alert(title, desc, true, positive: cancel, negative: confirm).Then((button) =>
                {
                    if (button == AlertButton.Negative)
                    {
                        Application.Quit();
                    }
                });
            });
        }

        IBackgroundModel CreateBackgroundModel()
        {
            // The menu backdrop shows neither ground nor shadow.
            return new BackgroundModel()
            {
                isGroundVisible = Atom.Value(false),
                isShadowVisible = Atom.Value(false),
            };
        }

        IMainMenuModel CreateMainMenuModel()
        {
            return new MainMenuModel()
            {
                bestScore = m_account.bestScore,
                knifeSprite = Atom.Func(() => LoadKnifeSprite(m_account.activeKnife.value)),
                bonus = Atom.Func(() => CreateMainMenuBonusViewModel()),
                canSpin = Atom.Func(() =>
                {
                    m_minuteTimer.Get();
                    // Spinning is offered if the account allows a spin or a rewarded roulette ad
                    // is ready.
                    return m_account.CanSpin() || m_ads.IsRouletteRewardedReady;
                }),
                newCollection = Atom.Func(() =>
                {
                    // The collection badge sums new knife sets, knives and levels; for example 2 +
                    // 1 + 0 shows "3", and a total of 0 shows an empty badge.
                    var count = m_account.GetNewKnifeSets() + m_account.GetNewKnives() + m_account.GetNewLevels();
                    return count == 0 ? string.Empty : count.ToString();
                }),
                questTitle = Atom.Func(() => m_questHelper.GetQuestLocalizedTitle()),
                questText = Atom.Func(() => m_questHelper.GetQuestLocalizedDescription()),
                questNumber = Atom.Func(() => m_questHelper.GetQuestLocalizedProgress()),
                questProgress = Atom.Func(() => m_questHelper.GetQuestProgress01()),
                questCanClose = Atom.Func(() => m_questHelper.CanClose()),
                starterpackActive = Atom.Func(() =>
                {
                    // An inactive starterpack shows nothing; otherwise it stays visible until the
                    // player owns its knife award.
                    if (!m_starterpack.isCurrentActive)
                    {
                        return false;
                    }

                    // Assumes the current item contains a knife award; First throws
                    // InvalidOperationException if none matches.
                    var key = m_starterpack.currentItem.awards.First(o => o.type == AwardType.Knife).awardKey;
                    return !m_account.HasKnife(key);
                }),
                starterpackKnife = Atom.Func(() =>
                {
                    var key = m_starterpack.currentItem.awards.First(o => o.type == AwardType.Knife).awardKey;
                    var knifeDef = m_knivesRepo.GetKnife(key);
                    return m_resources.LoadSprite(knifeDef.preview);
                }),
                starterpackTimeLeft = Atom.Func(() =>
                {
                    // A null time left yields an empty label.
                    var time = m_starterpack.currentActiveTimeLeft;
                    if (time == null)
                    {
                        return String.Empty;
                    }

                    // Hours come from TotalHours, so 26h 5m gives hour 26; 1h 5m picks TIME_H_M,
                    // 0:02:30 picks TIME_M_S and 0:00:45 picks TIME_S, and all three fields are
                    // always passed.
                    var hour = (int)time.Value.TotalHours;
                    var min = time.Value.Minutes;
                    var sec = time.Value.Seconds;
                    var key = hour >= 1 ? "TIME_H_M" : min >= 1 ? "TIME_M_S" : "TIME_S";
                    return Localization.Localize(key, "hour", hour, "min", min, "sec", sec);
                }),
                onKnifeClick = () =>
                {
                    router.ShowKnifeDetails(new knifeDetails.KnifeDetailsProps(m_account.activeKnife.value));
                },
                onPlayClick = () =>
                {
                    router.OpenPlayground();
                },
                onRouletteClick = () =>
                {
                    router.OpenRoulette();
                },
                onCollectionClick = () =>
                {
                    router.OpenCollection();
                },
                onSettingsClick = () =>
                {
                    router.OpenSettings();
                },
                onStarterpackClick = () =>
                {
                    router.OpenStarterpack();
                },
                onFbClick = () =>
                {
                    // Reloads the Unity scene named "MainMenu" directly, without the router.
                    SceneManager.LoadScene("MainMenu");
                },
                onPvpClick = () =>
                {
                    m_analytics.OpenView("Pvp");
                    router.OpenPvpView();
                },
                onSkipQuestClick = () =>
                {
                    // Skipping asks the quest completion command to try buying the completion.
                    Execute(() => new CompleteQuestCommand().SetTryBuyCompletion(true).Execute());
                },
                onTopButtonClick = () =>
                {
                    // The leaderboard flow logs in only when not authenticated, turns a
                    // still-unauthenticated state into an OperationCanceledException handed to
                    // CatchCancel, then reports the overall best score and four per-knife-mode
                    // scores one after another before opening the native leaderboard UI.
                    FutureUtils.CatchCancel(Future.Value()
                        .Then(() =>
                        {
                            if (m_social.isAuthenticated)
                            {
                                return Future.Value();
                            }

                            return new LoginCommand().Execute();
                        })
                        .Then(() =>
                        {
                            if (m_social.isAuthenticated)
                            {
                                return Future.Value();
                            }
                            else
                            {
                                return Future.Error(new OperationCanceledException());
                            }
                        })
                        .Then(() => m_social.ReportScore(Defines.Leaderboards.Score, m_account.bestScore.value))
                        .Then(
                            () => m_social.ReportScore(Defines.Leaderboards.ScoreByKM1,
                                m_account.BestScoreByKnifeMode(KnifeMode.PepperKnife).value))
                        .Then(
                            () => m_social.ReportScore(Defines.Leaderboards.ScoreByKM2,
                                m_account.BestScoreByKnifeMode(KnifeMode.NitroKnife).value))
                        .Then(
                            () => m_social.ReportScore(Defines.Leaderboards.ScoreByKM3,
                                m_account.BestScoreByKnifeMode(KnifeMode.SnowKnife).value))
                        .Then(
                            () => m_social.ReportScore(Defines.Leaderboards.ScoreByKM4,
                                m_account.BestScoreByKnifeMode(KnifeMode.CherryKnife).value))
                        .Then(() => m_social.ShowNativeLeaderboardUI(null))
                    );
                },
            };
        }

        /// <summary>
        /// Grabbing the bonus runs the ad time-bonus award command with cancellation caught, then
        /// opens the roulette only if the spin-roulette tutorial is not yet completed.
        /// </summary>
        IMainMenuBonusViewModel CreateMainMenuBonusViewModel()
        {
            return new MainMenuBonusViewModel()
            {
                onGrab = () =>
                {
                    Execute(() => FutureUtils.CatchCancel(new GrabAdsTimeBonusAwardCommand().Execute()).Then(() =>
                    {
                        Execute(() => !m_tutorial.Get(Defines.Tutorial.SpinRoulette).completed,
                            () => Future.Sync(() => router.OpenRoulette()));
                    }));
                },
            };
        }

        Sprite LoadKnifeSprite(string knife)
        {
            // Looks up the knife definition by key and loads its preview sprite, as the
            // starterpack knife atom does.
            var knifeDef = m_knivesRepo.GetKnife(knife);
            return m_resources.LoadSprite(knifeDef.preview);
        }
    }

    /// <summary>
    /// Daily bonus tile model: ready mirrors the service's hasBonus atom and timeLeft formats the
    /// service's countdown.
    /// </summary>
    class MainMenuBonusViewModel : IMainMenuBonusViewModel
    {
        readonly DailyBonus m_bonus = Locator.Resolve<DailyBonus>();

        public MainMenuBonusViewModel()
        {
            ready = m_bonus.hasBonus;
            timeLeft = Atom.Func(() =>
            {
                // Unlike the starterpack label, each key gets only the fields it shows; for
                // example 0:05:09 gives TIME_M_S with min 5 and sec 9, and 2:10:00 gives TIME_H_M
                // with hour 2 and min 10.
                var time = m_bonus.timeLeft.value;
                var hour = (int)time.TotalHours;
                var min = time.Minutes;
                var sec = time.Seconds;
                if (hour >= 1)
                {
                    return Localization.Localize("TIME_H_M", "hour", hour, "min", min);
                }
                if (min >= 1)
                {
                    return Localization.Localize("TIME_M_S", "min", min, "sec", sec);
                }
                return Localization.Localize("TIME_S", "sec", sec);
            });
        }

        public IAtom<bool> ready { get; private set; }
        public IAtom<string> timeLeft { get; private set; }
        /// <summary>
        /// Set by the scene; OnGrab forwards to it through TryInvoke.
        /// </summary>
        public Action onGrab { get; set; }

        public void OnGrab()
        {
            onGrab.TryInvoke();
        }
    }
}
