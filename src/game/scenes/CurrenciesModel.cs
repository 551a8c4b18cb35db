/*
 * Models a currency bar for a view: two per-currency models wrap the account's gold and ticket
 * amounts as observable atoms, alongside a flag for the back button's visibility. Each currency
 * can freeze its shown amount at a snapshot, so later account changes stay hidden until it is
 * unfrozen. FreezeAmounts and UpdateAmounts apply this to both currencies at once. Clicks are
 * passed on to optional callbacks.
 */
using System;
using DraneTro.Async;
using DraneTro.Unity;
using Assets.game.logic.account;
using Assets.game.views.currencies;

namespace Assets.game.scenes
{
    class CurrenciesModel : ICurrenciesModel
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so the account is already
        /// resolved when the constructor reads its gold and tickets.
        /// </summary>
        readonly IAccount m_account = Locator.Resolve<IAccount>();

        readonly Atom<bool> m_backVisible;
        readonly CurrencyModel m_goldModel;
        readonly CurrencyModel m_ticketModel;

        public Action onBackClick;

        public CurrenciesModel(Action<string> onAddCurrency)
        {
            m_backVisible = Atom.Value(false);

            // This is a computed atom whose function returns the constant false.
            badInternet = Atom.Func(() => false);

            m_goldModel = new CurrencyModel("gold", m_account.gold);
            // Only the ticket model gets the add callback, so OnAddClick on the gold model does
            // nothing.
            m_ticketModel = new CurrencyModel("ticket", m_account.tickets)
            {
                onAddClick = onAddCurrency
            };
        }

        public IAtom<bool> backVisible { get { return m_backVisible; } }
        public IAtom<bool> badInternet { get; private set; }

        public ICurrencyModel goldModel { get { return m_goldModel; } }
        public ICurrencyModel ticketModel { get { return m_ticketModel; } }

        public void FreezeAmounts()
        {
            m_goldModel.FreezeAmount();
            m_ticketModel.FreezeAmount();
        }

        public void UpdateAmounts()
        {
            m_goldModel.UpdateAmount();
            m_ticketModel.UpdateAmount();
        }

        public void SetBackVisible(bool visible)
        {
            m_backVisible.value = visible;
        }

        public void SetTicketVisible(bool visible)
        {
            m_ticketModel.SetVisible(visible);
        }

        public void SetGoldVisible(bool visible)
        {
            m_goldModel.SetVisible(visible);
        }

        public void OnBackClick()
        {
            // The callback is a public field that may never be assigned, so it is checked for
            // null.
            if (onBackClick != null)
                onBackClick();
        }
    }

    class CurrencyModel : ICurrencyModel
    {
        readonly Atom<bool> m_visible;
        readonly Atom<bool> m_freezed;
        readonly IAtom<int> m_realAmount;
        readonly Atom<int> m_displayAmount;

        public Action<string> onAddClick;

        public CurrencyModel(string name, IAtom<int> amount)
        {
            m_visible = Atom.Value(false);
            m_freezed = Atom.Value(false);
            m_realAmount = amount;
            m_displayAmount = Atom.Value(amount.value);
            this.name = Atom.Value(name);
            // While frozen, amount reads the snapshot; otherwise it reads the live account value.
            // Example: freeze at 100, and the account rises to 150; amount stays 100 until
            // UpdateAmount is called.
            this.amount = Atom.Func(() => m_freezed.value ? m_displayAmount.value : m_realAmount.value);
        }

        public IAtom<bool> visible { get { return m_visible; } }
        public IAtom<int> amount { get; private set; }
        public IAtom<string> name { get; private set; }

        public void FreezeAmount()
        {
            m_freezed.value = true;
            // The snapshot is taken again on each call, so freezing again refreshes the held
            // value.
            m_displayAmount.value = m_realAmount.value;
        }

        public void UpdateAmount()
        {
            // The snapshot is left in place; amount goes back to reading the live value.
            m_freezed.value = false;
        }

        public void SetVisible(bool visible)
        {
            m_visible.value = visible;
        }

        public void OnAddClick()
        {
            if (onAddClick != null)
                onAddClick(name.value);
        }
    }
}
