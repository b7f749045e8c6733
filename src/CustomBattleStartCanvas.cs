using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Starts the scene "CustomBattleRuntime": builds the battle of CurrentCustomBattleData.data the
/// way the editor loads it, starts its game mode and locks the cursor once the player clicks
/// the start button.
/// </summary>
public class CustomBattleStartCanvas : MonoBehaviour
{
    /// <summary>
    /// The player is only controlled while the cursor is locked (CharacterMovementController).
    /// </summary>
    public static bool LockCursor = false;

    [Header("Scene Objects")]
    public RandomEnvironmentGenerator environmentGenerator;
    public NavMeshGenerator navMeshGenerator;
    public ZombieMode zombieMode;
    public Button startButton;

    [Header("Game Modes")]
    public float respawnTime = 10f;

    private PauseMenu.StateChanged onPauseChanged = delegate (bool isOn) { SetCursorLock(!isOn); };

    private void Awake()
    {
        SetCursorLock(false);

        // HUD.Start keeps the HUD of this game type, so it is set before any Start runs.
        int mode = CurrentCustomBattleData.data.gameModeIndex;
        FindObjectOfType<UnitManager>().gameType = mode == 2 ? UnitManager.GameType.Conquest : mode == 3 ? UnitManager.GameType.KingOfTheHill : UnitManager.GameType.Default;
    }

    private void Start()
    {
        CustomBattleData data = CurrentCustomBattleData.data;
        CustomBattleData.CustomTerrainData t = data.terrainData;
        GameObject terrain = environmentGenerator.GenerateTerrain(t.heightType, t.placeGrass, t.placeRocks, t.placeTrees, t.terrainType, t.seed, t.weather, t.time, t.terrainSize, t.cloudAmount, t.waterAmount, t.points);

        // Ids as the editor saves them: -1 player, -2 flag, -3 target marker.
        Unit player = null;
        GameObject targetMarker = null;
        List<GameObject> flags = new List<GameObject>();
        foreach (CustomBattleData.CustomBattleObject o in data.objects)
        {
            GameObject g;
            if (o.id == -1)
                g = Armorizer.CreatePlayer(data.playerType, data.equipmentData);
            else if (o.id == -2)
                flags.Add(g = Instantiate(Resources.Load<GameObject>("Prefabs/Flag")));
            else if (o.id == -3)
                g = targetMarker = Instantiate(Resources.Load<GameObject>("Prefabs/TargetMarker"));
            else if (o.isObject)
                g = Instantiate(GameManager.objectDatabase.GetPrefab(o.id));
            else
            {
                g = Instantiate(GameManager.unitDatabase.GetPrefab(o.id, o.type, o.isCustomUnit ? o.customData : null));
                UnitArmorizer.ArmorizeUnit(g);
                SetBehaviour(g.GetComponent<AI>(), o.behaviour);
            }

            // Saved positions are at ground level; a mount lifts its rider as in the editor.
            Vector3 pos = o.pos;
            Animal animal = g.GetComponentInFirstChildRow<Animal>();
            if (animal != null)
                pos.y += animal.GetHeightDifference();
            g.transform.position = pos;
            g.transform.rotation = Quaternion.Euler(o.rot);

            if (o.id == -1)
                player = g.GetComponent<Unit>();
            if (o.id != -2 && o.id != -3)
                UnitManager.Instance.AddUnit(g.GetComponent<Unit>());
        }
        navMeshGenerator.GenerateNavMesh();

        Camera.main.transform.position = data.cameraPosition;
        Camera.main.transform.rotation = data.cameraRotation;

        // Conquest and King of the Hill spawn the army of the unit settings panel at the sides of
        // the map.
        int mode = data.gameModeIndex;
        List<Flag> flagList = flags.Select(n => n.GetComponent<Flag>()).ToList();
        // The worker thread reads plain values: each flag's position and eight spawn points on a
        // circle of 5 around it.
        foreach (Flag f in flagList)
        {
            f.position = f.transform.position;
            f.spawnPoints = Enumerable.Range(0, 8).Select(i => f.position + Quaternion.Euler(0, i * 45f, 0) * Vector3.forward * 5f).ToArray();
        }
        Vector3[] red = terrain.GetComponent<CustomTerrain>().GetSpawnPoints(10, Unit.UnitType.Red);
        Vector3[] blue = terrain.GetComponent<CustomTerrain>().GetSpawnPoints(10, Unit.UnitType.Blue);
        if (mode == 2)
        {
            UnitManager.Instance.ConquestModule = new ConquestModule(data.unitSpawnData, respawnTime, red, blue, data.tickets, flagList);
            HUD.Instance.conquestHUD.Init(flagList);
        }
        else if (mode == 3)
        {
            UnitManager.Instance.KingOfTheHillModule = new KingOfTheHillModule(data.unitSpawnData, respawnTime, red, blue, data.tickets, flagList[0]);
            HUD.Instance.kingOfTheHillHUD.gameObject.SetActive(true);
        }
        else if (mode == 4)
        {
            zombieMode.Init();
            zombieMode.SetPlayer(player);
        }

        if (player != null)
        {
            HUD.Instance.SetPlayer(player.gameObject);
            // Without a flag, losing the player ends the battle or leaves the player watching.
            if (mode == 0 || mode == 4)
            {
                player.GetComponent<HealthComponent>().onKill += delegate ()
                {
                    if (data.gameOverOnPlayerDeath)
                        EndGamePanel.Instance.EndGame("You died!", EndGamePanel.Instance.redColor);
                    else
                        EndGamePanel.Instance.Spectate();
                };
            }
        }
        else if (!((mode == 2 || mode == 3) && data.unitSpawnData.Any(n => n.item1 == -1)))
        {
            // A battle without a player is watched with the fly camera.
            Camera.main.gameObject.AddComponent<SmoothFlyCamera>();
            Destroy(HUD.Instance.gameObject);
            Instantiate(Resources.Load<GameObject>("Prefabs/SpectateHUD"));
        }

        Action retry = delegate () { SceneManager.LoadScene("CustomBattleRuntime"); };
        Action mainMenu = delegate () { SceneManager.LoadScene("MainMenu"); };
        if (PauseMenu.Instance != null)
            PauseMenu.Instance.Init(new Tuple<string, Action>[]
            {
                new Tuple<string, Action>("Retry", retry),
                new Tuple<string, Action>("Main Menu", mainMenu),
            });

        // The way back to the editor is only open when the battle came from there.
        EndGamePanel.Instance.Init(player, mode, targetMarker, flags, new Tuple<string, Action, bool>[]
        {
            new Tuple<string, Action, bool>("Retry", retry, true),
            new Tuple<string, Action, bool>("Main Menu", mainMenu, true),
            new Tuple<string, Action, bool>("Editor", EndGamePanel.Instance.LoadCustomBattleEditor, !data.fromMainMenu),
        });

        foreach (Tower tower in FindObjectsOfType<Tower>())
            tower.PrepareUnitsOnTop();
        UnitManager.Instance.StartWork();

        startButton.onClick.AddListener(delegate ()
        {
            startButton.gameObject.SetActive(false);
            SetCursorLock(true);
        });
        if (PauseMenu.Instance != null)
            PauseMenu.Instance.onChanged += onPauseChanged;
    }

