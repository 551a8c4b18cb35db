/*
 * Builds the collection screen's view model: owned and missing knives, owned and missing levels,
 * and knife sets, each grouped into panels of item models bound to the account and the
 * repositories. The constructor first defines derived lists of revealed and hidden knives and
 * levels; the page, panel and item builders then read them, and most builders go through Cached
 * with a string key, and for per-item builders the def too. Item click handlers route to knife
 * details, activation commands, purchases and set-award grabbing. On the sets tab, a tutorial mask
 * can be attached to a set's grab button while the grab-set tutorial step is open.
 */
using Assets.game.commands;
using Assets.game.logic.account;
using Assets.game.logic.analytics;
using Assets.game.logic.knifeSetsRepo;
using Assets.game.logic.knivesRepo;
using Assets.game.logic.levelsRepo;
using Assets.game.logic.tutorial;
using Assets.game.model.level;
using Assets.game.model.knife;
using Assets.game.model.knifeSet;
using Assets.game.model.shared.price;
using Assets.game.scenes.commands;
using Assets.game.scenes.helpers;
using Assets.game.scenes.knifeDetails;
using Assets.game.views.collection;
using Assets.game.views.tutorialMask;
using DraneTro.Async;
using DraneTro.Localization;
using DraneTro.resources;
using DraneTro.Unity;
using Shared.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.game.model.shared.award;

namespace Assets.game.scenes.collection
{
    internal class CollectionScene : SingleViewScene<CollectionView, ICollectionViewModel>
    {
        /// <summary>
        /// Knives the account owns, in the reverse of the account's list order, mapped to their
        /// repository definitions.
        /// </summary>
        private readonly IAtom<IEnumerable<KnifeDef>> m_revealedKnives;
        /// <summary>
        /// Repository knives flagged visibleInCollection that the account does not own.
        /// </summary>
        private readonly IAtom<IEnumerable<KnifeDef>> m_hiddenKnives;
        /// <summary>
        /// Set union of the revealed and hidden lists, revealed first with duplicates removed; used
        /// to page through every listed knife in the details screen.
        /// </summary>
        private readonly IAtom<IEnumerable<KnifeDef>> m_allKnives;
        private readonly IAtom<IEnumerable<LevelDef>> m_revealedLevels;
        private readonly IAtom<IEnumerable<LevelDef>> m_hiddenLevels;

        private readonly KnifeSetsRepo m_knifeSetsRepo = Locator.Resolve<KnifeSetsRepo>();
        private readonly ResourcesService m_resources = Locator.Resolve<ResourcesService>();
        private readonly KnivesRepo m_knivesRepo = Locator.Resolve<KnivesRepo>();
        private readonly LevelsRepo m_levelsRepo = Locator.Resolve<LevelsRepo>();
        private readonly IAnalytics m_analytics = Locator.Resolve<IAnalytics>();
        private readonly IAccount m_account = Locator.Resolve<IAccount>();
        private readonly Tutorial m_tutorial = Locator.Resolve<Tutorial>();
        private readonly PriceHelper m_priceHelper = new PriceHelper();
        private TutorialMaskView m_tutorialMaskView;

