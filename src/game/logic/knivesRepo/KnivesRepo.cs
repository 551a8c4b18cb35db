/*
 * Knife definitions read once from the "knives" config node.
 */
using System;
using Assets.game.model.knife;
using DraneTro.Config;
using DraneTro.Unity;

namespace Assets.game.logic.knivesRepo
{
    public class KnivesRepo
    {
        private readonly KnifeDef[] m_knives = Locator.Resolve<IConfig>().GetNode("knives").ToObject<KnifeDef[]>();

        public KnifeDef[] GetKnives()
        {
            return m_knives;
        }

        public KnifeDef GetKnife(string key)
        {
            // Linear search; returns null for an unknown key.
            return Array.Find(m_knives, k => k.key == key);
        }
    }
}
