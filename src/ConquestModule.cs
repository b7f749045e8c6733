/*
 * Runs Conquest on top of GamemodeModule. Both teams start with the same ticket count and lose one
 * ticket for each unit placed, and once per second one more for each flag the other team holds.
 * Update drains tickets, shows or hides the player's capture panel, then runs the base update.
 * PlaceUnit spawns units at a random stable flag their team owns. GetTargetPoint steers units
 * toward flags. The flag list is the caller's own list, not a copy.
 */
using UnityEngine;
using System.Collections.Generic;

public class ConquestModule : GamemodeModule
{
    private int blueTickets, redTickets, ticketAmount;

    private List<Flag> flags = new List<Flag>();

    public ConquestModule(List<Tuple<int, Unit.UnitType, int>> units, float respawnTime, Vector3[] redSpawnPoints, Vector3[] blueSpawnPoints, int ticketAmount, List<Flag> flags)
        : base(units, respawnTime, redSpawnPoints, blueSpawnPoints)
    {
        blueTickets = ticketAmount;
        redTickets = ticketAmount;
        this.ticketAmount = ticketAmount;
        this.flags = flags;
    }

    public int BlueTickets { get { return blueTickets; } }
    public int RedTickets { get { return redTickets; } }
    public int TicketAmount { get { return ticketAmount; } }

    float timer = 1;
    public override void Update()
    {
        // Before init nothing runs, base.Update included.
        if (!init)
            return;

        // Example: Blue holding 3 flags drains Red by 3 tickets each second. Nothing here stops
        // tickets at zero.
        timer -= Time.deltaTime;
        if (timer <= 0)
        {
            // Resetting to 1 rather than adding drops any overshoot past zero, so long frames slow
            // the drain slightly.
            timer = 1;
            for (int i = 0; i < flags.Count; i++)
            {
                switch (flags[i].owner)
                {
                    case Unit.UnitType.Blue:
                        redTickets--;
                        break;
                    case Unit.UnitType.Red:
                        blueTickets--;
                        break;
                    case Unit.UnitType.None:
                        break;
                    default:
                        Debug.Log("Switch label missing!");
                        break;
                }
            }
        }

        if (hasPlayer)
        {
            bool noFlagInRange = true;
            for (int i = 0; i < flags.Count; i++)
            {
                if (flags[i].playerInRange)
                {
                    HUD.Instance.ShowCapturePanel(flags[i]);
                    noFlagInRange = false;
                }
            }

            // The panel is hidden only when no flag reports the player in range.
            if (noFlagInRange)
                HUD.Instance.HideCapturePanel();
        }


        base.Update();
    }

    protected override void PlaceUnit(Unit u)
    {
        if (u.unitType == Unit.UnitType.Blue)
            blueTickets--;
        else if (u.unitType == Unit.UnitType.Red)
            redTickets--;

        List<int> validFlags = new List<int>();
        for (int i = 0; i < flags.Count; i++)
        {
            // Only flags the team owns that are not mid-capture count as spawn sites. With none,
            // the unit goes to the base spawn points.
            if (u.unitType == flags[i].owner && !flags[i].isChanging)
                validFlags.Add(i);
        }
        if (validFlags.Count > 0)
        {
            int flagIndex = validFlags[Random.Range(0, validFlags.Count)];
            // Picks a random eligible flag, then one of its spawn points; integer Random.Range
            // excludes the upper bound.
            u.transform.position = flags[flagIndex].spawnPoints[Random.Range(0, flags[flagIndex].spawnPoints.Length)];
        }
        else
            PlaceUnitAtSpawnPoint(u);
    }

    /// <summary>
    /// Targets the nearest flag not owned by type, or the nearest flag overall when the team owns
    /// them all. flags must not be empty.
    /// </summary>
    public override Vector3 GetTargetPoint(Unit.UnitType type, int unitIndex, Vector3 unitPos)
    {
        int targetFlag = -1;
        for (int i = 0; i < flags.Count; i++)
        {
            if (flags[i].owner != type)
            {
                if (targetFlag == -1)
                    targetFlag = i;
                else
                {
                    // Strict comparison keeps the earlier flag on equal distances.
                    if (Vector3.Distance(unitPos, flags[i].position) < Vector3.Distance(unitPos, flags[targetFlag].position))
                        targetFlag = i;
                }
            }
        }
        if (targetFlag == -1)
        {
            for (int i = 0; i < flags.Count; i++)
            {
                if (targetFlag == -1)
                    targetFlag = i;
                else
                {
                    if (Vector3.Distance(unitPos, flags[i].position) < Vector3.Distance(unitPos, flags[targetFlag].position))
                        targetFlag = i;
                }
            }
        }

        // The modulo spreads units across a flag's points, for example unitIndex 7 with 3 points
        // picks point 1.
        return flags[targetFlag].spawnPoints[unitIndex % flags[targetFlag].spawnPoints.Length];
    }
}
