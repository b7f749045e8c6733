using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The custom battle editor driven as a player drives it, in the scene EditorScene builds.
/// </summary>
[Collection("Engine")]
public class EditorTests
{
    // Points inside terrain cells (the grid is 3 units wide), not on their edges.
    static readonly Vector3 A = new Vector3(139, 0, 151), B = new Vector3(160, 0, 151), C = new Vector3(151, 0, 175);

    static Vector3[] Heights(GameObject terrain)
    {
        return terrain.GetComponent<MeshFilter>().sharedMesh.vertices;
    }

    static void TypeSeed(EditorScene s, string seed)
    {
        s.Click(s.editor.seedInputField);
        s.editor.seedInputField.text = seed;
        s.Click(s.editor.transform.parent);      // a click elsewhere ends the edit
    }

    // Job 1: the settings go through RequestTerrainRebuild to GenerateTerrain.
    [Fact]
    public void TerrainFollowsTheSettingsAndTheSeed()
    {
        EditorScene s = EditorScene.Open();
        CustomBattleEditor e = s.editor;

        TypeSeed(s, "123");
        Vector3[] first = Heights(e.currentTerrain);
        e.seedButton.onClick.Invoke();                  // a random seed
        TypeSeed(s, "123");
        Assert.Equal(first, Heights(e.currentTerrain));
        TypeSeed(s, "124");
        Assert.NotEqual(first, Heights(e.currentTerrain));

        e.terrainBiomeDropdown.Dropdown.value = e.terrainBiomeDropdown.Dropdown.options.FindIndex(o => o.text == "Desert");
        e.terrainTopologyDropdown.SetDisplayValue("Hills");
        Assert.True(Heights(e.currentTerrain).Max(v => v.y) > first.Max(v => v.y) + 1);
        e.cloudAmountDropdown.SetDisplayValue("Less");
        e.waterAmountDropdown.SetDisplayValue("River");
        e.placeTreesToggle.isOn = true;
        e.timeSlider.value = 0.75f;
        EditorScene.Run();
        GameObject terrain = e.currentTerrain;
        Assert.Equal("DesertTerrain", terrain.GetComponent<MeshRenderer>().sharedMaterial.name);
        Assert.NotNull(terrain.GetComponentInChildren<LPWAsset.LowPolyWaterScript>());
        Assert.Contains(terrain.GetComponentsInChildren<Transform>(), t => t.name.StartsWith("Tree"));
        Assert.Contains(terrain.GetComponentsInChildren<MeshRenderer>(), r => r.sharedMaterial != null && r.sharedMaterial.name == "Cloud");
        Assert.Equal(0.75f, s.generator.currentTime);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<CustomTerrain>());