        /// <summary>
        /// The five derived lists are assigned before CreateView because the panel and item
        /// builders read their values; building the model first would read unassigned fields.
        /// </summary>
        public CollectionScene(int tab)
        {
            m_revealedKnives = Atom.Func(() => m_account.knives.value.Reverse().Select(o => m_knivesRepo.GetKnife(o)));
            m_hiddenKnives = Atom.Func(() => m_knivesRepo.GetKnives().Where(o => o.visibleInCollection).Where(o => !m_account.HasKnife(o.key)));
            m_allKnives = Atom.Func(() => m_revealedKnives.value.Union(m_hiddenKnives.value));
            m_revealedLevels = Atom.Func(() => m_account.levels.value.Reverse().Select(o => m_levelsRepo.GetLevel(o)));
            m_hiddenLevels = Atom.Func(() => m_levelsRepo.GetLevels().Where(o => !m_account.HasLevel(o.key)));
            CreateView(Defines.UI.Collection, CreateCollectionModel());

            view.SetTab(tab);

            // The grab-set tutorial runs only on tab 2, when set00 is owned but not yet revealed,
            // the roulette step is done and the grab step is still open.
            if (tab == 2 && m_account.HasKnifeSet("set00") && !m_account.HasRevealedKnifeSet("set00") &&
                m_tutorial.Get(Defines.Tutorial.SpinRoulette).completed && !m_tutorial.Get(Defines.Tutorial.GrabKnifeSet).completed)
            {
                var model = new TutorialMaskViewModel {
                    onCompleted = () => {
                        m_tutorial.Get(Defines.Tutorial.GrabKnifeSet).Complete();
                        m_analytics.TutorialUpdate(Defines.Tutorial.GrabKnifeSet, TutorialStepState.Completed);
                    }
                };
                var tutorialMaskCollectionView = UIViews.Resolve<TutorialMaskCollectionView, ITutorialMaskCollectionViewModel>(Defines.UI.Tutorial, TutorialMaskCollectionViewModel.Instance);
                m_tutorialMaskView = tutorialMaskCollectionView.GetView("collectionGrabSet");
                m_tutorialMaskView.SetModel(model);
                // The cast relies on the first set panel holding a locked bonus model at item
                // index 2; the set ordering places sets that are owned but unrevealed first (score
                // -1), which set00 is under the condition above.
                var bonus = (CollectionBonusViewModel)view.model.sets.panels.value[0].items.value[2];
                // The mask is pointed at the grab button only once the bonus panel view is built,
                // since the button does not exist before then.
                bonus.OnConstruct = panel => {
                    var panelView = (CollectionBonusView)panel;
                    m_tutorialMaskView.SetTargetBtn(panelView.m_grabButton);
                    m_tutorialMaskView.ShowAndHideAfterComplete();
                };
                m_analytics.TutorialUpdate(Defines.Tutorial.GrabKnifeSet, TutorialStepState.Started);
            }
        }

        protected override bool? backButtonVisible
        {
            get { return true; }
        }
        protected override bool? ticketsVisible
        {
            get { return true; }
        }

        protected override bool? goldVisible
        {
            get { return true; }
        }

        /// <summary>
        /// Hides and drops the tutorial mask before the base scene teardown.
        /// </summary>
        protected override void OnDrop()
        {
            m_tutorialMaskView.HideAndDrop();
            base.OnDrop();
        }

        /// <summary>
        /// Each new-item counter is wrapped so that a zero count shows an empty badge text instead
        /// of "0".
        /// </summary>
        private ICollectionViewModel CreateCollectionModel()
        {
            var newKnivesCount = Atom.Func(() => m_account.GetNewKnives());
            var newKnifeSetsCount = Atom.Func(() => m_account.GetNewKnifeSets());
            var newLevelsCount = Atom.Func(() => m_account.GetNewLevels());
            return new CollectionViewModel {
                knives = CreateKnivesListPageModel(),
                levels = CreateLevelsPageModel(),
                sets = CreateKnivesSetsPageModel(),
                newKnives = Atom.Func(() => LocalizeCounter(newKnivesCount.value)),
                newKnifeSets = Atom.Func(() => LocalizeCounter(newKnifeSetsCount.value)),
                newLevels = Atom.Func(() => LocalizeCounter(newLevelsCount.value))
            };
        }

