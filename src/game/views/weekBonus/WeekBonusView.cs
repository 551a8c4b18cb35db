/*
 * Shows the week bonus panel: Render refills the day items from the items atom through
 * ViewList.Fill with the item template, and Deactivate fills them with no models. The grab button
 * stays visible and is only made non-interactable when canGrab is false.
 */
using System;
using System.Collections.Generic;
using Assets.game.views.collection;
using Assets.game.views.weekBonus.items;
using DraneTro.Async;
using TMPro;
using UnityEngine.UI;

namespace Assets.game.views.weekBonus {
    public interface IWeekBonusViewModel {
        IAtom<IWeekBonusItemViewModel[]> items { get; }
        IAtom<bool> canGrab { get; }
        IAtom<string> timeLeft { get; }
        void OnGrabClick();
    }

    public class WeekBonusView : UIAnimatedView<IWeekBonusViewModel> {
        public WeekBonusItemView m_itemTemplate;
        public Button m_grabButton;
        public TMP_Text m_timeLeft;
        private readonly List<WeekBonusItemView> m_items = new List<WeekBonusItemView>();

        protected override void Awake() {
            base.Awake();
            m_grabButton.onClick.AddListener(() => model.OnGrabClick());
        }

        protected override void Render() {
            ViewList.Fill(m_items, m_itemTemplate, model.items.value);
            var canGrab = model.canGrab.value;
            m_grabButton.interactable = canGrab;
            // While grabbing is allowed the countdown is blanked, not hidden, so its object stays
            // active.
            m_timeLeft.text = canGrab ? string.Empty : model.timeLeft.value;
        }

        protected override void Deactivate() {
            base.Deactivate();
            ViewList.Fill(m_items, m_itemTemplate, new IWeekBonusItemViewModel[0]);
        }
    }
}
