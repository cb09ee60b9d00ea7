/*
 * Builds a scene, calls its Start step by name, then checks that the spawn cell holds no items,
 * that every cell's gates reach shared ground and that item names are unique.
 */
using System.Collections.Generic;
using System.Linq;
using LevelGenerator.Example;
using Xunit;

namespace LevelGenerator.Tests
{
    public class LevelBuilderTests
    {
        [Fact]
        public void StartBuildsAJoinedLevel()
        {
            LevelBuilder builder = Program.CreateScene();
            Program.Call(builder, "Start");

            // The cell at index 0,0 is expected to be the spawn.
            HierarchicalCell spawn = builder.HCells[0, 0];
            Assert.True(spawn.isSpawn);
            Assert.All(spawn.LevelCells, c => Assert.Equal(ItemType.NONE, c.HasItem));

            // Ground is gathered from the spawn's first open gate, and every open gate of every
            // cell must lie in it.
            List<IntVector2> ground = HierarchicalCellTests.OpenGround(builder.MapCells, spawn.Gates[(int)spawn.OpenGates[0]].coordinates);
            foreach (var hCell in builder.HCells)
            {
                Assert.All(hCell.LevelCells, c => Assert.Same(c, builder.MapCells[c.coordinates.x, c.coordinates.z]));
                Assert.NotEmpty(hCell.OpenGates);
                Assert.All(hCell.OpenGates, gate => Assert.Contains(hCell.Gates[(int)gate].coordinates, ground));
            }

            // Items are named apart across the level.
            List<string> names = new List<string>();
            foreach (var cell in builder.MapCells)
            {
                if (cell.HasItem != ItemType.NONE)
                {
                    // Child index 2 of an item cell's transform supplies the item's name.
                    names.Add(cell.transform.GetChild(2).name);
                }
            }
            Assert.Equal(names.Count, names.Distinct().Count());
        }
    }
}
