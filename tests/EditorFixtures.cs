/*
 * Builds a custom battle editor scene in memory and drives it the way a player would. Open resets
 * the engine and points persistent data at a new temp folder. It then registers the unit,
 * equipment and object databases and the prefabs under their Resources paths, and opens the
 * "CustomBattleEditor" scene with Build as its builder. Build wires every editor and panel field
 * from small UI helpers while the canvas is inactive. The driving methods change the pointer,
 * mouse buttons and keys, then run frames, so the editor responds through its own per-frame code
 * and not through direct calls.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// What the custom battle editor's scene and the databases' assets would hold: the GameManager,
/// the camera, the event system, the environment generator, the editor with its panels, and the
/// unit, equipment and object databases with their prefabs. Built for each test of EditorTests.
/// </summary>
public class EditorScene
{
    // Database ids used by the tests.
    public const int Knight = 1;        // Medieval, allowed in the demo
    public const int Rifleman = 2;      // Modern, not allowed in the demo
    public const int Wall = 5;          // object, allowed in the demo
    public const int Tower = 6;         // object, not allowed in the demo
    public const int Helmet = 20;       // equipment

    /// <summary>
    /// A new folder for each Open, named from a GUID without dashes, so saved battles from one test
    /// never show up in another; Application.persistentDataPath points here.
    /// </summary>
    public string dataPath;
    /// <summary>
    /// Build fills these fields when the scene opens, so they stay null until Open has run; tests
    /// reach the same editor and panel instances the editor itself holds.
    /// </summary>
    public CustomBattleEditor editor;
    public RandomEnvironmentGenerator generator;
    public Camera camera;
    public StandaloneInputModule input;
    public UI_FileBrowser fileBrowser;
    public EquipmentPanel equipmentPanel;
    public EditTerrainPanel editTerrainPanel;
    public UnitSettingsPanel unitSettingsPanel;
    public UnitBehaviourPanel unitBehaviourPanel;
    public MessageSystem messages;

    /// <summary>
    /// Resets the engine, points persistentDataPath at a fresh folder, builds the scene, opens it
    /// as "CustomBattleEditor" and runs the first frames.
    /// </summary>
    public static EditorScene Open()
    {
        // Reset runs before anything below is registered, so the databases, scene builders and
        // data path set here come after whatever it clears.
        Engine.Reset();
        var s = new EditorScene();
        s.dataPath = Path.Combine(Path.GetTempPath(), "editor-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(s.dataPath);
        Application.persistentDataPath = s.dataPath;
        // The player side starts as Blue, and there is no custom battle data and no load at start,
        // so the editor opens without a saved battle.
        Settings.playerType = Unit.UnitType.Blue;
        CurrentCustomBattleData.data = null;
        CurrentCustomBattleData.EDITOR_LOAD_AT_START = false;

        AddDatabases();
        // Build is an instance method, so opening the scene fills this EditorScene's fields; the
        // runtime and main menu scenes get empty builders, so switching to them from the editor
        // opens an empty scene.
        Engine.SceneBuilders["CustomBattleEditor"] = s.Build;
        Engine.SceneBuilders["CustomBattleRuntime"] = () => { };
        Engine.SceneBuilders["MainMenu"] = () => { };
        SceneManager.Open("CustomBattleEditor");
        // Three frames run before Open returns, so the scene's first frames have passed when a
        // test starts.
        Run(3);
        return s;
    }

    public static void Run(int frames = 1)
    {
        // Each call advances the whole engine by one frame; the driving methods below measure
        // waits in these frames.
        for (int i = 0; i < frames; i++) Engine.RunFrame();
    }

    // ---------------------------------------------------------------- assets

    static void AddDatabases()
    {
        // CreatingAssets stays on while every database prefab is made and goes off before anything
        // is added to Resources, the same bracket that Asset puts around a single build.
        Engine.CreatingAssets = true;
        var units = ScriptableObject.CreateInstance<UnitDatabase>();
        units.units = new[]
        {
            UnitEntry(Knight, "Knight Unit", "Sword and shield", Unit.UnitEra.Medieval, true),
            UnitEntry(Rifleman, "Rifleman Unit", "Bolt action rifle", Unit.UnitEra.Modern, false),
        };
        // An empty array rather than null, so the unit database holds just the two entries above.
        units.customUnits = new UnitDatabase.UD_Unit[0];

        var equipment = ScriptableObject.CreateInstance<EquipmentDatabase>();
        var helmet = new GameObject("Helmet");
        helmet.AddComponent<MeshRenderer>();
        equipment.objects = new[]
        {
            new EquipmentDatabase.ED_Object { id = Helmet, name = "Iron helmet", description = "", prefab = helmet, type = EquipmentDatabase.EquipmentType.Helmet, era = Unit.UnitEra.Medieval, allowInDemo = true },
        };

        var objects = ScriptableObject.CreateInstance<ObjectDatabase>();
        objects.objects = new[]
        {
            new ObjectDatabase.OD_Object { id = Wall, name = "Wooden wall", description = "A wall", prefab = Prop("Wall"), area = Unit.UnitEra.All, allowInDemo = true },
            new ObjectDatabase.OD_Object { id = Tower, name = "Tower", description = "A tower", prefab = Prop("Tower"), area = Unit.UnitEra.All, allowInDemo = false },
        };

        var flag = Prop("Flag");
        flag.AddComponent<Flag>();
        var player = Character("Character");
        player.AddComponent<HealthComponent>();
        player.AddComponent<CharacterHelpComponent>();
        var bones = player.AddComponent<CharacterArmorBones>();
        bones.head_end = new GameObject("Head_end").transform;
        bones.head_end.SetParent(player.transform);
        // The mount of "Prefabs/Horse": its saddle 1.2 above its origin.
        var horse = new GameObject("Horse");
        horse.AddComponent<HealthComponent>();
        var horseBody = horse.AddComponent<CharacterBodyParts>();
        // Empty arrays rather than null for the horse's body parts, single renderers and faction
        // renderers, so a loop over them sees zero items.
        horseBody.bodyParts = new BodyPart[0];
        horseBody.singlePartRenderer = new SkinnedMeshRenderer[0];
        var mount = horse.AddComponent<Horse>();
        mount.riderPos = new GameObject("Saddle").transform;
        mount.riderPos.SetParent(horse.transform);
        mount.riderPos.localPosition = new Vector3(0, 1.2f, 0);
        mount.factionRenderer = new Renderer[0];
        // The flag goes off here, so the TargetMarker below is made through Asset, which turns the
        // flag on and off around it.
        Engine.CreatingAssets = false;

        Resources.Add("CustomAssets/UnitDatabase", units);
        Resources.Add("CustomAssets/EquipmentDatabase", equipment);
        Resources.Add("CustomAssets/ObjectDatabase", objects);
        Resources.Add("Prefabs/Flag", flag);
        // Prop sets no flag of its own, so wrapping it in Asset makes the marker under the flag
        // like the other prefabs.
        Resources.Add("Prefabs/TargetMarker", Asset(() => Prop("TargetMarker")));
        Resources.Add("Character/Character", player);
        Resources.Add("Prefabs/Horse", horse);
    }

    /// <summary>
    /// Runs make with CreatingAssets on and turns it off in finally, even if make throws; it does
    /// not restore an earlier value, so a call made while the flag was already on leaves it off.
    /// </summary>
    static GameObject Asset(Func<GameObject> make)
    {
        Engine.CreatingAssets = true;
        try { return make(); } finally { Engine.CreatingAssets = false; }
    }

    static UnitDatabase.UD_Unit UnitEntry(int id, string name, string description, Unit.UnitEra era, bool demo)
    {
        // The prefab is named after the display name with spaces turned into underscores, e.g.
        // "Knight Unit" becomes "Knight_Unit".
        GameObject prefab = Character(name.Replace(" ", "_"));
        prefab.GetComponent<Unit>().unitArea = era;
        // All five equipment values are -1, which matches none of the database ids used here (1,
        // 2, 5, 6, 20).
        prefab.AddComponent<UnitEquipment>().data = new UnitEquipment.UnitEquipmentData(-1, -1, -1, -1, -1);
        return new UnitDatabase.UD_Unit { id = id, name = name, description = description, prefab = prefab, area = era, allowInDemo = demo };
    }

    /// <summary>
    /// A character: Unit, body parts with a combined renderer, and a collider to click on.
    /// </summary>
    static GameObject Character(string name)
    {
        var go = new GameObject(name);
        go.AddComponent<Unit>();
        go.AddComponent<Animator>();
        // The box is 1 by 2 by 1 around the unit's origin, reaching 1 above and 1 below its
        // position.
        go.AddComponent<BoxCollider>().size = new Vector3(1, 2, 1);
        var body = new GameObject("Body");
        body.transform.SetParent(go.transform);
        var parts = go.AddComponent<CharacterBodyParts>();
        // The combined renderer sits on a Body child, not on the root; the single part renderers
        // and body parts are empty arrays, not null.
        parts.combinedRenderer = body.AddComponent<SkinnedMeshRenderer>();
        parts.singlePartRenderer = new SkinnedMeshRenderer[0];
        parts.bodyParts = new BodyPart[0];
        return go;
    }

    /// <summary>
    /// A box collider plus one material named after the prop, e.g. Prop("Wall") gets a material
    /// named "Wall", so it can be told apart by name from the selection and preview materials set
    /// in Build.
    /// </summary>
    static GameObject Prop(string name)
    {
        var go = new GameObject(name);
        go.AddComponent<BoxCollider>();
        go.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material(Shader.Find("Standard")) { name = name } };
        return go;
    }

    // ---------------------------------------------------------------- scene

    void Build()
    {
        // Creation order: the manager, the camera, the event system, then the inactive canvas with
        // every object the editor refers to.
        new GameObject("GameManager").AddComponent<GameManager>();

        var cam = new GameObject("Main Camera") { tag = "MainCamera" };
        camera = cam.AddComponent<Camera>();
        // The camera sits 40 above and 50 behind the point (150, 0, 160) and looks at it, so
        // ground near x 150, z 160 is on screen for MouseTo, ClickAt and DragSelect.
        cam.transform.position = new Vector3(150, 40, 110);
        cam.transform.LookAt(new Vector3(150, 0, 160));

        var es = new GameObject("EventSystem");
        es.AddComponent<EventSystem>();
        // Kept so Click and the mouse helpers can move the pointer and click through it.
        input = es.AddComponent<StandaloneInputModule>();

        // The canvas stays inactive while the fields are filled, so every Awake finds them set.
        var canvas = new GameObject("Canvas");
        canvas.SetActive(false);
        canvas.AddComponent<RectTransform>();
        Transform c = canvas.transform;

        var msg = Ui<CanvasGroup>("MessageSystem", c).gameObject;
        Ui<Text>("Text", msg.transform);
        messages = msg.AddComponent<MessageSystem>();

        var async = Ui<CanvasGroup>("AsyncOperationPanel", c).gameObject;
        var asyncPanel = async.AddComponent<AsyncOperationPanel>();
        asyncPanel.background = Ui<Image>("Background", async.transform).gameObject;
        asyncPanel.rotationImage = Ui<Image>("Rotation", async.transform);
        asyncPanel.loadingText = Ui<Text>("LoadingText", async.transform);

        // The generator is built before the editor so it can be assigned to it; it lives outside
        // the canvas and activates its own object at the end of BuildGenerator, earlier than the
        // canvas.
        generator = BuildGenerator();

        var editorObject = new GameObject("CustomBattleEditor");
        editorObject.transform.SetParent(c);
        var e = editorObject.AddComponent<CustomBattleEditor>();
        editor = e;
        e.environmentGenerator = generator;
        // Each EnumDrop lists its enum's names and starts on the given name, e.g. "Plains" for the
        // biome and "None" for clouds and water.
        e.terrainBiomeDropdown = EnumDrop<TerrainType>("Biome", c, "Plains");
        e.placeGrassToggle = Ui<Toggle>("Grass", c);
        e.placeRocksToggle = Ui<Toggle>("Rocks", c);
        e.placeTreesToggle = Ui<Toggle>("Trees", c);
        e.timeSlider = Slide("Time", c, 0, 1, 0.5f);
        e.weatherToggle = Ui<Toggle>("Weather", c);
        e.terrainTopologyDropdown = EnumDrop<TerrainHeightType>("Topology", c, "Plains");
        e.cloudAmountDropdown = EnumDrop<CloudAmount>("Clouds", c, "None");
        e.waterAmountDropdown = EnumDrop<WaterAmount>("Water", c, "None");
        e.seedInputField = Ui<InputField>("Seed", c);
        e.seedButton = Ui<Button>("SeedButton", c);
        e.editTerrainButton = Ui<Button>("EditTerrain", c);
        e.gameOverOnPlayerDeathToggle = Ui<Toggle>("GameOver", c);
        e.gameModeDropdown = Ui<Dropdown>("GameMode", c);
        // Game mode options are the GAMEMODE names in the order Enum.GetNames returns them (by
        // underlying value), so option i is the i-th value in that order.
        e.gameModeDropdown.options = Enum.GetNames(typeof(CustomBattleEditor.GAMEMODE)).Select(n => new Dropdown.OptionData(n)).ToList();
        e.placePlayerButton = Ui<Button>("PlacePlayer", c);
        e.deletePlayerButton = Ui<Button>("DeletePlayer", c);
        e.placeTargetButton = Ui<Button>("PlaceTarget", c);
        e.deleteTargetButton = Ui<Button>("DeleteTarget", c);
        e.placeFlagButton = Ui<Button>("PlaceFlag", c);
        e.deleteFlagsButton = Ui<Button>("DeleteFlags", c);
        e.unitSettingsButton = Ui<Button>("UnitSettings", c);
        e.equipmentPanelButton = Ui<Button>("Equipment", c);
        // Two player type buttons; the placement type switch has three, which Place maps as Blue
        // 0, Red 1, any other type 2.
        e.playerTypeSwitch = Switch("PlayerType", c, 2);
        e.generateCastleButton = Ui<Button>("GenerateCastle", c);
        e.placementTypeSwitch = Switch("PlacementType", c, 3);
        e.unitFilterInputField = Ui<InputField>("UnitFilter", c);
        e.unitAreaDropdown = EnumDrop<Unit.UnitEra>("Era", c, "All");
        e.placementListView = ListView<PlacementItem>("PlacementList", c, item =>
        {
            item.iconImage = Ui<Image>("Icon", item.transform);
            item.nameText = Ui<Text>("Name", item.transform);
            item.descriptionText = Ui<Text>("Description", item.transform);
        });
        e.blueUnitAmountText = Ui<Text>("BlueAmount", c);
        e.redUnitAmountText = Ui<Text>("RedAmount", c);
        e.saveButton = Ui<Button>("Save", c);
        e.saveAsButton = Ui<Button>("SaveAs", c);
        e.loadButton = Ui<Button>("Load", c);
        e.playButton = Ui<Button>("Play", c);
        e.mainMenuButton = Ui<Button>("MainMenu", c);
        // These four buttons also carry a CanvasGroup (see Faded).
        e.rotate45Button = Faded("Rotate45", c);
        e.rotate90Button = Faded("Rotate90", c);
        e.swapFactionButton = Faded("SwapFaction", c);
        e.deleteUnitsButton = Faded("DeleteUnits", c);
        // Each material gets its own name, so a test can tell from a renderer's material which
        // state an object is shown in.
        e.selectedBlueUnitMaterial = new Material(Shader.Find("Standard")) { name = "SelectedBlue" };
        e.selectedRedUnitMaterial = new Material(Shader.Find("Standard")) { name = "SelectedRed" };
        e.selectedObjectMaterial = new Material(Shader.Find("Standard")) { name = "SelectedObject" };
        e.objectPreviewMaterial = new Material(Shader.Find("Standard")) { name = "Preview" };
        e.objectPreviewInvalidMaterial = new Material(Shader.Find("Standard")) { name = "PreviewInvalid" };
        // Each panel is stored both on the editor and in this scene's fields, so the helpers click
        // the very instances the editor uses.
        e.fileBrowser = fileBrowser = BuildFileBrowser(c);
        e.equipmentPanel = equipmentPanel = BuildEquipmentPanel(c);
        e.editTerrainPanel = editTerrainPanel = BuildEditTerrainPanel(c);
        e.unitSettingsPanel = unitSettingsPanel = BuildUnitSettingsPanel(c);
        e.generateCastlePanel = Ui<RectTransform>("GenerateCastlePanel", c).gameObject;
        e.castleSizeSlider = Slide("CastleSize", c, 0, 1, 0.5f);
        e.castleComplexitySlider = Slide("CastleComplexity", c, 0, 1, 0.5f);
        e.complexCastleButton = Ui<Toggle>("ComplexCastle", c);
        e.doGenerateCastleButton = Ui<Button>("DoGenerateCastle", c);
        e.unitBehaviourPanel = unitBehaviourPanel = BuildUnitBehaviourPanel(c);
        e.dontPlaceUnitWarning = Ui<RectTransform>("DontPlaceUnitWarning", c).gameObject;

        // Turning the canvas on last activates every child at once, after all the fields above are
        // set.
        canvas.SetActive(true);
    }

    /// <summary>
    /// Built on an inactive object, so RandomEnvironmentGenerator wakes only at the end, after its
    /// lights, wall children, prefabs, materials, curves and biome data are all in place.
    /// </summary>
    RandomEnvironmentGenerator BuildGenerator()
    {
        var go = new GameObject("EnvironmentGenerator");
        go.SetActive(false);
        foreach (string n in new[] { "Sun", "Moon" })
        {
            var light = new GameObject(n);
            light.transform.SetParent(go.transform);
            light.AddComponent<Light>();
            light.AddComponent<Halo>();
            if (n == "Sun") light.AddComponent<Sun>(); else light.AddComponent<Moon>();
        }
        foreach (string n in new[] { "Wall", "LargeWall", "UltraWall" })
            new GameObject(n).transform.SetParent(go.transform);

        var g = go.AddComponent<RandomEnvironmentGenerator>();
        g.islandPrefab = Asset(() => new GameObject("Island"));
        g.waterPrefab_HQ = Asset(() =>
        {
            var water = new GameObject("Water");
            water.AddComponent<LPWAsset.LowPolyWaterScript>().material = new Material(Shader.Find("Water"));
            return water;
        });
        g.dynamicSkybox = new Material(Shader.Find("Skybox"));
        // One Gradient is shared by the three gradient fields, and one curve by the four intensity
        // and exposure fields; it goes from 0 at time 0 to 1 at time 1 with flat ends, so it gives
        // 0.5 at 0.5.
        g.sunGradient = g.skyboxTintGradient = g.ambientGradient = new Gradient();
        g.sunIntensityCurve = g.moonIntensityCurve = g.ambientIntensityCurve = g.skyboxExposureCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        // One environment per TerrainType value, so every biome the dropdown lists has data; each
        // has a grass amount of 20, a tree amount of 10, one prop each, and a terrain material
        // named after its type, e.g. "PlainsTerrain".
        g.environments = Enum.GetValues(typeof(TerrainType)).Cast<TerrainType>().Select(t => new RandomEnvironmentData
        {
            type = t,
            terrainMaterial = new Material(Shader.Find("Standard")) { name = t + "Terrain" },
            cloudMaterial = new Material(Shader.Find("Standard")) { name = "Cloud" },
            grassAmount = 20,
            grassObjects = new[] { new RandomEnvironmentData.EnvironmentObject { prefab = Asset(() => Prop("Grass")) } },
            treeAmount = 10,
            treeObjects = new[] { new RandomEnvironmentData.EnvironmentObject { prefab = Asset(() => Prop("Tree")) } },
        }).ToArray();
        go.SetActive(true);
        return g;
    }

    UI_FileBrowser BuildFileBrowser(Transform c)
    {
        var b = Ui<RectTransform>("FileBrowser", c).gameObject.AddComponent<UI_FileBrowser>();
        b.headerText = Ui<Text>("Header", b.transform);
        b.browseUpButton = Ui<Button>("Up", b.transform);
        b.pathInputField = Ui<InputField>("Path", b.transform);
        b.createFileNameInputField = Ui<InputField>("FileName", b.transform);
        b.createFileNameInputField.textComponent = Ui<Text>("Text", b.createFileNameInputField.transform);
        b.saveButton = Ui<Button>("SaveFile", b.transform);
        b.scrollRect = Ui<ScrollRect>("Scroll", b.transform);
        b.scrollRect.content = Ui<RectTransform>("Content", b.scrollRect.transform);
        // The item template is an Image row with Icon and Label children, placed under the scroll
        // content.
        var template = Ui<Image>("Item", b.scrollRect.content).gameObject;
        Ui<Image>("Icon", template.transform);
        Ui<Text>("Label", template.transform);
        b.itemTemplate = template;
        return b;
    }

    EquipmentPanel BuildEquipmentPanel(Transform c)
    {
        var p = Ui<RectTransform>("EquipmentPanel", c).gameObject.AddComponent<EquipmentPanel>();
        Transform t = p.transform;
        // Seven of each: switch buttons, category panels and item lists; Helmet is the fifth list
        // built below, and ChooseHelmet clicks category button 4.
        p.categorySwitch = Switch("Category", t, 7);
        p.categoryPanels = Enumerable.Range(0, 7).Select(i => Ui<RectTransform>("Category" + i, t).gameObject).ToArray();
        // Builds one list per equipment slot, all with the same row layout of icon, name and
        // attachments button.
        Func<string, UI_ListView> list = n => ListView<EquipmentPanelItem>(n, t, item =>
        {
            item.iconImage = Ui<Image>("Icon", item.transform);
            item.nameText = Ui<Text>("Name", item.transform);
            item.attachmentButton = Ui<Button>("Attachments", item.transform);
        });
        p.primaryWeaponScrollView = list("Primary");
        p.secondaryWeaponScrollView = list("Secondary");
        p.shieldScrollView = list("Shield");
        p.supportScrollView = list("Support");
        p.helmetScrollView = list("Helmet");
        p.chestPlateScrollView = list("ChestPlate");
        p.armPlateScrollView = list("ArmPlate");
        p.useHorseToggle = Ui<Toggle>("Horse", t);
        p.useElephantToggle = Ui<Toggle>("Elephant", t);
        p.siegeWeaponDropdown = Ui<Dropdown>("Siege", t);
        p.siegeWeaponDropdown.options = Enumerable.Range(0, 7).Select(i => new Dropdown.OptionData("Siege" + i)).ToList();
        p.filterButton = Ui<Button>("Filter", t);
        p.filterPanel = Ui<RectTransform>("FilterPanel", t);
        p.eraEnumDropdown = EnumDrop<Unit.UnitEra>("EquipmentEra", t, "All");
        p.searchInputField = Ui<InputField>("Search", t);
        p.rangedWeaponsToggle = Ui<Toggle>("Ranged", t);
        p.meleeWeaponsToggle = Ui<Toggle>("Melee", t);
        p.sharpWeaponsToggle = Ui<Toggle>("Sharp", t);
        p.bluntWeaponsToggle = Ui<Toggle>("Blunt", t);
        // All four weapon-type filter toggles start on.
        p.rangedWeaponsToggle.isOn = p.meleeWeaponsToggle.isOn = p.sharpWeaponsToggle.isOn = p.bluntWeaponsToggle.isOn = true;
        return p;
    }

    EditTerrainPanel BuildEditTerrainPanel(Transform c)
    {
        var p = Ui<RectTransform>("EditTerrainPanel", c).gameObject.AddComponent<EditTerrainPanel>();
        Transform t = p.transform;
        // Five tools and three shapes, radius 1 to 100 starting at 4, height 0 to 7.5 starting at
        // 2; RaiseTerrain leaves all of these at their starting values.
        p.toolSwitch = Switch("Tool", t, 5);
        p.shapeSwitch = Switch("Shape", t, 3);
        p.radiusSlider = Slide("Radius", t, 1, 100, 4);
        p.heightSliderText = Ui<Text>("HeightText", t);
        p.heightSlider = Slide("Height", t, 0, 7.5f, 2);
        p.applyButton = Ui<Button>("Apply", t);
        p.closeButton = Ui<Button>("Close", t);
        p.nodeMesh = new Mesh();
        p.nodeMaterial = new Material(Shader.Find("Standard"));
        return p;
    }

    UnitSettingsPanel BuildUnitSettingsPanel(Transform c)
    {
        var p = Ui<RectTransform>("UnitSettingsPanel", c).gameObject.AddComponent<UnitSettingsPanel>();
        Transform t = p.transform;
        p.deleteButton = Ui<Button>("Delete", t);
        p.randomEqualButton = Ui<Button>("RandomEqual", t);
        p.randomButton = Ui<Button>("Random", t);
        p.redProgressbar = Ui<Image>("RedProgress", t);
        p.blueProgressbar = Ui<Image>("BlueProgress", t);
        p.redAmountText = Ui<Text>("RedAmount", t);
        p.blueAmountText = Ui<Text>("BlueAmount", t);
        p.tooManyUnitsRed = Ui<RectTransform>("TooManyRed", t).gameObject;
        p.tooManyUnitsBlue = Ui<RectTransform>("TooManyBlue", t).gameObject;
        p.controlPlayerToggle = Ui<Toggle>("ControlPlayer", t);
        p.playerAmountSlider = Slide("PlayerAmount", t, 1, 100, 10);
        // Tickets range from 30 to 3200 and start at 400, with a SliderValueToText wired to this
        // slider and to its own TicketValue text.
        p.ticketSlider = Slide("Tickets", t, 30, 3200, 400);
        p.ticketSlider.gameObject.AddComponent<TextTooltip>();
        p.ticketSliderText = Ui<Text>("TicketText", t);
        p.ticketsSliderValueToText = p.ticketSlider.gameObject.AddComponent<SliderValueToText>();
        p.ticketsSliderValueToText.slider = p.ticketSlider;
        p.ticketsSliderValueToText.text = Ui<Text>("TicketValue", t);
        ListView<UnitSelectionItem>("Units", t, item =>
        {
            item.nameText = Ui<Text>("Name", item.transform);
            item.redMinusButton = Ui<Button>("RedMinus", item.transform);
            item.redPlusButton = Ui<Button>("RedPlus", item.transform);
            item.redText = Ui<Text>("Red", item.transform);
            item.blueMinusButton = Ui<Button>("BlueMinus", item.transform);
            item.bluePlusButton = Ui<Button>("BluePlus", item.transform);
            item.blueText = Ui<Text>("Blue", item.transform);
        });
        return p;
    }

    UnitBehaviourPanel BuildUnitBehaviourPanel(Transform c)
    {
        var p = Ui<RectTransform>("UnitBehaviourPanel", c).gameObject.AddComponent<UnitBehaviourPanel>();
        Transform t = p.transform;
        p.behaviourSwitch = Switch("Behaviour", t, 3);
        p.errorOverlay = Ui<RectTransform>("Error", t).gameObject;
        p.mergeButton = Ui<Button>("Merge", t);
        p.descriptionText = Ui<Text>("Description", t);
        p.attackRangeSwitch = Switch("AttackRange", t, 3);
        p.skillSlider = Slide("Skill", t, 0, 1, 0.5f);
        p.behaviourPanels = Enumerable.Range(0, 3).Select(i => Ui<RectTransform>("BehaviourPanel" + i, t).gameObject).ToArray();
        // Three behaviour panels, with heights 200, 200 and 300 matched to them by index.
        p.behaviourHeights = new[] { 200f, 200f, 300f };
        // Ten waypoint buttons, each with an Image as target graphic, and ten delete buttons,
        // paired by index.
        p.wayPointButtons = Enumerable.Range(0, 10).Select(i => Graphic(Ui<Button>("Waypoint" + i, t))).ToArray();
        p.wayPointDeleteButtons = Enumerable.Range(0, 10).Select(i => Ui<Button>("DeleteWaypoint" + i, t)).ToArray();
        p.movementSwitch = Switch("Movement", t, 2);
        p.blueUIColor = new Color(0, 0, 1, 1);
        p.greyUIColor = new Color(0.5f, 0.5f, 0.5f, 1);
        p.wayPointPrefab = Asset(() => Prop("Waypoint"));
        return p;
    }

    // ---------------------------------------------------------------- UI helpers

    public static T Ui<T>(string name, Transform parent) where T : Component
    {
        // Every UI object gets a RectTransform first; when RectTransform itself is asked for, that
        // same component is returned instead of trying to add a second one.
        var go = new GameObject(name);
        go.AddComponent<RectTransform>();
        go.transform.SetParent(parent);
        return typeof(T) == typeof(RectTransform) ? go.GetComponent<T>() : go.AddComponent<T>();
    }

    static Button Graphic(Button b)
    {
        // Adds an Image to the button's object and makes it the button's target graphic; switch
        // and waypoint buttons are built this way.
        b.targetGraphic = b.gameObject.AddComponent<Image>();
        return b;
    }

    static Button Faded(string name, Transform parent)
    {
        // A button with an extra CanvasGroup on the same object.
        Button b = Ui<Button>(name, parent);
        b.gameObject.AddComponent<CanvasGroup>();
        return b;
    }

    static Slider Slide(string name, Transform parent, float min, float max, float value)
    {
        // min and max are set before value, so the value is clamped to the intended range; set
        // first against the default 0 to 1, e.g. the ticket start 400 would become 1.
        Slider s = Ui<Slider>(name, parent);
        s.minValue = min;
        s.maxValue = max;
        s.value = value;
        return s;
    }

    static EnumDropdown EnumDrop<T>(string name, Transform parent, string start)
    {
        // Options are the enum's names; start is one of those names, e.g. "All" for UnitEra, and
        // is used both as the start value and as the shown value.
        Dropdown d = Ui<Dropdown>(name, parent);
        d.options = Enum.GetNames(typeof(T)).Select(n => new Dropdown.OptionData(n)).ToList();
        var e = d.gameObject.AddComponent<EnumDropdown>();
        e.startValue = start;
        e.SetDisplayValue(start);
        return e;
    }

    static ToggleButtonSwitch Switch(string name, Transform parent, int count)
    {
        // Makes count child buttons named after the switch plus an index, e.g. Switch("Tool", t,
        // 5) gives Tool0 to Tool4; the selected color is blue and the default color grey.
        ToggleButtonSwitch s = Ui<RectTransform>(name, parent).gameObject.AddComponent<ToggleButtonSwitch>();
        s.buttons = Enumerable.Range(0, count).Select(i => Graphic(Ui<Button>(name + i, s.transform))).ToArray();
        s.selectedColor = new Color(0, 0, 1, 1);
        s.defaultColor = new Color(0.5f, 0.5f, 0.5f, 1);
        return s;
    }

    /// <summary>
    /// A scroll rect with a viewport and content, a list view, and its row prefab (an asset).
    /// </summary>
    static UI_ListView ListView<TItem>(string name, Transform parent, Action<TItem> fill) where TItem : UI_ListViewItem
    {
        // A 300 by 400 viewport with 300 by 40 rows shows ten rows at once (400 / 40).
        ScrollRect sr = Ui<ScrollRect>(name, parent);
        sr.viewport = Ui<RectTransform>("Viewport", sr.transform);
        sr.viewport.sizeDelta = new Vector2(300, 400);
        sr.content = Ui<RectTransform>("Content", sr.viewport);
        var view = sr.gameObject.AddComponent<UI_ListView>();
        view.itemPrefab = Asset(() =>
        {
            var row = new GameObject(name + "Item");
            row.AddComponent<RectTransform>().sizeDelta = new Vector2(300, 40);
            row.AddComponent<Image>();
            // fill runs once, on the row prefab's item component inside Asset, so the child
            // references it sets become part of the prefab.
            fill(row.AddComponent<TItem>());
            return row;
        }).GetComponent<TItem>();
        return view;
    }

    // ---------------------------------------------------------------- driving

    /// <summary>
    /// Clicks a UI button as the player would (pointer over it, press and release).
    /// </summary>
    public void Click(Component control)
    {
        // Afterwards the pointer is taken off every object, so the next mouse input is not treated
        // as over the UI.
        input.Click(control.gameObject);
        input.PointAt(null);
    }

    /// <summary>
    /// The point of the terrain's surface below (or above) x/z.
    /// </summary>
    public static Vector3 Ground(Vector3 at)
    {
        // Casts down from height 100 over 200 units, against the TerrainPlane layer only, so it
        // finds ground between heights 100 and -100; on a miss the hit keeps its default and the
        // result is (0, 0, 0).
        Physics.Raycast(new Vector3(at.x, 100, at.z), Vector3.down, out RaycastHit hit, 200, LayerMask.GetMask("TerrainPlane"));
        return hit.point;
    }

    /// <summary>
    /// Moves the mouse over the terrain at x/z (pointer off the UI) and runs a frame.
    /// </summary>
    public void MouseTo(Vector3 world)
    {
        input.PointAt(null);
        // The mouse goes to the screen position of the ground point, not of the given y, so only x
        // and z of world matter.
        Input.mousePosition = camera.WorldToScreenPoint(Ground(world));
        Run();
    }

    /// <summary>
    /// A left click at the world point: press for one frame, then release for one frame.
    /// </summary>
    public void ClickAt(Vector3 world)
    {
        MouseTo(world);
        // Press and release each get their own frame, on top of the frame MouseTo runs first:
        // three frames in all.
        Input.SetMouseButton(0, true);
        Run();
        Input.SetMouseButton(0, false);
        Run();
    }

    /// <summary>
    /// Drags a selection rectangle over the terrain from one world point to another.
    /// </summary>
    public void DragSelect(Vector3 from, Vector3 to)
    {
        // Unlike MouseTo, from and to are projected as given, without Ground, so their y must
        // already lie on the surface; hover, press, move while held and release take one frame
        // each.
        input.PointAt(null);
        Input.mousePosition = camera.WorldToScreenPoint(from);
        Run();
        Input.SetMouseButton(0, true);
        Run();
        Input.mousePosition = camera.WorldToScreenPoint(to);
        Run();
        Input.SetMouseButton(0, false);
        Run();
    }

    /// <summary>
    /// Picks a placement list entry the way the player clicks on its row.
    /// </summary>
    public void ChoosePlacement(int id, Unit.UnitType type)
    {
        UI_ListView list = editor.placementListView;
        // The row must match both the unit id and the side; with no match FindIndex gives -1, and
        // that is what ItemClicked receives.
        int index = list.data.FindIndex(d => ((PlacementItemData)d).unitId == id && ((PlacementItemData)d).type == type);
        list.ItemClicked(index);
    }

    public CustomBattleEditorUnit[] Placed()
    {
        return UnityEngine.Object.FindObjectsOfType<CustomBattleEditorUnit>();
    }

    /// <summary>
    /// Places a unit from the list at a point of the terrain and ends the placement with Escape.
    /// </summary>
    public CustomBattleEditorUnit Place(int id, Unit.UnitType type, Vector3 at)
    {
        // The placement type is set before the row is looked up by type: Blue 0, Red 1, any other
        // type 2.
        editor.placementTypeSwitch.SelectedIndex = type == Unit.UnitType.Red ? 1 : type == Unit.UnitType.Blue ? 0 : 2;
        // Units that already exist are noted first, so the new one can be picked out afterwards.
        var before = Placed();
        ChoosePlacement(id, type);
        ClickAt(at);
        Escape();
        // The new unit is the one absent before and within 1 of the target on x and z, e.g. for
        // (150, 0, 160), x between 149 and 151; Single throws if none or several match.
        return Placed().Single(u => !before.Contains(u) && u.transform.position.x > at.x - 1 && u.transform.position.x < at.x + 1 && u.transform.position.z > at.z - 1 && u.transform.position.z < at.z + 1);
    }

    /// <summary>
    /// Opens the edit terrain panel, raises the ground under the mouse for half a second and
    /// applies the edit.
    /// </summary>
    public void RaiseTerrain(Vector3 at)
    {
        // The panel opens and gets a frame, the mouse is held over the point for 30 frames,
        // released with no extra frame, then Apply is clicked and 30 more frames run.
        Click(editor.editTerrainButton);
        Run();
        MouseTo(at);
        Input.SetMouseButton(0, true);
        Run(30);
        Input.SetMouseButton(0, false);
        Click(editTerrainPanel.applyButton);
        Run(30);
    }

    /// <summary>
    /// Opens the equipment panel and picks the helmet for the player.
    /// </summary>
    public void ChooseHelmet()
    {
        Click(editor.equipmentPanelButton);
        Run();
        // Button 4 is clicked to reach the helmets, the fifth of the lists built in
        // BuildEquipmentPanel.
        Click(equipmentPanel.categorySwitch.buttons[4]);
        UI_ListView helmets = equipmentPanel.helmetScrollView;
        // The helmet's row is found by its database id (Helmet, 20) and clicked as a row click.
        helmets.ItemClicked(helmets.data.FindIndex(d => ((EquipmentPanel.EquipmentPanelItemData)d).item.id == Helmet));
        Run();
    }

    /// <summary>
    /// Save As through the file browser: types the folder and the name, saves; returns the file.
    /// </summary>
    public string SaveAs(string folder, string name)
    {
        Click(editor.saveAsButton);
        Run();
        Click(fileBrowser.pathInputField);
        // Each field is clicked before its text is set, as a player would focus it before typing.
        fileBrowser.pathInputField.text = folder;
        Click(fileBrowser.createFileNameInputField);   // ends the path edit: the browser shows the folder
        fileBrowser.createFileNameInputField.text = name;
        Click(fileBrowser.saveButton);
        // The returned path is built here, not read from the browser or the disk: the folder, then
        // the name plus ".xml".
        return Path.Combine(folder, name + ".xml");
    }

    /// <summary>
    /// Load through the file browser: clicks the file's row and runs the frames of the load.
    /// </summary>
    public void Load(string file)
    {
        Click(editor.loadButton);
        Run();
        // The row is matched by file name ending only, so a longer name with the same ending also
        // matches, e.g. "a_b.xml" for "b.xml"; Single throws on none or several.
        Click(fileBrowser.GetComponentsInChildren<UI_FileBrowserItem>().Single(i => i.path.EndsWith(Path.GetFileName(file))));
        // Ten frames run after the row click, for the load to finish before the test looks at the
        // editor.
        Run(10);
    }

    public void Escape()
    {
        // Escape is down for one frame and up for the next, so the editor sees a single press.
        Input.SetKey(KeyCode.Escape, true);
        Run();
        Input.SetKey(KeyCode.Escape, false);
        Run();
    }
}
