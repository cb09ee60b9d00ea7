namespace LevelGenerator
{
    public static class GridDirections
    {
        /// <summary>
        /// These steps are indexed by (int)GridDirection. North is +1 on z and East is +1 on x, and
        /// a diagonal is the sum of its two parts.
        /// </summary>
        private static readonly IntVector2[] steps =
        {
            new IntVector2(0, 1),
            new IntVector2(1, 0),
            new IntVector2(0, -1),
            new IntVector2(-1, 0),
            new IntVector2(1, 1),
            new IntVector2(1, -1),
            new IntVector2(-1, -1),
            new IntVector2(-1, 1)
        };

        /// <summary>
        /// The four cardinal directions, or all eight with the diagonals.
        /// </summary>
        public static GridDirection[] AllDirections(bool includeDiagonals)
        {
            GridDirection[] directions = new GridDirection[includeDiagonals ? 8 : 4];
            for (int i = 0; i < directions.Length; i++)
            {
                directions[i] = (GridDirection)i;
            }
            return directions;
        }

        public static IntVector2 ToIntVector2(GridDirection direction)
        {
            return steps[(int)direction];
        }
    }
}
