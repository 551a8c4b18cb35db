/*
 * Reports game actions to Unity Analytics as custom events, one method per action, implementing
 * IAnalytics. Each method either sends a bare event name or builds a small parameter dictionary
 * and passes it with the name to Analytics.CustomEvent. The class keeps no state, so calls can
 * come in any order. Only TutorialUpdate calls other members: it routes the "TryFlip" step to the
 * two game tutorial events instead of the generic tutorial event. Event names and parameter keys
 * are fixed strings that often differ from the method names, so any analysis must match these
 * strings exactly.
 */
using System.Collections.Generic;
using Assets.game.model.knife;
using UnityEngine;
using UnityEngine.Analytics;

namespace Assets.game.logic.analytics.UnityAnalytics
{
    public class UnityAnalytics : IAnalytics
    {
        /// <summary>
        /// The KnifeMode value goes into the dictionary as the enum itself, unlike TutorialUpdate,
        /// which converts its state to a string first.
        /// </summary>
        public void ChangeSpeed(KnifeMode mode)
        {
            const string name = "speedChange";
            var data = new Dictionary<string, object>
            {
                {"speed", mode},
            };
            Analytics.CustomEvent(name, data);
        }

        public void GameTutorialCompleted()
        {
            Analytics.CustomEvent("gametutor_completed");
        }

        public void GameTutorialStarted()
        {
            Analytics.CustomEvent("gametutor_started");
        }

        /// <summary>
        /// Unlike the other item events, this one reports the item under "knifeset" rather than
        /// "key".
        /// </summary>
        public void GrabCollectionReward(string item)
        {
            const string name = "grabCollectionReward";
            var data = new Dictionary<string, object>
            {
                {"knifeset", item},
            };
            Analytics.CustomEvent(name, data);
        }

        public void GrabDailyBonus()
        {
            Analytics.CustomEvent("grabDailyBonus");
        }

        public void OpenStore()
        {
            Analytics.CustomEvent("openStore");
        }

        public void PurchaseStarterpack(string item)
        {
            const string name = "buystarterpack";
            var data = new Dictionary<string, object>
            {
                {"key", item},
            };
            Analytics.CustomEvent(name, data);
        }

        /// <summary>
        /// Rarity is sent through GetRarityKey rather than as the raw enum, and RouletteWinKnife
        /// uses the same two keys, so the parameters of the two events line up.
        /// </summary>
        public void PurchaseKnife(KnifeRarity rarity, string item)
        {
            const string name = "buyknife";
            var data = new Dictionary<string, object>
            {
                {"rarity", rarity.GetRarityKey()},
                {"key", item},
            };
            Analytics.CustomEvent(name, data);
        }

        public void PurchaseTicket(string item)
        {
            const string name = "buyticket";
            var data = new Dictionary<string, object>
            {
                {"key", item},
            };
            Analytics.CustomEvent(name, data);
        }

        public void RouletteWinKnife(KnifeRarity rarity, string item)
        {
            const string name = "rouletteWinKnife";
            var data = new Dictionary<string, object>
            {
                {"rarity", rarity.GetRarityKey()},
                {"key", item},
            };
            Analytics.CustomEvent(name, data);
        }

        /// <summary>
        /// Only the gold amount is reported; SpinRouletteTicket sends no parameters.
        /// </summary>
        public void SpinRouletteGold(int gold)
        {
            const string name = "spinRouletteGold";
            var data = new Dictionary<string, object>
            {
                {"gold", gold},
            };
            Analytics.CustomEvent(name, data);
        }

        public void SpinRouletteTicket()
        {
            Analytics.CustomEvent("spinRouletteTicket");
        }

        public void GameOver(int flips)
        {
            const string name = "gameOver";
            var data = new Dictionary<string, object>
            {
                {"flips", flips},
            };
            Analytics.CustomEvent(name, data);
        }

        /// <summary>
        /// The event name "watchGameAds" differs from the method name, and the gold value is passed
        /// through unchanged.
        /// </summary>
        public void WatchGameRewardedAd(int gold)
        {
            const string name = "watchGameAds";
            var data = new Dictionary<string, object>
            {
                {"gold", gold},
            };
            Analytics.CustomEvent(name, data);
        }

        public void WatchInterstitialAd()
        {
            Analytics.CustomEvent("watchInterstitialAds");
        }

        /// <summary>
        /// The game tutorial is reported under the step "TryFlip" and keeps its own two events;
        /// every other step goes out as one tutorial event.
        /// </summary>
        public void TutorialUpdate(string step, TutorialStepState state)
        {
            if (step == "TryFlip")
            {
                // Any state other than Started counts as completion, so each non-Started update
                // for "TryFlip" sends "gametutor_completed".
                if (state == TutorialStepState.Started)
                    GameTutorialStarted();
                else
                    GameTutorialCompleted();
                // Returning here keeps the "TryFlip" step from also being sent as a generic
                // tutorial event.
                return;
            }

            const string name = "tutorial";
            var data = new Dictionary<string, object>
            {
                {"step", step},
                {"state", state.ToString()},
            };
            Analytics.CustomEvent(name, data);
        }

        public void OpenView(string view)
        {
            const string name = "openView";
            var data = new Dictionary<string, object>
            {
                {"view", view},
            };
            Analytics.CustomEvent(name, data);
        }

        public void OpenStarterpack(string item)
        {
            const string name = "openStarterpack";
            var data = new Dictionary<string, object>
            {
                {"key", item},
            };
            Analytics.CustomEvent(name, data);
        }

        public void OpenRouletteChest(string item)
        {
            const string name = "openRouletteChest";
            var data = new Dictionary<string, object>
            {
                {"key", item},
            };
            Analytics.CustomEvent(name, data);
        }

        /// <summary>
        /// Collection ad views report the item under "key", while GrabCollectionReward uses
        /// "knifeset".
        /// </summary>
        public void WatchCollectionRewardedAd(string item)
        {
            const string name = "watchCollectionAds";
            var data = new Dictionary<string, object>
            {
                {"key", item},
            };
            Analytics.CustomEvent(name, data);
        }

        public void WatchRouletteRewardedAd()
        {
            Analytics.CustomEvent("watchRouletteAds");
        }
    }
}
