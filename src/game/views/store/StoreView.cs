/*
 * Lists the store's offers. StoreView hands its item list, item template and model.items to
 * ViewList.Fill on activation, and the same list with an empty array on deactivation. Each
 * StoreItemView shows an amount and a price and calls its model's onBuy when pressed. The model
 * classes are plain settable holders the caller fills.
 */
using System;
using System.Collections.Generic;
using Assets.game.views.collection;
using DraneTro.Async;
using TMPro;
using UnityEngine.UI;

namespace Assets.game.views.store {
    public interface IStoreItemModel {
        IAtom<string> amount { get; }
        IAtom<string> price { get; }
        Action onBuy { get; }
    }

    public class StoreItemModel : IStoreItemModel {
        public IAtom<string> amount { get; set; }
        public IAtom<string> price { get; set; }
        public Action onBuy { get; set; }
    }

    public interface IStoreViewModel {
        IStoreItemModel[] items { get; }
    }

    public class StoreViewModel : IStoreViewModel {
        public IStoreItemModel[] items { get; set; }
    }

    public class StoreItemView : UIView<IStoreItemModel> {
        public TMP_Text m_amount;
        public TMP_Text m_price;
        public Button m_buyButton;

        protected override void Awake() {
            base.Awake();
            m_buyButton.onClick.AddListener(() => model.onBuy());
        }

        protected override void Render() {
            m_amount.text = model.amount.value;
            m_price.text = model.price.value;
        }
    }

    public class StoreView : UIAnimatedView<IStoreViewModel> {
        public StoreItemView m_itemTemplate;
        private readonly List<StoreItemView> m_items = new List<StoreItemView>();

        protected override void Activate() {
            base.Activate();
            // items is a plain array, not an atom, and this view reads it only on activation.
            ViewList.Fill(m_items, m_itemTemplate, model.items);
        }

        protected override void Deactivate() {
            base.Deactivate();
            ViewList.Fill(m_items, m_itemTemplate, new IStoreItemModel[0]);
        }
    }
}
