/*
 * Runs king of the hill. Each team's clock counts down only while that team owns the flag, and
 * units of the owning team respawn at the flag. Update also shows or hides the player's capture
 * panel, then runs the base module update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class KingOfTheHillModule : GamemodeModule
{
    private float timePerTeam;
    private float redTimeLeft;
    private float blueTimeLeft;

    private Flag flag;

    public KingOfTheHillModule(List<Tuple<int, Unit.UnitType, int>> units, float respawnTime, Vector3[] redSpawnPoints, Vector3[] blueSpawnPoints, float timePerTeam, Flag flag) : base(units, respawnTime, redSpawnPoints, blueSpawnPoints)
    {
        this.timePerTeam = timePerTeam;
        // Both clocks start full, at the same value as the limit.
        this.redTimeLeft = timePerTeam;
        this.blueTimeLeft = timePerTeam;

        this.flag = flag;
    }

    public float TimePerTeam
    {
        get
        {
            return timePerTeam;
        }
    }

    public float RedTimeLeft
    {
        get
        {
            return redTimeLeft;
        }
    }

    public float BlueTimeLeft
    {
        get
        {
            return blueTimeLeft;
        }
    }

    public override void Update()
    {
        switch (flag.owner)
        {
            case Unit.UnitType.Blue:
                blueTimeLeft -= Time.deltaTime;
                break;
            case Unit.UnitType.Red:
                redTimeLeft -= Time.deltaTime;
                break;
            case Unit.UnitType.None:
                break;
            default:
                Debug.Log("Switch label missing!");
                break;
        }

        if (hasPlayer)
        {
            if (flag.playerInRange)
            {
                // Called every frame while in range, so the panel's color and fill follow the
                // flag's live state.
                HUD.Instance.ShowCapturePanel(flag);
            }
            else
            {
                HUD.Instance.HideCapturePanel();
            }
        }

        base.Update();
    }

    protected override void PlaceUnit(Unit u)
    {
        // While the flag is changing owner its spawn points are not used, so units go to their
        // team spawn.
        if (flag.owner == u.unitType && !flag.isChanging)
        {
            u.transform.position = flag.spawnPoints[UnityEngine.Random.Range(0, flag.spawnPoints.Length)];
        }
        else
        {
            PlaceUnitAtSpawnPoint(u);
        }
    }

    public override Vector3 GetTargetPoint(Unit.UnitType type, int unitIndex, Vector3 unitPos)
    {
        // The modulo spreads units over the flag's spawn points; with 4 points, unit 6 gets point
        // 2.
        return flag.spawnPoints[unitIndex % flag.spawnPoints.Length];
    }
}
