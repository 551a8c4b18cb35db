/*
 * Config data for a level: its key, preview and prefab names.
 */
namespace Assets.game.model.level
{
    public class LevelDef
    {
        public string key;
        public string preview;
        public string prefab;
    }
}