        // A cleared seed keeps the last seed and its terrain.
        Vector3[] hills = Heights(terrain);
        TypeSeed(s, "");
        Assert.Equal("124", e.seedInputField.text);
        Assert.Equal(hills, Heights(e.currentTerrain));
    }

    // The river's path search matches its end by coordinates: an end node that is not the grid's
    // own still gives the path.
    [Fact]
    public void PathSearchEndsAtANodeGivenByItsCoordinates()
    {
        var nodes = new AStar.Node[3, 3];
        for (int i = 0; i < 9; i++) nodes[i / 3, i % 3] = new AStar.Node(i / 3, i % 3, 0);

        Assert.Equal(new[] { new Vector2(1, 1), new Vector2(2, 2) }, new AStar(nodes).GetPath2D(nodes[0, 0], new AStar.Node(2, 2, 0)));
    }

    // Job 2: the placement list by side, era and text; objects; the demo lock stays.
    [Fact]
    public void PlacementListFiltersBySideEraAndText()
    {
        EditorScene s = EditorScene.Open();
        CustomBattleEditor e = s.editor;
        Func<string[]> names = () => e.placementListView.data.Select(d => ((PlacementItemData)d).name).ToArray();

        Assert.Equal(new[] { "Knight Unit", "Rifleman Unit" }, names());
        Assert.All(e.placementListView.data, d => Assert.Equal(Unit.UnitType.Blue, ((PlacementItemData)d).type));
        s.Click(e.placementTypeSwitch.buttons[1]);
        Assert.All(e.placementListView.data, d => Assert.Equal(Unit.UnitType.Red, ((PlacementItemData)d).type));

        e.unitAreaDropdown.SetDisplayValue("Modern");
        Assert.Equal(new[] { "Rifleman Unit" }, names());
        e.unitAreaDropdown.SetDisplayValue("All");
        e.unitFilterInputField.text = "SWORD";
        Assert.Equal(new[] { "Knight Unit" }, names());
        e.unitFilterInputField.text = "";

        s.Click(e.placementTypeSwitch.buttons[2]);
        Assert.Equal(new[] { "Wooden wall", "Tower" }, names());
        PlacementItem tower = e.placementListView.GetComponentsInChildren<PlacementItem>().Single(i => i.nameText.text == "Tower");
        Assert.True(Version.isDemo);
        Assert.True(tower.deactivated);
        Assert.NotNull(tower.transform.Find("DemoLocked"));
        s.Click(tower);                                 // a locked row ignores the click
        EditorScene.Run();
        Assert.Empty(s.Placed());
    }

    // Job 3: placing units, objects, the player, a flag and a target on the terrain.
    [Fact]
    public void ItemsArePlacedWhereTheMouseRayMeetsTheTerrain()
    {
        EditorScene s = EditorScene.Open();
        CustomBattleEditor e = s.editor;

        s.ChoosePlacement(EditorScene.Knight, Unit.UnitType.Blue);
        s.MouseTo(A);
        CustomBattleEditorUnit preview = s.Placed().Single();
        Assert.Equal(A.x, preview.transform.position.x, 1);
        Assert.Equal(A.z, preview.transform.position.z, 1);
        s.MouseTo(B);
        Assert.Equal(B.x, preview.transform.position.x, 1);
        s.ClickAt(B);
        s.Escape();
        CustomBattleEditorUnit knight = s.Placed().Single();
        Assert.Equal(new object[] { EditorScene.Knight, Unit.UnitType.Blue, false }, new object[] { knight.id, knight.unitType, knight.isObject });
        Assert.Null(knight.GetComponent<Unit>());
        Assert.Equal("1", e.blueUnitAmountText.text);
        e.PlacementItemClicked(10003, Unit.UnitType.Red, false);   // a custom unit since removed
        Assert.Single(s.Placed());

        CustomBattleEditorUnit wall = s.Place(EditorScene.Wall, Unit.UnitType.None, A);
        Assert.True(wall.isObject);

        // The player changes side and helmet while he is placed.
        s.Click(e.placePlayerButton);
        s.MouseTo(A);
        s.Click(e.playerTypeSwitch.buttons[1]);
        s.ChooseHelmet();
        s.ClickAt(C);
        CustomBattleEditorUnit player = s.Placed().Single(u => u.id == -1);
        Assert.Equal(Unit.UnitType.Red, player.unitType);
        Assert.Equal(C.z, player.transform.position.z, 1);
        // A mode change ends the target's placement.
        e.gameModeDropdown.value = (int)CustomBattleEditor.GAMEMODE.ReachPoint;
        s.Click(e.placeTargetButton);
        s.MouseTo(B);
        e.gameModeDropdown.value = (int)CustomBattleEditor.GAMEMODE.KingOfTheHill;
        s.ClickAt(B);
        // The flag is placed instead of a wall's preview.
        s.ChoosePlacement(EditorScene.Wall, Unit.UnitType.None);
        s.MouseTo(B);
        s.Click(e.placeFlagButton);
        s.ClickAt(A + new Vector3(0, 0, 21));
        Assert.Single(s.Placed(), u => u.id == -2 && u.isObject && u.GetComponent<Flag>() != null);
        e.gameModeDropdown.value = (int)CustomBattleEditor.GAMEMODE.ReachPoint;   // clears the flag
        s.Click(e.placeTargetButton);
        s.ClickAt(B + new Vector3(0, 0, 21));
        EditorScene.Run(20);
        Assert.Equal(new[] { -3, -1, 1, 5 }, s.Placed().Select(u => u.id).OrderBy(i => i).ToArray());
    }

    // Job 3: selection by click and by rectangle, rotate, swap faction, delete.
    [Fact]
    public void SelectedUnitsAreRotatedSwappedAndDeleted()
    {
        EditorScene s = EditorScene.Open();
        CustomBattleEditor e = s.editor;
        CustomBattleEditorUnit a = s.Place(EditorScene.Knight, Unit.UnitType.Blue, A);
        CustomBattleEditorUnit b = s.Place(EditorScene.Knight, Unit.UnitType.Red, B);
        EditorScene.Run(20);
        Assert.Equal("Knight Unit", GameManager.unitDatabase.units[0].name);    // the same for both sides

        s.ClickAt(a.transform.position);
        Assert.Equal(new[] { a.gameObject }, e.SelectedUnits);
        Assert.True(e.rotate45Button.interactable);
        float y = a.transform.eulerAngles.y;
        s.Click(e.rotate90Button);
        Assert.Equal((y + 90) % 360, a.transform.eulerAngles.y, 1);

        // A rectangle from the lower left to the upper right of both units.
        s.DragSelect(A + new Vector3(-10, 0, -10), B + new Vector3(10, 0, 10));
        Assert.Equal(2, e.SelectedUnits.Count);

        s.Click(e.swapFactionButton);
        EditorScene.Run();
        Assert.Equal(new[] { Unit.UnitType.Blue, Unit.UnitType.Red }, s.Placed().Select(u => u.unitType).OrderBy(t => t).ToArray());
        Assert.Equal(Unit.UnitType.Red, s.Placed().Single(u => u.transform.position.x < 150).unitType);

        s.ClickAt(s.Placed().First().transform.position);
        s.Click(e.deleteUnitsButton);
        EditorScene.Run();
        Assert.Single(s.Placed());
    }

    // Job 3: the unit behaviour panel writes through to every selected unit.
    [Fact]
    public void BehaviourPanelSetsPatrolWaypointsRangeAndSkill()
    {
        EditorScene s = EditorScene.Open();
        UnitBehaviourPanel p = s.unitBehaviourPanel;
        CustomBattleEditorUnit a = s.Place(EditorScene.Knight, Unit.UnitType.Blue, A);
        EditorScene.Run(20);
        s.ClickAt(a.transform.position);
        EditorScene.Run();
        Assert.True(p.gameObject.activeSelf);

        s.Click(p.behaviourSwitch.buttons[2]);
        s.Click(p.wayPointButtons[0]);
        s.ClickAt(C);
        s.Click(p.wayPointButtons[1]);
        s.ClickAt(B + new Vector3(0, 0, 27));
        s.Click(p.attackRangeSwitch.buttons[2]);
        s.Click(p.movementSwitch.buttons[1]);
        EditorScene.Run(10);
        p.skillSlider.value = 0.9f;

        CustomBattleData.CustomBattleObject.UnitBehaviour behaviour = a.behaviour;
        Assert.Equal(CustomBattleData.CustomBattleObject.UnitBehaviour.BehaviourType.Patrol, behaviour.behaviourType);
        Assert.Equal(C.x, behaviour.wayPoints[0].x, 1);
        Assert.NotEqual(Vector3.zero, behaviour.wayPoints[1]);
        Assert.Equal(CustomBattleData.CustomBattleObject.UnitBehaviour.AttackRange.Long, behaviour.attackRange);
        Assert.True(behaviour.repeat);
        Assert.Equal(0.9f, behaviour.skill);
        Assert.Equal(p.blueUIColor, p.wayPointButtons[1].targetGraphic.color);
        s.Click(p.wayPointDeleteButtons[1]);
        Assert.Equal(Vector3.zero, behaviour.wayPoints[1]);

        // A second patrol unit keeps its own range and movement when both are selected.
        CustomBattleEditorUnit b = s.Place(EditorScene.Knight, Unit.UnitType.Blue, B);
        EditorScene.Run(20);
        s.ClickAt(b.transform.position);
        s.Click(p.behaviourSwitch.buttons[2]);
        s.DragSelect(A + new Vector3(-10, 0, -10), B + new Vector3(10, 0, 10));
        Assert.Equal(new[] { a.gameObject, b.gameObject }, s.editor.SelectedUnits);
        Assert.Equal(CustomBattleData.CustomBattleObject.UnitBehaviour.AttackRange.Default, b.behaviour.attackRange);
        Assert.False(b.behaviour.repeat);
    }

    // Fault: a unit that never patrolled has no waypoints; changing its movement drew them anyway.
    [Fact]
    public void MovementSwitchOnAUnitWithoutWaypointsDrawsNothing()
    {
        EditorScene s = EditorScene.Open();
        CustomBattleEditorUnit a = s.Place(EditorScene.Knight, Unit.UnitType.Blue, A);
        EditorScene.Run(20);
        s.ClickAt(a.transform.position);
        EditorScene.Run();

        s.Click(s.unitBehaviourPanel.movementSwitch.buttons[1]);

        Assert.True(a.behaviour.repeat);
        Assert.Null(a.behaviour.wayPoints);
    }

    // Fault: swapping faction after a flag placement saved the swapped unit as an object.
    [Fact]
    public void SwappedUnitStaysAUnitAfterAFlagPlacement()
    {
        EditorScene s = EditorScene.Open();
        CustomBattleEditor e = s.editor;
        CustomBattleEditorUnit a = s.Place(EditorScene.Knight, Unit.UnitType.Blue, A);
        e.gameModeDropdown.value = (int)CustomBattleEditor.GAMEMODE.KingOfTheHill;
        s.Click(e.placeFlagButton);
        s.ClickAt(C);
        EditorScene.Run(20);

        s.ClickAt(a.transform.position);
        s.Click(e.swapFactionButton);
        EditorScene.Run();

        CustomBattleEditorUnit swapped = s.Placed().Single(u => u.id == EditorScene.Knight);
        Assert.Equal(Unit.UnitType.Red, swapped.unitType);
        Assert.False(swapped.isObject);
    }

    // Fault: Delete player and Delete target had no listener.
    [Fact]
    public void DeleteButtonsRemoveThePlayerAndTheTarget()
    {
        EditorScene s = EditorScene.Open();
        CustomBattleEditor e = s.editor;
        e.gameModeDropdown.value = (int)CustomBattleEditor.GAMEMODE.ReachPoint;
        s.Click(e.placePlayerButton);
        s.ClickAt(C);
        s.Click(e.placeTargetButton);
        s.ClickAt(B);

        s.Click(e.deletePlayerButton);
        s.Click(e.deleteTargetButton);
        EditorScene.Run();

        Assert.Empty(s.Placed());
    }

    // Faults: a Shift-click on a selected unit selected it twice (swap made two units), and swap
    // threw on the selected player.
    [Fact]
    public void ShiftClickSelectsAUnitOnceAndSwapLeavesThePlayer()
    {
        EditorScene s = EditorScene.Open();
        CustomBattleEditorUnit a = s.Place(EditorScene.Knight, Unit.UnitType.Blue, A);
        s.Click(s.editor.placePlayerButton);
        s.ClickAt(C);
        EditorScene.Run(20);

        s.ClickAt(a.transform.position);
        Input.SetKey(KeyCode.LeftShift, true);
        s.ClickAt(a.transform.position);
        s.ClickAt(C);
        Input.SetKey(KeyCode.LeftShift, false);
        s.Click(s.editor.swapFactionButton);
        EditorScene.Run();

        Assert.Equal(new[] { "-1/Blue", "1/Red" }, s.Placed().Select(u => u.id + "/" + u.unitType).OrderBy(t => t).ToArray());
    }

    // Faults: Save wrote the unit following the mouse; a load with a player placed (then switched
    // to red) left an extra player; a load kept the destroyed preview and selection.
    [Fact]
    public void SaveWritesOnlyPlacedObjectsAndLoadHoldsExactlyThem()
    {
        EditorScene s = EditorScene.Open();
        CustomBattleEditorUnit a = s.Place(EditorScene.Knight, Unit.UnitType.Blue, A);
        s.Click(s.editor.placePlayerButton);
        s.ClickAt(C);
        EditorScene.Run(20);
        s.ClickAt(a.transform.position);
        s.ChoosePlacement(EditorScene.Knight, Unit.UnitType.Blue);
        s.MouseTo(B);
        string file = s.SaveAs(s.dataPath, "battle");
        s.Click(s.editor.playerTypeSwitch.buttons[1]);

        s.Load(file);
        Assert.Empty(s.editor.SelectedUnits);
        s.ClickAt(B);

        Assert.Equal(new[] { -1, 1 }, s.Placed().Select(u => u.id).OrderBy(i => i).ToArray());
    }

    // Fault: placing a mounted player left the mount flags unset; a helmet change raised him again.
    [Fact]
    public void PlayerPlacedOnAHorseKeepsHisHeightWhenTheHelmetChanges()
    {
        EditorScene s = EditorScene.Open();
        s.equipmentPanel.useHorseToggle.isOn = true;
        s.Click(s.editor.placePlayerButton);
        s.ClickAt(C);

        s.ChooseHelmet();

        Assert.Equal(EditorScene.Ground(C).y + 1.2f, s.Placed().Single().transform.position.y, 2);
    }

    // Faults: after one material group split at the vertex limit, a later split took another
    // group's material; the mesh crossing the limit was not counted in its new batch; only the
    // first batch got a collider.
    [Fact]
    public void SplitBatchesKeepTheirGroupsMaterial()
    {
        EditorScene.Open();
        var mesh = new Mesh { vertices = new Vector3[40000] };
        Material a = new Material(Shader.Find("Standard")), b = new Material(Shader.Find("Standard"));
        GameObject[] parts = new[] { a, a, a, b, b }.Select(m =>
        {
            var go = new GameObject("Part");
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = m;
            go.AddComponent<MeshCollider>();
            return go;
        }).ToArray();

        GameObject[] combined = DynamicMeshCombiner.CombineObjects(parts, new GameObject("Parent"), false, addCollider: true);

        Assert.Equal(new[] { a, a, a, b, b }, combined.Select(c => c.GetComponent<MeshRenderer>().sharedMaterial).ToArray());
        Assert.All(combined, c => Assert.Equal(40000, c.GetComponent<MeshCollider>().sharedMesh.vertices.Length));
        // The collider-only merge batches the same way.
        Assert.All(DynamicMeshCombiner.CombineMeshCollidersComplex(parts, new GameObject("Parent")), c => Assert.Equal(40000, c.GetComponent<MeshCollider>().sharedMesh.vertices.Length));
    }

    // Job 3: the unit settings panel (army), the equipment panel (player loadout) and the edit
    // terrain panel.
    [Fact]
    public void PanelsSetArmyLoadoutAndTerrainHeights()
    {
        EditorScene s = EditorScene.Open();
        CustomBattleEditor e = s.editor;

        e.gameModeDropdown.value = (int)CustomBattleEditor.GAMEMODE.Conquest;
        s.Click(e.unitSettingsButton);
        Assert.True(s.unitSettingsPanel.gameObject.activeSelf);
        s.Click(s.unitSettingsPanel.randomEqualButton);
        Assert.Equal(10, s.unitSettingsPanel.BlueUnitsAmount);
        Assert.Equal(10, s.unitSettingsPanel.RedUnitsAmount);
        Assert.Equal("400", s.unitSettingsPanel.ticketsSliderValueToText.text.text);

        s.Click(e.placePlayerButton);
        s.ClickAt(C);
        s.ChooseHelmet();
        Assert.Equal(EditorScene.Helmet, s.equipmentPanel.CurrentData.helmetId);
        GameObject player = s.Placed().Single(u => u.id == -1).gameObject;
        Assert.Equal(C.x, player.transform.position.x, 1);
        Assert.NotNull(player.transform.Find("Head_end/Helmet(Clone)"));

        s.RaiseTerrain(A);
        Assert.False(s.editTerrainPanel.gameObject.activeSelf);
        Assert.NotEmpty(e.currentHeightPoints);
        Assert.Equal(e.currentHeightPoints.Select(p => p.index), e.currentTerrain.GetComponent<CustomTerrain>().GetModifiedPoints().Select(p => p.index));
    }

    // Job 4: save as, then load in the editor opened again: the same battle comes back.
    [Fact]
    public void SavedBattleLoadsBackTheSame()
    {
        EditorScene s = EditorScene.Open();
        CustomBattleEditor e = s.editor;
        string folder = Path.Combine(s.dataPath, "battles");
        Directory.CreateDirectory(folder);

        e.gameModeDropdown.value = (int)CustomBattleEditor.GAMEMODE.KingOfTheHill;
        TypeSeed(s, "777");
        s.RaiseTerrain(B);
        e.terrainBiomeDropdown.SetDisplayValue("Desert");
        var heights = e.currentTerrain.GetComponent<CustomTerrain>().GetModifiedPoints().Select(p => p.index + "/" + p.height).ToArray();
        Assert.NotEmpty(heights);
        CustomBattleEditorUnit knight = s.Place(EditorScene.Knight, Unit.UnitType.Red, A);
        s.Click(e.placeFlagButton);
        s.ClickAt(C);
        EditorScene.Run(20);
        s.ClickAt(knight.transform.position);
        s.Click(s.unitBehaviourPanel.behaviourSwitch.buttons[1]);
        s.ChooseHelmet();
        var army = e.unitSettingsPanel.SelectedUnits.Select(t => t.item1 + "/" + t.item2 + "/" + t.item3).ToArray();
        Vector3 knightAt = knight.transform.position;

        string file = s.SaveAs(folder, "battle");
        Assert.True(File.Exists(file));
        Assert.False(s.fileBrowser.gameObject.activeSelf);

        // The editor opened again, as after a restart: load the file.
        SceneManager.Open("CustomBattleEditor");
        EditorScene.Run(3);
        e = s.editor;
        Assert.Empty(s.Placed());
        Assert.Equal((int)CustomBattleEditor.GAMEMODE.Deathmatch, e.gameModeDropdown.value);

        s.Load(file);

        Assert.Equal((int)CustomBattleEditor.GAMEMODE.KingOfTheHill, e.gameModeDropdown.value);
        Assert.Equal("777", e.seedInputField.text);
        Assert.Equal(TerrainType.Desert, e.terrainBiomeDropdown.GetEnumValue<TerrainType>());
        Assert.Equal(heights, e.currentHeightPoints.Select(p => p.index + "/" + p.height).ToArray());
        Assert.Equal(heights, e.currentTerrain.GetComponent<CustomTerrain>().GetModifiedPoints().Select(p => p.index + "/" + p.height).ToArray());
        CustomBattleEditorUnit loaded = s.Placed().Single(u => u.id == EditorScene.Knight);
        Assert.Equal(Unit.UnitType.Red, loaded.unitType);
        Assert.Equal(knightAt.x, loaded.transform.position.x, 2);
        Assert.Equal(CustomBattleData.CustomBattleObject.UnitBehaviour.BehaviourType.Guard, loaded.behaviour.behaviourType);
        Assert.Single(s.Placed(), u => u.id == -2);
        Assert.Equal(EditorScene.Helmet, s.equipmentPanel.CurrentData.helmetId);
        Assert.Equal(army, e.unitSettingsPanel.SelectedUnits.Select(t => t.item1 + "/" + t.item2 + "/" + t.item3).ToArray());

        // Save writes to the same file again.
        File.Delete(file);
        s.Click(e.saveButton);
        Assert.True(File.Exists(file));
    }

    // The longer XML tuples keep their items through the serializer too.
    [Fact]
    public void LongTuplesGoThroughTheXmlSerializer()
    {
        var xml = new System.Xml.Serialization.XmlSerializer(typeof(Tuple<int, int, int, int, int, int, int, int>));
        var w = new StringWriter();
        xml.Serialize(w, new Tuple<int, int, int, int, int, int, int, int>(1, 2, 3, 4, 5, 6, 7, 8));

        var t = (Tuple<int, int, int, int, int, int, int, int>)xml.Deserialize(new StringReader(w.ToString()));

        Assert.Equal(new[] { 1, 2, 8 }, new[] { t.item1, t.item2, t.item8 });
    }

    // The browser lists the last folder each time it opens, also after its Start hid the row template.
    [Fact]
    public void FileBrowserListsTheFolderEachTimeItOpens()
    {
        EditorScene s = EditorScene.Open();
        string folder = Path.Combine(s.dataPath, "battles");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "old.xml"), "");
        PlayerPrefs.SetString("lastSavePath", folder);

        for (int open = 0; open < 2; open++)
        {
            s.Click(s.editor.loadButton);
            EditorScene.Run();
            Assert.Contains(s.fileBrowser.GetComponentsInChildren<UI_FileBrowserItem>(), i => i.path.EndsWith("old.xml"));
        }

        // The last folder is gone: the browser opens on the drives, where saving asks for a folder.
        Directory.Delete(folder, true);
        s.Click(s.editor.saveAsButton);
        EditorScene.Run();
        Assert.Equal(Directory.GetLogicalDrives().OrderBy(d => d), s.fileBrowser.GetComponentsInChildren<UI_FileBrowserItem>().Select(i => i.path));
        s.fileBrowser.createFileNameInputField.text = "battle";
        s.Click(s.fileBrowser.saveButton);
        Assert.Equal("You have to choose a folder", s.messages.GetComponentInChildren<Text>().text);
        Assert.Equal(folder, PlayerPrefs.GetString("lastSavePath"));
    }

    // Job 5: the checks of each game mode, then the runtime scene with the battle data.
    [Fact]
    public void PlayChecksTheModeThenStartsTheBattle()
    {
        EditorScene s = EditorScene.Open();
        CustomBattleEditor e = s.editor;
        Func<string> message = () => s.messages.GetComponentInChildren<Text>().text;

        e.gameModeDropdown.value = (int)CustomBattleEditor.GAMEMODE.ReachPoint;
        s.Click(e.playButton);
        Assert.Equal("You have to place a target", message());
        s.Click(e.placeTargetButton);
        s.ClickAt(C);
        s.Click(e.playButton);
        Assert.Equal("You have to place a player", message());

        e.gameModeDropdown.value = (int)CustomBattleEditor.GAMEMODE.Conquest;
        s.Click(e.playButton);
        Assert.Equal("You have to place five flags to play", message());
        e.gameModeDropdown.value = (int)CustomBattleEditor.GAMEMODE.KingOfTheHill;
        s.Click(e.playButton);
        Assert.Equal("You have to place a flag to play this gamemode", message());
        s.Click(e.placeFlagButton);
        s.ClickAt(C);
        EditorScene.Run(20);
        s.Click(e.unitSettingsButton);
        s.Click(s.unitSettingsPanel.deleteButton);
        s.Click(e.playButton);
        Assert.Equal("You have to choose units from the settings panel", message());
        Assert.Null(CurrentCustomBattleData.data);

        s.Click(s.unitSettingsPanel.randomButton);
        s.Click(e.playButton);
        EditorScene.Run();
        Assert.Equal("CustomBattleRuntime", SceneManager.GetActiveScene().name);
        CustomBattleData data = CurrentCustomBattleData.data;
        Assert.Equal((int)CustomBattleEditor.GAMEMODE.KingOfTheHill, data.gameModeIndex);
        Assert.Single(data.objects, o => o.id == -2);
        Assert.Equal(20, data.unitSpawnData.Sum(t => t.item3));
    }

    [Fact]
    public void MainMenuButtonLoadsTheMainMenu()
    {
        EditorScene s = EditorScene.Open();
        s.Click(s.editor.mainMenuButton);
        EditorScene.Run();
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
    }
}
