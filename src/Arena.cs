/*
 * Runs the gladiator arena scene. Start seeds Unity's random generator, scatters crowd figures and
 * flags over the vertices of two marker meshes, builds the list of unit ids that may spawn as
 * enemies, creates and registers the player, and gives the pause and end-of-game menus their Retry
 * and Main Menu actions. Update then heals the player and spawns one enemy at a time while the
 * enemy side has fewer than 20 units, shortening the spawn interval a little with each spawn.
 * Kills counts every killed unit that is not of the player's type.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Arena : MonoBehaviour
{
    #region variables
    [Header("Fans")]
    public GameObject arenaObject;
    public int characterFanAmount;
    public GameObject[] characterFanPrefabs;
    public Material[] characterFanMaterials;
    public MeshFilter possibleUnitPointsMeshFilter;

    [Header("Decoration")]
    public int flagAmount;
    public GameObject[] flagPrefabs;
    public Material[] flagMaterials;
    public MeshFilter possibleFlagPointsMeshFilter;

    [Header("Unit Spawn")]
    public GameObject[] spawnPoints;
    float currentSpawnRate = 3;
    int lastSpawnPoint;
    float spawnTimer;

    int kills;
    public int Kills { get { return kills; } }

    List<int> allowedIds = new List<int>();

    HealthComponent playerHealth;
    #endregion

    void Awake()
    {
    }

    void Start()
    {
        // Seeding from a fresh System.Random gives each visit to the arena a different layout and
        // spawn order.
        UnityEngine.Random.InitState(new System.Random().Next(-1000000, 1000000));

        #region fan spawn points
        Mesh fanMesh = possibleUnitPointsMeshFilter.mesh;

        List<Vector3> vertices = new List<Vector3>();
        for (int i = 0; i < fanMesh.vertices.Length; i++)
        {
            // Vertices are taken into world space through the marker mesh's transform, so the fans
            // land where the mesh sits in the scene.
            vertices.Add(possibleUnitPointsMeshFilter.transform.localToWorldMatrix.MultiplyPoint3x4(fanMesh.vertices[i]));
        }
        #endregion

        #region fan spawning
        List<GameObject> woodFans = new List<GameObject>();
        List<GameObject> metalFans = new List<GameObject>();

        for (int i = 0; i < characterFanAmount; i++)
        {
            //chose prefab
            GameObject fan = Instantiate(characterFanPrefabs[UnityEngine.Random.Range(0, characterFanPrefabs.Length)]);

            //chose point
            int vertexIndex = UnityEngine.Random.Range(0, vertices.Count);
            Vector3 fanLocation = vertices[vertexIndex];
            fanLocation.x += UnityEngine.Random.Range(-0.2f, 0.2f);
            fanLocation.z += UnityEngine.Random.Range(-0.2f, 0.2f);

            fan.transform.position = fanLocation;
            // Removing the used vertex means no two fans share a point, so there can be at most as
            // many fans as the mesh has vertices.
            vertices.RemoveAt(vertexIndex);

            //rotate to point towards center
            fan.transform.LookAt(transform.position);
            // Keeps the yaw from LookAt plus 90 degrees and forces a pitch of -90.
            fan.transform.rotation = Quaternion.Euler(-90, fan.transform.rotation.eulerAngles.y + 90, fan.transform.rotation.eulerAngles.z);

            //Color
            int materialID = UnityEngine.Random.Range(0, characterFanMaterials.Length);

            fan.GetComponent<MeshRenderer>().sharedMaterial = characterFanMaterials[materialID];
            fan.transform.SetParent(transform);

            // Material index 0 puts a fan in the wood group and any other index puts it in the
            // metal group; each group is merged separately below.
            if (materialID == 0)
                woodFans.Add(fan);
            else
                metalFans.Add(fan);
        }

        //Combine fans
        GameObject[] resultingFans = DynamicMeshCombiner.CombineObjects(metalFans.ToArray(), gameObject, true);
        // The animation goes on the combined objects, not on the original fans, so each merged
        // group bobs as one piece.
        for (int i = 0; i < resultingFans.Length; i++)
            resultingFans[i].AddComponent<ArenaFanAnimation>();

        resultingFans = DynamicMeshCombiner.CombineObjects(woodFans.ToArray(), gameObject, true);
        for (int i = 0; i < resultingFans.Length; i++)
            resultingFans[i].AddComponent<ArenaFanAnimation>();
        #endregion

        PlaceDecoration();

        UnitEquipment singleUnit = null;
        // Only units with a UnitEquipment, no horse, no elephant and no siege weapon, and without
        // Zombie_AI, Vehicle or Modern_AI components become spawnable.
        for (int i = 0; i < GameManager.unitDatabase.units.Length; i++)
        {
            singleUnit = GameManager.unitDatabase.units[i].prefab.GetComponent<UnitEquipment>();
            if (singleUnit != null)
            {
                if (!singleUnit.data.useElephant && !singleUnit.data.useHorse && singleUnit.data.siegeWeaponPrefab == 0 &&
                    singleUnit.gameObject.GetComponent<Zombie_AI>() == null && singleUnit.gameObject.GetComponent<Vehicle>() == null && singleUnit.gameObject.GetComponent<Modern_AI>() == null)
                {
                    allowedIds.Add(GameManager.unitDatabase.units[i].id);
                }
                singleUnit = null;
            }
        }

        //PLayer
        GameObject player = Armorizer.CreatePlayer(Settings.playerType, new EquipmentPanel.EquipmentPanelData(4, -1, -1, -1, -1, -1, -1, false, false, 0));
        // The player starts at the world origin, turned 90 degrees about y.
        player.transform.position = Vector3.zero;
        player.transform.Rotate(0, 90, 0);

        player.AddComponent<CameraTarget>();

        HUD.Instance.SetPlayer(player);
        // The modern HUD is filled once at start from the player's current modern weapon and
        // support equipment.
        player.GetComponent<CharacterHelpComponent>().UpdateModernHud(player.GetComponent<CharacterHelpComponent>().currentModernWeapon, player.GetComponent<CharacterWeaponTracker>().support);

        if (PauseMenu.Instance != null)
            PauseMenu.Instance.Init(new Tuple<string, Action>[]
            {
            new Tuple<string, Action>("Retry", delegate () { UnityEngine.SceneManagement.SceneManager.LoadScene("GladiatorArena", UnityEngine.SceneManagement.LoadSceneMode.Single); }),
            new Tuple<string, Action>("Main Menu", delegate () { UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu", UnityEngine.SceneManagement.LoadSceneMode.Single); }),
            });

        playerHealth = player.GetComponent<HealthComponent>();

        EndGamePanel.Instance.Init(player.GetComponent<Unit>(), 0, null, null,
              new Tuple<string, Action, bool>("Retry", delegate () { UnityEngine.SceneManagement.SceneManager.LoadScene("GladiatorArena", UnityEngine.SceneManagement.LoadSceneMode.Single); }, true),
              new Tuple<string, Action, bool>("Main Menu", delegate () { UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu", UnityEngine.SceneManagement.LoadSceneMode.Single); }, true));

        UnitManager.Instance.AddUnit(player.GetComponent<Unit>(), false);
        UnitManager.Instance.gameType = UnitManager.GameType.Default;
        // The first enemy is there for the unit manager's first count: a count of the player
        // alone is a side left alone, and the end panel (mode 0) would end the fight at once.
        spawnTimer = currentSpawnRate;
        Spawn();
        UnitManager.Instance.StartWork();

        GameManager.Instance.onUnitKilled += delegate (Unit.UnitType type)
        {
            if (type != Settings.playerType)
                kills++;
        };
    }

    void PlaceDecoration()
    {
        //Postion
        Mesh decorationMesh = possibleFlagPointsMeshFilter.mesh;

        List<Vector3> vertices = new List<Vector3>();
        for (int i = 0; i < decorationMesh.vertices.Length; i++)
        {
            vertices.Add(possibleFlagPointsMeshFilter.transform.localToWorldMatrix.MultiplyPoint3x4(decorationMesh.vertices[i]));
        }

        for (int i = 0; i < flagAmount; i++)
        {
            // Unlike the fan loop, this one stops placing flags once the points run out, so a
            // flagAmount above the vertex count just yields fewer flags.
            if (vertices.Count > 0)
            {
                int vertexIndex = UnityEngine.Random.Range(0, vertices.Count);

                GameObject flag = Instantiate(flagPrefabs[UnityEngine.Random.Range(0, flagPrefabs.Length)], vertices[vertexIndex], Quaternion.identity);
                vertices.RemoveAt(vertexIndex);

                Vector3 flagPosition = flag.transform.position;
                // Flags sit 2 units above their marker vertex, with a random yaw.
                flagPosition.y += 2;
                flag.transform.position = flagPosition;
                flag.transform.Rotate(0, UnityEngine.Random.value * 360, 0);

                // The random material goes on the renderer of the first child, not on the flag
                // root.
                flag.transform.GetChild(0).GetComponent<Renderer>().sharedMaterial = flagMaterials[UnityEngine.Random.Range(0, flagMaterials.Length)];
                flag.transform.SetParent(transform);
            }
        }
    }

    void Update()
    {
        // Heals 3.5 per second of frame time.
        if (playerHealth != null)
            playerHealth.Heal(Time.deltaTime * 3.5f);

        //Unit Spawn
        if (spawnTimer <= 0)
        {
            // The count checked is Red for a blue player and Blue otherwise.
            bool isEnemyLow = Settings.playerType == Unit.UnitType.Blue ? UnitManager.Instance.RedAmount < 20 : UnitManager.Instance.BlueAmount < 20;

            // While that count is 20 or more, the timer stays at or below zero, so a spawn happens
            // in the first frame the count drops below 20.
            if (isEnemyLow)
            {
                spawnTimer = currentSpawnRate;
                // The interval shrinks by one frame's deltaTime per spawn until it is no longer
                // above 0.75. At 60 frames per second each spawn takes about 0.017 s off, so going
                // from 3 down to 0.75 takes about 135 spawns.
                if (currentSpawnRate > 0.75f)
                    currentSpawnRate -= Time.deltaTime;
                Spawn();
            }
        }
        else
        {
            spawnTimer -= Time.deltaTime;
        }
    }

    void Spawn()
    {
        int spawnID = UnityEngine.Random.Range(0, spawnPoints.Length);
        // With more than one point, this rerolls until the point differs from the previous one.
        // lastSpawnPoint starts at 0, so the first spawn also avoids point 0.
        while (spawnID == lastSpawnPoint && spawnPoints.Length > 1)
            spawnID = UnityEngine.Random.Range(0, spawnPoints.Length);
        lastSpawnPoint = spawnID;

        UnitDatabase unitDatabase = GameManager.unitDatabase;
        int unitID = allowedIds[UnityEngine.Random.Range(0, allowedIds.Count)];

        // The type is picked by its numeric UnitType value: 1 for a blue player, 0 otherwise.
        int enemyType;
        if (Settings.playerType == Unit.UnitType.Blue)
            enemyType = 1;
        else
            enemyType = 0;

        GameObject unit = Instantiate(unitDatabase.GetPrefab(unitID, (Unit.UnitType)enemyType));
        unit.transform.position = spawnPoints[spawnID].transform.position;
        // Each enemy is equipped by UnitArmorizer before it is registered with the unit manager.
        UnitArmorizer.ArmorizeUnit(unit);

        UnitManager.Instance.AddUnit(unit.GetComponent<Unit>(), true);
    }
}