        /// <summary>
        /// The hidden panel appears only while some hidden knife exists; once all visible knives
        /// are owned, the page holds just the revealed panel.
        /// </summary>
        private ICollectionKnivesViewModel CreateKnivesListPageModel()
        {
            return Cached("knivesListPageModelCache", () => new CollectionKnivesViewModel {
                panels = Atom.Func(() =>
                    m_hiddenKnives.value.Any() ? new ICollectionPanelViewModel[] { CreateRevealedKnivesPanelModel(), CreateHiddenKnivesPanelModel() } : new ICollectionPanelViewModel[] { CreateRevealedKnivesPanelModel() })
            });
        }
        private ICollectionLevelsViewModel CreateLevelsPageModel()
        {
            return Cached("levelsPageModelCache", () => new CollectionLevelsViewModel {
                panels = Atom.Func(() =>
                    m_hiddenLevels.value.Any() ? new ICollectionPanelViewModel[] { CreateRevealedLevelsPanelModel(), CreateHiddenLevelsPanelModel() } : new ICollectionPanelViewModel[] { CreateRevealedLevelsPanelModel() })
            });
        }

        /// <summary>
        /// The progress title compares owned levels with every level in the repository, e.g. 4
        /// owned of 10 gives found=4, total=10.
        /// </summary>
        private ICollectionPanelViewModel CreateRevealedLevelsPanelModel()
        {
            return Cached("revealedLevelsPanelModelCache",
                () => new CollectionPanelViewModel {
                    key = "REVEALED LEVELS",
                    title = Atom.Func(() => "COLLECTION_YOUR_LEVELS".Localize()),
                    revealed = Atom.Value(true),
                    revealedTitle = Atom.Func(() => {
                            var revealedLevelsCount = m_revealedLevels.value.Count();
                            var totalLevels = m_levelsRepo.GetLevels().Length;
                            return "COLLECTION_FOUND_PROGRESS".Localize("found", revealedLevelsCount, "total", totalLevels);
                        }),
                    items = Atom.Func(() => m_revealedLevels.value.Select(l => CreateLevelModel(l)).ToArray())
                });
        }
        /// <summary>
        /// Its revealedTitle is always empty; the panel lists every repository level the account
        /// does not own.
        /// </summary>
        private ICollectionPanelViewModel CreateHiddenLevelsPanelModel()
        {
            return Cached("hiddenLevelsPanelModelCache",
                () => new CollectionPanelViewModel {
                    key = "HIDDEN LEVELS",
                    title = Atom.Func(() => "LEVELS_TO_BE_FOUND".Localize()),
                    revealed = Atom.Value(false),
                    revealedTitle = Atom.Func(() => string.Empty),
                    items = Atom.Func(() => m_hiddenLevels.value.Select(l => CreateLevelModel(l)).ToArray())
                });
        }


        /// <summary>
        /// Sets are sorted ascending by a score: owned but unrevealed sets get -1, revealed sets
        /// 1000, others their number of missing knives. Example: a 5-knife set with 3 owned scores
        /// 2 and sorts before one missing 4, and all revealed sets go last.
        /// </summary>
        private ICollectionSetsViewModel CreateKnivesSetsPageModel()
        {
            return Cached("knivesSetsPageModelCache", () => new CollectionSetsViewModel {
                panels = Atom.Func(() =>
                    m_knifeSetsRepo.GetKnifeSets()
                        .OrderBy(s => {
                            if (m_account.HasRevealedKnifeSet(s.key))
                                return 1000;
                            if (m_account.HasKnifeSet(s.key))
                                return -1;
                            return s.knives.Length - s.knives.Count(o => m_account.HasKnife(o));
                        })
                        .Select(s => CreateSetPanelModel(s))
                        .ToArray())
            });
        }

