/*
 * Runs the custom battle editor scene. The settings controls regenerate the terrain through
 * environmentGenerator, and the placement list is filled from the unit and object databases. Each
 * frame, Update either moves a preview under the mouse (rotate, check the slope, place on click)
 * or handles click and rectangle selection, recoloring the selected renderers. PreparePreview and
 * PrepareUnit read currentId, currentType and currentIsObject, so callers set those fields first.
 * Id -1 is the player, -2 a flag and -3 the target; ids of 10000 and above carry CustomUnit data.
 * Battles become CustomBattleData, which is saved to XML, loaded by a coroutine over several
 * frames, or handed to the runtime scene by Play.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Makes the battles
/// </summary>
public class CustomBattleEditor : MonoBehaviour
{
    #region _PUBLIC_VARIABLES_

    /// <summary>
    /// Builds the terrain and sets the lighting and weather; every rebuild goes through
    /// RequestTerrainRebuild.
    /// </summary>
    [Header("Scene Objects")]
    public RandomEnvironmentGenerator environmentGenerator;

    /// <summary>
    /// Read with GetEnumValue&lt;TerrainType&gt; for the terrain and for the weather. A change
    /// rebuilds the terrain but keeps any edited height points, unlike the topology and water
    /// dropdowns.
    /// </summary>
    [Header("Settings Panel")]
    public EnumDropdown terrainBiomeDropdown;
    public Toggle placeGrassToggle;
    public Toggle placeRocksToggle;
    public Toggle placeTreesToggle;
    /// <summary>
    /// The value is the time of day given to SetupLighting, GenerateTerrain and the saved terrain
    /// data. Moving it only relights the scene, with no rebuild.
    /// </summary>
    public Slider timeSlider;
    public Toggle weatherToggle;
    public EnumDropdown terrainTopologyDropdown;
    public EnumDropdown cloudAmountDropdown;
    public EnumDropdown waterAmountDropdown;
    /// <summary>
    /// Its text is the seed; CurrentSeed reads it and normalizes it.
    /// </summary>
    public InputField seedInputField;
    public Button seedButton;
    public Button editTerrainButton;
    /// <summary>
    /// Only copied into and out of the battle data.
    /// </summary>
    public Toggle gameOverOnPlayerDeathToggle;
    /// <summary>
    /// Its index is cast straight to GAMEMODE, and the Start switch reads indices 0 to 4, so the
    /// options must stay in the enum's order.
    /// </summary>
    public Dropdown gameModeDropdown;

    public Button placePlayerButton;
    public Button deletePlayerButton;

    public Button placeTargetButton;
    public Button deleteTargetButton;

    public Button placeFlagButton;
    public Button deleteFlagsButton;

    public Button unitSettingsButton;

    public Button equipmentPanelButton;

    /// <summary>
    /// Index 0 builds a blue player and index 1 a red one.
    /// </summary>
    public ToggleButtonSwitch playerTypeSwitch;

    public Button generateCastleButton;

    [Header("Placement Panel")]
    public ToggleButtonSwitch placementTypeSwitch;
    public InputField unitFilterInputField;
    public EnumDropdown unitAreaDropdown;
    public UI_ListView placementListView;
    public GameObject placementItemPrefab;

    [Header("Toolbar")]
    public Text blueUnitAmountText;
    public Text redUnitAmountText;
    public Button saveButton;
    public Button saveAsButton;
    public Button loadButton;
    public Button playButton;
    public Button mainMenuButton;
    public Button rotate45Button;
    public Button rotate90Button;
    public Button swapFactionButton;
    public Button deleteUnitsButton;

    [Header("Unit Selection")]
    public Color selectedItemColor = Color.white;
    /// <summary>
    /// SelectUnits puts one of these three materials into every material slot of a selected
    /// object's renderers, chosen by faction, or the object material for None.
    /// </summary>
    public Material selectedBlueUnitMaterial;
    public Material selectedRedUnitMaterial;
    public Material selectedObjectMaterial;

    [Header("File Browser")]
    public UI_FileBrowser fileBrowser;

    [Header("Equipment Panel")]
    public EquipmentPanel equipmentPanel;

    [Header("Edit Terrain Panel")]
    public EditTerrainPanel editTerrainPanel;

    [Header("Unit Settings Panel")]
    public UnitSettingsPanel unitSettingsPanel;

    [Header("Generate Castle Panel")]
    public GameObject generateCastlePanel;
    public Slider castleSizeSlider;
    public Slider castleComplexitySlider;
    public Toggle complexCastleButton;
    public Button doGenerateCastleButton;

    [Header("UnitBehaviourPanel")]
    public UnitBehaviourPanel unitBehaviourPanel;

    [Header("DontPlaceUnitsWarning")]
    public GameObject dontPlaceUnitWarning;

    [Header("Other")]
    public Material objectPreviewMaterial;
    public Material objectPreviewInvalidMaterial;

    /// <summary>
    /// Currently built terrain object
    /// </summary>
    [HideInInspector]
    public GameObject currentTerrain;

    #endregion

    #region _PRIVATE_VARIABLES_

    /// <summary>
    /// I was too lazy to do dependency injection...
    /// </summary>
    private static CustomBattleEditor instance;

    /// <summary>
    /// If the editor is in placing mode, then this is what will be placed
    /// </summary>
    private GameObject[] currentPreview;

    /// <summary>
    /// The current placed unit/object id
    /// </summary>
    private int currentId;

    /// <summary>
    /// The current unit type
    /// </summary>
    private Unit.UnitType currentType;

    /// <summary>
    /// Are we currently placing an object?
    /// </summary>
    private bool currentIsObject;

    /// <summary>
    /// Currently selected units from rectangle select
    /// </summary>
    private List<GameObject> selectedUnits = new List<GameObject>();

    /// <summary>
    /// Renderers from selected units for coloring them
    /// </summary>
    private List<Renderer> selectedRenderer = new List<Renderer>();

    /// <summary>
    /// Original materials of selected units for reverting 
    /// </summary>
    private List<Material[]> selectedMaterials = new List<Material[]>();

    /// <summary>
    /// Currently selected rectangle
    /// </summary>
    private Rect selectionRect;

    /// <summary>
    /// Currently selected rectangle style
    /// </summary>
    [Header("SelectionRect")]
    [SerializeField]
    private GUIStyle selectionRectStyle;

    /// <summary>
    /// Path to currently loaded save battle file. If its null, then a player hasnt choosen a battle to load
    /// </summary>
    private string currentSavePath = string.Empty;

    /// <summary>
    /// Currently placed player instance in editor
    /// </summary>
    private GameObject currentPlayer;

    /// <summary>
    /// Currently placed target instance in editor
    /// </summary>
    private GameObject currentTarget;

    /// <summary>
    /// If true, then the horse doesnt need adjustment anymore for height difference
    /// </summary>
    private bool playerHasHorse = false;
    /// <summary>
    /// Height offset of the mount last added under the player, kept so the same amount can be
    /// subtracted when the mount is swapped or removed.
    /// </summary>
    private float lastDifference = 0f;

    /// <summary>
    /// If true, then the elephant doesnt need adjustment anymore for height difference
    /// </summary>
    private bool playerHasElephant = false;

    /// <summary>
    /// Currently placed flags
    /// </summary>
    private List<GameObject> currentFlags = new List<GameObject>();

    /// <summary>
    /// Original materials of the current preview from editor
    /// </summary>
    private List<Tuple<Renderer, Material[]>> previewMaterialList = new List<Tuple<Renderer, Material[]>>();

    /// <summary>
    /// Used as a static holder for the heightpoints. It wont reset on terrain rebuild
    /// </summary>
    [HideInInspector]
    public CustomBattleData.CustomTerrainData.HeightmapPoint[] currentHeightPoints;

    /// <summary>
    /// Counts down in Update. While above zero, click selection is blocked; it is set to 0.25 s
    /// after a player, flag or target is placed.
    /// </summary>
    private float selectionTimer = 0f;
    /// <summary>
    /// Starts at 10 when Q or E is pressed, is eased toward 100 while held, and drops to 0 on
    /// release.
    /// </summary>
    private float currentRotationSpeed = 0f; //For placing units. Let the player rotate

    /// <summary>
    /// While a slider is held with the mouse, editor input is paused briefly
    /// so the slider keeps its focus.
    /// </summary>
    private float deselectTimer = 0f;

    /// <summary>
    /// The seed last written to the seed field.
    /// </summary>
    private int lastSeed;

    #endregion

    #region _PROPERTIES_

    /// <summary>
    /// Text that isn't a whole number (or is too large for an int) gives the last seed set.
    /// </summary>
    private int CurrentSeed
    {
        // Text that parses is returned as is, without clamping: "500000" reads as 500000 until
        // something assigns it back. Text like "abc" gives lastSeed.
        get
        {
            return int.TryParse(seedInputField.text, out int seed) ? seed : lastSeed;
        }
        set
        {
            // Example: 250000 becomes 100000. The clamped value is stored and written back, so the
            // next read of the text gives the same number.
            value = Mathf.Clamp(value, -100000, 100000);
            lastSeed = value;
            seedInputField.text = value.ToString();
        }
    }

    /// <summary>
    /// Set in Awake, so it points to the editor that woke most recently and is null before that.
    /// </summary>
    public static CustomBattleEditor Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Hands out the live list, not a copy, so changes made through it alter the editor's
    /// selection.
    /// </summary>
    public List<GameObject> SelectedUnits
    {
        get
        {
            return selectedUnits;
        }
    }

    /// <summary>
    /// Assumes the dropdown's option order matches GAMEMODE.
    /// </summary>
    public GAMEMODE CurrentGameMode
    {
        get
        {
            return (GAMEMODE)gameModeDropdown.value;
        }
    }

    #endregion

    /// <summary>
    /// Set in Awake so other components can reach the editor from their own Start.
    /// </summary>
    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        // Next's upper bound is exclusive, so the seed falls in -100000 to 99999, inside the
        // setter's clamp.
        CurrentSeed = new System.Random().Next(-100000, 100000);

        terrainBiomeDropdown.GetComponent<Dropdown>().onValueChanged.AddListener((a) =>
        {
            RequestTerrainRebuild();
        });

        terrainTopologyDropdown.GetComponent<Dropdown>().onValueChanged.AddListener((a) =>
        {
            // Edited heights belong to the old terrain shape, so they are dropped. ReplaceAllUnits
            // is invoked by name 0.2 s later, after the new terrain exists, to drop units onto it.
            currentHeightPoints = null;
            RequestTerrainRebuild();

            //Because of different terrain heights the units may fly around...
            Invoke("ReplaceAllUnits", 0.2f);
        });

        cloudAmountDropdown.GetComponent<Dropdown>().onValueChanged.AddListener((a) =>
        {
            RequestTerrainRebuild();
        });

        waterAmountDropdown.GetComponent<Dropdown>().onValueChanged.AddListener((a) =>
        {
            // Water amount changes the ground like topology does, so it also drops the edited
            // heights and re-seats the units.
            currentHeightPoints = null;
            RequestTerrainRebuild();

            //Because of different terrain heights the units may fly around...
            Invoke("ReplaceAllUnits", 0.2f);
        });

        placeGrassToggle.onValueChanged.AddListener((a) =>
        {
            RequestTerrainRebuild();
        });

        placeRocksToggle.onValueChanged.AddListener((a) =>
        {
            RequestTerrainRebuild();
        });

        placeTreesToggle.onValueChanged.AddListener((a) =>
        {
            RequestTerrainRebuild();
        });

        timeSlider.onValueChanged.AddListener((a) =>
        {
            // Only the lighting changes; the terrain is kept.
            environmentGenerator.SetupLighting(timeSlider.value);
        });

        weatherToggle.onValueChanged.AddListener((a) =>
        {
            // The weather depends on the current biome, so the biome is passed along.
            environmentGenerator.SetupWeather(weatherToggle.isOn, terrainBiomeDropdown.GetEnumValue<TerrainType>());
        });

        placeGrassToggle.onValueChanged.AddListener((a) =>
        {
            RequestTerrainRebuild();
        });

        seedButton.onClick.AddListener(() =>
        {
            // A new random seed makes a new terrain shape, so edited heights are dropped and the
            // units are re-seated.
            CurrentSeed = new System.Random().Next(-100000, 100000);
            currentHeightPoints = null;
            RequestTerrainRebuild();

            //Because of different terrain heights the units may fly around...
            Invoke("ReplaceAllUnits", 0.2f);
        });

        seedInputField.onEndEdit.AddListener((a) =>
        {
            // Assigning the property to itself normalizes the text. For example, "500000" becomes
            // 100000, and "abc" is replaced by the last valid seed.
            CurrentSeed = CurrentSeed;
            currentHeightPoints = null;
            RequestTerrainRebuild();

            //Because of different terrain heights the units may fly around...
            Invoke("ReplaceAllUnits", 0.2f);
        });

        // Any change to the type switch, filter text or era dropdown rebuilds the whole list.
        placementTypeSwitch.onValueChanged += () =>
        {
            DrawPlacementList();
        };

        unitFilterInputField.onValueChanged.AddListener((a) =>
        {
            DrawPlacementList();
        });

        unitAreaDropdown.GetComponent<Dropdown>().onValueChanged.AddListener((a) =>
        {
            DrawPlacementList();
        });

        // Fills the list once at startup with the current panel settings.
        DrawPlacementList();

        saveButton.onClick.AddListener(() =>
        {
            // Save only writes when a path is already known from Save As or Load; otherwise the
            // click does nothing and shows no message.
            if (currentSavePath != null && currentSavePath != string.Empty)
            {
                SaveCurrentBattleData(currentSavePath);
                MessageSystem.Instance.ShowMessage("Saved battle at " + currentSavePath, 3f);
            }
        });

        saveAsButton.onClick.AddListener(() =>
        {
            fileBrowser.gameObject.SetActive(true);
            // Save As opens the browser with Init(false), and its onFileCreated handler below
            // writes the file.
            fileBrowser.Init(false);
        });

        loadButton.onClick.AddListener(() =>
        {
            fileBrowser.gameObject.SetActive(true);
            // Load opens the browser with Init(true), and its onFileOpen handler below reads the
            // file.
            fileBrowser.Init(true);
        });

        playButton.onClick.AddListener(() =>
        {
            // With a preview active, the preview is destroyed first and Play is clicked again 0.1
            // s later through SuperInvoke. Destroyed objects remain until the end of the frame and
            // would otherwise be collected as placed units.
            if (currentPreview != null && currentPreview.Length > 0)
            {
                DestroyCurrentPreview();
                this.SuperInvoke(() =>
                {
                    playButton.onClick.Invoke();
                }, 0.1f);
                return;
            }

            // Each mode checks its own requirements; a failed check shows a message and returns
            // without leaving the scene.
            switch (CurrentGameMode)
            {
                case GAMEMODE.Deathmatch:
                    {
                        Analytics.CustomEvent("CustomBattleEditor[Deathmatch]");
                        break;
                    }
                case GAMEMODE.ReachPoint:
                    {
                        // ReachPoint needs both a target marker and a player.
                        if (currentTarget == null)
                        {
                            MessageSystem.Instance.ShowMessage("You have to place a target", 3f);
                            return;
                        }
                        if (currentPlayer == null)
                        {
                            MessageSystem.Instance.ShowMessage("You have to place a player", 3f);
                            return;
                        }
                        Analytics.CustomEvent("CustomBattleEditor[ReachPoint]");
                        break;
                    }
                case GAMEMODE.Conquest:
                    {
                        // Conquest needs at least five flags, and the flag button stops at five.
                        if (currentFlags.Count < 5)
                        {
                            MessageSystem.Instance.ShowMessage("You have to place five flags to play", 3f);
                            return;
                        }
                        // Both teams need spawn units chosen in the unit settings panel.
                        if (unitSettingsPanel.BlueUnitsAmount == 0 || unitSettingsPanel.RedUnitsAmount == 0)
                        {
                            MessageSystem.Instance.ShowMessage("You have to choose units from the settings panel", 3f);
                            return;
                        }

                        // A placed player is destroyed and Play runs again 0.1 s later, so the
                        // player is gone before the battle data is collected.
                        if (currentPlayer != null)
                        {
                            GameObject.Destroy(currentPlayer);

                            this.SuperInvoke(() =>
                            {
                                playButton.onClick.Invoke();
                            }, 0.1f);
                            return;
                        }
                        Analytics.CustomEvent("CustomBattleEditor[Conquest]");
                        break;
                    }
                case GAMEMODE.KingOfTheHill:
                    {
                        if (currentFlags.Count == 0)
                        {
                            MessageSystem.Instance.ShowMessage("You have to place a flag to play this gamemode", 3f);
                            return;
                        }
                        if (unitSettingsPanel.BlueUnitsAmount == 0 || unitSettingsPanel.RedUnitsAmount == 0)
                        {
                            MessageSystem.Instance.ShowMessage("You have to choose units from the settings panel", 3f);
                            return;
                        }

                        if (currentPlayer != null)
                        {
                            GameObject.Destroy(currentPlayer);

                            this.SuperInvoke(() =>
                            {
                                playButton.onClick.Invoke();
                            }, 0.1f);
                            return;
                        }
                        Analytics.CustomEvent("CustomBattleEditor[KingOfTheHill]");
                        break;
                    }
                case GAMEMODE.ZombieSurvival:
                    {
                        Analytics.CustomEvent("CustomBattleEditor[ZombieSurvival]");
                        break;
                    }
            }

            // A null path gives the battle a null name, because Path.GetFileNameWithoutExtension
            // returns null for null. The data reaches the runtime scene through the static
            // CurrentCustomBattleData.data.
            CurrentCustomBattleData.data = GetCurrentBattleData(null);
            SceneManager.LoadScene("CustomBattleRuntime");
        });

        mainMenuButton.onClick.AddListener(() =>
        {
            SceneManager.LoadScene("MainMenu");
        });

        // Each selected object turns about its own vertical axis; positions stay unchanged.
        rotate45Button.onClick.AddListener(() =>
        {
            for (int i = 0; i < selectedUnits.Count; i++)
            {
                selectedUnits[i].transform.Rotate(0, 45f, 0);
            }
        });

        rotate90Button.onClick.AddListener(() =>
        {
            for (int i = 0; i < selectedUnits.Count; i++)
            {
                selectedUnits[i].transform.Rotate(0, 90f, 0);
            }
        });

        swapFactionButton.onClick.AddListener(() =>
        {
            // Holds a custom unit's data only while one id of 10000 or more is copied, and is
            // reset after each unit so its data never reaches the next unit.
            CustomUnit currentCustomUnit = null;

            for (int i = 0; i < selectedUnits.Count; i++)
            {
                CustomBattleEditorUnit editorUnit = selectedUnits[i].GetComponent<CustomBattleEditorUnit>();
                if (editorUnit != null)
                {
                    // Only non-object units with an id other than -1 are swapped. The player and
                    // objects are skipped but still leave the selection below.
                    if (editorUnit.isObject == false && editorUnit.id != -1)
                    {
                        if (editorUnit.id >= 10000)
                        {
                            currentCustomUnit = editorUnit.GetComponent<CustomUnit>();
                        }

                        // Blue becomes Red and any other faction becomes Blue; custom units pass
                        // their data so the same custom unit is rebuilt.
                        GameObject replacement = Instantiate(GameManager.unitDatabase.GetPrefab(editorUnit.id, editorUnit.unitType == Unit.UnitType.Blue ? Unit.UnitType.Red : Unit.UnitType.Blue, currentCustomUnit != null ? currentCustomUnit.data : null));

                        if (editorUnit.id >= 10000)
                        {
                            currentCustomUnit = null;
                        }


                        // The new unit takes the old unit's position and rotation.
                        replacement.transform.position = editorUnit.transform.position;
                        replacement.transform.rotation = editorUnit.transform.rotation;

                        // PrepareUnit copies currentId and currentIsObject into the new editor
                        // unit, so it keeps the original id and is saved as a unit.
                        currentId = editorUnit.id;
                        currentIsObject = false;
                        PrepareUnit(replacement);

                        // Waypoint and behaviour settings move over to the new unit before the old
                        // one is destroyed.
                        replacement.GetComponent<CustomBattleEditorUnit>().behaviour = editorUnit.behaviour;

                        Destroy(editorUnit.gameObject);
                    }
                }
            }
            // The selected objects were destroyed or left as they are, so the selection list is
            // emptied and the behaviour panel hidden.
            selectedUnits.Clear();

            if (unitBehaviourPanel.gameObject.activeInHierarchy)
            {
                unitBehaviourPanel.gameObject.SetActive(false);
            }
        });

        deleteUnitsButton.onClick.AddListener(() =>
        {
            // Destroys every selected object and empties all three parallel lists, so a later
            // SelectUnits has no materials to restore onto destroyed renderers.
            if (selectedUnits != null)
            {
                for (int i = 0; i < selectedUnits.Count; i++)
                {
                    Destroy(selectedUnits[i]);
                }
                selectedUnits.Clear();
                selectedRenderer.Clear();
                selectedMaterials.Clear();

                unitBehaviourPanel.gameObject.SetActive(false);
            }
        });

        // With no rectangle and no objects given, this sets the empty selection state: the toolbar
        // buttons are disabled and dimmed and the behaviour panel is hidden.
        SelectUnits();

        fileBrowser.onFileOpen.AddListener((path) =>
        {
            // The opened path is remembered so a later Save overwrites that file.
            currentSavePath = path;
            LoadBattleFromFile(path);

            fileBrowser.gameObject.SetActive(false);
        });

        fileBrowser.onFileCreated.AddListener((path) =>
        {
            currentSavePath = path;
            SaveCurrentBattleData(path);

            // Backslashes are shown as forward slashes in the message.
            MessageSystem.Instance.ShowMessage("Battle saved at " + path.Replace(@"\", "/"), 3f);
            fileBrowser.gameObject.SetActive(false);
        });

        fileBrowser.gameObject.SetActive(false);

        equipmentPanelButton.onClick.AddListener(() =>
        {
            equipmentPanel.gameObject.SetActive(true);
        });
        equipmentPanel.gameObject.SetActive(false);

        placePlayerButton.onClick.AddListener(() =>
        {
            // Id -1 marks the player. PreparePreview builds it from the player type switch and the
            // equipment panel, not from currentType.
            currentId = -1;
            currentType = Unit.UnitType.Blue;
            currentIsObject = false;

            PreparePreview();
        });

        // The switch starts from the stored Settings.playerType; the handler below writes the
        // choice back.
        playerTypeSwitch.SelectedIndex = Settings.playerType == Unit.UnitType.Blue ? 0 : 1;
        // Switching faction rebuilds an existing player with the new faction and the same
        // equipment, at the same position and rotation.
        playerTypeSwitch.onValueChanged += () =>
        {
            if (currentPlayer != null)
            {
                GameObject player = Armorizer.CreatePlayer(playerTypeSwitch.SelectedIndex == 0 ? Unit.UnitType.Blue : Unit.UnitType.Red, equipmentPanel.CurrentData);
                player.transform.position = currentPlayer.transform.position;
                player.transform.rotation = currentPlayer.transform.rotation;

                // A player still being placed is the preview, so the new one follows the mouse.
                if (currentPreview != null && currentPreview.Contains(currentPlayer))
                {
                    currentPreview = new GameObject[] { player };
                    previewMaterialList.Clear();
                }
                Destroy(currentPlayer);
                currentPlayer = player;

                // PrepareUnit copies these fields into the new editor unit, so they are set first
                // to give it id -1.
                currentId = -1;
                currentType = currentPlayer.GetComponent<Unit>().unitType;
                currentIsObject = false;
                PrepareUnit(currentPlayer);
            }

            // The setting is stored even when no player is placed, so the next player uses it.
            Settings.playerType = playerTypeSwitch.SelectedIndex == 0 ? Unit.UnitType.Blue : Unit.UnitType.Red;
        };

        placeTargetButton.onClick.AddListener(() =>
        {
            // Id -3 marks the target marker, placed as an object with no faction.
            currentId = -3;
            currentType = Unit.UnitType.None;
            currentIsObject = true;

            PreparePreview();
        });

        // New equipment rebuilds the player. Mounts raise the player, so the height offset is
        // added or removed when a horse or elephant appears or disappears.
        equipmentPanel.onEquipmentChanged += () =>
        {
            if (currentPlayer != null)
            {
                GameObject player = Armorizer.CreatePlayer(playerTypeSwitch.SelectedIndex == 0 ? Unit.UnitType.Blue : Unit.UnitType.Red, equipmentPanel.CurrentData);
                player.transform.position = currentPlayer.transform.position;
                player.transform.rotation = currentPlayer.transform.rotation;

                // Elephant to horse, for example: the elephant offset 3 comes off first (13 to
                // 10), then the horse branch adds its own 1.5 (10 to 11.5).
                if (playerHasElephant && player.GetComponentInFirstChildRow<Horse>() != null)
                {
                    player.transform.position -= new Vector3(0, lastDifference, 0);
                    playerHasElephant = false;
                }

                // A horse added to a player at y 10 with height difference 1.5 lifts it to 11.5
                // and records 1.5; removing the horse later subtracts the same 1.5.
                if (!playerHasHorse && player.GetComponentInFirstChildRow<Horse>() != null)
                {
                    player.transform.position += new Vector3(0, player.GetComponentInFirstChildRow<Horse>().GetHeightDifference(), 0);
                    lastDifference = player.GetComponentInFirstChildRow<Horse>().GetHeightDifference();
                    playerHasHorse = true;
                }
                else if(playerHasHorse && player.GetComponentInFirstChildRow<Horse>() == null)
                {
                    player.transform.position -= new Vector3(0, lastDifference, 0);
                    playerHasHorse = false;
                    lastDifference = 0f;
                }

                // Same bookkeeping for an elephant; the horse branch above has already removed a
                // horse offset, so the offsets never stack.
                if (!playerHasElephant && player.GetComponentInFirstChildRow<Elephant>() != null)
                {
                    player.transform.position += new Vector3(0, player.GetComponentInFirstChildRow<Elephant>().GetHeightDifference(), 0);
                    lastDifference = player.GetComponentInFirstChildRow<Elephant>().GetHeightDifference();
                    playerHasElephant = true;
                }
                else if(playerHasElephant && player.GetComponentInFirstChildRow<Elephant>() == null)
                {
                    player.transform.position -= new Vector3(0, lastDifference, 0);
                    playerHasElephant = false;
                    lastDifference = 0f;
                }

                // A player still being placed is the preview, so the new one follows the mouse.
                if (currentPreview != null && currentPreview.Contains(currentPlayer))
                {
                    currentPreview = new GameObject[] { player };
                    previewMaterialList.Clear();
                }
                Destroy(currentPlayer);
                currentPlayer = player;

                // Set before PrepareUnit so the rebuilt player keeps id -1 and its faction.
                currentId = -1;
                currentType = currentPlayer.GetComponent<Unit>().unitType;
                currentIsObject = false;
                PrepareUnit(currentPlayer);
            }
        };

        editTerrainButton.onClick.AddListener(() =>
        {
            // While this panel is open, RequestTerrainRebuild does nothing, so terrain edits are
            // not regenerated away.
            editTerrainPanel.gameObject.SetActive(true);
        });
        editTerrainPanel.gameObject.SetActive(false);

        gameModeDropdown.onValueChanged.AddListener((a) =>
        {
            // Flags and the target belong to the previous mode, so both are removed. A target
            // still being placed also ends its preview.
            DestroyCurrentFlags();
            if (currentTarget != null)
            {
                // A target still being placed is the preview; its placement ends with it.
                if (currentPreview != null && currentPreview.Contains(currentTarget))
                {
                    DestroyCurrentPreview();
                }
                Destroy(currentTarget);
            }

            // Cases 0 to 4 follow GAMEMODE order: Deathmatch, ReachPoint, Conquest, KingOfTheHill,
            // ZombieSurvival. Each case enables only the buttons its mode uses.
            switch (gameModeDropdown.value)
            {
                case 0:
                    {
                        placeFlagButton.interactable = false;
                        deleteFlagsButton.interactable = false;
                        unitSettingsButton.interactable = false;
                        unitSettingsPanel.playerAmountSlider.interactable = false;
                        unitSettingsPanel.ticketSlider.interactable = false;
                        placeTargetButton.interactable = false;
                        deleteTargetButton.interactable = false;
                        dontPlaceUnitWarning.SetActive(false);
                        break;
                    }
                case 1:
                    {
                        placeFlagButton.interactable = false;
                        deleteFlagsButton.interactable = false;
                        unitSettingsButton.interactable = false;
                        unitSettingsPanel.playerAmountSlider.interactable = false;
                        unitSettingsPanel.ticketSlider.interactable = false;
                        placeTargetButton.interactable = true;
                        deleteTargetButton.interactable = true;
                        dontPlaceUnitWarning.SetActive(false);
                        break;
                    }
                case 2:
                    {
                        // Conquest reuses the ticket slider as a ticket count from 400 to 3200,
                        // with no unit suffix.
                        placeFlagButton.interactable = true;
                        deleteFlagsButton.interactable = true;
                        unitSettingsButton.interactable = true;
                        unitSettingsPanel.playerAmountSlider.interactable = true;
                        unitSettingsPanel.ticketSlider.interactable = true;
                        unitSettingsPanel.ticketSliderText.text = "Tickets";
                        unitSettingsPanel.ticketSlider.GetComponent<TextTooltip>().text = "The amount of tickets for each time for conquest";
                        unitSettingsPanel.ticketSlider.minValue = 400f;
                        unitSettingsPanel.ticketSlider.maxValue = 3200f;
                        unitSettingsPanel.ticketsSliderValueToText.addition = string.Empty;
                        unitSettingsPanel.ticketsSliderValueToText.ValueChanged();
                        placeTargetButton.interactable = false;
                        deleteTargetButton.interactable = false;

                        // With no spawn units chosen, the panel's random button picks some, so the
                        // mode starts in a playable state.
                        if (unitSettingsPanel.SelectedUnits.Count == 0)
                        {
                            unitSettingsPanel.randomButton.onClick.Invoke();
                        }
                        dontPlaceUnitWarning.SetActive(true);
                        break;
                    }
                case 3:
                    {
                        // KingOfTheHill reuses the same slider as a hold time of 30 to 300
                        // seconds, shown with an "s" suffix.
                        placeFlagButton.interactable = true;
                        deleteFlagsButton.interactable = true;
                        unitSettingsButton.interactable = true;
                        unitSettingsPanel.playerAmountSlider.interactable = true;
                        unitSettingsPanel.ticketSlider.interactable = true;
                        unitSettingsPanel.ticketSliderText.text = "Time";
                        unitSettingsPanel.ticketSlider.GetComponent<TextTooltip>().text = "The time in seconds for each team to win king of the hill";
                        unitSettingsPanel.ticketSlider.minValue = 30f;
                        unitSettingsPanel.ticketSlider.maxValue = 300f;
                        unitSettingsPanel.ticketsSliderValueToText.addition = "s";
                        unitSettingsPanel.ticketsSliderValueToText.ValueChanged();
                        placeTargetButton.interactable = false;
                        deleteTargetButton.interactable = false;

                        if (unitSettingsPanel.SelectedUnits.Count == 0)
                        {
                            unitSettingsPanel.randomButton.onClick.Invoke();
                        }
                        dontPlaceUnitWarning.SetActive(true);
                        break;
                    }
                case 4:
                    {
                        placeFlagButton.interactable = false;
                        deleteFlagsButton.interactable = false;
                        unitSettingsButton.interactable = false;
                        unitSettingsPanel.playerAmountSlider.interactable = false;
                        unitSettingsPanel.ticketSlider.interactable = false;
                        placeTargetButton.interactable = false;
                        deleteTargetButton.interactable = false;
                        dontPlaceUnitWarning.SetActive(false);
                        break;
                    }
            }
        });
        // Runs the handler once at startup so the buttons and slider match the dropdown's starting
        // mode.
        gameModeDropdown.onValueChanged.Invoke(gameModeDropdown.value);

        deleteFlagsButton.onClick.AddListener(() =>
        {
            DestroyCurrentFlags();
        });

        deletePlayerButton.onClick.AddListener(() =>
        {
            // The preview is ended first, so a player or target still following the mouse is not
            // left behind as the preview.
            DestroyCurrentPreview();
            Destroy(currentPlayer);
        });

        deleteTargetButton.onClick.AddListener(() =>
        {
            DestroyCurrentPreview();
            Destroy(currentTarget);
        });

        unitSettingsPanel.gameObject.SetActive(false);
        unitSettingsButton.onClick.AddListener(() =>
        {
            unitSettingsPanel.gameObject.SetActive(true);
        });

        placeFlagButton.onClick.AddListener(() =>
        {
            // Conquest allows up to five flags. KingOfTheHill uses a single flag, so any existing
            // flag is removed before the new one is placed.
            if (CurrentGameMode == GAMEMODE.Conquest)
            {
                if (currentFlags.Count < 5)
                {
                    currentId = -2;
                    currentIsObject = true;
                    currentType = Unit.UnitType.None;
                    PreparePreview();
                }
                else
                {
                    MessageSystem.Instance.ShowMessage("You can't place more than 5 flags for this gamemode", 3f);
                }
            }
            else if (CurrentGameMode == GAMEMODE.KingOfTheHill)
            {
                DestroyCurrentFlags();

                currentId = -2;
                currentIsObject = true;
                currentType = Unit.UnitType.None;
                PreparePreview();
            }
        });

        generateCastleButton.onClick.AddListener(() =>
        {
            generateCastlePanel.SetActive(true);
        });

        generateCastlePanel.SetActive(false);
        doGenerateCastleButton.onClick.AddListener(() =>
        {
        });

        // Forwards the clicked item's id, faction and object flag, which start a preview for it.
        placementListView.onItemSelected += (data) =>
        {
            PlacementItemClicked(((PlacementItemData)data).unitId, ((PlacementItemData)data).type, ((PlacementItemData)data).isObject);
        };

        // Builds the first terrain from the seed and settings set above.
        RequestTerrainRebuild();


        // Runs for the object's lifetime, refreshing the counters every frame.
        StartCoroutine(CountUnits());

        // When the static flag is set, the data held in CurrentCustomBattleData.data is loaded
        // into the editor.
        if (CurrentCustomBattleData.EDITOR_LOAD_AT_START)
        {
            LoadFromData(CurrentCustomBattleData.data);
        }
    }

    /// <summary>
    /// Each frame: count down the timers, pause while a slider is dragged, then either drive the
    /// placement preview or handle selection, and finally drop destroyed flags.
    /// </summary>
    private void Update()
    {
        if (selectionTimer > 0)
            selectionTimer -= Time.deltaTime;

        // Holding the mouse on a selected slider keeps setting a 0.1 s pause, so dragging a slider
        // does not place or select anything in the scene.
        if (EventSystem.current.currentSelectedGameObject != null
        && Input.GetKey(KeyCode.Mouse0)
        && EventSystem.current.currentSelectedGameObject.GetComponent<Slider>() != null)
        {
            deselectTimer = 0.1f;
        }

        if (deselectTimer > 0)
        {
            deselectTimer -= Time.deltaTime;
            return;
        }

        // Clicks over any UI element are ignored by the scene.
        if (!EventSystem.current.IsPointerOverGameObject())
        {
            if (currentPreview != null && currentPreview.Length > 0)
            {
                // Units may stand on the terrain or on objects in the placement layer; objects
                // only on the terrain plane.
                int layerMask = LayerMask.GetMask("TerrainPlane", "PlacementLayer");
                if (currentIsObject)
                {
                    layerMask = LayerMask.GetMask("TerrainPlane");
                }

                if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, float.PositiveInfinity, layerMask))
                {
                    Vector3 position = hit.point;

                    // A mounted preview is raised by its animal's height difference;
                    // GetCurrentBattleData subtracts it again on save.
                    Animal animal = currentPreview[0].GetComponentInFirstChildRow<Animal>();
                    if (animal != null)
                    {
                        position.y += animal.GetHeightDifference();
                    }

                    currentPreview[0].transform.position = position;

                    // Q turns left and E turns right, at the eased speed times the frame time. The
                    // scroll wheel is assigned last and overrides them: a scroll of 0.1 at 0.0167
                    // s per frame turns about 3.3 degrees.
                    float finalAngle = 0f;

                    if (Input.GetKeyDown(KeyCode.Q) || Input.GetKeyDown(KeyCode.E))
                    {
                        currentRotationSpeed = 10f;
                    }

                    if (Input.GetKeyUp(KeyCode.Q) || Input.GetKeyUp(KeyCode.E))
                    {
                        currentRotationSpeed = 0f;
                    }

                    if (Input.GetKey(KeyCode.Q))
                    {
                        currentRotationSpeed = Mathp.Lerp(currentRotationSpeed, 100f, Time.deltaTime * 5f);
                        finalAngle = -Time.deltaTime * currentRotationSpeed;
                    }

                    if (Input.GetKey(KeyCode.E))
                    {
                        currentRotationSpeed = Mathp.Lerp(currentRotationSpeed, 100f, Time.deltaTime * 5f);
                        finalAngle = Time.deltaTime * currentRotationSpeed;
                    }

                    if(Input.GetAxis("Mouse ScrollWheel") != 0)
                    {
                        finalAngle = Time.deltaTime * Input.GetAxis("Mouse ScrollWheel") * 2000f;
                    }

                    if (finalAngle != 0f)
                    {
                        currentPreview[0].transform.Rotate(0, finalAngle, 0);
                    }

                    // AlignToGround can tilt the preview so its relativeAngle direction matches
                    // the surface normal. With angle detection on, a normal 40 degrees from up
                    // against a placementAngle of 30 marks the spot invalid.
                    bool canBePlaced = true;
                    if(currentPreview[0].GetComponent<AlignToGround>() != null)
                    {
                        AlignToGround alignToGround = currentPreview[0].GetComponent<AlignToGround>();
                        if (alignToGround.alignToGround)
                        {
                            currentPreview[0].transform.rotation = Quaternion.FromToRotation(currentPreview[0].transform.TransformDirection(alignToGround.relativeAngle), hit.normal) * currentPreview[0].transform.rotation;
                        }

                        if(alignToGround.useAngleDetection && Vector3.Angle(hit.normal, Vector3.up) > alignToGround.placementAngle)
                        {
                            canBePlaced = false;
                        }
                    }

                    if(canBePlaced)
                    {
                        // The preview is recolored every frame, so its material follows the slope
                        // check under the mouse.
                        ColorizePreview(false, objectPreviewMaterial);
                    }
                    else
                    {
                        ColorizePreview(false, objectPreviewInvalidMaterial);
                    }

                    if (Input.GetMouseButtonDown(0))
                    {
                        if(canBePlaced)
                        {
                            // Original materials are restored before the object stays in the
                            // scene. The rotation is kept for the next preview of the same item.
                            ColorizePreview(true, null);
                            Quaternion savedRotation = currentPreview[0].transform.rotation;

                            // Placed flags are tracked for the game-mode checks and
                            // DestroyCurrentFlags.
                            if (currentId == -2)
                            {
                                currentFlags.Add(currentPreview[0]);
                            }

                            if (currentPreview[0].GetComponent<CustomBattleEditorUnit>() != null)
                            {
                                // ReplaceAllUnits later reads this position to re-seat the object
                                // after a terrain change.
                                currentPreview[0].GetComponent<CustomBattleEditorUnit>().lastPosition = currentPreview[0].transform.position;
                            }
                            // Cleared before PlacementItemClicked runs; that method destroys the
                            // current preview, and the placed object must survive.
                            currentPreview = null;

                            // Ids below zero are the player, flag and target, which are placed one
                            // per click.
                            if (currentId < 0)
                            {
                                //Prevents the flags from being placed two times when using the player/target/etc. placement buttons

                                selectionTimer = 0.25f;
                                return;
                            }
                            else
                            {
                                // Regular units and objects get a fresh preview of the same item
                                // right away, so several can be placed in a row.
                                PlacementItemClicked(currentId, currentType, currentIsObject);
                                currentPreview[0].transform.rotation = savedRotation;
                            }
                        }
                        else
                        {
                            MessageSystem.Instance.ShowMessage("The slope is too high to place this object there", 3f);
                        }
                    }
                }

                // Escape or Delete cancels placement and destroys the preview; for the player this
                // removes the player being placed.
                if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Delete))
                {
                    DestroyCurrentPreview();

                    previewMaterialList.Clear();
                }
            }
            else
            {
                // Selection is blocked during the post-placement timer, while terrain editing is
                // open, and while a waypoint is being placed.
                if (selectionTimer <= 0 && !editTerrainPanel.gameObject.activeInHierarchy && !unitBehaviourPanel.IsPlacingWaypoint)
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit))
                        {
                            // Clicking an editor object selects it; with Shift or Ctrl it is
                            // added, and Distinct drops a repeat. Clicking anything else starts a
                            // selection rectangle at the mouse position.
                            if (hit.transform.root.GetComponent<CustomBattleEditorUnit>() != null)
                            {
                                selectionRect = new Rect();
                                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.LeftControl))
                                {
                                    selectedUnits.Add(hit.transform.root.gameObject);
                                    SelectUnits(selectedUnits.Distinct().ToArray());
                                }
                                else
                                {
                                    SelectUnits(hit.transform.root.gameObject);
                                }
                            }
                            else
                            {
                                selectionRect.min = Input.mousePosition;
                            }
                        }
                        else
                        {
                            selectionRect.min = Input.mousePosition;
                        }
                    }

                    // Vector2.zero serves as the "no rectangle" marker, so the rectangle only
                    // grows when a drag started somewhere else.
                    if (Input.GetMouseButton(0) && selectionRect.min != Vector2.zero)
                    {
                        selectionRect.max = Input.mousePosition;
                    }
                    // On release, Shift or Ctrl keeps the current selection and adds whatever the
                    // rectangle covers. Otherwise, releasing over an editor object selects only
                    // it, and releasing anywhere else selects what the rectangle covers.
                    if (Input.GetMouseButtonUp(0))
                    {
                        if(selectionRect.min != Vector2.zero)
                        {
                            selectionRect.max = Input.mousePosition;
                        }
                        if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.LeftControl))
                        {
                            SelectUnits(selectedUnits.ToArray());
                        }
                        else
                        {
                            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit))
                            {
                                if(hit.transform.root.GetComponent<CustomBattleEditorUnit>() != null)
                                {
                                    SelectUnits(hit.transform.root.gameObject);
                                }
                                else
                                {
                                    SelectUnits();
                                }
                            }
                            else
                            {
                                SelectUnits();
                            }
                        }

                    }
                }

                // Delete removes the selection through the toolbar button's handler.
                if(Input.GetKeyDown(KeyCode.Delete))
                {
                    deleteUnitsButton.onClick.Invoke();
                }
            }
        }

        // Destroyed flags compare equal to null in Unity. The list is walked backwards so RemoveAt
        // does not skip the next entry.
        if(currentFlags != null)
        {
            for (int i = currentFlags.Count - 1; i >= 0; i--)
            {
                if(currentFlags[i] == null)
                {
                    currentFlags.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// With original true, the saved materials are put back and the record cleared. Otherwise each
    /// renderer's materials are recorded the first time it is seen, then every slot is set to m.
    /// This must run with true before a preview is placed, or the object keeps the preview
    /// material.
    /// </summary>
    private void ColorizePreview(bool original, Material m)
    {
        if(original)
        {
            for (int i = 0; i < previewMaterialList.Count; i++)
            {
                previewMaterialList[i].item1.sharedMaterials = previewMaterialList[i].item2;
            }
            previewMaterialList.Clear();
        }
        else
        {
            Renderer[] allRenderers = currentPreview[0].GetComponentsInChildren<Renderer>();
            for (int i = 0; i < allRenderers.Length; i++)
            {
                Renderer r = allRenderers[i];
                // A renderer is recorded only once, so later calls never store the preview
                // material as its original.
                if (previewMaterialList.FirstOrDefault(n => n.item1 == r) == null)
                {
                    previewMaterialList.Add(new Tuple<Renderer, Material[]>(r, r.sharedMaterials));
                }
            }

            for (int i = 0; i < previewMaterialList.Count; i++)
            {
                // Only the first material is compared, so a renderer already showing m is left
                // alone.
                if (previewMaterialList[i].item1 != null && previewMaterialList[i].item1.sharedMaterial != m)
                {
                    Material[] selMats = new Material[previewMaterialList[i].item2.Length];
                    for (int j = 0; j < selMats.Length; j++)
                    {
                        selMats[j] = m;
                    }
                    previewMaterialList[i].item1.sharedMaterials = selMats;
                }
            }
        }
    }

    /// <summary>
    /// Tag lookups cover only objects that PrepareUnit tagged as blue or red, so flags, targets and
    /// other objects are not counted.
    /// </summary>
    private IEnumerator CountUnits()
    {
        while (true)
        {
            blueUnitAmountText.text = GameObject.FindGameObjectsWithTag("EditorBlueUnit").Length.ToString();
            redUnitAmountText.text = GameObject.FindGameObjectsWithTag("EditorRedUnit").Length.ToString();

            yield return null;
        }
    }

    /// <summary>
    /// Input.mousePosition counts y from the bottom, and GUI counts it from the top, hence
    /// Screen.height - y. At a height of 1080, min (100,200) and max (300,500) give a box at x 100,
    /// y 880, width 200, height -300, drawn upward.
    /// </summary>
    private void OnGUI()
    {
        if (selectionRect.min != Vector2.zero && selectionRect.max != Vector2.zero && Input.GetMouseButton(0))
        {
            GUI.Box(new Rect(selectionRect.min.x, Screen.height - selectionRect.min.y, selectionRect.max.x - selectionRect.min.x, -1f * (Screen.height - selectionRect.min.y - (Screen.height - selectionRect.max.y))), string.Empty, selectionRectStyle);
        }
    }

    /// <summary>
    /// Rebuilds terrain after changing some values
    /// </summary>
    private void RequestTerrainRebuild()
    {
        // Skipped while the terrain edit panel is open; callers that change settings there get no
        // rebuild.
        if (editTerrainPanel.gameObject.activeInHierarchy)
        {
            return;
        }

        if (currentTerrain != null)
        {
            // Destroy takes effect at the end of the frame, so the collider is disabled first;
            // raycasts later in this frame then miss the old terrain.
            currentTerrain.GetComponent<Collider>().enabled = false;
            GameObject.Destroy(currentTerrain);
        }

        // currentHeightPoints carries edited heights into the new terrain; null means no edits.
        currentTerrain = environmentGenerator.GenerateTerrain(terrainTopologyDropdown.GetEnumValue<TerrainHeightType>(), placeGrassToggle.isOn, placeRocksToggle.isOn, placeTreesToggle.isOn, terrainBiomeDropdown.GetEnumValue<TerrainType>(), CurrentSeed, weatherToggle.isOn, timeSlider.value, TerrainSize.Default, cloudAmountDropdown.GetEnumValue<CloudAmount>(), waterAmountDropdown.GetEnumValue<WaterAmount>(), currentHeightPoints);
    }

    /// <summary>
    /// Draws the placement list with the information given by the placement panel
    /// </summary>
    private void DrawPlacementList()
    {
        // Tuple fields: item1 id, item2 faction, item3 object flag, item4 name, item5 description,
        // item6 icon, item7 era, item8 allowInDemo.
        List<Tuple<int, Unit.UnitType, bool, string, string, Sprite, Unit.UnitEra, bool>> toSort = new List<Tuple<int, Unit.UnitType, bool, string, string, Sprite, Unit.UnitEra, bool>>();
        if (placementTypeSwitch.SelectedIndex <= 1)
        {
            foreach (var unit in GameManager.unitDatabase.units.Concat(GameManager.unitDatabase.customUnits))
            {
                // Every unit appears twice, once as Red and once as Blue with that faction's icon.
                // Its name has "Ally", "Enemy" and "Character" replaced by "Unit".
                toSort.Add(new Tuple<int, Unit.UnitType, bool, string, string, Sprite, Unit.UnitEra, bool>(unit.id, Unit.UnitType.Red, false, unit.name.Replace("Ally", "Unit").Replace("Enemy", "Unit").Replace("Character", "Unit"), unit.description, unit.redIcon, unit.area, unit.allowInDemo));
                toSort.Add(new Tuple<int, Unit.UnitType, bool, string, string, Sprite, Unit.UnitEra, bool>(unit.id, Unit.UnitType.Blue, false, unit.name.Replace("Ally", "Unit").Replace("Enemy", "Unit").Replace("Character", "Unit"), unit.description, unit.blueIcon, unit.area, unit.allowInDemo));
            }

            // OrderByDescending on a bool puts matches first, so the eras appear in the listed
            // order from Medieval to Prominent, keeping database order within an era.
            toSort = toSort.OrderByDescending(n => n.item7 == Unit.UnitEra.Medieval).ThenByDescending(n => n.item7 == Unit.UnitEra.StoneAge).ThenByDescending(n => n.item7 == Unit.UnitEra.HighCulture).ThenByDescending(n => n.item7 == Unit.UnitEra.Modern).ThenByDescending(n => n.item7 == Unit.UnitEra.WWI).ThenByDescending(n => n.item7 == Unit.UnitEra.WWII).ThenByDescending(n => n.item7 == Unit.UnitEra.Future).ThenByDescending(n => n.item7 == Unit.UnitEra.All).ThenByDescending(n => n.item7 == Unit.UnitEra.Prominent).ToList();
        }
        else
        {
            // Objects have faction None, so they pass the filter below only when the switch is on
            // neither unit index.
            foreach (var obj in GameManager.objectDatabase.objects)
            {
                toSort.Add(new Tuple<int, Unit.UnitType, bool, string, string, Sprite, Unit.UnitEra, bool>(obj.id, Unit.UnitType.None, true, obj.name, obj.description, obj.icon, obj.area, obj.allowInDemo));
            }
        }

        Unit.UnitType targetType = Unit.UnitType.None;
        if (placementTypeSwitch.SelectedIndex == 0)
        {
            targetType = Unit.UnitType.Blue;
        }
        else if (placementTypeSwitch.SelectedIndex == 1)
        {
            targetType = Unit.UnitType.Red;
        }
        // The list is filtered by faction, era and text.
        Unit.UnitEra targetArea = unitAreaDropdown.GetEnumValue<Unit.UnitEra>();

        // Era All shows every era. The text filter is case-insensitive and matches either the
        // name or the description.
        var sortData = toSort.Where(n => n.item2 == targetType && (targetArea == Unit.UnitEra.All || n.item7 == targetArea) && (unitFilterInputField.text == string.Empty || n.item4.ToLower().Contains(unitFilterInputField.text.ToLower()) || n.item5.ToLower().Contains(unitFilterInputField.text.ToLower())));
        if (sortData != null)
        {
            toSort = sortData.ToList();
        }
        else
        {
            toSort.Clear();
        }

        List<UI_ListView.UI_ListViewItemData> finalData = new List<UI_ListView.UI_ListViewItemData>();
        for (int i = 0; i < toSort.Count; i++)
        {
            // The constructor takes the description before the name and the negation of
            // allowInDemo.
            finalData.Add(new PlacementItemData(toSort[i].item1, toSort[i].item2, toSort[i].item3, toSort[i].item5, toSort[i].item4, toSort[i].item6, !toSort[i].item8));
        }
        placementListView.SetData(finalData);
    }

    /// <summary>
    /// Helper method which clicked on an item in the list
    /// </summary>
    /// <param name="id"></param>
    /// <param name="type"></param>
    /// <param name="isObject"></param>
    public void PlacementItemClicked(int id, Unit.UnitType type, bool isObject)
    {
        // Ends any running preview. That resets the current fields, which are then set to the
        // clicked item.
        DestroyCurrentPreview();

        currentId = id;
        currentType = type;
        currentIsObject = isObject;

        // Id -1 only records the selection and builds no preview here.
        if (id == -1)
        {
            //Player. Dont prepare preview
        }
        else
        {
            PreparePreview();
        }
    }

    private void PreparePreview()
    {
        // Old preview objects are destroyed and their material record dropped before a new preview
        // is built.
        if (currentPreview != null && currentPreview.Length > 0)
        {
            for (int i = currentPreview.Length - 1; i >= 0; i--)
            {
                Destroy(currentPreview[i]);
            }
        }
        previewMaterialList.Clear();

        if (currentId == -1)
        {
            // Only one player exists; an earlier one is destroyed before the new one is built.
            if (currentPlayer != null)
            {
                Destroy(currentPlayer);
            }

            currentPlayer = Armorizer.CreatePlayer(playerTypeSwitch.SelectedIndex == 0 ? Unit.UnitType.Blue : Unit.UnitType.Red, equipmentPanel.CurrentData);
            playerHasHorse = currentPlayer.GetComponentInFirstChildRow<Horse>() != null;
            playerHasElephant = currentPlayer.GetComponentInFirstChildRow<Elephant>() != null;
            // Horses and elephants are both read through Animal for the starting height offset;
            // without a mount the offset is 0.
            lastDifference = playerHasHorse || playerHasElephant ? currentPlayer.GetComponentInFirstChildRow<Animal>().GetHeightDifference() : 0f;
            currentPreview = new GameObject[] { currentPlayer };
            PrepareUnit(currentPlayer);
        }
        else if (currentId == -2)
        {
            // The flag prefab gets a faction-less Unit so PrepareUnit turns it into an editor unit
            // like any other unit.
            currentPreview = new GameObject[] { Instantiate(Resources.Load<GameObject>("Prefabs/Flag")) };
            Unit u = currentPreview[0].AddComponent<Unit>();
            u.unitType = Unit.UnitType.None;
            currentIsObject = true;

            PrepareUnit(currentPreview[0]);
        }
        else if (currentId == -3)
        {
            // Only one target exists; placing a new one removes the old one.
            if (currentTarget != null)
            {
                Destroy(currentTarget);
            }

            currentPreview = new GameObject[] { Instantiate(Resources.Load<GameObject>("Prefabs/TargetMarker")) };
            Unit u = currentPreview[0].AddComponent<Unit>();
            u.unitType = Unit.UnitType.None;
            currentIsObject = true;
            currentTarget = currentPreview[0];

            PrepareUnit(currentPreview[0]);
        }
        else
        {
            if (!currentIsObject)
            {
                GameObject unitPrefab = GameManager.unitDatabase.GetPrefab(currentId, currentType, null);
                if (unitPrefab != null)
                {
                    currentPreview = new GameObject[] { Instantiate(unitPrefab) };
                }
            }
            else
            {
                currentPreview = new GameObject[] { Instantiate(GameManager.objectDatabase.GetPrefab(currentId)) };
            }

            if (currentPreview != null)
            {
                for (int i = 0; i < currentPreview.Length; i++)
                {
                    // The preview waits far off at (-1000, 0, -1000) until Update's raycast moves
                    // it under the mouse.
                    currentPreview[i].transform.position = new Vector3(-1000, 0, -1000);
                    PrepareUnit(currentPreview[i]);
                }
            }
        }
    }

    /// <summary>
    /// Removes AI scripts etc. and sets the layers
    /// </summary>
    private void PrepareUnit(GameObject unit)
    {
        // Turns a runtime object into a passive editor object, using currentId and currentIsObject
        // for the editor unit's id and kind, so callers set those first.
        if (unit == null)
        {
            return;
        }

        // The runtime Unit is swapped for a CustomBattleEditorUnit carrying its area, faction and
        // player flag. The blue or red tag is what CountUnits counts.
        Unit runtimeUnit = unit.GetComponent<Unit>();
        if (runtimeUnit != null)
        {
            CustomBattleEditorUnit u = unit.AddComponent<CustomBattleEditorUnit>();
            u.unitArea = runtimeUnit.unitArea;
            u.unitType = runtimeUnit.unitType;
            u.isPlayer = runtimeUnit.isPlayer;
            u.id = currentId;
            u.isObject = currentIsObject;

            if (u.unitType == Unit.UnitType.Blue)
            {
                u.tag = "EditorBlueUnit";
            }
            if (u.unitType == Unit.UnitType.Red)
            {
                u.tag = "EditorRedUnit";
            }

            Destroy(runtimeUnit);
        }
        else
        {
            // An object without a Unit gets an editor unit only while currentIsObject is true;
            // otherwise it is never found by selection, saving or re-seating.
            if (currentIsObject)
            {
                CustomBattleEditorUnit u = unit.AddComponent<CustomBattleEditorUnit>();
                u.unitType = Unit.UnitType.None;
                u.id = currentId;
                u.isObject = currentIsObject;
            }
        }

        if (unit.GetComponent<UnitEquipment>() != null)
        {
            // Units with equipment are armorized here, since their equipment would otherwise stay
            // unapplied.
            UnitArmorizer.ArmorizeUnit(unit);
        }

        // Vehicles are force-started before their AI is removed. Movement control is removed too,
        // so units stay where placed.
        if (unit.GetComponent<AI>() != null)
        {
            if (unit.GetComponent<Vehicle>() != null)
            {
                unit.GetComponent<Vehicle>().ForceStart();
            }

            Destroy(unit.GetComponent<AI>());
        }

        if (unit.GetComponent<CharacterMovementController>() != null)
        {
            Destroy(unit.GetComponent<CharacterMovementController>());
        }

        Weapon[] weapons = unit.GetComponentsInChildren<Weapon>();
        foreach (Weapon w in weapons)
        {
            // The exact type is compared, so only ModernWeapon itself sets up attachments, not its
            // subclasses. Every weapon is then deactivated and disabled.
            if (w.GetType() == typeof(ModernWeapon))
            {
                ((ModernWeapon)w).AttachmentSetup();
            }
            w.deactivated = true;
            w.enabled = false;
        }
    }

    /// <summary>
    /// Destroys the preview objects and resets the placement fields: id -1, faction None, not an
    /// object.
    /// </summary>
    private void DestroyCurrentPreview()
    {
        if (currentPreview != null)
        {
            for (int i = 0; i < currentPreview.Length; i++)
            {
                Destroy(currentPreview[i]);
            }
        }

        previewMaterialList.Clear();
        currentPreview = null;
        currentId = -1;
        currentType = Unit.UnitType.None;
        currentIsObject = false;
    }

    /// <summary>
    /// Used when changing the terrain after placing units. The terrain can get higher or lower and this will replace units.
    /// </summary>
    private void ReplaceAllUnits()
    {
        // Re-seats every editor object after a terrain change. Each ray starts above the new
        // surface and falls onto it; objects on a slope steeper than their limit are destroyed.
        AlignToGround alignToGround = null;
        Animal animal = null;
        foreach (CustomBattleEditorUnit editorUnit in FindObjectsOfType<CustomBattleEditorUnit>())
        {
            Vector3 position = editorUnit.transform.position;
            position.y = 0;

            // Example: last at y 5, with new terrain height 8 at that x and z, the ray starts at 5
            // + 8 + 1.5 = 14.5 and comes down onto the surface below.
            float heightAtPoint = editorUnit.lastPosition.y + TerrainHeightAtPoint(position);
            position.y = heightAtPoint;

            // Units may land on placement-layer objects, objects only on the terrain; with no hit,
            // the height becomes 0.
            if (Physics.Raycast(position + Vector3.up * 1.5f, Vector3.down, out RaycastHit hit, float.PositiveInfinity, editorUnit.isObject ? LayerMask.GetMask("TerrainPlane") : LayerMask.GetMask("TerrainPlane", "PlacementLayer")))
            {
                position = hit.point;

                alignToGround = editorUnit.GetComponent<AlignToGround>();
                if (alignToGround != null)
                {
                    if (alignToGround.alignToGround)
                    {
                        alignToGround.transform.rotation = Quaternion.FromToRotation(alignToGround.transform.TransformDirection(alignToGround.relativeAngle), hit.normal) * alignToGround.transform.rotation;
                    }

                    // The object is destroyed and the loop moves on, so it is not repositioned or
                    // given a lastPosition.
                    if (alignToGround.useAngleDetection && Vector3.Angle(hit.normal, Vector3.up) > alignToGround.placementAngle)
                    {
                        Destroy(alignToGround.gameObject);
                        MessageSystem.Instance.ShowMessage("Objects has been destroyed, because the terrain slope was too high", 3f);
                        alignToGround = null;
                        continue;
                    }

                    alignToGround = null;
                }
            }
            else
            {
                position.y = 0;
            }

            // The mount offset is added after the ground hit, as during placement, and the result
            // becomes the new lastPosition.
            animal = editorUnit.GetComponentInFirstChildRow<Animal>();
            if (animal != null)
            {
                position.y += animal.GetHeightDifference();
                animal = null;
            }

            editorUnit.transform.position = position;
            editorUnit.lastPosition = position;
        }
    }

    /// <summary>
    /// Casts down from y 100 onto the terrain plane, so only terrain below that height is found;
    /// with no hit the result is 0.
    /// </summary>
    private float TerrainHeightAtPoint(Vector3 pos)
    {
        pos.y = 0;

        if (Physics.Raycast(pos + Vector3.up * 100, Vector3.down, out RaycastHit rayHit, float.PositiveInfinity, LayerMask.GetMask("TerrainPlane")))
        {
            return rayHit.point.y;
        }

        return 0;
    }

    /// <summary>
    /// The given objects always end up selected, together with every editor object whose screen
    /// position lies in selectionRect. Dragging in any direction works because allowInverse is
    /// true.
    /// </summary>
    private void SelectUnits(params GameObject[] ignoreList)
    {
        unitBehaviourPanel.gameObject.SetActive(false);

        // selectedRenderer and selectedMaterials are parallel lists, so index i restores renderer
        // i's own materials; destroyed renderers are skipped.
        for (int i = 0; i < selectedRenderer.Count; i++)
        {
            if (selectedRenderer[i] != null)
            {
                selectedRenderer[i].sharedMaterials = selectedMaterials[i];
            }
        }

        selectedUnits.Clear();
        selectedRenderer.Clear();
        selectedMaterials.Clear();

        if(ignoreList != null && ignoreList.Length > 0)
        {
            for (int i = 0; i < ignoreList.Length; i++)
            {
                selectedUnits.Add(ignoreList[i]);
            }
        }

        foreach (CustomBattleEditorUnit cbeu in FindObjectsOfType<CustomBattleEditorUnit>())
        {
            if (selectionRect.Contains(Camera.main.WorldToScreenPoint(cbeu.transform.position), true) && !selectedUnits.Contains(cbeu.gameObject))
            {
                selectedUnits.Add(cbeu.gameObject);
            }
        }

        // Every renderer of every selected object has its materials saved, then gets one highlight
        // material per slot, chosen by the editor unit's faction.
        for (int i = 0; i < selectedUnits.Count; i++)
        {
            Renderer[] r = selectedUnits[i].GetComponentsInChildren<Renderer>();
            foreach (Renderer ren in r)
            {
                selectedRenderer.Add(ren);
                selectedMaterials.Add(ren.sharedMaterials);

                Material[] selMats = new Material[ren.sharedMaterials.Length];
                for (int j = 0; j < selMats.Length; j++)
                {
                    switch (selectedUnits[i].GetComponent<CustomBattleEditorUnit>().unitType)
                    {
                        case Unit.UnitType.Blue:
                            selMats[j] = selectedBlueUnitMaterial;
                            break;
                        case Unit.UnitType.Red:
                            selMats[j] = selectedRedUnitMaterial;
                            break;
                        case Unit.UnitType.None:
                            selMats[j] = selectedObjectMaterial;
                            break;
                    }
                }
                ren.sharedMaterials = selMats;
            }
        }

        // The rectangle is reset after use, so the next release without a drag selects by
        // rectangle from zero.
        selectionRect = new Rect();

        // The selection buttons are usable only with a selection and are dimmed to 0.3 alpha
        // without one.
        rotate45Button.interactable = selectedUnits.Count > 0;
        rotate45Button.GetComponent<CanvasGroup>().alpha = selectedUnits.Count > 0 ? 1 : 0.3f;

        rotate90Button.interactable = selectedUnits.Count > 0;
        rotate90Button.GetComponent<CanvasGroup>().alpha = selectedUnits.Count > 0 ? 1 : 0.3f;

        swapFactionButton.interactable = selectedUnits.Count > 0;
        swapFactionButton.GetComponent<CanvasGroup>().alpha = selectedUnits.Count > 0 ? 1 : 0.3f;

        deleteUnitsButton.interactable = selectedUnits.Count > 0;
        deleteUnitsButton.GetComponent<CanvasGroup>().alpha = selectedUnits.Count > 0 ? 1 : 0.3f;

        if(selectedUnits.Count > 0)
        {
            unitBehaviourPanel.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Gets the current data as a CustomBattleData class
    /// </summary>
    /// <returns></returns>
    private CustomBattleData GetCurrentBattleData(string path)
    {
        // The name is the file name without extension, the date is today, and the camera pose is
        // stored so loading restores the view.
        CustomBattleData result = new CustomBattleData(Path.GetFileNameWithoutExtension(path), System.DateTime.Now.Date, gameOverOnPlayerDeathToggle.isOn, gameModeDropdown.value, null, null, Camera.main.transform.position, Camera.main.transform.rotation, Unit.UnitType.None);
        result.playerType = Settings.playerType;

        List<CustomBattleData.CustomBattleObject> unitList = new List<CustomBattleData.CustomBattleObject>();

        Animal animal = null;
        CustomUnit customUnit = null;
        Vector3 pos = Vector3.zero;
        // Every editor object except the running preview is saved.
        foreach (CustomBattleEditorUnit cbe in FindObjectsOfType<CustomBattleEditorUnit>().Where(u => currentPreview == null || !currentPreview.Contains(u.gameObject)))
        {
            pos = cbe.transform.position;
            animal = cbe.GetComponentInFirstChildRow<Animal>();
            if (animal != null)
            {
                // Mount offsets are removed so the saved height is the ground height: a rider at
                // 11.5 on a horse with offset 1.5 is saved at 10. Loading adds the offset back.
                pos.y -= animal.GetHeightDifference();
                animal = null;
            }

            // Ids of 10000 and above save the CustomUnit data along with the custom flag; the
            // reference is reset after each unit.
            if (cbe.id >= 10000)
            {
                customUnit = cbe.GetComponent<CustomUnit>();
            }

            unitList.Add(new CustomBattleData.CustomBattleObject(cbe.id, cbe.unitType, cbe.isObject, pos, cbe.transform.rotation.eulerAngles, cbe.behaviour, cbe.id >= 10000, cbe.id >= 10000 && customUnit != null ? customUnit.data : null));

            if (cbe.id >= 10000)
            {
                customUnit = null;
            }
        }
        result.objects = unitList.ToArray();

        // The terrain's modified points are saved through currentTerrain, so a built terrain must
        // exist here.
        CustomBattleData.CustomTerrainData td = new CustomBattleData.CustomTerrainData(terrainBiomeDropdown.GetEnumValue<TerrainType>(), terrainTopologyDropdown.GetEnumValue<TerrainHeightType>(), TerrainSize.Default, cloudAmountDropdown.GetEnumValue<CloudAmount>(), waterAmountDropdown.GetEnumValue<WaterAmount>(), CurrentSeed, timeSlider.value, weatherToggle.isOn, placeGrassToggle.isOn, placeRocksToggle.isOn, placeTreesToggle.isOn, currentTerrain.GetComponent<CustomTerrain>().GetModifiedPoints());
        result.terrainData = td;

        result.equipmentData = equipmentPanel.CurrentData;

        result.unitSpawnData = unitSettingsPanel.SelectedUnits;
        // The slider value is truncated: 412.7 becomes 412 tickets.
        result.tickets = (int)unitSettingsPanel.ticketSlider.value;

        return result;
    }

    private void SaveCurrentBattleData(string path)
    {
        // The file is overwritten, not appended to.
        using (StreamWriter w = new StreamWriter(path, false))
        {
            XmlSerializer s = new XmlSerializer(typeof(CustomBattleData));
            s.Serialize(w, GetCurrentBattleData(path));
        }
    }

    private void LoadBattleFromFile(string path)
    {
        // A missing file returns silently, with no message.
        if (!File.Exists(path))
        {
            return;
        }

        CustomBattleData data = null;
        using (XmlReader r = XmlReader.Create(path))
        {
            XmlSerializer s = new XmlSerializer(typeof(CustomBattleData));
            // A file whose root is not CustomBattleData leaves data null and shows the message
            // below; an exception during reading is reported the same way.
            if (s.CanDeserialize(r))
            {
                try
                {
                    data = (CustomBattleData)s.Deserialize(r);
                }
                catch (Exception)
                {
                    MessageSystem.Instance.ShowMessage("The file was not valid!", 3f);
                    return;
                }
            }
        }

        if (data == null)
        {
            MessageSystem.Instance.ShowMessage("The file was not valid!", 3f);
            return;
        }

        // The terrain edit panel is closed so the rebuild during loading is not skipped.
        editTerrainPanel.gameObject.SetActive(false);
        StartCoroutine(LoadBattleAsync(data));
    }

    private IEnumerator LoadBattleAsync(CustomBattleData data)
    {
        editTerrainPanel.gameObject.SetActive(false);

        // Everything in the editor is removed before loading, the preview and the selection too.
        // The destroyed objects vanish at the end of the frame.
        DestroyCurrentPreview();
        SelectUnits();
        CustomBattleEditorUnit[] editorUnits = FindObjectsOfType<CustomBattleEditorUnit>();
        for (int i = 0; i < editorUnits.Length; i++)
        {
            Destroy(editorUnits[i].gameObject);
        }

        currentPlayer = null;
        currentFlags.Clear();

        AsyncOperationPanel.Instance.Show("Loading...");

        gameOverOnPlayerDeathToggle.isOn = data.gameOverOnPlayerDeath;
        // Setting the game mode runs its handler, which can pick random spawn units;
        // unitSettingsPanel.Load later replaces them with the saved ones.
        gameModeDropdown.value = data.gameModeIndex;
        Settings.playerType = data.playerType;

        terrainBiomeDropdown.SetDisplayValue(data.terrainData.terrainType.ToString());
        terrainTopologyDropdown.SetDisplayValue(data.terrainData.heightType.ToString());
        cloudAmountDropdown.SetDisplayValue(data.terrainData.cloudAmount.ToString());
        waterAmountDropdown.SetDisplayValue(data.terrainData.waterAmount.ToString());
        CurrentSeed = data.terrainData.seed;
        timeSlider.value = data.terrainData.time;
        weatherToggle.isOn = data.terrainData.weather;
        placeGrassToggle.isOn = data.terrainData.placeGrass;
        placeRocksToggle.isOn = data.terrainData.placeRocks;
        placeTreesToggle.isOn = data.terrainData.placeTrees;
        // The saved height points are set after the dropdowns, seed and toggles, then an explicit
        // rebuild follows. The rebuild uses them even if any of those setters' listeners cleared
        // them.
        currentHeightPoints = data.terrainData.points;
        RequestTerrainRebuild();

        equipmentPanel.Init(data.equipmentData);
        playerTypeSwitch.SelectedIndex = data.playerType == Unit.UnitType.Blue ? 0 : 1;

        unitSettingsPanel.Load(data.unitSpawnData);
        unitSettingsPanel.ticketSlider.value = data.tickets;

        // One frame passes so destroyed objects are gone and the new terrain is in place before
        // objects are spawned onto it.
        yield return null;

        // Objects are spawned in ascending x order, one per frame.
        data.objects = data.objects.OrderBy(n => n.pos.x).ToArray();

        Animal animal = null;
        for (int i = 0; i < data.objects.Length; i++)
        {
            GameObject g = null;

            // The player is rebuilt from the saved faction and equipment. The mount flags and
            // offset are restored so later equipment changes adjust the height correctly.
            if (data.objects[i].id == -1)
            {
                g = Armorizer.CreatePlayer(data.playerType, data.equipmentData);
                playerHasElephant = false;
                playerHasHorse = false;
                if (g.GetComponentInFirstChildRow<Horse>() != null)
                {
                    playerHasHorse = true;
                    lastDifference = g.GetComponentInFirstChildRow<Horse>().GetHeightDifference();
                }
                if (g.GetComponentInFirstChildRow<Elephant>() != null)
                {
                    playerHasElephant = true;
                    lastDifference = g.GetComponentInFirstChildRow<Elephant>().GetHeightDifference();
                }
                currentPlayer = g;
            }
            else if (data.objects[i].id == -2)
            {
                g = Instantiate(Resources.Load<GameObject>("Prefabs/Flag"));
                Unit flagUnit = g.AddComponent<Unit>();
                flagUnit.unitType = Unit.UnitType.None;

                currentFlags.Add(g);
            }
            else if (data.objects[i].id == -3)
            {
                g = Instantiate(Resources.Load<GameObject>("Prefabs/TargetMarker"));
                Unit markerUnit = g.AddComponent<Unit>();
                markerUnit.unitType = Unit.UnitType.None;

                currentTarget = g;
            }
            else
            {
                if (data.objects[i].isObject)
                {
                    g = Instantiate(GameManager.objectDatabase.GetPrefab(data.objects[i].id));
                }
                else
                {
                    g = Instantiate(GameManager.unitDatabase.GetPrefab(data.objects[i].id, data.objects[i].type, data.objects[i].isCustomUnit ? data.objects[i].customData : null));
                }
            }

            if (g != null)
            {
                // Set before PrepareUnit so each editor unit gets its saved id and kind.
                currentId = data.objects[i].id;
                currentIsObject = data.objects[i].isObject;

                PrepareUnit(g);

                Vector3 pos = data.objects[i].pos;
                animal = g.GetComponentInFirstChildRow<Animal>();
                if (animal != null)
                {
                    // The mount offset removed on save is added back.
                    pos.y += animal.GetHeightDifference();
                    animal = null;
                }

                g.transform.position = pos;
                g.transform.rotation = Quaternion.Euler(data.objects[i].rot);

                if (g.GetComponent<CustomBattleEditorUnit>() != null)
                {
                    CustomBattleEditorUnit unit = g.GetComponent<CustomBattleEditorUnit>();

                    unit.behaviour = data.objects[i].behaviour;
                    // Behaviour is restored, and the final position becomes the reference for
                    // ReplaceAllUnits.
                    unit.lastPosition = g.transform.position;
                }
            }

            // Each object takes its own frame while the loading panel stays visible.
            yield return null;
        }

        AsyncOperationPanel.Instance.Hide();

        // The saved camera pose is applied after all objects exist.
        Camera.main.transform.position = data.cameraPosition;
        Camera.main.transform.rotation = data.cameraRotation;

        yield return null;
    }

    /// <summary>
    /// Loads custom battle data. Used from custom battle panel
    /// </summary>
    /// <param name="data"></param>
    public void LoadFromData(CustomBattleData data)
    {
        // Starts loading straight from memory, with no file check; Start uses it when the editor
        // is opened with stored data.
        StartCoroutine(LoadBattleAsync(data));
    }

    /// <summary>
    /// Destroys the current flags
    /// </summary>
    private void DestroyCurrentFlags()
    {
        // Destroys the flags still alive and empties the list.
        for (int i = 0; i < currentFlags.Count; i++)
        {
            if (currentFlags[i] != null)
            {
                Destroy(currentFlags[i]);
            }
        }
        currentFlags.Clear();
    }

    /// <summary>
    /// Value order matches the game-mode dropdown, since CurrentGameMode casts the index and Start
    /// switches on indices 0 to 4.
    /// </summary>
    public enum GAMEMODE
    {
        Deathmatch,
        ReachPoint,
        Conquest,
        KingOfTheHill,
        ZombieSurvival,
    }
}
