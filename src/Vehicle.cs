/*
 * Runs an AI vehicle with seats. Setup spawns passengers into their seats and registers them with
 * UnitManager. Each update pins occupants to their seats and turns idle ones with the seat, and a
 * kill handler wrecks the vehicle. Subclasses hook in through OnStartLayer2 and OnUpdateLayer2,
 * which run at the end of setup and of each update.
 */
using UnityEngine;
using System;
using UnityEngine.AI;
using System.Xml.Serialization.Configuration;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

public class Vehicle : AI
{

    /// <summary>
    /// Places that can be occupied by an unit
    /// </summary>
    public Place[] places;
    /// <summary>
    /// If true, a driver is needed to start cars, planes, helicopters etc.
    /// </summary>
    public bool needDriver = false;

    [Header("Destruction")]
    public GameObject fireParticleSytem;
    public Vector3 fireParticleSystemPosition;
    public PartDestructionData[] destructionParts;

    Unit thisUnit;
    public int driverPlaceIndex = -1;

    public void ForceStart()
    {
        OnStart();
    }

    protected override void OnStart()
    {
        thisUnit = gameObject.GetComponent<Unit>();

        // On kill the handler poses or removes wreck parts, adds the fire effect, kills occupants
        // with 1000 damage and swaps the nav agent for an obstacle. It removes the unit components
        // at once, while the object itself goes after a random despawn delay.
        gameObject.GetComponent<HealthComponent>().onKill += () =>
        {
            for(int i = 0;i < destructionParts.Length;i++)
            {
                if (destructionParts[i].part != null)
                {
                    if (destructionParts[i].rotateToFixedRotation)
                        destructionParts[i].part.transform.localRotation = Quaternion.Euler(destructionParts[i].fixedRotation);
                    // Applied after any fixed rotation, so with both set the part ends at
                    // fixedRotation plus rotationModification, in Euler angles.
                    destructionParts[i].part.transform.localRotation = Quaternion.Euler(destructionParts[i].part.transform.localRotation.eulerAngles + destructionParts[i].rotationModification);
                    if (destructionParts[i].destroy)
                    {
                        Destroy(destructionParts[i].part);
                    }
                }
            }
            if (fireParticleSytem != null)
            {
                var ps = Instantiate(fireParticleSytem);
                ps.transform.SetParent(gameObject.transform);
                ps.transform.localPosition = fireParticleSystemPosition;
            }

            for(int i = 0;i < places.Length;i++)
            {
                if(places[i].currentUnit != null)
                {
                    places[i].currentUnit.GetComponent<HealthComponent>().AddDamage(1000f);
                }
            }

            // Disabling the agent and enabling the obstacle keeps the wreck in place and makes it
            // block navigation.
            if(gameObject.GetComponent<NavMeshAgent>() != null)
            {
                gameObject.GetComponent<NavMeshAgent>().enabled = false;
            }
            if(gameObject.GetComponent<NavMeshObstacle>() != null)
            {
                gameObject.GetComponent<NavMeshObstacle>().enabled = true;
            }

            Destroy(gameObject, UnityEngine.Random.Range(DespawnData.minUnitTime, DespawnData.maxUnitTime));
            Destroy(thisUnit);
            Destroy(gameObject.GetComponent<HealthComponent>());
            Destroy(this);
        };

        if (places != null)
        {
            for (int i = 0; i < places.Length; i++)
            {
                if (places[i].spawnAtStart)
                {
                    GameObject toSpawn = null;
                    // Without a prefab, the seat's unitId is looked up in the unit database for
                    // this vehicle's team; a given prefab is prepared for the same team.
                    if (places[i].unitPrefab == null)
                    {
                        toSpawn = Instantiate(GameManager.unitDatabase.GetPrefab(places[i].unitId, thisUnit.unitType,null));
                    }
                    else
                    {
                        toSpawn = Instantiate(places[i].unitPrefab);
                        GameManager.unitDatabase.PreparePrefab(ref toSpawn, thisUnit.unitType);
                    }
                    UnitArmorizer.ArmorizeUnit(toSpawn);
                    // SetUnit runs before AddUnit, so the registered UnitData copies the Guard
                    // behaviour and any raised distances.
                    places[i].SetUnit(toSpawn);
                    // Only occupants with an AI are registered, and they go through the queue.
                    if(UnitManager.Instance != null && places[i].currentAI != null)
                    {
                        UnitManager.Instance.AddUnit(toSpawn.GetComponent<Unit>(), true);
                    }
                    // In the custom battle editor, occupants are placed on their seat and parented
                    // to the vehicle.
                    if(GameManager.IsCustomBattleEditor)
                    {
                        toSpawn.transform.position = places[i].unitSpawnPos.position;
                        toSpawn.transform.rotation = Quaternion.Euler(places[i].rotationObject.rotation.eulerAngles + places[i].unitSpawnPos.localRotation.eulerAngles);
                        toSpawn.transform.SetParent(gameObject.transform);
                    }
                }
            }
        }

        thisTransform = gameObject.transform;

        OnStartLayer2();
    }

