using System.Collections.Generic;
using UnityEngine;

namespace LevelGenerator
{
    public static class Search
    {
        public static bool ContainsCoordinates<T>(T[,] grid, IntVector2 coords)
        {
            return coords.x >= 0 && coords.x < grid.GetLength(0) && coords.z >= 0 && coords.z < grid.GetLength(1);
        }

        /// <summary>
        /// A randomised depth-first search over the four cardinal steps, which never leaves the
        /// grid, enters a banned cell or a cell it has already held, or steps in a banned
        /// direction. On success path holds the cells from start to end, both included.
        /// </summary>
        public static bool GetPathBetween(IntVector2 gridSize, IntVector2 start, IntVector2 end, List<IntVector2> banned, List<GridDirection> bannedDirections, List<IntVector2> path)
        {
            return Visit(start, end, banned, bannedDirections, path, new bool[gridSize.x, gridSize.z]);
        }

        private static bool Visit(IntVector2 current, IntVector2 end, List<IntVector2> banned, List<GridDirection> bannedDirections, List<IntVector2> path, bool[,] held)
        {
            held[current.x, current.z] = true;
            path.Add(current);
            if (current.Equals(end))
            {
                return true;
            }

            List<GridDirection> directions = new List<GridDirection>(GridDirections.AllDirections(false));
            while (directions.Count > 0)
            {
                GridDirection dir = directions[Random.Range(0, directions.Count)];
                directions.Remove(dir);

                IntVector2 next = current + GridDirections.ToIntVector2(dir);
                if (!bannedDirections.Contains(dir) && ContainsCoordinates(held, next) && !held[next.x, next.z]
                    && !banned.Contains(next) && Visit(next, end, banned, bannedDirections, path, held))
                {
                    return true;
                }
            }

            path.RemoveAt(path.Count - 1);
            return false;
        }
    }
}
