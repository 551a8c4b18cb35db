using Random = UnityEngine.Random;

namespace Assets.game.model.roulette
{
    public class RouletteCategoryDef
    {
        public string type;
        // Chance of this category when the reward is drawn, relative to the others.
        public int weight;
        public RouletteItem[] items;
    }

    public class RouletteItem
    {
        public string type;
        public string knifeRarity;
        public RouletteAmount amount;
    }

    /// <summary>
    /// Amount range; with ofFee the bounds are fractions of the gold spin fee. Example: fee 100,
    /// min 0.5, max 2 draws 50 to 200.
    /// </summary>
    public class RouletteAmount
    {
        public float min;
        public float max;
        public bool ofFee;
        int m_fee = 1;

        public void Update(int spinGoldFee)
        {
            m_fee = spinGoldFee;
        }

        public int Get()
        {
            float scale = ofFee ? m_fee : 1;
            return Random.Range((int)(min * scale), (int)(max * scale) + 1);
        }
    }
}
