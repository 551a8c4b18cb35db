/*
 * Event hooks for analytics, one method per tracked player action, plus the two states of a
 * tutorial step. Within this program, a roulette spin reports its fee and any knife win with its
 * rarity, and grabbing a set's award reports the set key.
 */
using Assets.game.model.knife;

namespace Assets.game.logic.analytics
{
    public enum TutorialStepState
    {
        Started,
        Completed
    }

    public interface IAnalytics
    {
        void TutorialUpdate(string step, TutorialStepState state);
        void OpenView(string view);
        void OpenStore();
        void OpenStarterpack(string key);
        void OpenRouletteChest(string awardKey);
        void PurchaseKnife(KnifeRarity rarity, string item);
        void PurchaseStarterpack(string item);
        void PurchaseTicket(string item);
        void WatchCollectionRewardedAd(string knifeKey);
        void WatchRouletteRewardedAd();
        void WatchGameRewardedAd(int gold);
        void GrabDailyBonus();
        void GrabCollectionReward(string item);
        void SpinRouletteGold(int gold);
        void SpinRouletteTicket();
        void RouletteWinKnife(KnifeRarity rarity, string item);
        void ChangeSpeed(KnifeMode mode);
        void GameOver(int flips);
    }
}
