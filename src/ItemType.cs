namespace LevelGenerator
{
    /// <summary>
    /// NONE comes first, so a new cell holds no item.
    /// </summary>
    public enum ItemType
    {
        NONE,
        HEALTHPACK,
        ARMOR,
        DOUBLEDAMAGE,
        COVER
    }
}
