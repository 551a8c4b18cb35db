/*
 * Interfaces and one holder for the roulette screen: a top model with fees and play actions, a
 * roller that hands out award item models and raises roll, and a progress box toward a chest.
 * Views read these through atoms, and they call the actions and methods on clicks and during the
 * roll animation.
 */
using System;
using Assets.game.model.shared.award;
using DraneTro.Async;
using UnityEngine;

namespace Assets.game.views.roulette {
    public interface IRouletteRollerItemModel {
        IAtom<string> knifeRarity { get; }
        IAtom<string> amount { get; }
        IAtom<string> type { get; }
        IAtom<Sprite> knifeSprite { get; }
    }

    /// <summary>
    /// Views take item models with GetRandomItem or GetLastWinnedItem and give them back with
    /// ReuseModel; OnRollBegin and OnRollEnd bracket the animation that roll starts.
    /// </summary>
    public interface IRouletteRollerModel {
        event Action roll;
        IRouletteRollerItemModel GetLastWinnedItem();
        IRouletteRollerItemModel GetRandomItem();
        void ReuseModel(IRouletteRollerItemModel model);
        void OnRollBegin();
        void OnRollEnd();
    }

    public interface IRouletteSkinnerBoxViewModel {
        IAtom<float> progress { get; }
        IAtom<string> progressTitle { get; }
        IAtom<bool> hasNextAward { get; }
        Action onInfoClick { get; }
        Action onOpenChest { get; }
    }

    /// <summary>
    /// Settable holder; the view reads every member, so all need values.
    /// </summary>
    public class RouletteSkinnerBoxViewModel : IRouletteSkinnerBoxViewModel {
        public IAtom<float> progress { get; set; }
        public IAtom<string> progressTitle { get; set; }
        public IAtom<bool> hasNextAward { get; set; }
        public Action onInfoClick { get; set; }
        public Action onOpenChest { get; set; }
    }

    public interface IRouletteModel {
        IAtom<bool> canGoldRoll { get; }
        IAtom<bool> canAdsRoll { get; }
        IAtom<bool> goldRollInteractable { get; }
        IAtom<bool> ticketRollInteractable { get; }
        IAtom<string> goldFee { get; }
        IAtom<string> ticketFee { get; }
        IRouletteRollerModel roller { get; }
        IRouletteSkinnerBoxViewModel skinnerBox { get; }
        void OnGoldPlay();
        void OnTicketPlay();
    }
}