        private ICollectionPanelViewModel CreateRevealedKnivesPanelModel()
        {
            return Cached("revealedKnivesPanelModelCache",
                () => new CollectionPanelViewModel {
                    key = "REVEALED KNIVES",
                    title = Atom.Func(() => "COLLETION_YOUR_KNIVES".Localize()),
                    revealed = Atom.Func(() => true),
                    revealedTitle = Atom.Func(() => {
                        // The found count is the length of the account's knife list and the total
                        // counts all repository knives, including those not visibleInCollection.
                        var revealedKnivesCount = m_account.knives.value.Length;
                        var totalKnives = m_knivesRepo.GetKnives().Length;
                        return "COLLECTION_FOUND_PROGRESS".Localize("found", revealedKnivesCount, "total", totalKnives);
                        }),
                    items = Atom.Func(() => m_revealedKnives.value.Select(def => CreateListKnifeItemModel(def)).ToArray())
                });
        }

        private ICollectionPanelViewModel CreateHiddenKnivesPanelModel()
        {
            return Cached("hiddenKnivesPanelModelCache",
                () => new CollectionPanelViewModel {
                    key = "HIDDEN KNIVES",
                    title = Atom.Func(() => "TO_BE_FOUND".Localize()),
                    revealed = Atom.Func(() => false),
                    revealedTitle = Atom.Func(() => {
                            // Each hidden knife is counted under its rarity; rarities other than
                            // Common, Rare and Epic are not counted in this title.
                            var commonKnives = m_hiddenKnives.value.Where(o => o.rarity == KnifeRarity.Common).Count();
                            var rareKnives = m_hiddenKnives.value.Where(o => o.rarity == KnifeRarity.Rare).Count();
                            var epicKnives = m_hiddenKnives.value.Where(o => o.rarity == KnifeRarity.Epic).Count();
                            return "TO_BE_FOUND_KNIVES".Localize(
                                "common", commonKnives,
                                "rare", rareKnives,
                                "epic", epicKnives);
                        }),
                    items = Atom.Func(() => m_hiddenKnives.value
                        .OrderByDescending(def => def.price.type == PriceType.Ads ? 1 : 0)
                        .Select(def => CreateListKnifeItemModel(def)).ToArray())
                });
        }

        /// <summary>
        /// Cached per set definition; the title shows plain "found" once the set is owned,
        /// otherwise progress over the set's knife keys.
        /// </summary>
        private ICollectionPanelViewModel CreateSetPanelModel(KnifeSetDef knifeSetDef)
        {
            return Cached("knivesSetsModelsCache", knifeSetDef, (def) => {
                var revealedCount = Atom.Func(() => def.knives.Count(o => m_account.HasKnife(o)));
                var totalCount = Atom.Func(() => def.knives.Count());
                return new CollectionPanelViewModel {
                    key = "KNIVES SET " + def.name,
                    title = Atom.Func(() => def.name.Localize()),
                    revealed = Atom.Func(() => m_account.HasRevealedKnifeSet(def.key)),
                    revealedTitle = Atom.Func(() => {
                        var knifeSetFound = m_account.HasKnifeSet(def.key);
                        return knifeSetFound
                            ? "COLLECTION_FOUND".Localize()
                            : "COLLECTION_FOUND_PROGRESS".Localize(
                                "found", revealedCount.value,
                                "total", totalCount.value);
                        }),
                    items = Atom.Func(() =>
                        def.knives.Select(o => m_knivesRepo.GetKnife(o))
                            .Select(o => CreateSetKnifeItemModel(o))
                            .Union(new[] { m_account.HasRevealedKnifeSet(def.key)
                                ? CreateSetUnlockedAwardItemModel(def)
                                : CreateSetLockedAwardItemModel(def) })
                            .ToArray())
                };
            });
        }

        /// <summary>
        /// Levels are cached per definition; a level is new when owned but not yet revealed, and
        /// selecting it runs ActivateLevelCommand through the scene context.
        /// </summary>
        private ICollectionItemViewModel CreateLevelModel(LevelDef levelDef)
        {
            return Cached("levelsModelsCache", levelDef, (def) =>
                    new CollectionLevelViewModel {
                        key = "LEVEL " + def.key,
                        preview = Atom.Func(() => m_resources.LoadSprite(def.preview)),
                        revealed = Atom.Func(() => m_account.HasLevel(def.key)),
                        active = Atom.Func(() => m_account.activeLevel.value == def.key),
                        isNew = Atom.Func(() => m_account.HasLevel(def.key) && !m_account.HasRevealedLevel(def.key)),
                        requirement = Atom.Func(() => m_priceHelper.GetLocalizedRequirement(AwardDef.NewLevelAward(def.key))),
                        onSelectClick = () => context.ExecuteCommand(new ActivateLevelCommand(def))
                    });
        }

