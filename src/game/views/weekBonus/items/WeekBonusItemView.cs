/*
 * Renders a day cell whose content depends on the model's runtime type. A knife model shows its
 * icon, a currency model fills the amount text, and a model of neither kind shows only the day and
 * type texts. The state atom then switches the two marks.
 */
using DraneTro.Async;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.game.views.weekBonus.items {
    /// <summary>
    /// Only Today and Earlier change a cell; Tomorrow and Later show neither mark.
    /// </summary>
    public enum WeekBonusItemState {
        Today,
        Tomorrow,
        Earlier,
        Later
    }

    public interface IWeekBonusItemViewModel {
        IAtom<string> type { get; }
        IAtom<string> day { get; }
        IAtom<WeekBonusItemState> state { get; }
    }

    public interface IWeekBonusKnifeItemViewModel : IWeekBonusItemViewModel {
        IAtom<Sprite> icon { get; }
    }

    public interface IWeekBonusCurrencyItemViewModel : IWeekBonusItemViewModel {
        IAtom<string> amount { get; }
    }

    /// <summary>
    /// One day of the week bonus: a knife's icon or a currency amount, marked when it is today's or
    /// already taken.
    /// </summary>
    public class WeekBonusItemView : UIView<IWeekBonusItemViewModel> {
        public TMP_Text m_day;
        public TMP_Text m_type;
        public TMP_Text m_amount;
        public Image m_icon;
        public GameObject m_todayMark;
        public GameObject m_takenMark;

        protected override void Render() {
            m_day.text = model.day.value;
            m_type.text = model.type.value;
            var knife = model as IWeekBonusKnifeItemViewModel;
            m_icon.gameObject.SetActive(knife != null);
            // The sprite is cleared for other models so no earlier icon lingers on the hidden
            // image.
            m_icon.sprite = knife != null ? knife.icon.value : null;
            var currency = model as IWeekBonusCurrencyItemViewModel;
            m_amount.text = currency != null ? currency.amount.value : string.Empty;
            var state = model.state.value;
            m_todayMark.SetActive(state == WeekBonusItemState.Today);
            // A cell in state Earlier shows the taken mark and hides the today mark.
            m_takenMark.SetActive(state == WeekBonusItemState.Earlier);
        }
    }
}
