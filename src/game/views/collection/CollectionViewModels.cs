/*
 * Settable models for the collection screen. The top model holds three page models and the
 * new-item counts as text. Each page holds an atom of panels, and each panel holds an atom of
 * items. An item's concrete type picks its view template in CollectionPanelView. Item models
 * expose atoms that the views read while rendering, and actions their buttons invoke.
 */
using System;
using DraneTro.Async;
using UnityEngine;

namespace Assets.game.views.collection {
    public interface ICollectionItemViewModel {
        /// <summary>
        /// Used as the name of the cloned item view.
        /// </summary>
        string key { get; }
    }

    /// <summary>
    /// Declares nothing beyond the key. CollectionKnifeViewModel implements it.
    /// </summary>
    public interface ICollectionKnifeViewModel : ICollectionItemViewModel {
    }

    public interface ICollectionPanelViewModel {
        IAtom<string> title { get; }
        IAtom<bool> revealed { get; }
        IAtom<string> revealedTitle { get; }
        /// <summary>
        /// The panel view rebuilds its items only when this atom yields a different array instance.
        /// </summary>
        IAtom<ICollectionItemViewModel[]> items { get; }
    }

    public interface ICollectionPageViewModel {
        IAtom<ICollectionPanelViewModel[]> panels { get; }
    }

    /// <summary>
    /// The three page interfaces share one shape and only tell the pages apart by type.
    /// </summary>
    public interface ICollectionKnivesViewModel : ICollectionPageViewModel {
    }

    public interface ICollectionLevelsViewModel : ICollectionPageViewModel {
    }

    public interface ICollectionSetsViewModel : ICollectionPageViewModel {
    }

    public interface ICollectionViewModel {
        ICollectionKnivesViewModel knives { get; }
        ICollectionLevelsViewModel levels { get; }
        ICollectionSetsViewModel sets { get; }
        IAtom<string> newKnives { get; }
        IAtom<string> newKnifeSets { get; }
        IAtom<string> newLevels { get; }
    }

    public class CollectionViewModel : ICollectionViewModel {
        public ICollectionKnivesViewModel knives { get; set; }
        public ICollectionLevelsViewModel levels { get; set; }
        public ICollectionSetsViewModel sets { get; set; }
        public IAtom<string> newKnives { get; set; }
        public IAtom<string> newKnifeSets { get; set; }
        public IAtom<string> newLevels { get; set; }
    }

    public class CollectionKnivesViewModel : ICollectionKnivesViewModel {
        public IAtom<ICollectionPanelViewModel[]> panels { get; set; }
    }

    public class CollectionLevelsViewModel : ICollectionLevelsViewModel {
        public IAtom<ICollectionPanelViewModel[]> panels { get; set; }
    }

    public class CollectionSetsViewModel : ICollectionSetsViewModel {
        public IAtom<ICollectionPanelViewModel[]> panels { get; set; }
    }

    public class CollectionPanelViewModel : ICollectionPanelViewModel {
        /// <summary>
        /// Not part of the panel interface, so the panel view does not read it.
        /// </summary>
        public string key { get; set; }
        public IAtom<string> title { get; set; }
        public IAtom<bool> revealed { get; set; }
        public IAtom<string> revealedTitle { get; set; }
        public IAtom<ICollectionItemViewModel[]> items { get; set; }
    }

    public class CollectionKnifeViewModel : ICollectionKnifeViewModel {
        public string key { get; set; }
        public IAtom<string> price { get; set; }
        public IAtom<string> rarity { get; set; }
        public IAtom<string> requirement { get; set; }
        public IAtom<bool> active { get; set; }
        public IAtom<bool> revealed { get; set; }
        public IAtom<bool> canBuy { get; set; }
        public IAtom<bool> isNew { get; set; }
        /// <summary>
        /// Speed numbers, shown joined with spaces.
        /// </summary>
        public IAtom<int[]> speeds { get; set; }
        public IAtom<Sprite> sprite { get; set; }
        /// <summary>
        /// A null sprite hides the skill icon.
        /// </summary>
        public IAtom<Sprite> skillIcon { get; set; }
        /// <summary>
        /// The view's buttons invoke these actions without a null check, so each must be set while
        /// its button can be clicked.
        /// </summary>
        public Action onOpenClick { get; set; }
        public Action onSelectClick { get; set; }
        public Action onBuyClick { get; set; }
    }

    public class CollectionLevelViewModel : ICollectionItemViewModel {
        public string key { get; set; }
        public IAtom<Sprite> preview { get; set; }
        public IAtom<bool> revealed { get; set; }
        public IAtom<bool> active { get; set; }
        public IAtom<bool> isNew { get; set; }
        public IAtom<string> requirement { get; set; }
        public Action onSelectClick { get; set; }
    }

    public class CollectionCurrencyViewModel : ICollectionItemViewModel {
        public string key { get; set; }
        public IAtom<int> amount { get; set; }
        public IAtom<string> type { get; set; }
    }

    public class CollectionBonusViewModel : ICollectionItemViewModel {
        public string key { get; set; }
        /// <summary>
        /// Turns on the grab button when true.
        /// </summary>
        public IAtom<bool> revealed { get; set; }
        public Action onGrabClick { get; set; }
        public Action onInfoClick { get; set; }
        /// <summary>
        /// Called with the item's view once it is built and shown.
        /// </summary>
        public Action<CollectionBonusView> OnConstruct { get; set; }
    }
}
