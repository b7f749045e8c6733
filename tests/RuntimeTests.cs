// The custom battle runtime: from CurrentCustomBattleData.data, as the editor's play button and
// the zombie panel set it, through the scene "CustomBattleRuntime" to the end of the battle.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static RuntimeScene;
using Behaviour = CustomBattleData.CustomBattleObject.UnitBehaviour;

[Collection("Engine")]
public class RuntimeTests : System.IDisposable
{
    static readonly Unit.UnitType Blue = Unit.UnitType.Blue, Red = Unit.UnitType.Red, None = Unit.UnitType.None;

    // The cursor is a device that outlives the test: it is given back free.
    public void Dispose()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    // Job 1: terrain, objects, units with behaviours, a custom unit, the player with his
    // equipment, camera, HUD, menus, the unit manager and the cursor lock.
    [Fact]
    public void ASavedBattleStarts()
    {
        Fresh();
        var guard = new Behaviour { behaviourType = Behaviour.BehaviourType.Guard, attackRange = Behaviour.AttackRange.Long, skill = 0.8f };
        var brute = new CustomUnitCreator.CustomUnitData { name = "Brute Unit", data = new UnitEquipment.UnitEquipmentData(-1, -1, Helmet, -1, -1) };
        CustomBattleData data = Battle(0, new[]
        {
            Placed(-1, Blue, new Vector3(100, 0, 100)),
            Placed(Soldier, Blue, new Vector3(110, 0, 100), guard),
            Placed(Soldier, Red, new Vector3(200, 0, 200)),
            Placed(10001, Red, new Vector3(190, 0, 200), custom: brute),
            Placed(Crate, None, new Vector3(120, 0, 120), isObject: true),
        });
        RuntimeScene s = Play(data);

        GameObject terrain = GameObject.FindWithTag("TerrainPlane");
        Assert.Equal(2f, terrain.GetComponent<MeshFilter>().sharedMesh.vertices[5].y);
        Assert.Equal(new Vector3(120, 0, 120), GameObject.Find("Crate(Clone)").transform.position);

        Unit player = Units(Blue).Single(n => n.isPlayer);
        Assert.Equal(new Vector3(100, 0, 100), player.transform.position);
        Assert.NotNull(player.GetComponent<CharacterArmorBones>().head_end.GetComponentInChildren<Armor>());
        var ai = (RuntimeTestAI)Units(Blue).Single(n => !n.isPlayer).GetComponent<AI>();
        Assert.Equal(AI.UnitBehaviour.Guard, ai.behaviour);
        Assert.Equal(40f, ai.followDistance);
        Assert.Equal(0.8f, ai.skill);
        Unit custom = Units(Red).Single(n => n.GetComponent<CustomUnit>() != null);
        Assert.NotNull(custom.transform.Find("Armature/Middle/Head_end").GetComponentInChildren<Armor>());
        Assert.Equal(data.cameraPosition, s.camera.transform.position);

        Assert.True(RunUntil(() => s.manager.BlueAmount == 2 && s.manager.RedAmount == 2));
        player.GetComponent<HealthComponent>().AddDamage(50f);
        Run(1);
        Assert.Equal(0.5f, s.hud.healthProgressbar.fillAmount);
        Assert.Equal(new[] { "Retry", "Main Menu", "Editor" }, s.end.endMenuButtons.Select(b => b.GetComponentInChildren<Text>().text));
        Assert.True(s.end.endMenuButtons[2].interactable);
        Assert.Equal(new[] { "Retry", "Main Menu" }, s.pause.buttons.Where(b => b.gameObject.activeSelf).Select(b => b.GetComponentInChildren<Text>().text));

        Assert.False(CustomBattleStartCanvas.LockCursor);
        s.starter.startButton.onClick.Invoke();
        Assert.True(CustomBattleStartCanvas.LockCursor);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    // Job 2, mode 0: a battle without a player is watched; it ends when one side is left.
    [Fact]
    public void DeathmatchEndsWhenOneSideIsLeft()
    {
        Fresh();
        RuntimeScene s = Play(Battle(0, new[]
        {
            Placed(Soldier, Blue, new Vector3(100, 0, 100)),
            Placed(Soldier, Red, new Vector3(200, 0, 200)),
            Placed(Soldier, Red, new Vector3(210, 0, 200)),
        }));
        Assert.NotNull(Object.FindObjectOfType<SpectateHUD>());
        Assert.NotNull(s.camera.GetComponent<SmoothFlyCamera>());
        Assert.True(RunUntil(() => s.manager.RedAmount == 2));

        Kill(Units(Red)[0]);
        Assert.True(RunUntil(() => s.manager.RedAmount == 1));
        Assert.False(s.end.Ended);
        Kill(Units(Red)[0]);
        Assert.True(RunUntil(() => s.end.Ended));
        Assert.Equal("Blue Victory!", s.end.backgroundText.text);
    }

    // Job 2, mode 0: the player's death ends the battle when the editor said so; else he watches.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ThePlayersDeathInADeathmatch(bool gameOver)
    {
        Fresh();
        CustomBattleData data = Battle(0, new[]
        {
            Placed(-1, Blue, new Vector3(100, 0, 100)),
            Placed(Soldier, Blue, new Vector3(110, 0, 100)),
            Placed(Soldier, Red, new Vector3(200, 0, 200)),
        });
        data.gameOverOnPlayerDeath = gameOver;
        RuntimeScene s = Play(data);

        Kill(Units(Blue).Single(n => n.isPlayer));
        Run(2);
        Assert.Equal(gameOver, s.end.Ended);
        Assert.Equal(!gameOver, Object.FindObjectOfType<SpectateHUD>() != null);
        Assert.Equal(!gameOver, s.camera.GetComponent<SmoothFlyCamera>() != null);
    }

    // Job 2, mode 1: the player wins at the target marker and loses when he dies.
    [Theory]
    [InlineData(true, "Victory!")]
    [InlineData(false, "You died!")]
    public void ReachPointEndsAtTheMarkerOrWithThePlayersDeath(bool reach, string banner)
    {
        Fresh();
        RuntimeScene s = Play(Battle(1, new[]
        {
            Placed(-1, Blue, new Vector3(100, 0, 100)),
            Placed(-3, None, new Vector3(150, 0, 250), isObject: true),
            Placed(Soldier, Red, new Vector3(200, 0, 200)),
        }));
        Unit player = Units(Blue).Single();
        Run(10);
        Assert.False(s.end.Ended);

        if (reach) player.transform.position = new Vector3(151, 0, 250);
        else Kill(player);
        Assert.True(RunUntil(() => s.end.Ended));
        Assert.Equal(banner, s.end.backgroundText.text);
    }

    static List<Tuple<int, Unit.UnitType, int>> Army(int blue, int red, bool player)
    {
        var army = new List<Tuple<int, Unit.UnitType, int>> { new Tuple<int, Unit.UnitType, int>(Soldier, Blue, blue), new Tuple<int, Unit.UnitType, int>(Soldier, Red, red) };
        if (player) army.Add(new Tuple<int, Unit.UnitType, int>(-1, Blue, 1));
        return army;
    }

    // The army of these tests stands guard at its spawn points: only the units put at a flag
    // take it.
    static void ArmyHolds()
    {
        GameManager.unitDatabase.GetPrefab(Soldier, Blue).GetComponent<AI>().behaviour = AI.UnitBehaviour.Guard;
    }

    // Job 2, mode 2: each placement costs a ticket, the player takes a flag by standing at it,
    // flags drain the enemy's tickets, the dead player respawns at an owned flag, the side
    // without tickets loses.
    [Fact]
    public void ConquestSpendsTicketsUntilOneSideHasNone()
    {
        Fresh();
        ArmyHolds();
        var flags = Enumerable.Range(0, 5).Select(i => Placed(-2, None, new Vector3(50 + i * 50, 0, 150), isObject: true)).ToArray();
        RuntimeScene s = Play(Battle(2, flags, Army(2, 2, true), tickets: 30));
        ConquestModule m = s.manager.ConquestModule;
        Assert.Equal(27, m.BlueTickets);
        Assert.Equal(28, m.RedTickets);
        Assert.Equal(2, Units(Red).Length);

        Flag held = Object.FindObjectsOfType<Flag>().OrderBy(f => f.position.x).First();
        Units(Blue).Single(n => n.isPlayer).transform.position = held.position + Vector3.right;   // he walks up to it
        Run(6, 1f);                                         // the HUDs show the frame before
        Assert.True(s.hud.capturePanel.activeSelf);
        Assert.Equal(0.5f, s.hud.captureProgress.fillAmount, 3);
        Assert.Equal(0.5f, s.hud.conquestHUD.flagIcons[0].fillAmount, 3);
        Run(4, 1f);
        Assert.Equal(Blue, held.owner);
        Run(3, 1f);
        Assert.Equal(25, m.RedTickets);
        Assert.Equal("25", s.hud.conquestHUD.redText.text);
        Assert.Equal(s.hud.conquestHUD.blueIconColor, s.hud.conquestHUD.flagIcons[0].color);

        Kill(Units(Blue).Single(n => n.isPlayer));
        Run(2);
        Assert.True(s.hud.respawnPanel.activeSelf);
        Run(11, 1f);
        Unit player = Units(Blue).Single(n => n.isPlayer);
        Assert.Equal(5f, Vector3.Distance(held.position, player.transform.position), 3);
        Assert.Equal(26, m.BlueTickets);

        Run(15, 1f);
        Assert.Equal("Blue Victory!", s.end.backgroundText.text);
    }

    // Job 2, mode 3: a red soldier on the hill takes it, the holder's clock runs down; the side
    // whose clock is out wins.
    [Fact]
    public void KingOfTheHillEndsWhenTheHoldersClockIsOut()
    {
        Fresh();
        ArmyHolds();
        var guard = new Behaviour { behaviourType = Behaviour.BehaviourType.Guard };
        RuntimeScene s = Play(Battle(3, new[] { Placed(-2, None, new Vector3(150, 0, 150), isObject: true), Placed(Soldier, Red, new Vector3(152, 0, 150), guard) }, Army(1, 1, true), tickets: 30));
        KingOfTheHillModule m = s.manager.KingOfTheHillModule;
        Assert.Equal(2, Units(Red).Length);

        Run(10, 1f);
        Assert.Equal(Red, Object.FindObjectOfType<Flag>().owner);
        Run(10, 1f);
        Assert.Equal(30f, m.BlueTimeLeft);
        Assert.Equal("20s", s.hud.kingOfTheHillHUD.redText.text);
        Run(21, 1f);
        Assert.Equal("Red Victory!", s.end.backgroundText.text);
    }

    // The capture rules: equal numbers hold the flag, more units push it to their side (a tenth
    // per second), the side owns it once fully captured and loses it when the other side pushes
    // it back past 0.
    [Fact]
    public void AFlagGoesToTheSideWithMoreUnitsAtIt()
    {
        Fresh();
        Flag flag = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Flag")).GetComponent<Flag>();
        System.Func<Unit.UnitType, Unit> at = side => Object.Instantiate(GameManager.unitDatabase.GetPrefab(Soldier, side), new Vector3(2, 0, 0), Quaternion.identity).GetComponent<Unit>();
        Unit first = at(Blue);
        at(Red);
        Run(5, 1f);
        Assert.Equal(0f, flag.captureState);
        Assert.False(flag.isChanging);

        Unit second = at(Blue);
        Run(5, 1f);
        Assert.Equal(0.5f, flag.captureState, 3);
        Assert.True(flag.isChanging);
        Assert.Equal(None, flag.owner);
        Run(5, 1f);
        Assert.Equal(Blue, flag.owner);

        first.transform.position = second.transform.position = new Vector3(50, 0, 0);
        Run(5, 1f);
        Assert.Equal(0.5f, flag.captureState, 3);
        Assert.Equal(Blue, flag.owner);
        Run(6, 1f);
        Assert.Equal(-0.1f, flag.captureState, 3);
        Assert.Equal(None, flag.owner);
    }

    // The fault: GetTargetPoint indexed a flag's spawn points with the unit manager's unit index,
    // out of range (and the worker thread dead) with more units than points.
    [Fact]
    public void TargetPointsServeMoreUnitsThanAFlagHasSpawnPoints()
    {
        Fresh();
        Flag flag = new GameObject("Flag").AddComponent<Flag>();
        flag.spawnPoints = new[] { new Vector3(1, 0, 1), new Vector3(2, 0, 2) };
        var none = new List<Tuple<int, Unit.UnitType, int>>();
        var conquest = new ConquestModule(none, 10f, new Vector3[0], new Vector3[0], 100, new List<Flag> { flag });
        var hill = new KingOfTheHillModule(none, 10f, new Vector3[0], new Vector3[0], 30f, flag);

        Assert.Equal(flag.spawnPoints[1], conquest.GetTargetPoint(Red, 5, Vector3.zero));
        Assert.Equal(flag.spawnPoints[1], hill.GetTargetPoint(Red, 5, Vector3.zero));
    }

    // Job 2, mode 4: zombies come in waves, the AC130 drops a package, the end comes with the
    // last living soldier.
    [Fact]
    public void ZombieSurvivalSendsWavesAndAirdropsUntilAllAreDead()
    {
        Fresh();
        RuntimeScene s = Play(Battle(4, new[] { Placed(-1, Blue, new Vector3(150, 0, 150)) }));
        int zombies = Units(None).Length;
        Assert.True(zombies >= 10);

        Run(46, 1f);
        Assert.True(Units(None).Length > zombies);
        Assert.NotNull(Object.FindObjectOfType<AC130>());
        Run(15, 1f);
        Assert.NotNull(Object.FindObjectOfType<AirdropPackage>());
        Assert.Null(Object.FindObjectOfType<AC130>());

        Kill(Units(Blue).Single());
        Assert.True(RunUntil(() => s.end.Ended));
        Assert.Equal("Game Over!", s.end.backgroundText.text);
    }

    static RuntimeScene TwoSoldiers()
    {
        return Play(Battle(0, new[] { Placed(Soldier, Blue, new Vector3(100, 0, 100)), Placed(Soldier, Red, new Vector3(200, 0, 200)) }));
    }

    static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        Run(1);
        Input.SetKey(key, false);
        Run(1);
    }

