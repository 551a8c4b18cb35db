/*
 * Lists every knife rarity and mode, and maps a rarity to its config key by the enum's numeric
 * value.
 */
using System.Collections.Generic;

namespace Assets.game.model.knife
{
    public static class KnifeUtils
    {
        static readonly string[] s_rarityKeys = { "common", "rare", "epic" };

        public static IEnumerable<KnifeRarity> AllKnifeRarities
        {
            get { return new[] { KnifeRarity.Common, KnifeRarity.Rare, KnifeRarity.Epic }; }
        }

        public static IEnumerable<KnifeMode> AllKnifeModes
        {
            get { return new[] { KnifeMode.PepperKnife, KnifeMode.NitroKnife, KnifeMode.SnowKnife, KnifeMode.CherryKnife }; }
        }

        public static string GetRarityKey(this KnifeRarity rarity)
        {
            // The key array must follow KnifeRarity's order: Common is 0 and gives "common", Epic
            // is 2 and gives "epic".
            return s_rarityKeys[(int)rarity];
        }
    }
}