    private void OnDestroy()
    {
        if (PauseMenu.Instance != null)
            PauseMenu.Instance.onChanged -= onPauseChanged;
    }

    private void Update()
    {
        // The end menu needs the cursor.
        if (LockCursor && EndGamePanel.Instance.Ended)
            SetCursorLock(false);
    }

    private static void SetCursorLock(bool locked)
    {
        LockCursor = locked;
        Cursor.lockState = locked ? CursorLockMode.Locked : CursorLockMode.None;
        Cursor.visible = !locked;
    }

    /// <summary>
    /// Applies what the unit behaviour panel set. Default keeps the behaviour of the prefab; the
    /// short and long attack ranges halve and double the range in which the unit looks for
    /// enemies. Empty waypoint slots are at Vector3.zero.
    /// </summary>
    private void SetBehaviour(AI ai, CustomBattleData.CustomBattleObject.UnitBehaviour b)
    {
        if (ai == null || b == null)
            return;

        if (b.behaviourType == CustomBattleData.CustomBattleObject.UnitBehaviour.BehaviourType.Guard)
            ai.behaviour = AI.UnitBehaviour.Guard;
        else if (b.behaviourType == CustomBattleData.CustomBattleObject.UnitBehaviour.BehaviourType.Patrol)
        {
            ai.behaviour = AI.UnitBehaviour.Patrol;
            ai.waypoints = b.wayPoints.Where(n => n != Vector3.zero).ToArray();
        }
        ai.repeat = b.repeat;
        ai.SetSkill(b.skill);

        if (b.attackRange == CustomBattleData.CustomBattleObject.UnitBehaviour.AttackRange.Short)
            ai.followDistance *= 0.5f;
        else if (b.attackRange == CustomBattleData.CustomBattleObject.UnitBehaviour.AttackRange.Long)
            ai.followDistance *= 2f;
    }
}
