/*
 * Builds trigger boxes that roughly fill this object's mesh, then watches how many of them a
 * matching collider touches. Generate and GenerateThreadLocking add a temporary MeshCollider and
 * split its bounds into a grid of cells. They mark each cell whose probe sphere overlaps any
 * collider, then cover the marked cells greedily, taking the largest fully marked block each pass.
 * Each block becomes a BoxColliderExtended trigger under a child group object, with at most 31
 * boxes per group. Each box reports to Callback, and Callback counts touched boxes against
 * totalCallbacks. When percentToTrigger of them are reached, it invokes OnTrigger, removes the
 * groups and destroys this component.
 */
using UnityEngine;
using UniColliderInterpolator;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.Events;
using System.Threading.Tasks;
public class TriggerEventGenerator : MonoBehaviour
{

    /// <summary>
    /// Group objects are named this prefix plus the object name. Later groups add "_2", "_3" and so
    /// on, and RemoveOldColliders relies on that pattern.
    /// </summary>
    private const string ColliderObjectPrefix = "TEG_";

    /// <summary>
    /// Edge length of one grid cell in world units. Probe radius is half of it, and every box size
    /// is a whole multiple of it.
    /// </summary>
    [SerializeField]
    private float _divisionUnitLength = 0.25f;
    /// <summary>
    /// Callback counts only colliders whose name contains this text.
    /// </summary>
    public string expectedTrigger= "brush";
    /// <summary>
    /// Fraction of all boxes that must be touched. For example, 10 boxes at 0.6 need 6 touches.
    /// </summary>
    [Range(0f, 1f)]
    public float percentToTrigger = 0.6f;

    /// <summary>
    /// Boxes touched so far. Each box counts once because Callback disables it.
    /// </summary>
    private int callbacks;
    /// <summary>
    /// Boxes built by the last run. RemoveOldColliders resets both counters.
    /// </summary>
    private int totalCallbacks;
    public UnityEvent OnTrigger;
    void Awake()
    {
        // Gives code a non-null event to add listeners to when none came from serialization.
        if (OnTrigger == null)
        {
            OnTrigger = new UnityEvent();
        }
    }
    
