/*
 * Holds the knife set definitions, read once from the config's "knifeSets" node when the repo is
 * built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.game.model.knifeSet;
using Assets.game.model.shared.award;
using DraneTro.Config;
using DraneTro.Unity;

namespace Assets.game.logic.knifeSetsRepo
{
    public class KnifeSetsRepo
    {
        private readonly KnifeSetDef[] m_sets = Locator.Resolve<IConfig>().GetNode("knifeSets").ToObject<KnifeSetDef[]>();

        public int setsCount { get { return m_sets.Length; } }

        public IEnumerable<KnifeSetDef> GetKnifeSets()
        {
            return m_sets;
        }

        public KnifeSetDef GetKnifeSet(string key)
        {
            // Array.Find gives null when no set has the key, and the first match when keys repeat.
            return Array.Find(m_sets, s => s.key == key);
        }

        public bool IsAward(AwardDef award)
        {
            // Tells whether an award equals any set's award, compared with AwardDef.IsSame.
            return m_sets.Any(s => s.award.IsSame(award));
        }
    }
}
