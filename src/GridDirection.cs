namespace LevelGenerator
{
    /// <summary>
    /// The four cardinal directions come first and in this order, because HierarchicalCell.Gates is
    /// indexed by (int)GridDirection.
    /// </summary>
    public enum GridDirection
    {
        North,
        East,
        South,
        West,
        NorthEast,
        SouthEast,
        SouthWest,
        NorthWest
    }
}