    [NaughtyAttributes.Button]
    public async void Generate()
    {

        string colliderObjectName = ColliderObjectPrefix + gameObject.name;
        // Clears groups from an earlier run and resets the counters before new boxes are counted.
        RemoveOldColliders(colliderObjectName);

        // Temporary collider. Its bounds give the grid, and it makes cells over the mesh register
        // in the probe. It is destroyed once all boxes exist.
        MeshCollider meshCollider = gameObject.AddComponent<MeshCollider>();
        Vector3[] gridPositions;
        int xDivisionCount;
        int yDivisionCount;
        int zDivisionCount;
        // BoundsDivider fills one position per cell plus the cell count on each axis. The code
        // below treats index = x*(yCount*zCount) + y*zCount + z.
        BoundsDivider.Divide(meshCollider.bounds, _divisionUnitLength, out gridPositions, out xDivisionCount, out yDivisionCount, out zDivisionCount);

        // One slot is enough, because only whether anything overlaps matters.
        Collider[] colliders = new Collider[1];
        int positionCount = gridPositions.Length;
        // One flag per cell. True means the cell is solid and not yet covered by a box.
        bool[] hasColliderPosition = new bool[xDivisionCount * yDivisionCount * zDivisionCount];
        for (int i = 0; i < positionCount; i++)
        {
            // The radius is half a cell, so the sphere reaches the middle of each face of its
            // cell.
            if (Physics.OverlapSphereNonAlloc(gridPositions[i], _divisionUnitLength / 2, colliders) != 0)
            {
                hasColliderPosition[i] = true;
            }
        }
        // The first group has no number suffix. newGoNum starts at 1, so the next group is "_2".
        GameObject colliderObject = new GameObject(colliderObjectName);
        colliderObject.transform.SetParent(transform);
        int numberofcollidersnow=0;
        int newGoNum = 1;

        // Each pass removes at least one cell. Any marked cell is itself a valid 1x1x1 block that
        // beats int.MinValue, so the loop always ends.
        while (hasColliderPosition.Any(p => p))
        {
            await Task.Delay(1);
            int maxStartIndex = 0;
            // Starts at int.MinValue so the first marked start cell always becomes the best so
            // far.
            int maxCubesCount = int.MinValue;
            int xEdgeCount = 0;
            int yEdgeCount = 0;
            int zEdgeCount = 0;
            // Tries every marked cell as the lowest corner of a block. It measures marked runs
            // along x, y and z, then tests every block size within those runs.
            for (int startIndex = 0; startIndex < positionCount; startIndex++)
            {
                if (hasColliderPosition[startIndex])
                {
                    int tempIndex = startIndex;
                    int xMax = 0;
                    // x run: steps one whole slab (yCount*zCount cells) at a time. With counts
                    // 4x3x5 the slab is 15, so start 7 visits 7, 22, 37, 52 and stops at 67, since
                    // 67/15 = 4 reaches xCount.
                    while (tempIndex >= 0
                        && tempIndex < positionCount
                        && hasColliderPosition[tempIndex])
                    {
                        tempIndex =
                            tempIndex + zDivisionCount * yDivisionCount;
                        xMax++;
                        // Stops past the last slab along x.
                        if (tempIndex / (zDivisionCount * yDivisionCount) >= xDivisionCount)
                        {
                            break;
                        }
                    }
                    tempIndex = startIndex;
                    int yMax = 0;
                    // y run: steps one row of zCount cells and stops when the index wraps into the
                    // next slab. With 3x5 per slab, start 7 visits 7 and 12, then 17 has 17%15/5 =
                    // 0, so yMax is 2.
                    while (tempIndex >= 0
                        && tempIndex < positionCount
                        && hasColliderPosition[tempIndex])
                    {
                        tempIndex = tempIndex + zDivisionCount;
                        yMax++;
                        if (tempIndex % (zDivisionCount * yDivisionCount)
                            / zDivisionCount == 0)
                        {
                            break;
                        }
                    }
                    tempIndex = startIndex;
                    int zMax = 0;
                    // z run: steps one cell at a time and stops at the end of the row, when the
                    // index is a multiple of zCount.
                    while (tempIndex >= 0
                        && tempIndex < positionCount
                        && hasColliderPosition[tempIndex])
                    {
                        tempIndex = tempIndex + 1;
                        zMax++;
                        if (tempIndex % zDivisionCount == 0)
                        {
                            break;
                        }
                    }
                    // The runs only bound the search, because a marked corner row does not prove
                    // the inside is marked. IsValidCubes checks each candidate, and with >= a tie
                    // goes to the later size in x, y, z loop order.
                    int cubesCount = 0;
                    // search valid 
                    int x = 0;
                    int y = 0;
                    int z = 0;
                    int v = 0;
                    for (int _x = 1; _x <= xMax; _x++)
                    {
                        for (int _y = 1; _y <= yMax; _y++)
                        {
                            for (int _z = 1; _z <= zMax; _z++)
                            {
                                if (IsValidCubes(hasColliderPosition, startIndex, _x, _y, _z, yDivisionCount, zDivisionCount))
                                {
                                    int count = _x * _y * _z;
                                    if (count >= cubesCount)
                                    {
                                        cubesCount = count;
                                        x = _x;
                                        y = _y;
                                        z = _z;
                                    }
                                }
                            }
                        }
                    }
                    // The best valid size replaces the run lengths. From here on xMax, yMax and
                    // zMax are the block's dimensions.
                    xMax = x;
                    yMax = y;
                    zMax = z;
                    v = xMax * yMax * zMax;
                    // Strict > keeps the earliest start index among blocks of equal volume.
                    if (v > maxCubesCount)
                    {
                        maxStartIndex = startIndex;
                        xEdgeCount = xMax;
                        yEdgeCount = yMax;
                        zEdgeCount = zMax;
                        maxCubesCount = v;
                    }
                }
            }


            // Clears the chosen block so later passes cannot cover its cells again.
            for (int xEdge = 0; xEdge < xEdgeCount; xEdge++)
            {
                for (int yEdge = 0; yEdge < yEdgeCount; yEdge++)
                {
                    for (int zEdge = 0; zEdge < zEdgeCount; zEdge++)
                    {
                        int index = maxStartIndex
                            + zDivisionCount * yDivisionCount * xEdge
                            + zDivisionCount * yEdge
                            + zEdge;
                        hasColliderPosition[index] = false;
                    }
                }
            }
            BoxColliderExtended _collider
                = colliderObject.AddComponent<BoxColliderExtended>();
            _collider.isTrigger = true;
            // Grid positions act as cell centers. For a 2x1x3 block at 0.25 the offset is (0.25,
            // 0.125, 0.375) - 0.125 = (0.125, 0, 0.25), the midpoint between the first and last
            // cell centers, and the size is (0.5, 0.25, 0.75).
            _collider.center = gridPositions[maxStartIndex]
                + new Vector3(xEdgeCount, yEdgeCount, zEdgeCount) * _divisionUnitLength / 2
                - Vector3.one * _divisionUnitLength / 2;
            _collider.size = new Vector3(xEdgeCount, yEdgeCount, zEdgeCount)
                * _divisionUnitLength;
            // Every box sends its touches to Callback on this component.
            _collider.OnTriggered.AddListener(Callback);
            numberofcollidersnow++;
            // Counts every box of this run. Callback measures the threshold against this total.
            totalCallbacks++;
            // After 31 boxes, later boxes go into a fresh group named with the next number.
            if (numberofcollidersnow >= 31)
            {
                colliderObject = new GameObject(colliderObjectName + $"_{++newGoNum}");
                colliderObject.transform.SetParent(transform);
                numberofcollidersnow = 0;
            }

        }
        // Destroy is deferred to the end of the frame, so the temporary collider still exists for
        // the rest of this frame.
        Destroy(meshCollider);
    }

