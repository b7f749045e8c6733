using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the objective modes. Spawns the army of the unit settings panel (unit id, side and
/// amount; id -1 is the player) and respawns each unit respawnTime seconds after it died.
/// UnitManager calls Update every frame and GetTargetPoint from its worker thread.
/// </summary>
public class GamemodeModule
{
    /// <summary>
    /// One slot per unit of the army. The first Update places every slot, so each placement
    /// goes through PlaceUnit.
    /// </summary>
    private class UnitSlot
    {
        public int id;
        public Unit.UnitType type;
        public Unit unit;
        public bool alive;
        public float respawnTimer;
    }

    private List<UnitSlot> slots = new List<UnitSlot>();
    private float respawnTime;
    private Vector3[] redSpawnPoints;
    private Vector3[] blueSpawnPoints;

    protected bool init, hasPlayer;

    public GamemodeModule(List<Tuple<int, Unit.UnitType, int>> units, float respawnTime, Vector3[] redSpawnPoints, Vector3[] blueSpawnPoints)
    {
        this.respawnTime = respawnTime;
        this.redSpawnPoints = redSpawnPoints;
        this.blueSpawnPoints = blueSpawnPoints;

        for (int i = 0; i < units.Count; i++)
        {
            for (int j = 0; j < units[i].item3; j++)
            {
                slots.Add(new UnitSlot() { id = units[i].item1, type = units[i].item2 });
            }
            if (units[i].item1 == -1)
                hasPlayer = true;
        }
        init = true;
    }

    public virtual void Update()
    {
        if (!init)
            return;

        for (int i = 0; i < slots.Count; i++)
        {
            UnitSlot slot = slots[i];
            if (slot.alive)
            {
                // A killed unit loses its Unit component; the slot then waits respawnTime.
                if (slot.unit == null)
                {
                    slot.alive = false;
                    slot.respawnTimer = respawnTime;
                    if (slot.id == -1)
                        HUD.Instance.ShowRespawnPanel(respawnTime);
                }
                continue;
            }

            slot.respawnTimer -= Time.deltaTime;
            if (slot.respawnTimer <= 0f)
            {
                slot.unit = Spawn(slot.id, slot.type);
                slot.alive = true;
            }
        }
    }

    /// <summary>
    /// Creates the unit (the player from the battle's equipment) and places it through PlaceUnit.
    /// </summary>
    private Unit Spawn(int id, Unit.UnitType type)
    {
        GameObject g;
        if (id == -1)
        {
            g = Armorizer.CreatePlayer(type, CurrentCustomBattleData.data.equipmentData);
            HUD.Instance.SetPlayer(g);
        }
        else
        {
            g = Object.Instantiate(GameManager.unitDatabase.GetPrefab(id, type));
            UnitArmorizer.ArmorizeUnit(g);
        }

        Unit u = g.GetComponent<Unit>();
        PlaceUnit(u);
        UnitManager.Instance.AddUnit(u, true);
        return u;
    }

    /// <summary>
    /// Puts a spawned or respawned unit in the world.
    /// </summary>
    protected virtual void PlaceUnit(Unit u)
    {
        PlaceUnitAtSpawnPoint(u);
    }

    /// <summary>
    /// Puts the unit at a random spawn point of its side.
    /// </summary>
    protected void PlaceUnitAtSpawnPoint(Unit u)
    {
        Vector3[] points = u.unitType == Unit.UnitType.Blue ? blueSpawnPoints : redSpawnPoints;
        u.transform.position = points[Random.Range(0, points.Length)];
    }

    /// <summary>
    /// Where an aggressive unit of the given side goes when no enemy is in range.
    /// </summary>
    public virtual Vector3 GetTargetPoint(Unit.UnitType type, int unitIndex, Vector3 unitPos)
    {
        return unitPos;
    }
}
