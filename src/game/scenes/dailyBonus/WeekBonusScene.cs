/*
 * Builds the weekly bonus screen from WeekBonus state. The view model exposes atoms for the grab
 * button, a countdown string and one item per day; its grab action runs GrabWeekBonusCommand and
 * routes back once that completes. The award type picks each item's kind: knife awards show a
 * knife preview, while gold and ticket awards show an amount. Each item's state comes from
 * comparing its day number with the current day.
 */
using System;
using System.Linq;
using Assets.game.commands;
using Assets.game.logic.knivesRepo;
using Assets.game.logic.weekBonus;
using Assets.game.model.shared.award;
using Assets.game.scenes.commands;
using Assets.game.views.weekBonus;
using Assets.game.views.weekBonus.items;
using DraneTro.Async;
using DraneTro.Localization;
using DraneTro.Unity;
using DraneTro.resources;
using Shared.Utils;
using UnityEngine;

namespace Assets.game.scenes.dailyBonus {
    internal class WeekBonusScene : SingleViewScene<WeekBonusView, IWeekBonusViewModel> {
        private readonly WeekBonus m_weekBonus = Locator.Resolve<WeekBonus>();

        public WeekBonusScene() {
            var model = CreateWeekBonusViewModel();
            CreateView(Defines.UI.WeekBonus, model);
        }

        private IWeekBonusViewModel CreateWeekBonusViewModel() {
            return new WeekBonusViewModel {
                canGrab = Atom.Func(() => m_weekBonus.canGetNextBonus.value),
                timeLeft = Atom.Func(() => {
                    var time = m_weekBonus.timeToNextBonus.value;
                    // A null time means no countdown, so an empty string is shown.
                    if(time == null) {
                        return string.Empty;
                    }
                    var timeSpan = time.Value;
                    // TotalHours is truncated and may exceed 23, while Minutes and Seconds are
                    // components. Example: 1:05:30 gives hours 1, minutes 5, seconds 30 and key
                    // TIME_H_M; 0:00:45 gives TIME_S; 26 hours gives hours 26.
                    var hours = (int)timeSpan.TotalHours;
                    var minutes = timeSpan.Minutes;
                    var seconds = timeSpan.Seconds;
                    var key = hours >= 1 ? "TIME_H_M" : minutes >= 1 ? "TIME_M_S" : "TIME_S";
                    return Localization.Localize(key, "hour", hours, "min", minutes, "sec", seconds);
                }),
                items = Atom.Func(() => Enumerable.Range(1, m_weekBonus.daysCount).Select(day => CreateItemViewModel(m_weekBonus.GetAwardByDay(day), day)).ToArray()),
                onGrab = () => {
                    // The command result is not inspected; the scene routes back once the returned
                    // future completes.
                    context.ExecuteCommand(new GrabWeekBonusCommand()).WhenComplete(() => router.RouteBack(this));
                }
            };
        }

        /// <summary>
        /// Called for each day from 1 to daysCount; Enumerable.Range(1, 7) yields 1 through 7.
        /// Award types other than Knife, Gold and Ticket throw ArgumentException, which aborts
        /// building the item list.
        /// </summary>
        private IWeekBonusItemViewModel CreateItemViewModel(AwardDef awardDef, int day) {
            switch(awardDef.type) {
                case AwardType.Knife:
                    return CreateKnifeItemViewModel(awardDef, day);
                case AwardType.Gold:
                case AwardType.Ticket:
                    return CreateCurrencyItemViewModel(awardDef, day);
            }
            throw new ArgumentException(awardDef.type + "not supported in weekBonus");
        }

        private IWeekBonusItemViewModel CreateKnifeItemViewModel(AwardDef awardDef, int day) {
            return new WeekBonusKnifeItemViewModel(awardDef, day, m_weekBonus.currentDay);
        }

        private IWeekBonusItemViewModel CreateCurrencyItemViewModel(AwardDef awardDef, int day) {
            return new WeekBonusCurrencyItemViewModel(awardDef, day, m_weekBonus.currentDay);
        }
    }

    internal class WeekBonusViewModel : IWeekBonusViewModel {
        public IAtom<IWeekBonusItemViewModel[]> items { get; set; }
        public IAtom<bool> canGrab { get; set; }
        public IAtom<string> timeLeft { get; set; }

        public Action onGrab { get; set; }

        public void OnGrabClick() {
            onGrab.TryInvoke();
        }
    }

    internal class WeekBonusKnifeItemViewModel : IWeekBonusKnifeItemViewModel {
        private readonly ResourcesService m_resources = Locator.Resolve<ResourcesService>();
        private readonly KnivesRepo m_knivesRepo = Locator.Resolve<KnivesRepo>();

        /// <summary>
        /// The state atom reads currentDay.value inside its function, so it uses the current day at
        /// evaluation time rather than at construction.
        /// </summary>
        public WeekBonusKnifeItemViewModel(AwardDef award, int dayNum, Atom<int> currentDay) {
            type = Atom.Func(() => AwardUtils.GetAwardTypeKey(award.type));
            day = Atom.Func(() => DayFormatter.GetDay(dayNum));
            state = Atom.Func(() => WeekBonusItemStateUtils.GetWeekBonusItemState(dayNum, currentDay.value));
            icon = Atom.Func(() => m_resources.LoadSprite(m_knivesRepo.GetKnife(award.awardKey).preview));
        }

        public IAtom<string> type { get; set; }
        public IAtom<string> day { get; set; }
        public IAtom<WeekBonusItemState> state { get; set; }
        public string key { get; set; }
        public IAtom<Sprite> icon { get; set; }
    }

    internal class WeekBonusCurrencyItemViewModel : IWeekBonusCurrencyItemViewModel {
        private readonly WeekBonus m_weekBonus = Locator.Resolve<WeekBonus>();

        public WeekBonusCurrencyItemViewModel(AwardDef award, int dayNum, Atom<int> currentDay) {
            // The type label comes from WeekBonus by day number, not from award.type as in the
            // knife item.
            type = Atom.Func(() => m_weekBonus.GetTypeByDay(dayNum));
            amount = Atom.Func(() => AmountFormatter.GetAmount(award.amount));
            day = Atom.Func(() => DayFormatter.GetDay(dayNum));
            state = Atom.Func(() => WeekBonusItemStateUtils.GetWeekBonusItemState(dayNum, currentDay.value));
        }

        public IAtom<string> type { get; set; }
        public IAtom<string> amount { get; set; }
        public IAtom<string> day { get; set; }
        public IAtom<WeekBonusItemState> state { get; set; }
        public string key { get; set; }
    }

    static class DayFormatter {
        public static string GetDay(int day) {
            return Localization.Localize("DAILYBONUS_VIEW_DAY_LABEL", "num", day);
        }
    }

    static class AmountFormatter {
        public static string GetAmount(int amount) {
            return Localization.Localize("DAILYBUNOS_VIEW_AMOUNT", "num", amount);
        }
    }

    static class WeekBonusItemStateUtils {
        /// <summary>
        /// Example with current 3: day 3 is Today, day 4 is Tomorrow, days 1 and 2 are Earlier, and
        /// day 5 or later is Later. The Tomorrow check must come before the fallback so that it is
        /// not reported as Later.
        /// </summary>
        public static WeekBonusItemState GetWeekBonusItemState(int day, int current) {
            if(current == day) {
                return WeekBonusItemState.Today;
            }
            if(current + 1 == day) {
                return WeekBonusItemState.Tomorrow;
            }
            if(day < current) {
                return WeekBonusItemState.Earlier;
            }
            return WeekBonusItemState.Later;
        }
    }
}
