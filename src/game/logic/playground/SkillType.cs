namespace Assets.game.logic.playground {
    /// <summary>
    /// A knife's skill, fired on a perfect landing; DoubleGold doubles that throw's flip and perfect gold.
    /// </summary>
    public enum SkillType {
        None,
        DoubleGold
    }
}
