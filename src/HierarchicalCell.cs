/*
 * Builds and manages one block of the level grid. The block owns a hCellSize.x by hCellSize.z set
 * of LDCell tiles, carves walkable routes between its gate tiles, and scatters health packs,
 * power-ups and cover onto suitable tiles. Init has to run first to set the size, the lists and
 * the path table, and then CreateLevelCells instantiates the tiles and fixes the four gate tiles.
 * Path carving asks Search.GetPathBetween for a route in local coordinates and opens each tile on
 * it. Item placement draws random tiles, filters them with the placement checks and a NavMesh
 * reachability test from a start position, and marks used tiles through LDCell.HasItem.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace LevelGenerator
{
    public class HierarchicalCell : MonoBehaviour
    {
        #region CLASS MEMBERS

        #region Common Class Members
        /// <summary>
        /// Position of this block in the grid of blocks, counted in blocks rather than tiles;
        /// CreateLevelCells derives each tile's global coordinates from it.
        /// </summary>
        [Header("General properties")]
        [SerializeField]
        public IntVector2 coordinates;

        /// <summary>
        /// When set, PlaceHealthpack, PlacePowerups and PlaceCover return at once, so no item is
        /// placed in this block.
        /// </summary>
        public bool isSpawn;
        /// <summary>
        /// Changed only through SetOpen, which also swaps the debug cube material; Init resets it
        /// to false.
        /// </summary>
        public bool IsOpen { get; private set; }
        public bool HasHealthPack { get; private set; }
        public bool HasPowerup { get; private set; }
        #endregion

        #region Cell Grid
        /// <summary>
        /// Holds the same tiles as LevelCellGrid in creation order, x outer and z inner; loops that
        /// visit every tile use this list.
        /// </summary>
        public List<LDCell> LevelCells { get; private set; }
        /// <summary>
        /// Indexed [localX, localZ]; GetCell reads it without a bounds check, so a coordinate
        /// outside 0 to size - 1 throws.
        /// </summary>
        public LDCell[,] LevelCellGrid { get; private set; }
        #endregion

        #region Visual Elements
        [Header("Visual Elements")]
        [SerializeField]
        protected Material openDebugMaterial;

        [SerializeField] protected Material closedDebugMaterial;

        /// <summary>
        /// First child of this object, taken in Init; its renderer shows the open or closed debug
        /// material.
        /// </summary>
        protected Transform debugCube;
        protected LDCell levelCellPrefab;
        #endregion

        #region Items on this Level
        [SerializeField]
        [Header("Healthpacks & Powerups")]
        protected GameObject healthPackPrefab;

        [SerializeField] protected List<GameObject> healthPacks;

        /// <summary>
        /// Selection weights, read in the same order as powerupPrefabs; PlacePowerups reads one
        /// entry per prefab, so a shorter list throws an index error there.
        /// </summary>
        [Range(0, 1f)]
        public List<float> powerupDistribution;

        [SerializeField]
        protected List<GameObject> powerupPrefabs;      // set these in the level prefabs

        protected List<GameObject> powerups;

        /// <summary>
        /// Rebuilt in Init from prefab names; a prefab adds an entry only when its name matches,
        /// and PlaceSpecificPowerup reads this list with the prefab index, so entries line up with
        /// powerupPrefabs only when every prefab matches.
        /// </summary>
        [SerializeField]
        [Header("Automatic:")]
        protected List<ItemType> powerupTypes;          // automatically determined at Init()  
        #endregion

        #region Gates & Paths

        /// <summary>
        /// Four tiles set by SetGates and read by casting a GridDirection to an int index.
        /// </summary>
        public List<LDCell> Gates { get; private set; }
        /// <summary>
        /// Filled by outside code; CreatePathsBetweenOpenGates connects the gates listed here.
        /// </summary>
        public List<GridDirection> OpenGates { get; set; }
        #endregion

        #region Local properties
        /// <summary>
        /// Block size in tiles; halfSizeX and halfSizeZ are its halves after Mathf.RoundToInt, used
        /// to centre the tiles and to put gates mid-side.
        /// </summary>
        protected IntVector2 hCellSize;
        protected int halfSizeX, halfSizeZ;

        /// <summary>
        /// One entry per ordered pair of directions, all false after Init; a pair set to true is
        /// not carved again.
        /// </summary>
        protected Dictionary<Tuple<GridDirection, GridDirection>, bool> existingPaths;

        protected List<GameObject> coverObjects;
        #endregion

        #endregion


        #region Specification Parameters：
        [Header("Structural elements")]
        public float randomOpenEdgeProb = 0.1f;
        public bool randomGatePositions = true;
        #endregion


        #region ACCESSORS

        /// <summary>
        /// Takes local coordinates, 0 to size - 1 on each axis.
        /// </summary>
        public LDCell GetCell(IntVector2 localCoordinates)
        {
            return LevelCellGrid[localCoordinates.x, localCoordinates.z];
        }

        /// <summary>
        /// Collects the border tiles of the block, those with a local x or z of 0 or of size - 1.
        /// </summary>
        public List<LDCell> GetEdges()
        {
            List<LDCell> cells = new List<LDCell>();

            foreach (var levelCell in LevelCells)
            {
                if (levelCell.localCoordinates.x == 0 || levelCell.localCoordinates.z == 0)
                {
                    cells.Add(levelCell);
                }
                if (levelCell.localCoordinates.x == hCellSize.x - 1 || levelCell.localCoordinates.z == hCellSize.z - 1)
                {
                    cells.Add(levelCell);
                }
            }

            return cells;
        }

        /// <summary>
        /// Same border test as GetEdges in one condition, but returns coordinates: local ones, as
        /// used for banning tiles in path search, or global tile coordinates when local is false.
        /// </summary>
        public List<IntVector2> GetEdgeCoords(bool local = true)
        {
            List<IntVector2> edgeCoords = new List<IntVector2>();

            foreach (var levelCell in LevelCells)
            {
                if (levelCell.localCoordinates.x == 0 || levelCell.localCoordinates.x == hCellSize.x - 1 ||
                    levelCell.localCoordinates.z == 0 || levelCell.localCoordinates.z == hCellSize.z - 1)
                {
                    if (local)
                    {
                        edgeCoords.Add(levelCell.localCoordinates);
                    }
                    else
                    {
                        edgeCoords.Add(levelCell.coordinates);
                    }
                }
            }

            return edgeCoords;
        }

        /// <summary>
        /// Coordinates of the adjacent blocks in the block grid, one per direction from
        /// AllDirections(false); they are not checked against the grid, so they can be negative or
        /// past its far edge.
        /// </summary>
        public List<IntVector2> GetAllNeighbors()
        {
            List<IntVector2> nlist = new List<IntVector2>();

            foreach (var dir in GridDirections.AllDirections(false))
            {
                IntVector2 coord = this.coordinates + GridDirections.ToIntVector2(dir);
                nlist.Add(coord);
            }

            return nlist;
        }

        #endregion



        #region HCELL LAYOUT

        /// <summary>
        /// Must run before CreateLevelCells and the placement methods, since it sets hCellSize,
        /// debugCube, the lists and the path table they read. It needs a child at index 0 with a
        /// Renderer. The block starts closed and without items.
        /// </summary>
        public void Init(IntVector2 _coordinates, Transform _parent, LDCell prefab, IntVector2 gridSize)
        {
            levelCellPrefab = prefab;
            this.coordinates = _coordinates;
            gameObject.name = "Sketch Cell " + coordinates.x + ", " + coordinates.z;
            transform.parent = _parent;
            debugCube = transform.GetChild(0);

            this.hCellSize = gridSize;
            // Example: a size of 4 gives 2 and a size of 6 gives 3; Mathf.RoundToInt sends an
            // exact .5 to the even integer, so a size of 5 gives 2.
            halfSizeX = Mathf.RoundToInt(0.5f * hCellSize.x);
            halfSizeZ = Mathf.RoundToInt(0.5f * hCellSize.z);

            IsOpen = false;
            debugCube.gameObject.GetComponent<Renderer>().material = closedDebugMaterial;

            healthPacks = new List<GameObject>();
            powerups = new List<GameObject>();
            coverObjects = new List<GameObject>();
            HasHealthPack = false;
            HasPowerup = false;

            powerupTypes = new List<ItemType>();
            // Prefabs named with Shield or Armor map to ARMOR and DoubleDamage to DOUBLEDAMAGE;
            // any other prefab adds no entry.
            foreach (var powerupPrefab in powerupPrefabs)
            {
                if (powerupPrefab.name.Contains("Shield") || powerupPrefab.name.Contains("Armor"))
                {
                    powerupTypes.Add(ItemType.ARMOR);
                }
                else if (powerupPrefab.name.Contains("DoubleDamage"))
                {
                    powerupTypes.Add(ItemType.DOUBLEDAMAGE);
                }
            }
            

            // Sized once here; CreateLevelCells fills every slot.
            LevelCellGrid = new LDCell[gridSize.x, gridSize.z];
            LevelCells = new List<LDCell>();
            OpenGates = new List<GridDirection>();

            existingPaths = new Dictionary<Tuple<GridDirection, GridDirection>, bool>();
            // Same-direction pairs get entries too, so every lookup in CreatePathsBetweenOpenGates
            // finds a key.
            foreach (var dir1 in GridDirections.AllDirections(false))
            {
                foreach (var dir2 in GridDirections.AllDirections(false))
                {
                    existingPaths.Add(new Tuple<GridDirection, GridDirection>(dir1, dir2), false);
                }
            }
        }

        /// <summary>
        /// Instantiates one tile per local (x, z), parents it to this block and centres the tiles
        /// on the block origin. Example with cellScale 1 and size 4: halfSizeX is 2, so x = 0 to 3
        /// gives local x of -1.5, -0.5, 0.5 and 1.5.
        /// </summary>
        public void CreateLevelCells(Vector3 cellScale, bool open = false)
        {
            for (var x = 0; x < hCellSize.x; x++)
            {
                for (var z = 0; z < hCellSize.z; z++)
                {
                    LDCell levelCell = Instantiate(levelCellPrefab);
                    // Name and global coordinates use the same formula: block (1, 2) with size 4
                    // puts local (3, 0) at tile (7, 8).
                    levelCell.name = "LD Cell " + (coordinates.x * hCellSize.x + x) + ", " +
                                     (coordinates.z * hCellSize.z + z);
                    levelCell.transform.parent = transform;
                    levelCell.transform.localScale = cellScale; 
                    levelCell.transform.localPosition = new Vector3(
                        cellScale.x * (x - halfSizeX) + 0.5f, 
                        cellScale.y * 0.5f, 
                        cellScale.z * (z - halfSizeZ) + 0.5f);

                    // Every tile starts with the same open flag; paths and random edges open tiles
                    // later.
                    levelCell.SetOpen(open);
                    levelCell.coordinates = new IntVector2(
                        coordinates.x * hCellSize.x + x,
                        coordinates.z * hCellSize.z + z);
                    levelCell.localCoordinates = new IntVector2(x, z);
                    LevelCells.Add(levelCell);
                    LevelCellGrid[x, z] = levelCell;
                }
            }

            // Lifts the debug cube one unit above the top of the tiles.
            debugCube.localPosition = new Vector3(0, cellScale.y + 1, 0);
            // Gates read LevelCellGrid, so they can only be chosen after every slot is filled.
            SetGates(randomGatePositions);
        }

        /// <summary>
        /// Picks the middle tile of each side in a fixed order: far z side, far x side, z = 0 side,
        /// x = 0 side. Gates is indexed by (int)GridDirection, so this order has to match the
        /// enum's values.
        /// </summary>
        protected void SetGates(bool random = false)
        {
            var gate1 = LevelCellGrid[halfSizeX, hCellSize.z - 1];
            var gate2 = LevelCellGrid[hCellSize.x - 1, halfSizeZ];
            var gate3 = LevelCellGrid[halfSizeX, 0];
            var gate4 = LevelCellGrid[0, halfSizeZ];

            List<LDCell> gates = new List<LDCell>();
            gates.Add(gate1);
            gates.Add(gate2);
            gates.Add(gate3);
            gates.Add(gate4);

            Gates = gates;
        }

        /// <summary>
        /// The material swaps only when the block state changes, but with propagateDown every tile
        /// gets SetOpen(open) even when the block was already in that state, so this call can force
        /// all tiles open or closed.
        /// </summary>
        public void SetOpen(bool open, bool propagateDown)
        {
            if (IsOpen != open)
            {
                IsOpen = open;
                if (open)
                {
                    debugCube.gameObject.GetComponent<Renderer>().material = openDebugMaterial;
                }
                else
                {
                    debugCube.gameObject.GetComponent<Renderer>().material = closedDebugMaterial;
                }
            }

            if (propagateDown)
            {
                foreach (var levelCell in LevelCells)
                {
                    levelCell.SetOpen(open);
                }
            }
        }

        /// <summary>
        /// Connects the listed gates inside the block. With one gate it carves a route from that
        /// gate to local (0, 0); with none it returns.
        /// </summary>
        public void CreatePathsBetweenOpenGates(bool canUseEdges)
        {
            if (OpenGates.Count == 0)
            {
                return;
            }

            if (OpenGates.Count == 1)
            {
                CreateRandomPathFrom(Gates[(int) OpenGates[0]].localCoordinates, new IntVector2(0,0), canUseEdges);
            }

            // gates2 drops the first entry, so every gate can start a pair but only the others can
            // end one. Example: OpenGates A, B, C yields A-B, A-C, B-C and C-B on the first call,
            // since same-gate pairs are skipped.
            var gates1 = new List<GridDirection>(OpenGates);
            var gates2 = new List<GridDirection>(gates1);
            gates2.RemoveAt(0);


            foreach (var gate1 in gates1)
            {
                foreach (var gate2 in gates2)
                {
                    var pair = new Tuple<GridDirection, GridDirection>(gate1, gate2);

                    if (gate1 != gate2 && !existingPaths[pair])
                    {
                        CreateRandomPathFrom(gate1, gate2, canUseEdges);
                        // Marks the ordered pair so a later call with the same gates does not
                        // carve it again; the reversed pair has its own key.
                        existingPaths[pair] = true;
                    }
                }
            }
        }

        /// <summary>
        /// Carves a route between two gate tiles, looked up by direction, and opens each tile on
        /// it.
        /// </summary>
        public void CreateRandomPathFrom(GridDirection gate1, GridDirection gate2, bool canUseEdges)
        {
            var localStart = Gates[(int)gate1].localCoordinates;
            var localEnd = Gates[(int)gate2].localCoordinates;

            List<IntVector2> banned = new List<IntVector2>();

            // Without edge use the whole border is banned except the two endpoints, because gates
            // sit on the border and must stay usable as start and end.
            if (!canUseEdges)
            {
                banned = GetEdgeCoords(true);
                if (banned.Contains(localStart))
                {
                    banned.Remove(localStart);
                }

                if (banned.Contains(localEnd))
                {
                    banned.Remove(localEnd);
                }
            }

            List<IntVector2> path = new List<IntVector2>();
            // Search fills path in place; when it returns false, whatever it left in path is still
            // opened below.
            var validPath = Search.GetPathBetween(hCellSize, localStart, localEnd, banned, new List<GridDirection>(), path);

            if (!validPath)
            {
                Debug.Log("No pah found within a cell??!");
            }

            foreach (var coord in path)
            {
                GetCell(coord).SetOpen(true);
            }
        }

        /// <summary>
        /// Same as the gate overload but takes local coordinates directly;
        /// CreatePathsBetweenOpenGates uses it for the one-gate case.
        /// </summary>
        public void CreateRandomPathFrom(IntVector2 pos1, IntVector2 pos2, bool canUseEdges)
        {
            List<IntVector2> banned = new List<IntVector2>();

            if (!canUseEdges)
            {
                banned = GetEdgeCoords(true);

                if (banned.Contains(pos1))
                {
                    banned.Remove(pos1);
                }

                if (banned.Contains(pos2))
                {
                    banned.Remove(pos2);
                }
            }

            List<IntVector2> path = new List<IntVector2>();
            var validPath = Search.GetPathBetween(hCellSize, pos1, pos2, banned, new List<GridDirection>(), path);

            if (!validPath)
            {
                Debug.Log("No path found within a cell??!");
            }

            foreach (var coord in path)
            {
                GetCell(coord).SetOpen(true);
            }
        }

        /// <summary>
        /// Opens some border tiles to roughen the block outline: a border tile is a candidate only
        /// if one of its neighbors in the whole map is open, and a candidate opens with probability
        /// randomOpenEdgeProb. mapCells is indexed with the neighbor coordinates LDCell returns.
        /// </summary>
        public void OpenRandomEdges(LDCell[,] mapCells)
        {
            var edges = GetEdges();
            foreach (var edge in edges)
            {
                var neighbors = edge.GetAllNeighbors(false);

                bool hasOpenNeighbor = false;
                foreach (var nCoord in neighbors)
                {
                    // Neighbors outside the map are skipped by this bounds check.
                    if (Search.ContainsCoordinates(mapCells, nCoord))
                    {
                        var cell = mapCells[nCoord.x, nCoord.z];
                        if(cell.IsOpen)
                        {
                            hasOpenNeighbor = true;
                            break;
                        }
                    }
                }

                // Random.value is drawn only for candidates that have an open neighbor.
                if (hasOpenNeighbor && UnityEngine.Random.value < randomOpenEdgeProb)
                {
                    edge.SetOpen(true);

                }
            }
        }

        /// <summary>
        /// Rejects gates, passages, tiles whose neighbors are all open, grown tiles, stairs, tiles
        /// holding an item and tiles next to one. Any other tile is accepted only when a complete
        /// NavMesh path reaches it from startPos.
        /// </summary>
        protected bool CanSpawnAtCell(LDCell[,] mapCells, LDCell cell, NavMeshSurface navmesh, Vector3 startPos)
        {
            bool cond1 = Gates.Contains(cell)
                         || cell.IsPassage(mapCells, true)
                         || cell.AllNeighborsAreOpen(mapCells)
                         || cell.HasGrown;

            bool cond2 = cell.HasStairs || cell.HasItem != ItemType.NONE;

            bool cond3 = cell.AnyNeighborHasAnItem(mapCells, false);

            if (cond1 || cond2 || cond3)
            {
                return false;
            }

            var testPos = cell.transform.position;
            // Closed tiles are tested half a unit higher, in line with the raised placement used
            // for items on closed tiles.
            if (!cell.IsOpen)
            {
                testPos = testPos + new Vector3(0, 0.5f, 0);
            }

            NavMeshPath reachPath = new NavMeshPath();
            NavMesh.CalculatePath(startPos, testPos, navmesh.layerMask, reachPath);
            // A partial or invalid path refuses the tile, so an item is never put where an agent
            // starting at startPos cannot walk.
            return reachPath.status == NavMeshPathStatus.PathComplete;
        }

        /// <summary>
        /// Places up to nrPacks health packs on random tiles of this block. hpID is passed by
        /// reference, so the caller's counter advances by one per pack placed and names stay
        /// distinct across blocks.
        /// </summary>
        public void PlaceHealthpack(LDCell[,] mapCells, int nrPacks, Material hpCellMaterial, NavMeshSurface navmesh, Vector3 startPos, ref int hpID)
        {
            if (isSpawn || !IsOpen)                                     // you can never put one here
            {
                return;
            }


            for (int i = 0; i < nrPacks; i++)
            {
                LDCell cell;
                IntVector2 selectCoords;

                // Ten random draws per pack; a draw may hit a tile already tried.
                int tolerance = 10;
                int attempts = 0;

                do
                {
                    var x = Random.Range(0, hCellSize.x);
                    var z = Random.Range(0, hCellSize.z);
                    selectCoords = new IntVector2(x, z);
                    cell = GetCell(selectCoords);
                    attempts++;
                }
                while (attempts < tolerance && !CanSpawnAtCell(mapCells, cell, navmesh, startPos));


                // When the tolerance is reached and the last cell tried does not suit either, the
                // whole method stops, so the remaining packs are not placed.
                if (attempts == tolerance && !CanSpawnAtCell(mapCells, cell, navmesh, startPos))   // did not find a suitable cell
                {
                    return;
                }

                GameObject healthPack = Instantiate<GameObject>(healthPackPrefab);
                healthPack.transform.parent = cell.transform;
                healthPack.name = string.Format("{0}_{1}", healthPackPrefab.name, hpID++);

                // Open tiles take the pack just above their lower face and closed tiles just above
                // their upper face; the 0.005 offset keeps the pack clear of the surface.
                if (cell.IsOpen)
                {
                    healthPack.transform.localPosition = new Vector3(0, -0.5f + 0.005f, 0);
                }
                else
                {
                    healthPack.transform.localPosition = new Vector3(0, 0.5f + 0.005f, 0);
                }


                // Marking the tile makes CanSpawnAtCell reject it and its neighbors for the packs,
                // power-ups and cover placed after it.
                cell.HasItem = ItemType.HEALTHPACK;
                RegisterHealthPack(healthPack);

                // A null material leaves the tile's look unchanged.
                if (hpCellMaterial != null)
                {
                    cell.SetMaterial(hpCellMaterial);
                }
            }
        }

        public void RegisterHealthPack(GameObject hpInstance)
        {
            healthPacks.Add(hpInstance);
            HasHealthPack = true;
        }


        /// <summary>
        /// Makes one weighted draw per requested power-up. puID is a value parameter, so its
        /// increments carry through this loop but not back to the caller.
        /// </summary>
        public void PlacePowerups(LDCell[,] mapCells, int nrPowerups, Material puCellMaterial, NavMeshSurface navmesh, Vector3 startPos, int puID)
        {
            if (isSpawn || !IsOpen)                                       // you can never put one here
            {
                return;
            }
    
            for (int i = 0; i < nrPowerups; i++)
            {
                // Checked inside the loop, so zero prefabs logs once and places nothing.
                if (powerupPrefabs.Count == 0)
                {
                    Debug.LogWarning("Warning: You are trying to spawn a powerup, but the HCell has no prefabs specified for that.");
                    return;
                }
                else if (powerupPrefabs.Count == 1)
                {
                    PlaceSpecificPowerup(mapCells, 0, puCellMaterial, navmesh, startPos, ref puID);
                }
                else
                {
                    var chance = Random.value;                                                   // 0 : armor, 1: damage

                    // get the index of the object that we want to place
                    int selectIndex = -1;
                    float accDistrib = 0;

                    // Cumulative pick: weights 0.3 and 0.7 with chance 0.5 pass 0.3, then reach
                    // 1.0, which exceeds 0.5, so index 1 is used.
                    for (int j = 0; j < powerupPrefabs.Count; j++)
                    {
                        accDistrib += powerupDistribution[j];
                        if (chance < accDistrib)
                        {
                            selectIndex = j;
                            break;
                        }
                    }

                    // selectIndex stays at -1 when the weights sum to less than chance, and then no
                    // power-up is placed for this draw.
                    if (selectIndex < 0)
                    {
                        Debug.LogError("Powerup Selection Error: You are doing it wrong!");
                        continue;
                    }

                    PlaceSpecificPowerup(mapCells, selectIndex, puCellMaterial, navmesh, startPos, ref puID);
                }
            }
        }


        /// <summary>
        /// Uses the same ten-draw search as PlaceHealthpack; if no draw fits, nothing is placed and
        /// puID does not change.
        /// </summary>
        protected void PlaceSpecificPowerup(LDCell[,] mapCells, int powerupIndex, Material puCellMaterial, NavMeshSurface navmesh, Vector3 startPos, ref int puID)
        {
            LDCell cell;
            IntVector2 selectCoords;
            int tolerance = 10;                       // tolerance / attempts to find a free cell
            int attempts = 0;

            do
            {
                var x = Random.Range(0, hCellSize.x);
                var z = Random.Range(0, hCellSize.z);
                selectCoords = new IntVector2(x, z);
                cell = GetCell(selectCoords);
                attempts++;
            }
            while (attempts < tolerance && !CanSpawnAtCell(mapCells, cell, navmesh, startPos));


            if (attempts == tolerance && !CanSpawnAtCell(mapCells, cell, navmesh, startPos))
            {
                return;
            }


            GameObject powerup = Instantiate<GameObject>(powerupPrefabs[powerupIndex]);
            powerup.transform.parent = cell.transform;
            // The counter suffix keeps names distinct when the same prefab is placed many times.
            powerup.name += string.Format("_{0}", puID++);                // avoid naming conflict in agent dict 

            

            if (cell.IsOpen)
            {
                // Open tiles take the power-up at -0.4 and closed tiles just above their upper
                // face.
                powerup.transform.localPosition = new Vector3(0, -0.4f, 0);
            }
            else
            {
                powerup.transform.localPosition = new Vector3(0, 0.5f + 0.101f, 0);
            }

            RegisterPowerup(powerup);

            // powerupTypes is read with the prefab index here, so it needs an entry at
            // powerupIndex.
            cell.HasItem = powerupTypes[powerupIndex];

            if (puCellMaterial != null)
            {
                cell.SetMaterial(puCellMaterial);
            }
        }

        public void RegisterPowerup(GameObject powerupInstance)
        {
            powerups.Add(powerupInstance);
            HasPowerup = true;
        }


        /// <summary>
        /// Stricter than CanSpawnAtCell in one way and looser in another: tiles whose neighbors are
        /// all open are allowed, but the neighborhood must be uniform and the neighbor item check
        /// is called with true.
        /// </summary>
        protected bool CanPlaceCoverAtCell(LDCell[,] mapCells, LDCell cell, NavMeshSurface navmesh, Vector3 startPos)
        {
            bool cond1 = Gates.Contains(cell)
                         || cell.IsPassage(mapCells, true)
                         || cell.HasGrown;

            bool cond2 = cell.HasStairs || cell.HasItem != ItemType.NONE;

            bool cond3 = cell.AnyNeighborHasAnItem(mapCells, true);

            // Cover goes only where all neighbors are open or all are closed.
            bool cond4 = cell.AllNeighborsAreOpen(mapCells) || cell.AllNeighborsAreClosed(mapCells);


            if (cond1 || cond2 || cond3 || !cond4)
            {
                return false;
            }


            var testPos = cell.transform.position;
            if (!cell.IsOpen)
            {
                testPos = testPos + new Vector3(0, 0.5f, 0);
            }

            NavMeshPath reachPath = new NavMeshPath();
            NavMesh.CalculatePath(startPos, testPos, navmesh.layerMask, reachPath);
            return reachPath.status == NavMeshPathStatus.PathComplete;
        }

        /// <summary>
        /// Places up to nrObjects copies of coverPrefab with the same ten-draw search. coverID is a
        /// value parameter, so its increments stay inside this call.
        /// </summary>
        public void PlaceCover(LDCell[,] mapCells, int nrObjects, GameObject coverPrefab, Material coverCellMaterial, NavMeshSurface navmesh, Vector3 startPos, int coverID)
        {
            if (isSpawn || !IsOpen)                                     // you can never put one here
            {
                return;
            }


            for (int i = 0; i < nrObjects; i++)
            {
                LDCell cell;
                IntVector2 selectCoords;

                int tolerance = 10;                       // tolerance / attempts to get cell
                int attempts = 0;

                do
                {
                    var x = Random.Range(0, hCellSize.x);
                    var z = Random.Range(0, hCellSize.z);
                    selectCoords = new IntVector2(x, z);
                    cell = GetCell(selectCoords);

                    attempts++;
                }
                while (attempts < tolerance && !CanPlaceCoverAtCell(mapCells, cell, navmesh, startPos));


                // Stops the whole method, so the cover objects still to come are not placed.
                if (attempts == tolerance && !CanPlaceCoverAtCell(mapCells, cell, navmesh, startPos))   // did not find a suitable cell
                {
                    return;
                }

                GameObject coverObject = Instantiate<GameObject>(coverPrefab);
                coverObject.transform.parent = cell.transform;
                coverObject.name += string.Format("_{0}", coverID++);            // avoid naming conflict in the agent dict 

                if (cell.IsOpen)
                {
                    coverObject.transform.localPosition = new Vector3(0, -0.5f + 0.005f, 0);
                }
                else
                {
                    coverObject.transform.localPosition = new Vector3(0, 0.5f + 0.005f, 0);
                }


                // Half of the objects, on average, are turned 90 degrees about the vertical axis.
                var rotate = Random.value;
                if (rotate < 0.5f)
                {
                    coverObject.transform.Rotate(new Vector3(0, 90.0f, 0));
                }

                coverObjects.Add(coverObject);


                // The COVER mark keeps later items and cover off this tile and, through the
                // neighbor check, off the tiles around it.
                cell.HasItem = ItemType.COVER;

                if (coverCellMaterial != null)
                {
                    cell.SetMaterial(coverCellMaterial);
                }
            }
        }

        /// <summary>
        /// Forwards to every tile; UnHighlight below does the reverse.
        /// </summary>
        public void Highlight()
        {
            foreach (LDCell levelCell in LevelCells)
            {
                levelCell.Highlight();
            }
        }

        public void UnHighlight()
        {
            foreach (LDCell levelCell in LevelCells)
            {
                levelCell.UnHighlight();
            }
        }

        /// <summary>
        /// Overrides the material of every tile, including tiles tinted by item placement.
        /// </summary>
        public void SetMaterial(Material mat)
        {
            foreach (var cell in LevelCells)
            {
                cell.SetMaterial(mat);
            }
        }


        /// <summary>
        /// Hides only the debug cube; the tiles stay active.
        /// </summary>
        public void DeactivateCube()
        {
            this.debugCube.gameObject.SetActive(false);
        }

        /// <summary>
        /// healthPacks is created in Init, so before that nothing is drawn.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            if (healthPacks == null)
            {
                return;
            }

            foreach (var hp in healthPacks)
            {
                Gizmos.color = new Color(1, 0, 0);
                // Draws a red vertical line, 8 units tall, from each health pack to mark it in the
                // scene view.
                Gizmos.DrawLine(hp.transform.position, hp.transform.position + new Vector3(0, 8, 0));
            }
        }
        #endregion
    }
}