    // Job 4: Escape pauses through TimeController and frees the cursor; the spectate HUD sets the
    // speed, pauses and takes a screenshot without itself.
    [Fact]
    public void PauseAndSpectate()
    {
        Fresh();
        RuntimeScene s = TwoSoldiers();
        s.starter.startButton.onClick.Invoke();
        Press(KeyCode.Escape);
        Assert.Equal(0f, Time.timeScale);
        Assert.False(CustomBattleStartCanvas.LockCursor);
        Press(KeyCode.Escape);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(CustomBattleStartCanvas.LockCursor);

        SpectateHUD h = Object.FindObjectOfType<SpectateHUD>();
        h.timeSlider.value = 2f;
        Assert.Equal(2f, Time.timeScale);
        h.pauseButton.onClick.Invoke();
        Assert.Equal(0f, Time.timeScale);
        h.pauseButton.onClick.Invoke();
        Assert.Equal(2f, Time.timeScale);
        Run(2);
        Assert.Equal("1", h.redUnitsAmountText.text);

        string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "runtime-shots-" + System.Guid.NewGuid().ToString("N"));
        System.IO.Directory.CreateDirectory(dir);
        string cwd = System.Environment.CurrentDirectory;
        int width = Screen.width, height = Screen.height;
        try
        {
            System.Environment.CurrentDirectory = dir;
            Screen.width = 64;
            Screen.height = 36;
            h.screenshotButton.onClick.Invoke();
            Assert.False(h.gameObject.activeSelf);
            Run(2);
            Assert.True(h.gameObject.activeSelf);
            Assert.Single(System.IO.Directory.GetFiles(dir, "*.png"));
        }
        finally
        {
            System.Environment.CurrentDirectory = cwd;
            Screen.width = width;
            Screen.height = height;
        }
    }

    // The fault: nothing prepared the placed towers: a rifleman placed on one kept his range and
    // walked off it.
    [Fact]
    public void ARiflemanPlacedOnATowerShootsFartherAndStaysOnIt()
    {
        Fresh();
        Play(Battle(0, new[] { Placed(WatchTower, None, new Vector3(150, 0, 150), isObject: true), Placed(Rifleman, Blue, new Vector3(150, 6, 150)) }));
        AI ai = Units(Blue).Single().GetComponent<AI>();
        Assert.Equal(27f, ai.attackDistance);
        Assert.True(ai.isOnTower);
    }

    // The faults: closing the pause menu set the speed to 1 after the spectate HUD had resumed at
    // its slider's; the HUD and the starter left their listeners on the pause menu, which lives
    // on: after the battle Escape threw on the gone HUD before pausing, and closing locked the
    // cursor.
    [Fact]
    public void ThePauseMenuKeepsTheSpectateSpeedAndWorksAfterTheBattle()
    {
        Fresh();
        RuntimeScene s = TwoSoldiers();
        Object.FindObjectOfType<SpectateHUD>().timeSlider.value = 3f;
        Press(KeyCode.Escape);
        Press(KeyCode.Escape);
        Assert.Equal(3f, Time.timeScale);

        Assert.True(RunUntil(() => s.manager.RedAmount == 1));
        Kill(Units(Red)[0]);
        Assert.True(RunUntil(() => s.end.Ended));
        s.end.endMenuButtons[1].onClick.Invoke();
        Run(1);
        Press(KeyCode.Escape);
        Assert.Equal(0f, Time.timeScale);
        Press(KeyCode.Escape);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
    }

    // Job 4: the end panel's buttons retry the battle, go to the main menu or back to the editor,
    // which then loads the battle.
    [Theory]
    [InlineData(0, "CustomBattleRuntime", false)]
    [InlineData(1, "MainMenu", false)]
    [InlineData(2, "CustomBattleEditor", true)]
    public void TheEndPanelsButtons(int button, string scene, bool editorLoads)
    {
        Fresh();
        RuntimeScene s = TwoSoldiers();
        Time.timeScale = 0.5f;
        Assert.True(RunUntil(() => s.manager.RedAmount == 1));
        Kill(Units(Red)[0]);
        Assert.True(RunUntil(() => s.end.Ended));
        Assert.Equal(1f, Time.timeScale);
        Assert.False(s.end.endMenu.activeSelf);
        Run(100);
        Assert.True(s.end.endMenu.activeSelf);

        s.end.endMenuButtons[button].onClick.Invoke();
        Run(1);
        Assert.Equal(scene, SceneManager.GetActiveScene().name);
        Assert.Equal(editorLoads, CurrentCustomBattleData.EDITOR_LOAD_AT_START);
        if (button == 0) Assert.NotSame(s, Current);
    }

    // Job 3: the gladiator arena: the fans combined per material, the player, waves of the other
    // side at the gates, kills counted, healing, the end when the player falls, the end panel's
    // buttons. The fault: the unit manager's first count held the player alone (the enemies
    // came later, queued), and the arena ended at once with "Blue Victory!".
    [Fact]
    public void TheGladiatorArenaSendsWavesUntilThePlayerFalls()
    {
        Fresh();
        RuntimeScene s = OpenArena();
        Assert.NotEmpty(Object.FindObjectsOfType<ArenaFanAnimation>());
        Assert.Null(GameObject.Find("Fan(Clone)"));
        Unit player = Units(Blue).Single();
        Assert.True(player.isPlayer);

        Unit first = Units(Red).Single();
        Assert.Contains(s.arena.spawnPoints, g => Vector3.Distance(g.transform.position, first.transform.position) < 1f);
        // The first count already holds the first enemy: the fight goes on.
        Assert.True(RunUntil(() => s.manager.NoneAmount == 0));
        Run(1);
        Assert.False(s.end.Ended);
        Run(7, 1f);
        Assert.True(Units(Red).Length >= 2);
        Kill(first);
        Assert.Equal(1, s.arena.Kills);

        HealthComponent health = player.GetComponent<HealthComponent>();
        health.AddDamage(50f);
        Run(10, 1f);
        Assert.Equal(85f, health.Health, 3);

        Kill(player);
        Assert.True(RunUntil(() => s.end.Ended));
        Assert.Equal("Red Victory!", s.end.backgroundText.text);
        Assert.Equal(new[] { "Retry", "Main Menu" }, s.end.endMenuButtons.Take(2).Select(b => b.GetComponentInChildren<Text>().text));
        s.end.endMenuButtons[0].onClick.Invoke();
        Run(1);
        Assert.Equal("GladiatorArena", SceneManager.GetActiveScene().name);
        Assert.NotSame(s, Current);
    }

    // Job 5: a map chosen from the zombie panel's list and the equipment chosen in its panel
    // start a zombie battle on that map.
    [Fact]
    public void TheZombiePanelStartsTheChosenMapWithTheChosenEquipment()
    {
        Fresh();
        ZombieModePreparePanel p = OpenZombiePanel();
        Assert.Equal(new[] { "Field", "Depot" }, p.mapDropdown.options.Select(o => o.text));
        Assert.Same(p.zombieSurvivalMaps[0].icon, p.mapSourceImage.sprite);
        p.mapDropdown.value = 1;
        Assert.Same(p.zombieSurvivalMaps[1].icon, p.mapSourceImage.sprite);

        p.equipmentButton.onClick.Invoke();
        Run(1);
        p.equipmentPanel.categorySwitch.buttons[4].onClick.Invoke();
        p.equipmentPanel.helmetScrollView.ItemClicked(1);
        p.playButton.onClick.Invoke();
        Run(2);

        Assert.Equal("CustomBattleRuntime", SceneManager.GetActiveScene().name);
        RuntimeScene s = Current;
        Assert.NotNull(GameObject.Find("Crate(Clone)"));
        Unit player = Units(Blue).Single();
        Assert.NotNull(player.GetComponent<CharacterArmorBones>().head_end.GetComponentInChildren<Armor>());
        Assert.True(Units(None).Length >= 10);
        Assert.False(s.end.endMenuButtons[2].interactable);
    }
}