        /// <summary>
        /// Used for a knife granted as a set award; opening it shows details for that single knife
        /// at index 0.
        /// </summary>
        private ICollectionKnifeViewModel CreateAwardKnifeItemModel(KnifeDef knifeDef)
        {
            var model = CreateKnifeItemModelInternal(knifeDef);
            model.onOpenClick = () => {
                ShowKnife(new[] { knifeDef.key }, 0);
            };
            return model;
        }

        /// <summary>
        /// Shared builder for every knife item; onOpenClick is left null here, and each wrapper
        /// sets it to choose which list the details screen pages through.
        /// </summary>
        private CollectionKnifeViewModel CreateKnifeItemModelInternal(KnifeDef knifeDef)
        {
            return Cached("knivesModelsCache", knifeDef, (def) =>
                    new CollectionKnifeViewModel {
                        key = def.key,
                        price = Atom.Func(() => m_priceHelper.GetLocalizedPrice(def.key, def.price)),
                        active = Atom.Func(() => m_account.activeKnife.value == def.key),
                        revealed = Atom.Func(() => m_account.HasKnife(def.key)),
                        canBuy = Atom.Func(() => m_priceHelper.CanBuy(def.key, def.price) && !m_account.HasKnife(def.key)),
                        rarity = Atom.Func(() => def.rarity.GetRarityKey()),
                        speeds = Atom.Func(() => def.modes.Select(m => (int)m).ToArray()),
                        sprite = Atom.Func(() => m_resources.LoadSprite(def.preview)),
                        isNew = Atom.Func(() => m_account.HasKnife(def.key) && !m_account.HasRevealedKnife(def.key)),
                        skillIcon = Atom.Func(() => def.skillIcon != null ? m_resources.LoadSprite(def.skillIcon + "Small") : null),
                        requirement = Atom.Func(() => m_priceHelper.GetLocalizedRequirement(AwardDef.NewKnifeAward(def.key))),
                        onOpenClick = null,
                        onSelectClick = () => context.ExecuteCommand(new ActivateKnifeCommand(def)),
                        onBuyClick = () => BuyKnife(def),
                    });
        }

        /// <summary>
        /// Opening a knife from the list pages through all listed knives.
        /// </summary>
        private ICollectionItemViewModel CreateListKnifeItemModel(KnifeDef def)
        {
            var model = CreateKnifeItemModelInternal(def);
            model.onOpenClick = () => {
                ShowKnifeInAll(def);
            };
            return model;
        }

        /// <summary>
        /// Opening a knife from a set pages through only that set's knives.
        /// </summary>
        private ICollectionItemViewModel CreateSetKnifeItemModel(KnifeDef def)
        {
            var model = CreateKnifeItemModelInternal(def);
            model.onOpenClick = () => {
                ShowKnifeInSet(def);
            };
            return model;
        }

        /// <summary>
        /// Gold and Ticket awards become a currency item with the award amount; knife and level
        /// awards reuse the knife and level item builders; any other type throws ArgumentException.
        /// </summary>
        private ICollectionItemViewModel CreateSetUnlockedAwardItemModel(KnifeSetDef def)
        {
            switch (def.award.type)
            {
                case AwardType.Gold:
                case AwardType.Ticket:
                    return new CollectionCurrencyViewModel {
                        key = "CURRENCY BONUS type " + def.award.type + " amount " + def.award.amount,
                        amount = Atom.Value(def.award.amount),
                        type = Atom.Value(def.award.type.GetAwardTypeKey())
                    };
                case AwardType.Knife:
                    var knife = m_knivesRepo.GetKnife(def.award.awardKey);
                    return CreateAwardKnifeItemModel(knife);
                case AwardType.Level:
                    var level = m_levelsRepo.GetLevel(def.award.awardKey);
                    return CreateLevelModel(level);
                default:
                    throw new ArgumentException("Unknown set award type " + def.award.type);
            }
        }

