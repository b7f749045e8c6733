using System;
using UnityEngine;

/// <summary>
/// Spawns zombies on a ring around the map and sends timed airdrops.
/// </summary>
public class ZombieMode : MonoBehaviour
{
    public GameObject zombiePrefab;
    public GameObject airdropPlanePrefab;

    /// <summary>
    /// The amount of seconds between airdrops
    /// </summary>
    public float airdropTime = 90f;
    /// <summary>
    /// The maximum amount of zombies alive at once
    /// </summary>
    const int maxZombies = 45;
    /// <summary>
    /// The radius from center to spawn points
    /// </summary>
    float redZoneRadius = 125f;
    /// <summary>
    /// Determines how long until next airdrop
    /// </summary>
    float airdropTimer = 0f;
    /// <summary>
    /// The spawn points of zombies, will be related to the current red zone
    /// </summary>
    Vector3[] zombieSpawnPoints;
    Unit player;
    /// <summary>
    /// Used to calculate the spawn ticks
    /// </summary>
    float spawnTimer = 0f;
    /// <summary>
    /// The respawn speed of zombies
    /// </summary>
    [HideInInspector]
    public float respawnSpeed = 3f;

    bool init = false;

    private void Start()
    {
        // The first airdrop comes after half the normal interval: 45 s with the default 90 s.
        airdropTimer = airdropTime * 0.5f;
    }

    private void Update()
    {
        if (!init)
            return;
        airdropTimer -= Time.deltaTime;
        if(airdropTimer <= 0f)
        {
            Airdrop();
            airdropTimer = airdropTime;
        }
        if(spawnTimer > 0)
        {
            spawnTimer -= Time.deltaTime;
        }
        else if (UnitManager.Instance.NoneAmount < maxZombies)
        {
            spawnTimer = respawnSpeed;
            SpawnZombie();
        }
    }

    void Airdrop()
    {
        GameObject airdropPlane = Instantiate(airdropPlanePrefab);
        AC130 planeController = airdropPlane.GetComponent<AC130>();
        planeController.transform.position = new Vector3(UnityEngine.Random.Range(0f, 300f), 175f, -50f);
        planeController.targetPos = new Vector3(UnityEngine.Random.Range(0f, 300f), 175f, 350f);
        // Drop point lies between 33% and 66% of the way along the flight line.
        planeController.dropPosition = planeController.transform.position + (planeController.targetPos - planeController.transform.position) * UnityEngine.Random.Range(0.33f, 0.66f);
    }

    void SpawnZombie()
    {
        GameObject spawned = Instantiate(zombiePrefab);
        spawned.transform.position = zombieSpawnPoints[UnityEngine.Random.Range(0, zombieSpawnPoints.Length)];
        UnitManager.Instance.AddUnit(spawned.GetComponent<Unit>(), true);
    }

    public void Init()
    {
        init = true;
        // One spawn point per degree on a circle of radius 125 centred at (150, 150), each placed
        // on the terrain below or at height 0 if the ray misses.
        zombieSpawnPoints = new Vector3[360];
        float angleSpace = 360f / zombieSpawnPoints.Length;
        for(int i = 0;i < zombieSpawnPoints.Length;i++)
        {
            zombieSpawnPoints[i] = new Vector3(150f + (redZoneRadius) * Mathf.Cos(i * angleSpace * Mathp.DegreesToRadians),100f, 150f + ( redZoneRadius ) * Mathf.Sin(i * angleSpace * Mathp.DegreesToRadians));
            RaycastHit hit;
            if(Physics.Raycast(zombieSpawnPoints[i],Vector3.down,out hit,300f,LayerMask.GetMask("TerrainPlane")))
            {
                zombieSpawnPoints[i].y = hit.point.y;
            }
            else
            {
                zombieSpawnPoints[i].y = 0f;
            }
        }
        // Ten zombies are spawned up front, before the timer starts.
        for(int i = 0;i < 10;i++)
        {
            SpawnZombie();
        }
    }

    public void SetPlayer(Unit player)
    {
        this.player = player;
    }
}
