using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace LevelGenerator
{
    /// <summary>
    /// The start of the level: a scene component whose Start creates the blocks, joins them
    /// through their gates and places the items.
    /// </summary>
    public class LevelBuilder : MonoBehaviour
    {
        public HierarchicalCell hCellPrefab;
        public LDCell levelCellPrefab;

        /// <summary>
        /// This counts blocks, and hCellSize counts the cells of each block.
        /// </summary>
        public IntVector2 levelSize;
        public IntVector2 hCellSize;
        public Vector3 cellScale;

        public NavMeshSurface navmesh;
        public GameObject coverPrefab;
        public int nrHealthPacks;
        public int nrPowerups;
        public int nrCover;
        public Material hpCellMaterial;
        public Material puCellMaterial;
        public Material coverCellMaterial;

        public HierarchicalCell[,] HCells { get; private set; }

        /// <summary>
        /// Every cell of the level, indexed by its level-wide coordinates.
        /// </summary>
        public LDCell[,] MapCells { get; private set; }

        private void Start()
        {
            HCells = new HierarchicalCell[levelSize.x, levelSize.z];
            MapCells = new LDCell[levelSize.x * hCellSize.x, levelSize.z * hCellSize.z];

            for (int x = 0; x < levelSize.x; x++)
            {
                for (int z = 0; z < levelSize.z; z++)
                {
                    HierarchicalCell hCell = Instantiate(hCellPrefab);
                    hCell.Init(new IntVector2(x, z), transform, levelCellPrefab, hCellSize);
                    hCell.transform.localPosition = new Vector3(x * hCellSize.x * cellScale.x, 0, z * hCellSize.z * cellScale.z);
                    hCell.CreateLevelCells(cellScale);

                    foreach (var levelCell in hCell.LevelCells)
                    {
                        MapCells[levelCell.coordinates.x, levelCell.coordinates.z] = levelCell;
                    }
                    HCells[x, z] = hCell;
                }
            }
            HCells[0, 0].isSpawn = true;

            // The gates of neighbouring blocks face each other across their border, so the paths
            // between each block's gates join the level.
            foreach (var hCell in HCells)
            {
                hCell.SetOpen(true, false);
                List<IntVector2> neighbors = hCell.GetAllNeighbors();
                for (int i = 0; i < neighbors.Count; i++)
                {
                    if (Search.ContainsCoordinates(HCells, neighbors[i]))
                    {
                        // GetAllNeighbors lists the blocks in the order of GridDirection.
                        hCell.OpenGates.Add((GridDirection)i);
                    }
                }
                hCell.CreatePathsBetweenOpenGates(false);
            }

            foreach (var hCell in HCells)
            {
                hCell.OpenRandomEdges(MapCells);
            }
            navmesh.BuildNavMesh();

            Vector3 startPos = HCells[0, 0].transform.position;
            int hpID = 0;
            int block = 0;
            foreach (var hCell in HCells)
            {
                hCell.PlaceHealthpack(MapCells, nrHealthPacks, hpCellMaterial, navmesh, startPos, ref hpID);
                // Each block numbers its power-ups and cover from its own range, so that names
                // stay distinct across blocks.
                hCell.PlacePowerups(MapCells, nrPowerups, puCellMaterial, navmesh, startPos, block * nrPowerups);
                hCell.PlaceCover(MapCells, nrCover, coverPrefab, coverCellMaterial, navmesh, startPos, block * nrCover);
                hCell.DeactivateCube();
                block++;
            }
        }
    }
}
