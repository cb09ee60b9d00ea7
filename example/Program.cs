using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.AI;

namespace LevelGenerator.Example
{
    /// <summary>
    /// Does Unity's part: builds the prefabs and the scene object in code, calls LevelBuilder.Start
    /// as Unity does, and prints the level as text.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            LevelBuilder builder = CreateScene();
            Call(builder, "Start");

            LDCell[,] map = builder.MapCells;
            for (int z = map.GetLength(1) - 1; z >= 0; z--)
            {
                StringBuilder row = new StringBuilder();
                for (int x = 0; x < map.GetLength(0); x++)
                {
                    row.Append(Symbol(map[x, z]));
                }
                System.Console.WriteLine(row);
            }

            // The editor draws the markers of a selected block.
            foreach (var hCell in builder.HCells)
            {
                if (hCell.HasHealthPack)
                {
                    Call(hCell, "OnDrawGizmosSelected");
                    break;
                }
            }
        }

        /// <summary>
        /// Builds the prefabs as blank placeholders, and the scene object with a LevelBuilder and a
        /// NavMeshSurface, set for 3 x 3 blocks of 5 x 5 cells with one of each item a block.
        /// </summary>
        public static LevelBuilder CreateScene()
        {
            GameObject block = new GameObject("HCell");
            HierarchicalCell hCellPrefab = block.AddComponent<HierarchicalCell>();
            new GameObject("DebugCube").AddComponent<Renderer>().transform.parent = block.transform;
            Serialize(hCellPrefab, "openDebugMaterial", new Material { name = "Open" });
            Serialize(hCellPrefab, "closedDebugMaterial", new Material { name = "Closed" });
            Serialize(hCellPrefab, "healthPackPrefab", new GameObject("HealthPack"));
            Serialize(hCellPrefab, "powerupPrefabs", new List<GameObject> { new GameObject("Powerup_Armor"), new GameObject("Powerup_DoubleDamage") });
            Serialize(hCellPrefab, "powerupDistribution", new List<float> { 0.5f, 0.5f });

            GameObject cell = new GameObject("LDCell");
            cell.AddComponent<Renderer>();
            new GameObject("Block").transform.parent = cell.transform;
            GameObject indicator = new GameObject("Indicator");
            indicator.transform.parent = cell.transform;
            indicator.SetActive(false);

            GameObject scene = new GameObject("Level");
            LevelBuilder builder = scene.AddComponent<LevelBuilder>();
            builder.hCellPrefab = hCellPrefab;
            builder.levelCellPrefab = cell.AddComponent<LDCell>();
            builder.levelSize = new IntVector2(3, 3);
            builder.hCellSize = new IntVector2(5, 5);
            builder.cellScale = new Vector3(1, 1, 1);
            builder.navmesh = scene.AddComponent<NavMeshSurface>();
            builder.coverPrefab = new GameObject("Cover");
            builder.nrHealthPacks = 1;
            builder.nrPowerups = 1;
            builder.nrCover = 1;
            builder.hpCellMaterial = new Material { name = "HealthPackCell" };
            builder.puCellMaterial = new Material { name = "PowerupCell" };
            builder.coverCellMaterial = new Material { name = "CoverCell" };
            return builder;
        }

        /// <summary>
        /// Calls a message method such as Start by its name, public or not, as Unity does.
        /// </summary>
        public static void Call(object target, string method)
        {
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, null);
        }

        private static void Serialize(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }

        private static char Symbol(LDCell cell)
        {
            switch (cell.HasItem)
            {
                case ItemType.HEALTHPACK:
                    return 'H';
                case ItemType.ARMOR:
                case ItemType.DOUBLEDAMAGE:
                    return 'P';
                case ItemType.COVER:
                    return 'C';
            }
            return cell.IsOpen ? '.' : '#';
        }
    }
}
