/*
 * Runs unit targeting on a background thread. Units are registered as UnitData snapshots, and a
 * worker loop started by StartWork repeats the same pass: it drops destroyed units, counts
 * targetable units per team, measures all pairwise distances, picks each AI unit's attack target
 * or move point, and sends those orders to the AI components. The main-thread Update only forwards
 * to the game mode module, which the loop also asks for move points in Conquest and King of the
 * Hill. Units added while the worker runs wait in a locked queue until a pass ends, and OnDestroy
 * stops the worker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection.Emit;
using System.Threading;
using UnityEngine;

public class UnitManager : MonoBehaviour
{
    #region content
    /// <summary>
    /// Set in Awake, so the static accessor returns whichever UnitManager woke last, or null before
    /// any has.
    /// </summary>
    static UnitManager instance = null;

    public static UnitManager Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Hands each new UnitData its starting index; every worker pass then overwrites index with the
    /// unit's list position.
    /// </summary>
    static int unitIndex = 0;

    [HideInInspector]
    public GameType gameType = GameType.Default;
    /// <summary>
    /// Shared backing field for ModuleBase and the two typed properties; the worker calls it for
    /// move points only in Conquest and King of the Hill games.
    /// </summary>
    GamemodeModule module;

    /// <summary>
    /// The amount of blue units
    /// </summary>
    [Readonly]
    [SerializeField]
    int blueAmount = 1;
    /// <summary>
    /// These counts come from the latest worker pass, and units marked nonTargetable are left out
    /// of all three.
    /// </summary>
    public int BlueAmount { get { return blueAmount; } }
    /// <summary>
    /// The amount of red units
    /// </summary>
    [Readonly]
    [SerializeField]
    int redAmount = 1;
    public int RedAmount { get { return redAmount; } }
    /// <summary>
    /// The amount of none units
    /// </summary>
    [Readonly]
    [SerializeField]
    int noneAmount = 1;
    public int NoneAmount { get { return noneAmount; } }
    /// <summary>
    /// The units that are added
    /// </summary>
    [Readonly]
    [SerializeField]
    List<UnitData> units = new List<UnitData>();
    Queue<UnitData> unitsToAdd = new Queue<UnitData>();

    public GamemodeModule ModuleBase
    {
        get { return module; }
    }

    public ConquestModule ConquestModule
    {
        // Casts the shared module, so reading this while the module is another type throws
        // InvalidCastException; the setter replaces the module whatever its type.
        get { return (ConquestModule)module; }
        set
        {
            this.module = value;
        }
    }

    public KingOfTheHillModule KingOfTheHillModule
    {
        get { return (KingOfTheHillModule)module; }
        set
        {
            this.module = value;
        }
    }

    void Awake()
    {
        instance = this;
        // Static fields outlive the previous manager, so the counter is reset here to start
        // indexes from zero again.
        unitIndex = 0;
    }

    void Update()
    {
        if (module != null)
            module.Update();
    }

    /// <summary>
    /// Static, so one worker and one stop flag are shared by all managers; AddUnit and OnDestroy
    /// both test worker for null.
    /// </summary>
    static Thread worker;
    static bool stopWorkerThread = false;
    const int minIterationsPerSeconds = 20;

    /// <summary>
    /// Distances for the current pass, indexed by list position; rebuilt every pass and also read
    /// by GetBestNeighbourUnit.
    /// </summary>
    float[,] distanceMatrix;

    public void StartWork()
    {
        stopWorkerThread = false;
        // The thread runs SlowUpdate until stopWorkerThread is set; IsBackground keeps it from
        // holding the process open at exit.
        worker = new Thread(new System.Threading.ThreadStart(SlowUpdate));
        worker.IsBackground = true;
        worker.Start();
    }

    void SlowUpdate()
    {
        List<Vector3> unitPositions = new List<Vector3>();
        Stopwatch sw = new Stopwatch();
        // Minimum pass length in milliseconds: 1000 / 20 = 50, so passes start no more often than
        // twenty times a second.
        int minTime = 1000 / minIterationsPerSeconds;
        while(true)
        {
            sw.Start();
            // Checked only at the start of a pass, so a stop request takes effect after the
            // current pass finishes.
            if (stopWorkerThread)
                break;
            int bAmount = 0;
            int rAmount = 0;
            int nAmount = 0;

            unitPositions.Clear();
            // Walks backwards so that RemoveAt on a destroyed unit does not skip the next entry;
            // positions are collected in this same backwards order.
            for (int i = units.Count - 1; i >= 0; i--)
            {
                if (units[i].source == null)
                {
                    units.RemoveAt(i);
                }
                else
                {
                    if (!units[i].nonTargetable)
                    {
                        switch (units[i].type)
                        {
                            case Unit.UnitType.Blue:
                                bAmount++;
                                break;
                            case Unit.UnitType.Red:
                                rAmount++;
                                break;
                            case Unit.UnitType.None:
                                nAmount++;
                                break;
                        }
                    }
                    // targetedAmount counts the attackers chosen during this pass, so it starts
                    // again from zero each time.
                    units[i].target.targetedAmount = 0;
                    units[i].index = i;
                    if (units[i].isPlayer)
                    {
                        try
                        {
                            unitPositions.Add(units[i].characterMovementController.currentPos);
                        }
                        catch
                        {
                            // A failed read still adds a distant point, so every kept unit gets
                            // exactly one position and the positions stay aligned with list
                            // indexes.
                            unitPositions.Add(new Vector3(10000f, 10000f, 10000f));
                        }
                    }
                    else
                    {
                        // Non-player units marked nonTargetable report their position through
                        // PositionThreadSync; all other non-players report through their AI.
                        if(units[i].nonTargetable)
                        {
                            try
                            {
                                unitPositions.Add(units[i].pts.CP);
                            }
                            catch(Exception e)
                            {
                                unitPositions.Add(new Vector3(10000f, 10000f, 10000f));
                            }
                        }
                        else
                        {
                            try
                            {
                                unitPositions.Add(units[i].ai.CurrentPos);
                            }
                            catch
                            {
                                unitPositions.Add(new Vector3(10000f, 10000f, 10000f));
                            }
                        }
                    }
                }
            }

            blueAmount = bAmount;
            redAmount = rAmount;
            noneAmount = nAmount;

            // Restores list order after the backwards scan. Example: units [A, B, C] with B
            // destroyed collect [C, A], and reversing gives [A, C], which matches the list after
            // removal.
            unitPositions.Reverse();

            distanceMatrix = CreateDistanceMatrix(unitPositions.ToArray());

            for (int i = 0; i < units.Count; i++)
            {
                // Players get no targeting decisions here.
                if (units[i].isPlayer)
                    continue;
                int target = -1;
                for (int j = 0; j < units.Count; j++)
                {
                    // Skips teammates and nonTargetable units; the unit itself shares its own
                    // type, so it is skipped too.
                    if (units[i].type == units[j].type || units[j].nonTargetable)
                        continue;
                    if (distanceMatrix[i, j] <= units[i].followDistance)
                    {
                        // A nonTargetable attacker only accepts enemies at or beyond its
                        // minAttackDistance. Other units take any enemy within followDistance, and
                        // the nearest accepted enemy wins.
                        if (!units[i].nonTargetable || distanceMatrix[i, j] >= units[i].minAttackDistance)
                        {
                            if (target == -1)
                                target = j;
                            else if (distanceMatrix[i, j] < distanceMatrix[i, target])
                                target = j;
                        }
                    }
                }
                if (target != -1)
                {
                    // An enemy that already has three or more attackers this pass hands the
                    // attacker over to a less-targeted neighbour.
                    if (units[target].target.targetedAmount >= 3)
                    {
                        target = GetBestNeighbourUnit(i, target);
                    }
                    try
                    {
                        units[i].target.unit = units[target].source;
                        // An Ancient AI attacking a rider aims at the rider's animal; if the
                        // target has no AI this access throws, and the catch falls back to the
                        // unit itself.
                        if (units[target].ai.isRider && units[i].isAncientAI)
                        {
                            units[i].target.unit = units[target].ai.animal;
                        }
                    }
                    catch
                    {
                        units[i].target.unit = units[target].source;
                    }
                    // Counted right away, so units handled later in the same pass see this load.
                    units[target].target.targetedAmount++;
                    units[i].target.moveToPosition = false;
                    continue;
                }
                // With no enemy in range the attack target is cleared, and Guard units receive no
                // further orders.
                units[i].target.unit = null;
                if (units[i].behaviour == AI.UnitBehaviour.Guard)
                    continue;
                if (units[i].behaviour == AI.UnitBehaviour.Patrol)
                {
                    try
                    {
                        // Within 2 units of the current waypoint the patrol index moves on.
                        // Example with 4 waypoints, moving up: index 3 becomes 4, which wraps to 0
                        // with repeat or else turns to 2 and heads down. Moving down, index -1
                        // becomes 3 with repeat or else 1 heading up.
                        if (Vector3.Distance(units[i].ai.CurrentPos, units[i].ai.CurrentWaypoint) < 2f)
                        {
                            if (units[i].ai.partolIndexUpwards)
                            {
                                units[i].ai.patrolIndex++;
                                if (units[i].ai.patrolIndex >= units[i].ai.waypoints.Length)
                                {
                                    if (units[i].ai.repeat)
                                        units[i].ai.patrolIndex = 0;
                                    else
                                    {
                                        units[i].ai.patrolIndex = units[i].ai.waypoints.Length - 2;
                                        units[i].ai.partolIndexUpwards = false;
                                    }
                                }
                            }
                            else
                            {
                                units[i].ai.patrolIndex--;
                                if (units[i].ai.patrolIndex < 0)
                                {
                                    if (units[i].ai.repeat)
                                        units[i].ai.patrolIndex = units[i].ai.waypoints.Length - 1;
                                    else
                                    {
                                        units[i].ai.patrolIndex = 1;
                                        units[i].ai.partolIndexUpwards = true;
                                    }
                                }
                            }
                        }
                        // The move order is written on every pass, even when the waypoint has not
                        // changed.
                        units[i].target.moveToPosition = true;
                        units[i].target.position = units[i].ai.CurrentWaypoint;
                    }
                    catch
                    {

                    }
                }
                else if (units[i].behaviour == AI.UnitBehaviour.Aggresive)
                {
                    // In objective modes the module chooses the point from the unit's team, its
                    // list index and its position.
                    if (gameType == GameType.Conquest || gameType == GameType.KingOfTheHill)
                    {
                        units[i].target.moveToPosition = true;
                        units[i].target.position = module.GetTargetPoint(units[i].type, i, unitPositions[i]);
                    }
                    else
                    {
                        // Otherwise the unit moves toward the nearest enemy at any distance,
                        // because followDistance is not checked here; with no enemy left, no order
                        // is written.
                        float targetDistance = float.PositiveInfinity;
                        int unitTarget = -1;
                        for (int j = 0; j < units.Count; j++)
                        {
                            if (units[i].type != units[j].type && !units[j].nonTargetable)
                            {
                                var distance = distanceMatrix[i, j];
                                if(distance < targetDistance)
                                {
                                    targetDistance = distance;
                                    unitTarget = j;
                                }
                            }
                        }
                        if (unitTarget != -1)
                        {
                            units[i].target.moveToPosition = true;
                            units[i].target.position = unitPositions[unitTarget];
                        }
                    }
                }
            }
            // Applies the decisions through each AI: an attack target first, then a move point,
            // and otherwise the AI target is cleared. Each unit's exceptions are swallowed, so one
            // failing unit does not stop the rest.
            for (int i = 0;i < units.Count;i++)
            {
                try
                {
                    if (units[i].target.unit != null)
                    {
                        units[i].ai.SetTarget(units[i].target.unit);
                    }
                    else if (units[i].target.moveToPosition)
                    {
                        var state = units[i].ai.GetTargetState();
                        // The move is sent only when the state's second item is false or its third
                        // item differs from the wanted position, so an unchanged order is not sent
                        // again each pass.
                        if (!state.item2 || state.item3 != units[i].target.position)
                            units[i].ai.SetTarget(true, units[i].target.position);
                    }
                    else if (units[i].ai != null)
                    {
                        units[i].ai.SetTarget(null);
                    }
                }
                catch
                {

                }
            }

            lock (unitsToAdd)
            {
                // Units queued from the main thread are merged only here, between passes, so the
                // list does not change while the loops above run. Both sides lock the queue.
                while (unitsToAdd.Count > 0)
                {
                    this.units.Add(unitsToAdd.Dequeue());
                }
            }
            sw.Stop();
            int elapsedms = (int)sw.ElapsedMilliseconds;
            // Sleeps for the rest of the 50 ms: a 12 ms pass sleeps 38 ms, and a 70 ms pass does
            // not sleep.
            if (elapsedms < minTime)
            {
                Thread.Sleep(minTime - elapsedms);
            }
            sw.Reset();
        }
    }

    /// <summary>
    /// Looks for an enemy on tempTarget's team within 15 units of it, preferring the fewest
    /// attackers this pass and then the shortest distance from source; tempTarget itself qualifies.
    /// Example: tempTarget has 3 attackers, X has 1 and lies 20 from source, Y has 1 and lies 8
    /// away, so Y is returned. If the query throws, tempTarget is returned.
    /// </summary>
    int GetBestNeighbourUnit(int source, int tempTarget)
    {
        float maxTempTargetDistance = 15f;
        int toReturn = tempTarget;
        try
        {
            toReturn = units.IndexOf((from n in units
                           where n.type == units[tempTarget].type && !n.nonTargetable && distanceMatrix[tempTarget, n.index] < maxTempTargetDistance
                           orderby n.target.targetedAmount, distanceMatrix[source, n.index] ascending
                           select n).ToArray()[0]);
        }
        catch
        {

        }
        return toReturn;
    }


    /// <summary>
    /// Snapshot of a unit's settings taken when it is added, together with the per-pass decision in
    /// target; this class does not read the AI settings again later.
    /// </summary>
    [System.Serializable]
    public class UnitData
    {
        public Unit source;
        public bool nonTargetable;
        public AI ai;
        public int index;
        public bool isPlayer;
        public bool isAncientAI;
        public float followDistance;
        public float attackDistance;
        public float minAttackDistance;
        public AI.UnitBehaviour behaviour;
        public CharacterMovementController characterMovementController;
        public PositionThreadSync pts;
        public Unit.UnitType type;

        /// <summary>
        /// Written by the worker on each pass: an attack unit, or a position when moveToPosition is
        /// set; targetedAmount counts the units that chose this one in the current pass.
        /// </summary>
        public UnitTarget target;

        public UnitData()
        {
            target = new UnitTarget();
        }

        [System.Serializable]
        public class UnitTarget
        {
            public Unit unit;
            public bool moveToPosition;
            public Vector3 position;

            public int targetedAmount;
        }

    }

    public void AddUnit(Unit unit, bool addEndOfFrame = false)
    {
        if (unit == null)
            return;
        if (unit.tag == "Animal")
            return;
        UnitData unitData = new UnitData();
        unitData.source = unit;
        unitData.nonTargetable = unit.nonTargetable;
        unitData.ai = unit.GetComponent<AI>();
        // True when an Ancient_AI component is present, through Unity's implicit object-to-bool
        // conversion.
        unitData.isAncientAI = unit.GetComponent<Ancient_AI>();
        unitData.index = unitIndex;
        unitIndex++;
        unitData.isPlayer = unit.isPlayer;
        if (unitData.isPlayer)
        {
            unitData.characterMovementController = unit.GetComponent<CharacterMovementController>();
        }
        // Without an AI component the distances stay 0 and behaviour keeps its default value.
        if (unitData.ai != null)
        {
            unitData.followDistance = unitData.ai.followDistance;
            unitData.attackDistance = unitData.ai.attackDistance;
            unitData.minAttackDistance = unitData.ai.minAttackDistance;
            unitData.behaviour = unitData.ai.behaviour;
        }
        unitData.pts = unit.GetComponent<PositionThreadSync>();
        unitData.type = unit.unitType;
        // Pass true when calling from outside the worker pass so the unit is queued instead of
        // added to a list being iterated. Before StartWork nothing iterates it: the unit is added
        // at once, so that the first pass counts it.
        if (addEndOfFrame && worker != null)
        {
            lock (unitsToAdd)
                unitsToAdd.Enqueue(unitData);
        }
        else
        {
            units.Add(unitData);
        }
    }


    /// <summary>
    /// Creates a distance matrix that stores distances for a set of units, calculated by getting the distance from one to another
    /// </summary>
    /// <param name="positions"></param>
    /// <returns></returns>
    public float[,] CreateDistanceMatrix(Vector3[] positions)
    {
        // Builds a symmetric matrix with a zero diagonal; each pair is computed once and written
        // to both cells. Example: 3 positions need 3 distance calls, which fill the six
        // off-diagonal cells.
        var dm = new float[positions.Length, positions.Length];
        for (int i = 0; i < positions.Length; i++)
        {
            for (int j = i; j < positions.Length; j++)
            {
                if (i == j)
                    continue;
                float d = Vector3.Distance(positions[i], positions[j]);
                dm[i, j] = d;
                dm[j, i] = d;
            }
        }

        return dm;
    }

    public void OnDestroy()
    {
        if (worker != null)
        {
            // Sets the flag, then aborts the thread; clearing worker makes later AddUnit calls add
            // units straight to the list.
            stopWorkerThread = true;
            worker.Abort();
            worker = null;
        }
    }

    /// <summary>
    /// Default makes aggressive units chase the nearest enemy, while the other two take move points
    /// from the module.
    /// </summary>
    public enum GameType
    {
        Default,
        KingOfTheHill,
        Conquest
    }

    #endregion
}
