using System.Collections.Generic;
using UnityEngine;

namespace LevelGenerator
{
    /// <summary>
    /// One cell of the level: a floor tile with a Renderer. Its child 0 is the raised block, shown
    /// while the cell is closed, and its child 1 is the highlight indicator.
    /// </summary>
    public class LDCell : MonoBehaviour
    {
        /// <summary>
        /// These are level-wide, and localCoordinates are within the cell's block.
        /// </summary>
        public IntVector2 coordinates;
        public IntVector2 localCoordinates;

        public bool IsOpen { get; private set; }

        /// <summary>
        /// These stay false until a later step of generation sets them.
        /// </summary>
        public bool HasGrown { get; set; }
        public bool HasStairs { get; set; }

        public ItemType HasItem { get; set; }

        public void SetOpen(bool open)
        {
            IsOpen = open;
            transform.GetChild(0).gameObject.SetActive(!open);
        }

        /// <summary>
        /// These are level-wide coordinates, and they may lie outside the map.
        /// </summary>
        public List<IntVector2> GetAllNeighbors(bool includeDiagonals)
        {
            List<IntVector2> neighbors = new List<IntVector2>();

            foreach (var dir in GridDirections.AllDirections(includeDiagonals))
            {
                neighbors.Add(coordinates + GridDirections.ToIntVector2(dir));
            }

            return neighbors;
        }

        public bool AllNeighborsAreOpen(LDCell[,] mapCells)
        {
            foreach (var cell in GetNeighborCells(mapCells, false))
            {
                if (!cell.IsOpen)
                {
                    return false;
                }
            }

            return true;
        }

        public bool AllNeighborsAreClosed(LDCell[,] mapCells)
        {
            return CountOpenNeighbors(mapCells, false) == 0;
        }

        public bool AnyNeighborHasAnItem(LDCell[,] mapCells, bool includeDiagonals)
        {
            foreach (var cell in GetNeighborCells(mapCells, includeDiagonals))
            {
                if (cell.HasItem != ItemType.NONE)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A passage is an open cell with at most two open neighbours: a corridor or a dead end,
        /// which an item would block. A closed cell is no passage.
        /// </summary>
        public bool IsPassage(LDCell[,] mapCells, bool includeDiagonals)
        {
            return IsOpen && CountOpenNeighbors(mapCells, includeDiagonals) <= 2;
        }

        public void Highlight()
        {
            transform.GetChild(1).gameObject.SetActive(true);
        }

        public void UnHighlight()
        {
            transform.GetChild(1).gameObject.SetActive(false);
        }

        public void SetMaterial(Material mat)
        {
            GetComponent<Renderer>().material = mat;
        }

        /// <summary>
        /// Neighbours outside the map are skipped.
        /// </summary>
        private List<LDCell> GetNeighborCells(LDCell[,] mapCells, bool includeDiagonals)
        {
            List<LDCell> cells = new List<LDCell>();

            foreach (var coords in GetAllNeighbors(includeDiagonals))
            {
                if (Search.ContainsCoordinates(mapCells, coords))
                {
                    cells.Add(mapCells[coords.x, coords.z]);
                }
            }

            return cells;
        }

        private int CountOpenNeighbors(LDCell[,] mapCells, bool includeDiagonals)
        {
            int count = 0;

            foreach (var cell in GetNeighborCells(mapCells, includeDiagonals))
            {
                if (cell.IsOpen)
                {
                    count++;
                }
            }

            return count;
        }
    }
}
