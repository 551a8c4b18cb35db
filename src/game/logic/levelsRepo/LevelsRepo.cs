/*
 * Level definitions read once from the "levels" config node.
 */
using System;
using Assets.game.model.level;
using DraneTro.Config;
using DraneTro.Unity;

namespace Assets.game.logic.levelsRepo
{
    public class LevelsRepo
    {
        private readonly LevelDef[] m_levels = Locator.Resolve<IConfig>().GetNode("levels").ToObject<LevelDef[]>();

        public LevelDef[] GetLevels()
        {
            return m_levels;
        }

        public LevelDef GetLevel(string key)
        {
            // Linear search; returns null for an unknown key.
            return Array.Find(m_levels, l => l.key == key);
        }
    }
}
