/*
 * Shows the details view for one knife out of a list and lets the player page through the list.
 * The scene keeps the current position in an atom and derives the current knife definition from
 * it. Every view model field is an atom function over that definition, so paging with onNext and
 * onPrev changes what the view shows. Buy and select clicks are forwarded, with the current knife,
 * to the callbacks the caller placed in the props.
 */
using System;
using System.Linq;
using Assets.game.logic.account;
using Assets.game.logic.knivesRepo;
using Assets.game.model.knife;
using Assets.game.model.shared.award;
using Assets.game.scenes.helpers;
using Assets.game.views.collectionDetails;
using DraneTro.Async;
using DraneTro.Localization;
using DraneTro.resources;
using DraneTro.Unity;
using UnityEngine;
namespace Assets.game.scenes.knifeDetails
{
    /// <summary>
    /// Scene input: the knife keys to browse, the starting index, and optional buy and select
    /// callbacks that the caller sets after construction.
    /// </summary>
    public class KnifeDetailsProps
    {
        public readonly String[] knives;
        public readonly int currentKnifeIndex;
        public Action<KnifeDef> onBuyClick;
        public Action<KnifeDef> onSelectClick;

        /// <summary>
        /// A one-knife list at index 0, so the view reports it as both first and last.
        /// </summary>
        public KnifeDetailsProps(String knife)
        {
            this.knives = new[] {knife};
            this.currentKnifeIndex = 0;
        }

        public KnifeDetailsProps(String[] knives, int currentIndex)
        {
            this.knives = knives;
            this.currentKnifeIndex = currentIndex;
        }
    }

    class KnifeDetailsScene : SingleViewScene<CollectionDetailsView, ICollectionDetailsModel>
    {
        private readonly ResourcesService m_resources = Locator.Resolve<ResourcesService>();
        private readonly IAccount m_account = Locator.Resolve<IAccount>();
        private readonly KnivesRepo m_knivesRepo = Locator.Resolve<KnivesRepo>();
        private readonly PriceHelper m_priceHelper = new PriceHelper();

        private Atom<int> m_currentKnifeIndex;
        private IAtom<KnifeDef> m_currentKnifeDef;

        public KnifeDetailsScene(KnifeDetailsProps props)
        {
            m_currentKnifeIndex = Atom.Value(props.currentKnifeIndex);
            // Looks up the knife key at the current index on each evaluation.
            m_currentKnifeDef = Atom.Func(() => m_knivesRepo.GetKnife(props.knives[m_currentKnifeIndex.value]));

            CreateView(Defines.UI.CollectionDetails, CreateModel(props));
        }

        private KnifeDef def { get { return m_currentKnifeDef.value; } }
        private int index { get { return m_currentKnifeIndex.value; } set { m_currentKnifeIndex.value = value; } }
        

        private ICollectionDetailsModel CreateModel(KnifeDetailsProps props)
        {
            // onNext and onPrev change the index without range checks; isFirst and isLast report
            // the ends of the list. speeds holds one flag per entry in KnifeUtils.AllKnifeModes,
            // true where this knife has that mode. canBuy turns false once the account owns the
            // knife. requirement treats the knife as a knife award, so a priced knife shows no
            // requirement.
            return new CollectionDetailsModel
            {
                isFirst = Atom.Func(() => index == 0),
                isLast = Atom.Func(() => index == props.knives.Length - 1),
                knife = Atom.Func(() => def.key),
                knifeRarity = Atom.Func(() => def.rarity.GetRarityKey()),
                knifeSprite = Atom.Func(() => m_resources.LoadSprite(def.preview)),
                price = Atom.Func(() => m_priceHelper.GetLocalizedPrice(def.key, def.price)),
                revealed = Atom.Func(() => m_account.HasKnife(def.key)),
                selected = Atom.Func(() => m_account.activeKnife.value == def.key),
                speeds = Atom.Func(() => KnifeUtils.AllKnifeModes.Select(m => def.modes.Contains(m)).ToArray()),
                skillIcon = Atom.Func<Sprite>(() => def.skillIcon == null ? null : m_resources.LoadSprite(def.skillIcon)),
                canBuy = Atom.Func(() => m_priceHelper.CanBuy(def.key, def.price) && !m_account.HasKnife(def.key)),
                requirement = Atom.Func(() => m_priceHelper.GetLocalizedRequirement(AwardDef.NewKnifeAward(def.key))),
                onNext = () => m_currentKnifeIndex.value++,
                onPrev = () => m_currentKnifeIndex.value--,
                onClose = () => router.RouteBack(this),
                onSelect = () => { if (props.onSelectClick != null) props.onSelectClick(m_currentKnifeDef.value); },
                onBuy = () => { if (props.onBuyClick != null) props.onBuyClick(m_currentKnifeDef.value); },
                onSkill = () =>
                {
                    var title = Localization.Localize("SKILL_POPUP_TITLE");
                    var ok = Localization.Localize("SKILL_POPUP_OK");
                    // skillTooltip is used as a localization key.
                    var tooltip = Localization.Localize(m_currentKnifeDef.value.skillTooltip);
                    // Shows the localized tooltip in an alert with the OK label.
                    this.router.Alert(title, tooltip, true, ok, null);
                }
            };
        }
    }
}
