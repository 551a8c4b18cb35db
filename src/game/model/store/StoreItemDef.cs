/*
 * Config data for one store item: a key and an amount.
 */
namespace Assets.game.model.store
{
    public class StoreItemDef
    {
        public string key;
        public int amount;
    }
}
