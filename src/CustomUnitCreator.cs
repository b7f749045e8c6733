/*
 * Drives an editor screen for building, saving, loading and deleting custom units. Start fills
 * five equipment list views, each headed by a "None" entry with id -1. It also wires the input
 * fields and sliders, and re-dresses the preview model in currentUnit whenever a list selection
 * changes. Saving serializes a CustomUnitData to "<index>.xml" under
 * GameManager.CustomUnitSavePath and renders blue and red PNG icons of the preview. Loading reads
 * the .xml files back into customUnits, which the list view draws through CustomUnitItemData. Row
 * buttons call back through the static Instance, which Awake sets.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Linq;
using System;

public class CustomUnitCreator : MonoBehaviour {
    public UI_ListView customUnitsListView;

    public InputField nameInputField;
    public InputField descriptionInputField;
    public InputField healthInputField;
    public Slider followDistanceSlider;
    public Slider attackDistanceSlider;
    public ToggleButtonSwitch equipmentSwitch;
    /// <summary>
    /// Indexed in step with equipmentSwitch.SelectedIndex; only the panel at the selected index is
    /// kept active.
    /// </summary>
    public GameObject[] panels;
    /// <summary>
    /// Order matters: 0 weapons (primary and secondary), 1 shields, 2 helmets, 3 chest plates, 4
    /// arm plates, the same order in which UnitEquipmentData is built from them.
    /// </summary>
    public UI_ListView[] listViews;

    public Button saveAsNewButton;

    /// <summary>
    /// Equipment ids of the current selection, rebuilt on every pick and stored as the saved unit's
    /// data.
    /// </summary>
    private UnitEquipment.UnitEquipmentData currentData;

    public GameObject currentUnit;

    /// <summary>
    /// In-memory copy of the saved units; their index fields, not their list positions, name the
    /// files on disk.
    /// </summary>
    private List<CustomUnitData> customUnits = new List<CustomUnitData>();

    /// <summary>
    /// Whether the last picked weapon was a ModernWeapon; slider values are reset only when the
    /// weapon kind changes. It starts true, so the first melee pick applies the melee defaults.
    /// </summary>
    private bool lastWasModernWeapon = true;

    private static CustomUnitCreator instance;
    public static CustomUnitCreator Instance {
        get {
            return instance;
        }
    }

    private void Awake() {
        instance = this;

        GameManager.SimulateCustomBattleEditor();
    }

    // Use this for initialization
    void Start () {
        GameManager.SimulateCustomBattleEditor();

        currentUnit.GetComponent<UnitEquipment>().data = new UnitEquipment.UnitEquipmentData();
        UnitArmorizer.ArmorizeUnit(currentUnit);

        // Clamps health on end of edit: empty becomes 100, zero or less becomes 1, above 500
        // becomes 500, so "750" turns into "500". Text that is not a whole number makes int.Parse
        // throw, and the text is left as typed.
        healthInputField.onEndEdit.AddListener(a => {
            if(healthInputField.text == null || healthInputField.text == string.Empty) {
                healthInputField.text = "100";
            }else {
                int health = int.Parse(healthInputField.text);
                if(health <= 0) {
                    healthInputField.text = "1";
                }else if(health > 500) {
                    healthInputField.text = "500";
                }
            }
        });

        // Shows only the panel whose index matches the selected tab.
        equipmentSwitch.onValueChanged += () => {
            for(int i = 0; i < panels.Length; i++) {
                if(i == equipmentSwitch.SelectedIndex) {
                    panels[i].SetActive(true);
                }else {
                    panels[i].SetActive(false);
                }
            }
        };

        // A name is required. A name exactly equal (case-sensitive) to a loaded unit's name asks
        // to overwrite that unit's index, using only the first match. Otherwise the unit is saved
        // under the next free index.
        saveAsNewButton.onClick.AddListener(() => {
            if(string.IsNullOrEmpty(nameInputField.text)) {
                MessageSystem.Instance.ShowMessage("Please enter a unit name to save the current unit!", 3f);
                return;
            }
            for(int i = 0; i < customUnits.Count; i++) {
                if(customUnits[i].name == nameInputField.text) {
                    int index = customUnits[i].index;
                    QuestionPanel.Instance.Show("Warning", "A unit with the same name already exists. Do you want to overwrite it?", "Yes", "No", () => { OverwriteUnit(index); }, () => { });
                    return;
                }
            }
            SaveCurrentUnit();
        });

        // Keeps attack distance no greater than follow distance: lowering follow below attack
        // drags attack down with it. The setter fires the other listener, whose condition is then
        // false, so the two do not loop.
        followDistanceSlider.onValueChanged.AddListener(a => {
            if(attackDistanceSlider.value > followDistanceSlider.value) {
                attackDistanceSlider.value = followDistanceSlider.value;
            }
        });

        // Raising attack past follow drags follow up; for example, follow 20 with attack moved to
        // 25 gives follow 25.
        attackDistanceSlider.onValueChanged.AddListener(a => {
            if(followDistanceSlider.value < attackDistanceSlider.value) {
                followDistanceSlider.value = attackDistanceSlider.value;
            }
        });

        currentData = new UnitEquipment.UnitEquipmentData();

        // A single "None" entry (id -1, era All) is put at the head of every list, so data[0] is
        // always "None".
        List<EquipmentDatabase.ED_Object> noneList = new List<EquipmentDatabase.ED_Object> {
            new EquipmentDatabase.ED_Object() {
                era = Unit.UnitEra.All,
                description = string.Empty,
                icon = Resources.Load<Sprite>("UI/None"),
                id = -1,
                name = "None",
                prefab = null
            }
        };

        listViews[0].SetData(EquipmentPanel.GetListViewDataFromDatabaseObjects(noneList.ToArray()));

        List<EquipmentDatabase.ED_Object> list = GameManager.equipmentDatabase.objects.Where(n => n.type == EquipmentDatabase.EquipmentType.PrimaryWeapon || n.type == EquipmentDatabase.EquipmentType.SecondaryWeapon).ToList();
        list = noneList.Concat(list != null && list.Count != 0 ? list : new List<EquipmentDatabase.ED_Object>()).ToList();
        listViews[0].SetData(EquipmentPanel.GetListViewDataFromDatabaseObjects(list.ToArray()));
        // Starts on "None"; this and the selections below happen before onItemSelected is
        // subscribed, so they do not dress the model.
        listViews[0].SelectItem(listViews[0].data[0]);

        list = GameManager.equipmentDatabase.objects.Where(n => n.type == EquipmentDatabase.EquipmentType.Shield).ToList();
        list = noneList.Concat(list != null && list.Count != 0 ? list : new List<EquipmentDatabase.ED_Object>()).ToList();
        listViews[1].SetData(EquipmentPanel.GetListViewDataFromDatabaseObjects(list.ToArray()));
        listViews[1].SelectItem(listViews[1].data[0]);

        list = GameManager.equipmentDatabase.objects.Where(n => n.type == EquipmentDatabase.EquipmentType.Helmet).ToList();
        list = noneList.Concat(list != null && list.Count != 0 ? list : new List<EquipmentDatabase.ED_Object>()).ToList();
        listViews[2].SetData(EquipmentPanel.GetListViewDataFromDatabaseObjects(list.ToArray()));
        listViews[2].SelectItem(listViews[2].data[0]);

        list = GameManager.equipmentDatabase.objects.Where(n => n.type == EquipmentDatabase.EquipmentType.ChestPlate).ToList();
        list = noneList.Concat(list != null && list.Count != 0 ? list : new List<EquipmentDatabase.ED_Object>()).ToList();
        listViews[3].SetData(EquipmentPanel.GetListViewDataFromDatabaseObjects(list.ToArray()));
        listViews[3].SelectItem(listViews[3].data[0]);

        list = GameManager.equipmentDatabase.objects.Where(n => n.type == EquipmentDatabase.EquipmentType.ArmPlate).ToList();
        list = noneList.Concat(list != null && list.Count != 0 ? list : new List<EquipmentDatabase.ED_Object>()).ToList();
        listViews[4].SetData(EquipmentPanel.GetListViewDataFromDatabaseObjects(list.ToArray()));
        listViews[4].SelectItem(listViews[4].data[0]);

        // Each list's handler rebuilds currentData from all five selections, which relies on every
        // list already having a selection from the steps above.
        for (int i = 0; i < listViews.Length; i++) {
            listViews[i].onItemSelected += data => {
                currentData = new UnitEquipment.UnitEquipmentData(((EquipmentPanel.EquipmentPanelItemData)listViews[0].SelectedItemData).item.id, ((EquipmentPanel.EquipmentPanelItemData)listViews[1].SelectedItemData).item.id, ((EquipmentPanel.EquipmentPanelItemData)listViews[2].SelectedItemData).item.id, ((EquipmentPanel.EquipmentPanelItemData)listViews[3].SelectedItemData).item.id, ((EquipmentPanel.EquipmentPanelItemData)listViews[4].SelectedItemData).item.id);
                if(currentUnit != null) {
                    currentUnit.GetComponent<UnitEquipment>().data = currentData;
                    UnitArmorizer.ArmorizeUnit(currentUnit);

                    // The weapon kind sets the attack range. A ModernWeapon gets a maximum of 50,
                    // and a switch from melee sets both sliders to 30. Anything else gets a
                    // maximum of 3, and a switch from a modern weapon sets attack 2 and follow 20;
                    // for example, a pistol followed by a sword gives max 3, attack 2, follow 20.
                    // If no item or no prefab is found, the range and values stay as they were.
                    EquipmentDatabase.ED_Object item = GameManager.equipmentDatabase.GetEquipment(currentData.weaponId);
                    if(item != null && item.prefab != null) {
                        if(item.prefab.GetComponent<ModernWeapon>() != null) {
                            attackDistanceSlider.maxValue = 50f;
                            if(!lastWasModernWeapon) {
                                attackDistanceSlider.value = 30f;
                                followDistanceSlider.value = 30f;
                                lastWasModernWeapon = true;
                            }
                        } else {
                            attackDistanceSlider.maxValue = 3f;
                            if(lastWasModernWeapon) {
                                attackDistanceSlider.value = 2f;
                                followDistanceSlider.value = 20f;
                                lastWasModernWeapon = false;
                            }
                        }
                    }
                }
            };
        }

        // Leaves only panel 0 visible at start.
        for (int i = 0; i < panels.Length; i++) {
            if (i != 0) {
                panels[i].SetActive(false);
            }
        }

        LoadCustomUnits();
        DrawCustomUnitList();
    }

    /// <summary>
    /// Same rebuild as the selection handler but without the slider adjustments; LoadUnit uses it
    /// after setting all five lists.
    /// </summary>
    private void UpdateCurrentUnit() {
        currentData = new UnitEquipment.UnitEquipmentData(((EquipmentPanel.EquipmentPanelItemData)listViews[0].SelectedItemData).item.id, ((EquipmentPanel.EquipmentPanelItemData)listViews[1].SelectedItemData).item.id, ((EquipmentPanel.EquipmentPanelItemData)listViews[2].SelectedItemData).item.id, ((EquipmentPanel.EquipmentPanelItemData)listViews[3].SelectedItemData).item.id, ((EquipmentPanel.EquipmentPanelItemData)listViews[4].SelectedItemData).item.id);
        currentUnit.GetComponent<UnitEquipment>().data = currentData;
        UnitArmorizer.ArmorizeUnit(currentUnit);
    }

    /// <summary>
    /// When the save folder is missing, this logs and keeps the current list instead of calling
    /// LoadAllCustomUnits, whose Directory.GetFiles would throw.
    /// </summary>
    private void LoadCustomUnits() {
        if(!Directory.Exists(GameManager.CustomUnitSavePath)) {
            print("Custom unit save path doesn't exist!");
            return;
        }
        customUnits.Clear();
        customUnits = LoadAllCustomUnits();
    }

    /// <summary>
    /// Reads every file whose path contains ".xml", deserializes it with external resolution turned
    /// off (XmlResolver null), and loads its icons. A file that fails is logged and skipped, so one
    /// bad file does not stop the rest.
    /// </summary>
    public static List<CustomUnitData> LoadAllCustomUnits() {
        List<CustomUnitData> customUnits = new List<CustomUnitData>();

        foreach(string file in Directory.GetFiles(GameManager.CustomUnitSavePath)) {
            if(file.Contains(".xml")) {
                try {
                    CustomUnitData unit = null;
                    XmlSerializer serializer = new XmlSerializer(typeof(CustomUnitData));
                    using (StreamReader reader = new StreamReader(file)) {
                        unit = (CustomUnitData)serializer.Deserialize(XmlReader.Create(reader, new XmlReaderSettings { XmlResolver = null }));
                    }
                    unit.LoadIcons();
                    customUnits.Add(unit);
                }catch(Exception ex) {
                    print(ex.Message + ex.StackTrace);
                }
            }
        }
        return customUnits;
    }
    
    /// <summary>
    /// Rebuilds the whole list view from customUnits in list order.
    /// </summary>
    private void DrawCustomUnitList() {
        List<UI_ListView.UI_ListViewItemData> itemData = new List<UI_ListView.UI_ListViewItemData>();
        for (int i = 0; i < customUnits.Count; i++) {
            itemData.Add(new CustomUnitItemData(customUnits[i]));
        }
        customUnitsListView.SetData(itemData);
    }

    /// <summary>
    /// An index of -1 means a new unit. It takes the smallest non-negative index that no loaded
    /// unit uses; with indices 0, 1 and 3 taken it picks 2. The search stops at 100000, and if
    /// every index were taken, index would stay -1.
    /// </summary>
    private void SaveCurrentUnit(int index = -1) {
        if(index == -1) {
            for(int i = 0; i < 100000; i++) {
                bool canUse = true;
                for(int j = 0; j < customUnits.Count; j++) {
                    if(customUnits[j].index == i) {
                        canUse = false;
                    }
                }
                if(canUse) {
                    index = i;
                    break;
                }
            }
        }
        // The unit is read before the file is opened, so a health that cannot be parsed leaves an
        // overwritten file as it was; it is read before ResetAll runs, because
        // GetCurrentCustomUnitData and the icons read the current fields and model.
        CustomUnitData unitData = GetCurrentCustomUnitData(index);
        // The path is plain concatenation, so index 2 gives CustomUnitSavePath + "2.xml". An
        // existing file of that name is replaced.
        using (TextWriter writer = new StreamWriter((GameManager.CustomUnitSavePath + index + ".xml"))) {
            XmlSerializer serializer = new XmlSerializer(typeof(CustomUnitData));
            serializer.Serialize(writer, unitData);
            // Blue is rendered first, then red; each call puts the body material back to the
            // unit's own team afterwards.
            CreateCurrentIcon(index, Unit.UnitType.Blue);
            CreateCurrentIcon(index, Unit.UnitType.Red);
            MessageSystem.Instance.ShowMessage("Saved unit \"" + nameInputField.text + "\"", 3f);
            ResetAll();
        }
        // Reloads from disk so the list shows the new file together with its fresh icons.
        LoadCustomUnits();
        DrawCustomUnitList();
    }
    /// <summary>
    /// Public entry point for the row buttons and the name-conflict dialog; reusing the given index
    /// replaces that unit's xml and icons.
    /// </summary>
    public void OverwriteUnit(int index) {
        SaveCurrentUnit(index);
    }

    /// <summary>
    /// Returns the editor to defaults that match a melee or "None" weapon: attack 2, follow 20,
    /// lastWasModernWeapon false, and "None" in every list.
    /// </summary>
    private void ResetAll() {
        nameInputField.text = string.Empty;
        descriptionInputField.text = string.Empty;
        healthInputField.text = "100";
        for (int i = 0; i < listViews.Length; i++) {
            listViews[i].SelectItem(listViews[i].data[0]);
        }
        equipmentSwitch.SelectedIndex = 0;
        attackDistanceSlider.value = 2f;
        followDistanceSlider.value = 20f;
        lastWasModernWeapon = false;
        currentData = new UnitEquipment.UnitEquipmentData();
        currentUnit.GetComponent<UnitEquipment>().data = currentData;
        UnitArmorizer.ArmorizeUnit(currentUnit);

    }

    /// <summary>
    /// Removes the xml and both PNGs when present, then drops the entry from memory without
    /// rereading the folder. If no loaded unit has this index, FirstOrDefault yields null and
    /// nothing is removed.
    /// </summary>
    public void DeleteUnit(int index) {
        if(File.Exists(GameManager.CustomUnitSavePath + index + ".xml")) {
            File.Delete(GameManager.CustomUnitSavePath + index + ".xml");
        }
        if (File.Exists(GameManager.CustomUnitSavePath + "CustomUnit_" + index + "[Blue].png")) {
            File.Delete(GameManager.CustomUnitSavePath + "CustomUnit_" + index + "[Blue].png");
        }
        if (File.Exists(GameManager.CustomUnitSavePath + "CustomUnit_" + index + "[Red].png")) {
            File.Delete(GameManager.CustomUnitSavePath + "CustomUnit_" + index + "[Red].png");
        }
        customUnits.Remove(customUnits.FirstOrDefault(n => n.index == index));
        DrawCustomUnitList();
    }
    
    /// <summary>
    /// The argument is the unit's saved index, turned here into its position in customUnits; an
    /// unknown index does nothing.
    /// </summary>
    public void LoadUnit(int index) {
        index = customUnits.FindIndex(n => n.index == index);
        if(index < 0) {
            return;
        }
        nameInputField.text = customUnits[index].name;
        descriptionInputField.text = customUnits[index].description;
        healthInputField.text = customUnits[index].additionalData.health.ToString();
        // The weapon is picked as a click would, so the weapon-kind handler sets the attack maximum
        // and the kind for later picks; a saved id no longer in the database picks "None" (0).
        listViews[0].ItemClicked(Math.Max(0, listViews[0].data.FindIndex(n => ((EquipmentPanel.EquipmentPanelItemData)n).item.id == customUnits[index].data.weaponId)));
        // The other lists are matched by equipment id.
        listViews[1].SelectItem(listViews[1].data.FirstOrDefault(n => ((EquipmentPanel.EquipmentPanelItemData)n).item.id == customUnits[index].data.shieldId));
        listViews[2].SelectItem(listViews[2].data.FirstOrDefault(n => ((EquipmentPanel.EquipmentPanelItemData)n).item.id == customUnits[index].data.helmetId));
        listViews[3].SelectItem(listViews[3].data.FirstOrDefault(n => ((EquipmentPanel.EquipmentPanelItemData)n).item.id == customUnits[index].data.chestPlateId));
        listViews[4].SelectItem(listViews[4].data.FirstOrDefault(n => ((EquipmentPanel.EquipmentPanelItemData)n).item.id == customUnits[index].data.armPlateId));
        // Follow is set before attack because of the coupling listeners. With a saved follow of 20
        // and attack of 2 while attack currently reads 30, setting follow to 20 first pulls attack
        // to 20, and attack is then set to 2. Attack is also bounded by the maximum that the
        // weapon click set.
        followDistanceSlider.value = customUnits[index].additionalData.followDistance;
        attackDistanceSlider.value = customUnits[index].additionalData.attackDistance;
        // Applies the whole loaded equipment, as the weapon's handler ran before the other lists
        // were set.
        UpdateCurrentUnit();
    }

    /// <summary>
    /// Builds the saved record from the current fields; health goes through int.Parse and is stored
    /// as a float.
    /// </summary>
    private CustomUnitData GetCurrentCustomUnitData(int index) {
        return new CustomUnitData {
            name = nameInputField.text,
            index = index,
            description = descriptionInputField.text,
            data = currentData,
            additionalData = new CustomUnitData.AdditionalData(followDistanceSlider.value, attackDistanceSlider.value, (int.Parse(healthInputField.text)))
        };
    }

    /// <summary>
    /// Temporarily dresses the preview in the requested team's body material, and swaps shield
    /// materials whose names contain "Color", "Red" or "Blue" for that team's shield material. It
    /// then renders a 512x512 transparent picture from IconGenerator's camera pose, writes
    /// "CustomUnit_&lt;index&gt;[Blue].png" or "[Red].png", and restores the body material.
    /// </summary>
    private void CreateCurrentIcon(int index, Unit.UnitType type) {
        Unit.UnitType oldType = currentUnit.GetComponent<Unit>().unitType;
        if(type != oldType) {
            foreach(SkinnedMeshRenderer skinnedRenderer in currentUnit.GetComponentsInChildren<SkinnedMeshRenderer>()) {
                skinnedRenderer.sharedMaterial = type == Unit.UnitType.Blue ? GameManager.BlueUnitMaterial : GameManager.RedUnitMaterial;
            }
        }
        Shield currentShield = currentUnit.GetComponentInChildren<Shield>();
        if(currentShield != null) {
            Material[] mats = currentShield.GetComponent<Renderer>().sharedMaterials;
            for (int i = 0; i < mats.Length; i++) {
                if(mats[i].name.Contains("Color") || mats[i].name.Contains("Red") || mats[i].name.Contains("Blue")) {
                    if(type == Unit.UnitType.Blue) {
                        mats[i] = GameManager.BlueShieldMaterial;
                    }else if(type == Unit.UnitType.Red) {
                        mats[i] = GameManager.RedShieldMaterial;
                    }
                }
            }
            currentShield.GetComponent<Renderer>().sharedMaterials = mats;
        }

        GameObject cam = Instantiate(Resources.Load<GameObject>("Prefabs/CameraSettings/Main Camera"));
        Camera currentCamera = cam.GetComponent<Camera>();
        currentCamera.transform.position = IconGenerator.cameraPosition;
        currentCamera.transform.rotation = Quaternion.Euler(IconGenerator.cameraRotation);
        // Only these layers appear in the icon.
        currentCamera.cullingMask = LayerMask.GetMask("Default", "Character_ArmatureCollider", "Character_MovementCollider", "Weapon_HelpCollider", "Shield_Layer", "Armor");
        // Zero alpha with a solid-colour clear leaves the background transparent in the ARGB32
        // PNG.
        currentCamera.backgroundColor = new Color(0f, 0f, 0f, 0f);
        currentCamera.clearFlags = CameraClearFlags.SolidColor;
        RenderTexture currentTexture = new RenderTexture(512, 512, 24);
        currentTexture.anisoLevel = 4;
        currentTexture.antiAliasing = 2;
        currentCamera.targetTexture = currentTexture;
        currentCamera.Render();
        // ReadPixels reads from the active RenderTexture, so it is made active just for the read
        // and cleared afterwards.
        RenderTexture.active = currentTexture;
        Texture2D texture = new Texture2D(512, 512, TextureFormat.ARGB32, false);
        texture.ReadPixels(new Rect(0, 0, 512, 512), 0, 0);
        RenderTexture.active = null;
        currentCamera.targetTexture = null;
        Destroy(currentTexture);
        byte[] bytes = texture.EncodeToPNG();
        Destroy(texture);
        File.WriteAllBytes(GameManager.CustomUnitSavePath + "CustomUnit_" + index + (type == Unit.UnitType.Blue ? "[Blue]" : "[Red]") + ".png", bytes);
        Destroy(currentCamera.gameObject);

        if (type != oldType) {
            foreach (SkinnedMeshRenderer skinnedRenderer in currentUnit.GetComponentsInChildren<SkinnedMeshRenderer>()) {
                skinnedRenderer.sharedMaterial = oldType == Unit.UnitType.Blue ? GameManager.BlueUnitMaterial : GameManager.RedUnitMaterial;
            }
        }
    }

    /// <summary>
    /// Serialized as XML from its public fields; the two sprites are excluded and rebuilt by
    /// LoadIcons.
    /// </summary>
    [Serializable]
    public class CustomUnitData {
        public string name;
        public int index;
        public string description;
        public UnitEquipment.UnitEquipmentData data;
        public AdditionalData additionalData;
        
        [XmlIgnore]
        public Sprite blueIcon;
        [XmlIgnore]
        public Sprite redIcon;

        /// <summary>
        /// Each PNG is loaded into its own 512x512 sprite with a centred pivot. A missing or
        /// unreadable file leaves that icon null, because its exception is swallowed.
        /// </summary>
        public void LoadIcons() {
            if (!Directory.Exists(GameManager.CustomUnitSavePath)) {
                print("Custom unit save path doesn't exist![Tried to load icons]");
                return;
            }
            try {
                Sprite sprite = new Sprite();
                Texture2D tex = new Texture2D(512, 512);
                tex.LoadImage(File.ReadAllBytes(GameManager.CustomUnitSavePath + "/CustomUnit_" + index + "[Red].png"));
                sprite = Sprite.Create(tex, new Rect(0f, 0f, 512f, 512f), new Vector2(0.5f, 0.5f));

                redIcon = sprite;
            }catch { }
            try {
                Sprite sprite = new Sprite();
                Texture2D tex = new Texture2D(512, 512);
                tex.LoadImage(File.ReadAllBytes(GameManager.CustomUnitSavePath + "CustomUnit_" + index + "[Blue].png"));
                sprite = Sprite.Create(tex, new Rect(0f, 0f, 512f, 512f), new Vector2(0.5f, 0.5f));

                blueIcon = sprite;
            }
            catch { }
        }

        /// <summary>
        /// Health is held as a float here, though the editor treats it as a whole number.
        /// </summary>
        [Serializable]
        public class AdditionalData {
            public float followDistance;
            public float attackDistance;
            public float health;

            public AdditionalData(float followDistance, float attackDistance, float health) {
                this.followDistance = followDistance;
                this.attackDistance = attackDistance;
                this.health = health;
            }

            /// <summary>
            /// Parameterless constructor used by XmlSerializer.
            /// </summary>
            public AdditionalData() { }
        }
    }

    /// <summary>
    /// Binds one saved unit to a row of the custom unit list.
    /// </summary>
    public class CustomUnitItemData : UI_ListView.UI_ListViewItemData {
        public CustomUnitData data;
        public CustomUnitItemData(CustomUnitData data) : base() {
            this.data = data;
        }

        public CustomUnitItemData() : base() { }
        /// <summary>
        /// Shows the icon for the player's team from Settings.playerType. Listeners are cleared
        /// before being added so that redrawing a row does not stack handlers; each button reaches
        /// the editor through Instance with the unit's saved index.
        /// </summary>
        public override void DrawItem(UI_ListViewItem item, bool isSelected) {
            ((CustomUnitItem)item).nameText.text = data.name;
            ((CustomUnitItem)item).descriptionText.text = data.description;
            ((CustomUnitItem)item).iconImage.sprite = Settings.playerType == Unit.UnitType.Blue ? data.blueIcon : data.redIcon;
            ((CustomUnitItem)item).deleteButton.onClick.RemoveAllListeners();
            ((CustomUnitItem)item).deleteButton.onClick.AddListener(() => {
                QuestionPanel.Instance.Show("Warning", "Do you really want to delete this unit?", "Yes", "No", () => { CustomUnitCreator.Instance.DeleteUnit(data.index); }, () => { });
            });
            ((CustomUnitItem)item).overwriteButton.onClick.RemoveAllListeners();
            ((CustomUnitItem)item).overwriteButton.onClick.AddListener(() => {
                QuestionPanel.Instance.Show("Warning", "Do you really want to overwrite this unit?", "Yes", "No", () => { CustomUnitCreator.Instance.OverwriteUnit(data.index); }, () => { });
            });
            ((CustomUnitItem)item).loadButton.onClick.RemoveAllListeners();
            ((CustomUnitItem)item).loadButton.onClick.AddListener(() => {
                CustomUnitCreator.Instance.LoadUnit(data.index);
            });
        }
    }
}
