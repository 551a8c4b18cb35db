/*
 * Binds the top bar to a model made of two currency models plus a back flag and callback. Awake
 * wires back to the model and the add button to the ticket model only. Render copies visibility
 * and shows amounts as plain integer text, and one ticket flag drives both the ticket count and
 * its add button.
 */
using DraneTro.Async;
using TMPro;
using UnityEngine.UI;

namespace Assets.game.views.currencies {
    /// <summary>
    /// Used for both gold and tickets, but the view calls OnAddClick only on the ticket one.
    /// </summary>
    public interface ICurrencyModel {
        IAtom<bool> visible { get; }
        IAtom<int> amount { get; }
        void OnAddClick();
    }

    public interface ICurrenciesModel {
        IAtom<bool> backVisible { get; }
        ICurrencyModel goldModel { get; }
        ICurrencyModel ticketModel { get; }
        void OnBackClick();
    }

    /// <summary>
    /// The top bar: back, gold, and tickets with a button to buy more.
    /// </summary>
    public class CurrenciesView : UIAnimatedView<ICurrenciesModel> {
        public Button m_backButton;
        public TMP_Text m_gold;
        public TMP_Text m_tickets;
        public Button m_addTicketsButton;

        protected override void Awake() {
            base.Awake();
            m_backButton.onClick.AddListener(() => model.OnBackClick());
            m_addTicketsButton.onClick.AddListener(() => model.ticketModel.OnAddClick());
        }

        protected override void Render() {
            m_backButton.gameObject.SetActive(model.backVisible.value);
            m_gold.gameObject.SetActive(model.goldModel.visible.value);
            m_gold.text = model.goldModel.amount.value.ToString();
            var tickets = model.ticketModel.visible.value;
            m_tickets.gameObject.SetActive(tickets);
            m_addTicketsButton.gameObject.SetActive(tickets);
            m_tickets.text = model.ticketModel.amount.value.ToString();
        }
    }
}
