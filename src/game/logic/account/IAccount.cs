using Assets.game.model.knife;
using DraneTro.Async;

namespace Assets.game.logic.account
{
    public interface IAccount
    {
        IAtom<int> gold { get; }
        IAtom<int> tickets { get; }
        IAtom<int> spinGoldFee { get; }
        IAtom<int> spinTicketsFee { get; }
        IAtom<int> bestScore { get; }
        IAtom<string> activeKnife { get; }
        IAtom<string> activeLevel { get; }
        // In acquisition order.
        IAtom<string[]> knives { get; }
        IAtom<string[]> levels { get; }
        // Sets whose every knife is owned.
        IAtom<string[]> knifeSets { get; }
        // Sets whose award has been taken.
        IAtom<string[]> revealedKnifeSets { get; }

        bool HasKnife(string key);
        bool HasLevel(string key);
        bool HasKnifeSet(string key);
        bool HasRevealedKnife(string key);
        bool HasRevealedLevel(string key);
        bool HasRevealedKnifeSet(string key);
        int GetNewKnives();
        int GetNewLevels();
        int GetNewKnifeSets();
        bool CanSpin();
        IAtom<int> BestScoreByKnifeMode(KnifeMode mode);

        void AddGold(int amount);
        void AddTickets(int amount);
        void AddKnife(string key);
        void AddLevel(string key);
        // Activating also reveals, so the item stops counting as new.
        void SetActiveKnife(string key);
        void SetActiveLevel(string key);
        void RevealKnifeSet(string key);
        // Raises the best score overall and for the mode, each only when higher.
        void ReportScore(KnifeMode mode, int score);
    }
}
