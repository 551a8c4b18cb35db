namespace Assets.game.model.shared.price
{
    public enum PriceType
    {
        None,
        Ads,
        IAP
    }

    public class PriceDef
    {
        public PriceType type;
        // Ads price: how many rewarded videos buy the item.
        public int amount;

        public static PriceDef NewReal()
        {
            return new PriceDef { type = PriceType.IAP };
        }
    }
}
