/*
 * Counts the rewarded videos watched for each item key, each count stored under "adsWatched_" plus
 * the key.
 */
using System;
using System.Collections.Generic;
using DraneTro.Async;
using DraneTro.Storage;
using DraneTro.Unity;

namespace Assets.game.logic.adsStore
{
    // Rewarded videos watched towards each ads-priced item.
    public class AdsStore
    {
        private readonly IStorage m_storage = Locator.Resolve<IStorage>();
        private readonly Dictionary<string, Atom<int>> m_watched = new Dictionary<string, Atom<int>>();

        public int Left(string itemKey, int amount)
        {
            // Never below zero: for an item needing 3 videos, 2 watched leaves 1 and 5 watched
            // leaves 0.
            return Math.Max(0, amount - Watched(itemKey).value);
        }

        public void Add(string itemKey)
        {
            Watched(itemKey).value++;
        }

        /// <summary>
        /// Binds each key's atom on first use and reuses it afterwards, so Left and Add share one
        /// counter per key.
        /// </summary>
        private Atom<int> Watched(string itemKey)
        {
            Atom<int> result;
            if(!m_watched.TryGetValue(itemKey, out result))
                m_watched[itemKey] = result = AtomStorage.IntValue(m_storage, "adsWatched_" + itemKey, 0);
            return result;
        }
    }
}