    [System.Serializable]
    public class Place
    {
        public Transform unitSpawnPos;
        public Transform rotationObject;
        public bool spawnAtStart;
        public int unitId;
        public GameObject unitPrefab;
        public bool passiveAI;

        [HideInInspector]
        public Unit currentUnit;
        [HideInInspector]
        public AI currentAI;
        [HideInInspector]
        public Transform currentTransform;

        public float increasedAttackRange;

        public void SetUnit(GameObject unit)
        {
            currentUnit = unit.GetComponent<Unit>();
            currentAI = unit.GetComponent<AI>();
            currentTransform = unit.GetComponent<Transform>();

            if (currentAI != null)
            {
                currentAI.isInVehicle = true;
                // Guard stops UnitManager from giving the occupant move orders when no enemy is in
                // range.
                currentAI.behaviour = UnitBehaviour.Guard;
                currentAI.passiveMode = passiveAI;
                // Exact type check, so subclasses of Modern_AI get no range bonus.
                if(currentAI.GetType() == typeof(Modern_AI))
                {
                    currentAI.attackDistance += increasedAttackRange;
                    currentAI.followDistance += increasedAttackRange;
                }
            }
        }
    }

    protected override void OnUpdate()
    {
        // While the driver seat is empty, a vehicle that needs a driver skips the whole update,
        // including seat syncing and position refresh.
        if (needDriver && driverPlaceIndex != -1)
        {
            if (places[driverPlaceIndex].currentUnit == null)
                return;
        }
        for (int i = 0; i < places.Length; i++)
        {
            if (places[i].currentUnit != null)
            {
                places[i].currentTransform.position = places[i].unitSpawnPos.TransformPoint(Mathp.zeroVector);
                // Occupants with no AI target are eased toward the seat's rotation, which combines
                // rotationObject's world rotation with the seat's local rotation, at a rate of
                // deltaTime * 5.
                if (places[i].currentAI == null || places[i].currentAI.Target == null)
                {
                    places[i].currentTransform.rotation = Quaternion.Lerp(places[i].currentTransform.rotation, Quaternion.Euler(places[i].rotationObject.rotation.eulerAngles + places[i].unitSpawnPos.localRotation.eulerAngles), Time.deltaTime * 5f);
                }
            }
        }

        // Refreshes the AI position fields from this transform and from the current target.
        currentPos = thisTransform.position;
        if (target != null)
        {
            currentTargetPos = target.transform.position;
        }

        OnUpdateLayer2();
    }

    protected virtual void OnStartLayer2()
    {

    }
    protected virtual void OnUpdateLayer2()
    {

    }

    [System.Serializable]
    public class PartDestructionData
    {
        public GameObject part;
        public Vector3 rotationModification;
        public bool rotateToFixedRotation;
        [DrawIfTrue("rotateToFixedRotation")]
        public Vector3 fixedRotation;
        public bool destroy;
    }
}