    /// <summary>
    /// Runs the same greedy covering in one call with no awaits, and returns every group object
    /// made. A group in the result can be empty, for example when nothing was marked or when the
    /// last group filled exactly 31.
    /// </summary>
    public GameObject[] GenerateThreadLocking()
    {
        string colliderObjectName = ColliderObjectPrefix + gameObject.name;
        RemoveOldColliders(colliderObjectName);

        MeshCollider meshCollider = gameObject.AddComponent<MeshCollider>();
        Vector3[] gridPositions;
        int xDivisionCount;
        int yDivisionCount;
        int zDivisionCount;
        BoundsDivider.Divide(meshCollider.bounds, _divisionUnitLength, out gridPositions, out xDivisionCount, out yDivisionCount, out zDivisionCount);

        Collider[] colliders = new Collider[1];
        int positionCount = gridPositions.Length;
        bool[] hasColliderPosition = new bool[xDivisionCount * yDivisionCount * zDivisionCount];
        for (int i = 0; i < positionCount; i++)
        {
            if (Physics.OverlapSphereNonAlloc(gridPositions[i], _divisionUnitLength / 2, colliders) != 0)
            {
                hasColliderPosition[i] = true;
            }
        }
        GameObject colliderObject = new GameObject(colliderObjectName);
        colliderObject.transform.SetParent(transform);
        int numberofcollidersnow = 0;
        int newGoNum = 1;
        List<GameObject> newObjects = new List<GameObject>();
        // The first group is listed up front. Later groups are added as they are created.
        newObjects.Add(colliderObject);
        while (hasColliderPosition.Any(p => p))
        {
            int maxStartIndex = 0;
            int maxCubesCount = int.MinValue;
            int xEdgeCount = 0;
            int yEdgeCount = 0;
            int zEdgeCount = 0;
            for (int startIndex = 0; startIndex < positionCount; startIndex++)
            {
                if (hasColliderPosition[startIndex])
                {
                    int tempIndex = startIndex;
                    int xMax = 0;
                    while (tempIndex >= 0
                        && tempIndex < positionCount
                        && hasColliderPosition[tempIndex])
                    {
                        tempIndex =
                            tempIndex + zDivisionCount * yDivisionCount;
                        xMax++;
                        // Stops past the last slab along x.
                        if (tempIndex / (zDivisionCount * yDivisionCount) >= xDivisionCount)
                        {
                            break;
                        }
                    }
                    tempIndex = startIndex;
                    int yMax = 0;
                    while (tempIndex >= 0
                        && tempIndex < positionCount
                        && hasColliderPosition[tempIndex])
                    {
                        tempIndex = tempIndex + zDivisionCount;
                        yMax++;
                        if (tempIndex % (zDivisionCount * yDivisionCount)
                            / zDivisionCount == 0)
                        {
                            break;
                        }
                    }
                    tempIndex = startIndex;
                    int zMax = 0;
                    while (tempIndex >= 0
                        && tempIndex < positionCount
                        && hasColliderPosition[tempIndex])
                    {
                        tempIndex = tempIndex + 1;
                        zMax++;
                        if (tempIndex % zDivisionCount == 0)
                        {
                            break;
                        }
                    }
                    int cubesCount = 0;
                    // search valid 
                    int x = 0;
                    int y = 0;
                    int z = 0;
                    int v = 0;
                    for (int _x = 1; _x <= xMax; _x++)
                    {
                        for (int _y = 1; _y <= yMax; _y++)
                        {
                            for (int _z = 1; _z <= zMax; _z++)
                            {
                                if (IsValidCubes(hasColliderPosition, startIndex, _x, _y, _z, yDivisionCount, zDivisionCount))
                                {
                                    int count = _x * _y * _z;
                                    if (count >= cubesCount)
                                    {
                                        cubesCount = count;
                                        x = _x;
                                        y = _y;
                                        z = _z;
                                    }
                                }
                            }
                        }
                    }
                    xMax = x;
                    yMax = y;
                    zMax = z;
                    v = xMax * yMax * zMax;
                    if (v > maxCubesCount)
                    {
                        maxStartIndex = startIndex;
                        xEdgeCount = xMax;
                        yEdgeCount = yMax;
                        zEdgeCount = zMax;
                        maxCubesCount = v;
                    }
                }
            }


            for (int xEdge = 0; xEdge < xEdgeCount; xEdge++)
            {
                for (int yEdge = 0; yEdge < yEdgeCount; yEdge++)
                {
                    for (int zEdge = 0; zEdge < zEdgeCount; zEdge++)
                    {
                        int index = maxStartIndex
                            + zDivisionCount * yDivisionCount * xEdge
                            + zDivisionCount * yEdge
                            + zEdge;
                        hasColliderPosition[index] = false;
                    }
                }
            }
            BoxColliderExtended _collider
                = colliderObject.AddComponent<BoxColliderExtended>();
            _collider.isTrigger = true;
            _collider.center = gridPositions[maxStartIndex]
                + new Vector3(xEdgeCount, yEdgeCount, zEdgeCount) * _divisionUnitLength / 2
                - Vector3.one * _divisionUnitLength / 2;
            _collider.size = new Vector3(xEdgeCount, yEdgeCount, zEdgeCount)
                * _divisionUnitLength;

            _collider.OnTriggered.AddListener(Callback);
            numberofcollidersnow++;
            totalCallbacks++;
            // Same 31-box limit as Generate. Each new group is also added to the returned list.
            if (numberofcollidersnow >= 31)
            {
                colliderObject = new GameObject(colliderObjectName + $"_{++newGoNum}");
                colliderObject.transform.SetParent(transform);
                numberofcollidersnow = 0;
                newObjects.Add(colliderObject);
            }
        }
        Destroy(meshCollider);
        return newObjects.ToArray();
    }

