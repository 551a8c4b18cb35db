/*
 * Reads the "store" config node once, at construction, into the store item definitions it exposes.
 */
using System.Collections.Generic;
using Assets.game.model.store;
using DraneTro.Config;
using DraneTro.Unity;

namespace Assets.game.logic.storeRepo
{
    public class StoreRepo
    {
        public IEnumerable<StoreItemDef> items { get; } = Locator.Resolve<IConfig>().GetNode("store").ToObject<StoreItemDef[]>();
    }
}