        /// <summary>
        /// Built fresh on each call, not cached; revealed turns true once the account owns the set,
        /// which tells the view the bonus can be grabbed.
        /// </summary>
        private ICollectionItemViewModel CreateSetLockedAwardItemModel(KnifeSetDef def)
        {
            return new CollectionBonusViewModel {
                key = "LOCKED BONUS",
                revealed = Atom.Func(() => m_account.HasKnifeSet(def.key)),
                onGrabClick = () => Execute(() => new GrabKnifeSetAwardCommand(def.key).Execute().Then(() => {
                    Execute(() => !m_tutorial.Get(Defines.Tutorial.GameSpeed).completed, () => Future.Sync(() => router.OpenPlayground()));
                })),
                onInfoClick = () => {
                    const string title = "COLLECTIONBONUS_TITLE";
                        const string desc = "COLLECTIONBONUS_DESC";
                        const string okBtn = "COLLECTIONBONUS_OK";
                        router.Alert(title.Localize(), desc.Localize(), true, okBtn.Localize());
                    }
            };
        }

        /// <summary>
        /// Example: 0 gives an empty string, 3 gives "3".
        /// </summary>
        private static string LocalizeCounter(int count)
        {
            return count == 0 ? string.Empty : count.ToString();
        }

        private void ShowKnifeInAll(KnifeDef def)
        {
            // The clicked knife comes from the revealed or hidden list, both contained in the
            // union, so its index points into this key array.
            var knives = m_allKnives.value.Select(o => o.key).ToArray();
            var index = Array.IndexOf(knives, def.key);
            ShowKnife(knives, index);
        }

        private void ShowKnifeInSet(KnifeDef def)
        {
            // Uses the first set whose knife keys contain the clicked key; First throws
            // InvalidOperationException if no set contains it.
            var knives = m_knifeSetsRepo.GetKnifeSets()
                .First(s => s.knives.Contains(def.key)).knives;
            var index = Array.IndexOf(knives, def.key);
            ShowKnife(knives, index);
        }

        /// <summary>
        /// The details screen gets the key list and start index, plus callbacks that activate or
        /// buy the knife shown.
        /// </summary>
        private void ShowKnife(string[] knives, int index)
        {
            router.ShowKnifeDetails(new KnifeDetailsProps(knives, index) {
                onSelectClick = def => context.ExecuteCommand(new ActivateKnifeCommand(def)),
                onBuyClick = BuyKnife
            });
        }

        /// <summary>
        /// Purchases grant a single knife award; the analytics step runs only when the result is
        /// Success or Processed, so failed or cancelled purchases report nothing.
        /// </summary>
        private void BuyKnife(KnifeDef knifeDef)
        {
            new BuyItemCommand(knifeDef.key, knifeDef.price, new[] { AwardDef.NewKnifeAward(knifeDef.key) }).Execute().Then(result => {
                if(result != BuyItemCommandResult.Success && result != BuyItemCommandResult.Processed)
                    return;
                // Only ad and IAP prices are reported; other price types send no purchase event.
                switch (knifeDef.price.type)
	            {
                    case PriceType.Ads:
                        m_analytics.WatchCollectionRewardedAd(knifeDef.key);
                        break;
                    case PriceType.IAP:
                        m_analytics.PurchaseKnife(knifeDef.rarity, knifeDef.key);
                        break;
	            }
            });
        }
    }
}
