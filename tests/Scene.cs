using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.AI;

namespace LevelGenerator.Tests
{
    /// <summary>
    /// The prefabs and scene objects, built in code as Unity would load them.
    /// </summary>
    public class Scene
    {
        public Transform transform;
        public HierarchicalCell hCellPrefab;
        public LDCell levelCellPrefab;
        public NavMeshSurface navmesh;
        public GameObject coverPrefab;
        public Material hpCellMaterial, puCellMaterial, coverCellMaterial;

        public static Scene Create()
        {
            Scene scene = new Scene();
            GameObject level = new GameObject("Level");
            scene.transform = level.transform;
            scene.navmesh = level.AddComponent<NavMeshSurface>();

            GameObject block = new GameObject("HCell");
            scene.hCellPrefab = block.AddComponent<HierarchicalCell>();
            new GameObject("DebugCube").AddComponent<Renderer>().transform.parent = block.transform;
            Serialize(scene.hCellPrefab, "openDebugMaterial", new Material { name = "Open" });
            Serialize(scene.hCellPrefab, "closedDebugMaterial", new Material { name = "Closed" });
            Serialize(scene.hCellPrefab, "healthPackPrefab", new GameObject("HealthPack"));
            Serialize(scene.hCellPrefab, "powerupPrefabs", new List<GameObject> { new GameObject("Powerup_Armor"), new GameObject("Powerup_DoubleDamage") });
            scene.hCellPrefab.powerupDistribution = new List<float> { 0.5f, 0.5f };

            GameObject cell = new GameObject("LDCell");
            scene.levelCellPrefab = cell.AddComponent<LDCell>();
            cell.AddComponent<Renderer>();
            new GameObject("Block").transform.parent = cell.transform;
            GameObject indicator = new GameObject("Indicator");
            indicator.transform.parent = cell.transform;
            indicator.SetActive(false);

            scene.coverPrefab = new GameObject("Cover");
            scene.hpCellMaterial = new Material { name = "HealthPackCell" };
            scene.puCellMaterial = new Material { name = "PowerupCell" };
            scene.coverCellMaterial = new Material { name = "CoverCell" };
            return scene;
        }

        private static void Serialize(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        public static void Call(object target, string method)
        {
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, null);
        }
    }
}