    /// <summary>
    /// Only boxes built by this component call this. For example, 7 boxes at 0.6 give a threshold
    /// of 4.2, so the fifth distinct touch finishes.
    /// </summary>
    public void Callback(Collider other, BoxColliderExtended sender)
    {
        
        // Once disabled below, the boxes still alive until frame end count no more.
        if (enabled && other.name.Contains(expectedTrigger))
        {
            Debug.Log("callback fired!");
            // Disabling the box stops further touches on it from counting twice.
            sender.enabled = false;
            callbacks++;
            if (callbacks >= totalCallbacks * percentToTrigger)
            {
                Debug.Log("callback Finished!");
                // Disabled before the event fires, so touches from other boxes in the same frame
                // are ignored.
                enabled = false;
                this.OnTrigger?.Invoke();
                // Also resets the counters. Destroy(this) then removes only this component,
                // leaving the game object.
                RemoveOldColliders(ColliderObjectPrefix + gameObject.name);
                Destroy(this);
            }
        }
    }

    /// <summary>
    /// Destroys the unnumbered group, then "_2", "_3" and so on up to the first missing number.
    /// transform.Find matches direct children by name.
    /// </summary>
    private void RemoveOldColliders(string colliderObjectName)
    {
        // The removed boxes and their touches no longer count.
        callbacks = 0;
        totalCallbacks = 0;
        Transform oldColliderObjectTransform
            = transform.Find(colliderObjectName);
        if (oldColliderObjectTransform != null)
        {
            Destroy(oldColliderObjectTransform.gameObject);
        }
        // Numbering starts at 2 to match the names given when groups are split.
        for (int i = 2; ; i++)
        {
            oldColliderObjectTransform = transform.Find(colliderObjectName+"_"+i);
            if (oldColliderObjectTransform != null)
            {
                Destroy(oldColliderObjectTransform.gameObject);
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// Returns true only if every cell of the block whose lowest corner is at index is still
    /// marked. The caller's axis runs keep the block inside the grid, so the cell index is always
    /// in range.
    /// </summary>
    private bool IsValidCubes(
        bool[] hasCollider,
        int index,
        int xEdgeCount,
        int yEdgeCount,
        int zEdgeCount,
        int yDivisionCount,
        int zDivisionCount)
    {
        for (int x = 0; x < xEdgeCount; x++)
        {
            for (int y = 0; y < yEdgeCount; y++)
            {
                for (int z = 0; z < zEdgeCount; z++)
                {
                    int cubeIndex = index
                        + x * yDivisionCount * zDivisionCount
                        + y * zDivisionCount + z;
                    if (!hasCollider[cubeIndex])
                    {
                        return false;
                    }
                }
            }
        }
        return true;
    }
}
