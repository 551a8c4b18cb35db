/*
 * Keeps the player's currencies, owned and revealed items, active choices and best scores as atoms
 * bound to storage keys through AtomStorage, with config values passed as their defaults. Owned
 * and revealed lists grow through the shared Add, which appends each key once. The New counts
 * compare an owned list with its revealed list. knifeSets is not stored but computed from the set
 * definitions and the owned knives, and HasKnifeSet and GetNewKnifeSets read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.game.logic.knifeSetsRepo;
using Assets.game.model.knife;
using DraneTro.Async;
using DraneTro.Config;
using DraneTro.Storage;
using DraneTro.Unity;

namespace Assets.game.logic.account
{
    /// <summary>
    /// The player's progress in the synced storage; start values come from the config's "account"
    /// section.
    /// </summary>
    public class Account : IAccount
    {
        private readonly IStorage m_storage = Locator.Resolve<IStorage>();
        private readonly KnifeSetsRepo m_knifeSetsRepo = Locator.Resolve<KnifeSetsRepo>();
        private readonly Atom<int> m_gold, m_tickets, m_bestScore;
        private readonly Atom<string> m_activeKnife, m_activeLevel;
        private readonly Atom<string[]> m_knives, m_levels, m_revealedKnives, m_revealedLevels, m_revealedKnifeSets;
        /// <summary>
        /// One best-score atom per knife mode, each stored under "bestScore" followed by the mode's
        /// name.
        /// </summary>
        private readonly Dictionary<KnifeMode, Atom<int>> m_bestScoreByMode;

        public Account()
        {
            var settings = Locator.Resolve<IConfig>().GetNode("account");
            // Both start lists need at least one entry, because their first elements become the
            // default active knife and level.
            var startKnives = settings.GetNode("knives").ToObject<string[]>();
            var startLevels = settings.GetNode("levels").ToObject<string[]>();
            m_gold = AtomStorage.IntValue(m_storage, "gold", settings.GetInt("gold", 0));
            m_tickets = AtomStorage.IntValue(m_storage, "tickets", settings.GetInt("tickets", 0));
            m_bestScore = AtomStorage.IntValue(m_storage, "bestScore", 0);
            m_knives = AtomStorage.StringArrayValue(m_storage, "knives", startKnives);
            m_levels = AtomStorage.StringArrayValue(m_storage, "levels", startLevels);
            // The revealed lists default to the start lists, so the starting items do not count as
            // new.
            m_revealedKnives = AtomStorage.StringArrayValue(m_storage, "revealedKnives", startKnives);
            m_revealedLevels = AtomStorage.StringArrayValue(m_storage, "revealedLevels", startLevels);
            m_revealedKnifeSets = AtomStorage.StringArrayValue(m_storage, "revealedKnifeSets", new string[0]);
            m_activeKnife = AtomStorage.StringValue(m_storage, "activeKnife", startKnives[0]);
            m_activeLevel = AtomStorage.StringValue(m_storage, "activeLevel", startLevels[0]);
            // Only modes in KnifeUtils.AllKnifeModes get an atom; asking BestScoreByKnifeMode for
            // any other mode throws KeyNotFoundException.
            m_bestScoreByMode = KnifeUtils.AllKnifeModes.ToDictionary(m => m, m => AtomStorage.IntValue(m_storage, "bestScore" + m, 0));
            // The fees are plain atoms holding config values, not stored ones, so a change to them
            // lasts only for this instance.
            spinGoldFee = Atom.Value(settings.GetInt("spinGoldFee", 0));
            spinTicketsFee = Atom.Value(settings.GetInt("spinTicketsFee", 0));
            // A set is listed once all of its knives are owned; a set with an empty knife list
            // counts as complete, since All is true when there are no elements.
            knifeSets = Atom.Func(() => m_knifeSetsRepo.GetKnifeSets().Where(s => s.knives.All(HasKnife)).Select(s => s.key).ToArray());
        }

        public IAtom<int> gold { get { return m_gold; } }
        public IAtom<int> tickets { get { return m_tickets; } }
        public IAtom<int> spinGoldFee { get; private set; }
        public IAtom<int> spinTicketsFee { get; private set; }
        public IAtom<int> bestScore { get { return m_bestScore; } }
        public IAtom<string> activeKnife { get { return m_activeKnife; } }
        public IAtom<string> activeLevel { get { return m_activeLevel; } }
        public IAtom<string[]> knives { get { return m_knives; } }
        public IAtom<string[]> levels { get { return m_levels; } }
        public IAtom<string[]> knifeSets { get; private set; }
        public IAtom<string[]> revealedKnifeSets { get { return m_revealedKnifeSets; } }

        public bool HasKnife(string key) { return m_knives.value.Contains(key); }
        public bool HasLevel(string key) { return m_levels.value.Contains(key); }
        public bool HasKnifeSet(string key) { return knifeSets.value.Contains(key); }
        public bool HasRevealedKnife(string key) { return m_revealedKnives.value.Contains(key); }
        public bool HasRevealedLevel(string key) { return m_revealedLevels.value.Contains(key); }
        public bool HasRevealedKnifeSet(string key) { return m_revealedKnifeSets.value.Contains(key); }
        /// <summary>
        /// New means owned but not revealed. Example: owning a, b and c with a and c revealed gives
        /// 1.
        /// </summary>
        public int GetNewKnives() { return m_knives.value.Count(k => !HasRevealedKnife(k)); }
        public int GetNewLevels() { return m_levels.value.Count(l => !HasRevealedLevel(l)); }
        /// <summary>
        /// For sets, revealed means the award was taken, so this counts awards waiting to be
        /// grabbed.
        /// </summary>
        public int GetNewKnifeSets() { return knifeSets.value.Count(s => !HasRevealedKnifeSet(s)); }

        public bool CanSpin()
        {
            // True when either currency covers its fee; SpinRouletteCommand still checks the
            // currency it actually charges.
            return m_gold.value >= spinGoldFee.value || m_tickets.value >= spinTicketsFee.value;
        }

        public IAtom<int> BestScoreByKnifeMode(KnifeMode mode)
        {
            return m_bestScoreByMode[mode];
        }

        /// <summary>
        /// No lower bound is kept here; SpinRouletteCommand checks the balance before it passes a
        /// negative fee.
        /// </summary>
        public void AddGold(int amount) { m_gold.value += amount; }
        public void AddTickets(int amount) { m_tickets.value += amount; }
        public void AddKnife(string key) { Add(m_knives, key); }
        public void AddLevel(string key) { Add(m_levels, key); }
        public void RevealKnifeSet(string key) { Add(m_revealedKnifeSets, key); }

        public void SetActiveKnife(string key)
        {
            m_activeKnife.value = key;
            Add(m_revealedKnives, key);
        }

        public void SetActiveLevel(string key)
        {
            m_activeLevel.value = key;
            Add(m_revealedLevels, key);
        }

        public void ReportScore(KnifeMode mode, int score)
        {
            // Example: with 40 best overall and 25 for this mode, a score of 30 leaves 40 overall
            // and sets the mode's best to 30.
            m_bestScore.value = Math.Max(m_bestScore.value, score);
            m_bestScoreByMode[mode].value = Math.Max(m_bestScoreByMode[mode].value, score);
        }

        private static void Add(Atom<string[]> list, string key)
        {
            // Keys already present are skipped. A new array is assigned rather than the old one
            // changed, so the atom receives a new value and acquisition order is kept.
            if(!list.value.Contains(key))
                list.value = list.value.Concat(new[] { key }).ToArray();
        }
    }
}
