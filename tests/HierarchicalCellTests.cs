/*
 * Tests HierarchicalCell and its helpers against the example scene. Each test gets a scene from
 * Program.CreateScene, builds 5 x 5 blocks with NewBlock, and then checks cell states, placed
 * items, their names and console output. NewBlock reseeds the static generator with 1 before each
 * block, so carving and placement repeat from run to run. Parallel runs are switched off because
 * the tests share that generator and redirect the process console.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LevelGenerator.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LevelGenerator.Tests
{
    public class HierarchicalCellTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from its own scene and
        /// prefabs. A change such as the navmesh layerMask in one test does not carry into another.
        /// </summary>
        private readonly LevelBuilder scene = Program.CreateScene();

        /// <summary>
        /// A block of 5 x 5 cells, laid out as a caller does: instantiate, Init, CreateLevelCells.
        /// </summary>
        private HierarchicalCell NewBlock(int x, int z)
        {
            // Reseeding before each block makes that block's random carving and placement repeat
            // from run to run.
            Random.InitState(1);
            HierarchicalCell block = Object.Instantiate(scene.hCellPrefab);
            block.Init(new IntVector2(x, z), scene.transform, scene.levelCellPrefab, new IntVector2(5, 5));
            block.CreateLevelCells(new Vector3(1, 1, 1));
            return block;
        }

        /// <summary>
        /// The open cells that can be walked to from start, one cardinal step at a time.
        /// </summary>
        internal static List<IntVector2> OpenGround(LDCell[,] cells, IntVector2 start)
        {
            // A breadth-first flood: reached grows while it is walked by index, and Contains keeps
            // each cell once. The start is counted even if it is closed.
            List<IntVector2> reached = new List<IntVector2> { start };
            for (int i = 0; i < reached.Count; i++)
            {
                foreach (var dir in GridDirections.AllDirections(false))
                {
                    IntVector2 next = reached[i] + GridDirections.ToIntVector2(dir);
                    if (Search.ContainsCoordinates(cells, next) && cells[next.x, next.z].IsOpen && !reached.Contains(next))
                    {
                        reached.Add(next);
                    }
                }
            }
            return reached;
        }

        private static List<LDCell> CellsWith(HierarchicalCell block, ItemType item)
        {
            return block.LevelCells.Where(c => c.HasItem == item).ToList();
        }

        [Fact]
        public void LaysOutABlock()
        {
            HierarchicalCell block = NewBlock(2, 1);
            LDCell cell = block.GetCell(new IntVector2(3, 2));

            // For block (2, 1) of 5 x 5 cells, local (3, 2) lies at level-wide (2 * 5 + 3, 1 * 5 +
            // 2) = (13, 7), which the name and the coordinates must both show.
            Assert.Equal("Sketch Cell 2, 1", block.name);
            Assert.Same(scene.transform, block.transform.parent);
            Assert.Equal(25, block.LevelCells.Count);
            Assert.Equal("LD Cell 13, 7", cell.name);
            Assert.Equal(new IntVector2(13, 7), cell.coordinates);
            Assert.Equal(new IntVector2(3, 2), cell.localCoordinates);
            Assert.Equal(new Vector3(1.5f, 0.5f, 0.5f), cell.transform.localPosition);
            Assert.False(cell.IsOpen);
            // The gates are expected in GridDirection order, North, East, South, West, each at the
            // middle of its side of the block.
            Assert.Equal(new[] { new IntVector2(2, 4), new IntVector2(4, 2), new IntVector2(2, 0), new IntVector2(0, 2) },
                block.Gates.Select(g => g.localCoordinates));

            // Child 0 of a block is the debug cube from the prefab, and it starts with the closed
            // material.
            Transform cube = block.transform.GetChild(0);
            Assert.Equal(new Vector3(0, 2, 0), cube.localPosition);
            Assert.Equal("Closed", cube.GetComponent<Renderer>().material.name);
        }

        [Fact]
        public void ReadsItsBorderAndNeighbours()
        {
            HierarchicalCell block = NewBlock(1, 1);

            Assert.Same(block.LevelCellGrid[3, 1], block.GetCell(new IntVector2(3, 1)));
            // The corners (0, 4) and (4, 0) meet both tests and come twice.
            Assert.Equal(18, block.GetEdges().Count);
            Assert.Equal(16, block.GetEdges().Distinct().Count());
            // A 5 x 5 block has 25 - 3 * 3 = 16 border cells, and GetEdgeCoords lists each of them
            // once. The inner cell (1, 1) is not among them.
            Assert.Equal(16, block.GetEdgeCoords().Count);
            Assert.DoesNotContain(new IntVector2(1, 1), block.GetEdgeCoords());
            // With false the coordinates are level-wide: block (1, 1) spans cells 5 to 9 on each
            // axis, so (5, 9) is its north-west corner.
            Assert.Contains(new IntVector2(5, 9), block.GetEdgeCoords(false));
            Assert.Equal(new[] { new IntVector2(1, 2), new IntVector2(2, 1), new IntVector2(1, 0), new IntVector2(0, 1) },
                block.GetAllNeighbors());
        }

        [Fact]
        public void OpensAndClosesWithOrWithoutItsCells()
        {
            HierarchicalCell block = NewBlock(0, 0);
            Transform cube = block.transform.GetChild(0);

            // The first argument opens the block itself, shown by the cube's material. The second
            // decides whether its cells follow, so here they stay closed.
            block.SetOpen(true, false);
            Assert.True(block.IsOpen);
            Assert.Equal("Open", cube.GetComponent<Renderer>().material.name);
            Assert.DoesNotContain(block.LevelCells, c => c.IsOpen);

            block.SetOpen(true, true);
            Assert.All(block.LevelCells, c => Assert.True(c.IsOpen && !c.transform.GetChild(0).gameObject.activeSelf));

            block.SetOpen(false, true);
            Assert.Equal("Closed", cube.GetComponent<Renderer>().material.name);
            Assert.All(block.LevelCells, c => Assert.True(!c.IsOpen && c.transform.GetChild(0).gameObject.activeSelf));

            block.DeactivateCube();
            Assert.False(cube.gameObject.activeSelf);
        }

        [Fact]
        public void CarvesPathsBetweenOpenGates()
        {
            HierarchicalCell block = NewBlock(0, 0);
            block.OpenGates.AddRange(new[] { GridDirection.North, GridDirection.South, GridDirection.West });
            block.CreatePathsBetweenOpenGates(false);

            // Gates 0, 2 and 3 are the North, South and West gates opened above, so all three must
            // lie in one open region.
            List<IntVector2> ground = OpenGround(block.LevelCellGrid, block.Gates[0].localCoordinates);
            Assert.Contains(block.Gates[2].localCoordinates, ground);
            Assert.Contains(block.Gates[3].localCoordinates, ground);
            // Without edges, the only open border cells are the open gates.
            Assert.Equal(3, block.GetEdges().Count(c => c.IsOpen));

            // Each pair is carved once, so a second call opens nothing.
            block.SetOpen(false, true);
            block.CreatePathsBetweenOpenGates(false);
            Assert.DoesNotContain(block.LevelCells, c => c.IsOpen);

            // A single gate is joined to the corner (0, 0), which only the edges reach.
            HierarchicalCell single = NewBlock(0, 0);
            single.OpenGates.Add(GridDirection.East);
            single.CreatePathsBetweenOpenGates(true);
            Assert.Contains(new IntVector2(0, 0), OpenGround(single.LevelCellGrid, new IntVector2(4, 2)));

            // With no path, nothing is opened.
            HierarchicalCell blocked = NewBlock(0, 0);
            blocked.CreateRandomPathFrom(new IntVector2(0, 0), new IntVector2(4, 4), false);
            Assert.DoesNotContain(blocked.LevelCells, c => c.IsOpen);
        }

        [Fact]
        public void OpensRandomEdgesNextToOpenGround()
        {
            HierarchicalCell block = NewBlock(0, 0);
            // One open cell at (1, 2) sits next to the west edge cell (0, 2).
            block.GetCell(new IntVector2(1, 2)).SetOpen(true);

            block.randomOpenEdgeProb = 0;
            block.OpenRandomEdges(block.LevelCellGrid);
            Assert.False(block.GetCell(new IntVector2(0, 2)).IsOpen);

            block.randomOpenEdgeProb = 1;
            block.OpenRandomEdges(block.LevelCellGrid);
            Assert.True(block.GetCell(new IntVector2(0, 2)).IsOpen);
            // The edge cell (1, 0) has no open neighbour, so even a sure chance leaves it closed.
            Assert.False(block.GetCell(new IntVector2(1, 0)).IsOpen);
        }

        [Fact]
        public void PlacesHealthPacksNumberedAcrossBlocks()
        {
            HierarchicalCell first = NewBlock(0, 0);
            HierarchicalCell second = NewBlock(0, 0);
            // Starting at 3, each block with one pack takes the next number and passes the counter
            // on by ref. The two packs are therefore 3 and 4, and the counter ends at 5.
            int hpID = 3;
            foreach (var block in new[] { first, second })
            {
                block.SetOpen(true, false);
                block.PlaceHealthpack(block.LevelCellGrid, 1, scene.hpCellMaterial, scene.navmesh, first.transform.position, ref hpID);
            }

            Assert.Equal(5, hpID);
            Assert.True(first.HasHealthPack);
            LDCell cell = CellsWith(first, ItemType.HEALTHPACK).Single();
            // Child 2 is the placed item, after the raised block and the indicator.
            Transform pack = cell.transform.GetChild(2);
            Assert.Equal("HealthPack_3", pack.name);
            Assert.Equal(new Vector3(0, 0.5f + 0.005f, 0), pack.localPosition);
            Assert.Same(scene.hpCellMaterial, cell.GetComponent<Renderer>().material);
            Assert.Equal("HealthPack_4", CellsWith(second, ItemType.HEALTHPACK).Single().transform.GetChild(2).name);
        }

        [Fact]
        public void PlacesPowerupsByWeight()
        {
            HierarchicalCell block = NewBlock(0, 0);
            block.SetOpen(true, false);
            // All the weight goes to the second entry, Powerup_DoubleDamage in the prefab list, so
            // both picks are double damage.
            block.powerupDistribution = new List<float> { 0, 1 };
            block.PlacePowerups(block.LevelCellGrid, 2, scene.puCellMaterial, scene.navmesh, block.transform.position, 7);

            List<LDCell> cells = CellsWith(block, ItemType.DOUBLEDAMAGE);
            Assert.Equal(2, cells.Count);
            // The names take ids from 7 up. They are sorted because the chosen cells may come in
            // either order.
            Assert.Equal(new[] { "Powerup_DoubleDamage(Clone)_7", "Powerup_DoubleDamage(Clone)_8" },
                cells.Select(c => c.transform.GetChild(2).name).OrderBy(n => n));
            Assert.All(cells, c => Assert.Same(scene.puCellMaterial, c.GetComponent<Renderer>().material));

            Assert.True(block.HasPowerup);

            block.powerupDistribution = new List<float> { 1, 0 };
            block.PlacePowerups(block.LevelCellGrid, 1, scene.puCellMaterial, scene.navmesh, block.transform.position, 9);
            Assert.Equal("Powerup_Armor(Clone)_9", CellsWith(block, ItemType.ARMOR).Single().transform.GetChild(2).name);

            // Weights that sum below the chance pick no power-up.
            block.powerupDistribution = new List<float> { 0, 0 };
            block.PlacePowerups(block.LevelCellGrid, 1, scene.puCellMaterial, scene.navmesh, block.transform.position, 10);
            // Two double damage and one armor from the earlier calls make 3, so the third call
            // added nothing.
            Assert.Equal(3, block.LevelCells.Count(c => c.HasItem != ItemType.NONE));
        }

        [Fact]
        public void PlacesCover()
        {
            HierarchicalCell block = NewBlock(0, 0);
            block.SetOpen(true, false);
            block.PlaceCover(block.LevelCellGrid, 1, scene.coverPrefab, scene.coverCellMaterial, scene.navmesh, block.transform.position, 4);

            LDCell cell = CellsWith(block, ItemType.COVER).Single();
            Assert.Equal("Cover(Clone)_4", cell.transform.GetChild(2).name);
            // The cover cell is expected to have all its in-map cardinal neighbours closed.
            Assert.True(cell.AllNeighborsAreClosed(block.LevelCellGrid));
            Assert.Same(scene.coverCellMaterial, cell.GetComponent<Renderer>().material);
            // Cover does not count as a health pack.
            Assert.False(block.HasHealthPack);
        }

        [Fact]
        public void HighlightsAndRecoloursItsCells()
        {
            HierarchicalCell block = NewBlock(0, 0);

            block.Highlight();
            Assert.All(block.LevelCells, c => Assert.True(c.transform.GetChild(1).gameObject.activeSelf));
            block.UnHighlight();
            Assert.All(block.LevelCells, c => Assert.False(c.transform.GetChild(1).gameObject.activeSelf));
            block.SetMaterial(scene.coverCellMaterial);
            Assert.All(block.LevelCells, c => Assert.Same(scene.coverCellMaterial, c.GetComponent<Renderer>().material));
        }

        [Fact]
        public void DrawsMarkersOverItsHealthPacksWhenSelected()
        {
            HierarchicalCell block = NewBlock(1, 0);
            block.SetOpen(true, false);
            int hpID = 0;
            // A null material is passed because no cell colour is checked here.
            block.PlaceHealthpack(block.LevelCellGrid, 1, null, scene.navmesh, block.transform.position, ref hpID);
            Vector3 pack = CellsWith(block, ItemType.HEALTHPACK).Single().transform.GetChild(2).position;

            // The Gizmos stub writes to the console, so output is captured here. It is restored in
            // finally even if a call throws, so later tests keep the real console.
            TextWriter console = System.Console.Out;
            StringWriter output = new StringWriter();
            System.Console.SetOut(output);
            try
            {
                // Before Init there is nothing to mark.
                Program.Call(scene.hCellPrefab, "OnDrawGizmosSelected");
                Program.Call(block, "OnDrawGizmosSelected");
            }
            finally
            {
                System.Console.SetOut(console);
            }
            // Only the block's line is expected: red, from the pack straight up 8 units.
            Assert.Equal(string.Format("Gizmo line {0} to {1} in RGB(1, 0, 0)", pack, pack + new Vector3(0, 8, 0)), output.ToString().Trim());
        }

        [Fact]
        public void SearchKeepsOffBannedCellsAndDirections()
        {
            IntVector2 size = new IntVector2(3, 4);
            List<GridDirection> noDirections = new List<GridDirection>();
            // A wall on column x = 1 leaves one gap at (1, 2), so any path from (0, 0) to (2, 0)
            // must pass through it.
            List<IntVector2> wall = new List<IntVector2> { new IntVector2(1, 0), new IntVector2(1, 1), new IntVector2(1, 3) };
            List<IntVector2> path = new List<IntVector2>();

            Assert.True(Search.GetPathBetween(size, new IntVector2(0, 0), new IntVector2(2, 0), wall, noDirections, path));
            Assert.Equal(new IntVector2(0, 0), path.First());
            Assert.Equal(new IntVector2(2, 0), path.Last());
            Assert.Contains(new IntVector2(1, 2), path);
            // No cell repeats, and each step moves exactly one cell on one axis.
            Assert.Equal(path.Count, path.Distinct().Count());
            for (int i = 1; i < path.Count; i++)
            {
                Assert.Equal(1, System.Math.Abs(path[i].x - path[i - 1].x) + System.Math.Abs(path[i].z - path[i - 1].z));
            }

            // Closing the gap leaves no way across.
            wall.Add(new IntVector2(1, 2));
            Assert.False(Search.GetPathBetween(size, new IntVector2(0, 0), new IntVector2(2, 0), wall, noDirections, new List<IntVector2>()));
            // Going from x = 2 to x = 0 needs at least one westward step, so banning West leaves
            // no path.
            Assert.False(Search.GetPathBetween(size, new IntVector2(2, 0), new IntVector2(0, 0), new List<IntVector2>(),
                new List<GridDirection> { GridDirection.West }, new List<IntVector2>()));
        }

        [Fact]
        public void NeighbourRulesSkipCellsOutsideTheMap()
        {
            HierarchicalCell block = NewBlock(0, 0);
            LDCell[,] grid = block.LevelCellGrid;
            LDCell corner = grid[0, 0];

            // The list keeps coordinates outside the map, such as (-1, -1), and the rules below
            // skip them.
            Assert.Contains(new IntVector2(-1, -1), corner.GetAllNeighbors(true));
            Assert.True(corner.AllNeighborsAreClosed(grid));
            grid[1, 0].SetOpen(true);
            grid[0, 1].SetOpen(true);
            // The corner has only two neighbours inside the map, so opening those two makes all of
            // its neighbours open.
            Assert.True(corner.AllNeighborsAreOpen(grid));
            Assert.False(corner.AllNeighborsAreClosed(grid));
            Assert.False(corner.IsPassage(grid, false));

            corner.SetOpen(true);
            grid[1, 1].SetOpen(true);
            // Counting only cardinal neighbours gives 2 open, which makes a passage. With
            // diagonals, (1, 1) makes 3, which does not.
            Assert.True(corner.IsPassage(grid, false));
            Assert.False(corner.IsPassage(grid, true));

            grid[1, 1].HasItem = ItemType.COVER;
            Assert.False(corner.AnyNeighborHasAnItem(grid, false));
            // Cover on the diagonal (1, 1) is seen only when diagonals count.
            Assert.True(corner.AnyNeighborHasAnItem(grid, true));
        }

        [Fact]
        public void PlacesNothingInSpawnClosedOrUnreachableBlocks()
        {
            HierarchicalCell spawn = NewBlock(0, 0);
            spawn.SetOpen(true, false);
            spawn.isSpawn = true;
            Assert.Equal(0, PlaceAll(spawn));
            // A spawn block and a block never opened both get no items.
            Assert.Equal(0, PlaceAll(NewBlock(0, 0)));

            HierarchicalCell open = NewBlock(0, 0);
            open.SetOpen(true, false);
            // With layerMask 0 nothing is expected, and the NavMesh stub reports an invalid path
            // when its area mask is 0. Setting it back to -1 lets one of each item be placed.
            scene.navmesh.layerMask = 0;
            Assert.Equal(0, PlaceAll(open));
            scene.navmesh.layerMask = -1;
            Assert.Equal(3, PlaceAll(open));
        }

        /// <summary>
        /// Places one health pack, one power-up and one cover with no cell materials, then counts
        /// the cells that hold any item.
        /// </summary>
        private int PlaceAll(HierarchicalCell block)
        {
            int hpID = 0;
            block.PlaceHealthpack(block.LevelCellGrid, 1, null, scene.navmesh, block.transform.position, ref hpID);
            block.PlacePowerups(block.LevelCellGrid, 1, null, scene.navmesh, block.transform.position, 0);
            block.PlaceCover(block.LevelCellGrid, 1, scene.coverPrefab, null, scene.navmesh, block.transform.position, 0);
            return block.LevelCells.Count(c => c.HasItem != ItemType.NONE);
        }
    }
}
