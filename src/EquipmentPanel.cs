/*
 * Builds an equipment picker with seven list views (primary, secondary, shield, support, helmet,
 * chest plate, arm plate), two mount toggles and a siege weapon dropdown. Awake fills each list
 * once from GameManager.equipmentDatabase, puts a shared "None" entry with id -1 first in each
 * list, and wires every control. Filter controls rebuild the visible lists through GetFilteredList
 * and then reselect the previous choices by id. UpdatePlayer stores a pick in the slot given by
 * categorySwitch and raises onEquipmentChanged. CurrentData turns the picks into ids in a
 * serializable EquipmentPanelData, and Init restores a panel from such a snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Equipment panel for multiple usages are aggregated here
/// </summary>
public class EquipmentPanel : MonoBehaviour
{
    /// <summary>
    /// Raised after any list selection, mount toggle or siege dropdown change; it is null with no
    /// subscribers, so every raise checks for null first.
    /// </summary>
    public event OnEquipmentChanged onEquipmentChanged; public delegate void OnEquipmentChanged();

    public ToggleButtonSwitch categorySwitch;
    public GameObject[] categoryPanels;
    public UI_ListView primaryWeaponScrollView;
    public UI_ListView secondaryWeaponScrollView;
    public UI_ListView shieldScrollView;
    public UI_ListView supportScrollView;
    public UI_ListView helmetScrollView;
    public UI_ListView chestPlateScrollView;
    public UI_ListView armPlateScrollView;
    public Toggle useHorseToggle;
    public Toggle useElephantToggle;
    public Dropdown siegeWeaponDropdown;

    /// <summary>
    /// Source sequences per category, each starting with the "None" object; only Awake uses them,
    /// to build the item lists below.
    /// </summary>
    private IEnumerable<EquipmentDatabase.ED_Object> primaryWeapons, secondaryWeapons, shields, supports, helmets, chestPlates, armPlates;
    /// <summary>
    /// Complete, unfiltered item lists built once in Awake; filtering always starts from these, so
    /// items hidden by one filter come back when it is relaxed.
    /// </summary>
    private List<UI_ListView.UI_ListViewItemData> primaryWeaponItems, secondaryWeaponItems, shieldItems, supportItems, helmetItems, chestPlateItems, armPlateItems;
    /// <summary>
    /// Last picked item per category, or null if nothing is picked; CurrentData turns null into id
    /// -1, the same id as the "None" entry.
    /// </summary>
    private EquipmentPanelItemData selectedPrimaryWeapon, selectedSecondaryWeapon, selectedShield, selectedSupport, selectedHelmet, selectedChestPlate, selectedArmPlate;

    [Header("FilterPanel")]
    public Button filterButton;
    public RectTransform filterPanel;
    public EnumDropdown eraEnumDropdown;
    public InputField searchInputField;
    public Toggle rangedWeaponsToggle;
    public Toggle meleeWeaponsToggle;
    public Toggle sharpWeaponsToggle;
    public Toggle bluntWeaponsToggle;
    /// <summary>
    /// Target x for the sliding filter panel: -100 is hidden and 100 is shown. The button handler
    /// sets it, and Update moves the panel toward it each frame.
    /// </summary>
    private float targetFilterPanelPosX = -100.0f;

    /// <summary>
    /// The current data used in this panel
    /// </summary>
    public EquipmentPanelData CurrentData { get { return new EquipmentPanelData(selectedPrimaryWeapon == null ? -1 : selectedPrimaryWeapon.item.id, 
                                                                  selectedSecondaryWeapon == null ? -1 : selectedSecondaryWeapon.item.id, 
                                                                  selectedShield == null ? -1 : selectedShield.item.id, 
                                                                  selectedSupport == null ? -1 : selectedSupport.item.id,
                                                                  selectedHelmet == null ? -1 : selectedHelmet.item.id,
                                                                  selectedChestPlate == null ? -1 : selectedChestPlate.item.id, 
                                                                  selectedArmPlate == null ? -1 : selectedArmPlate.item.id, 
                                                                  useHorseToggle.isOn, 
                                                                  useElephantToggle.isOn,
                                                                  siegeWeaponDropdown.value); } }
    
    /// <summary>
    /// Loads and returns the prefab of the selected dropdown index
    /// </summary>
    public static GameObject GetSiegeWeapon(int index)
    {
        // The index follows the siege dropdown's option order. 0 means no siege weapon, 1 to 6
        // load a prefab from Resources, and any other value logs a message and returns null.
        switch (index)
        {
            case 0: return null;
            case 1: return (GameObject)Resources.Load("SiegeWeapons/CatapultPrefab", typeof(GameObject));
            case 2: return (GameObject)Resources.Load("SiegeWeapons/BallistaPrefab", typeof(GameObject));
            case 3: return (GameObject)Resources.Load("SiegeWeapons/HwachaPrefab", typeof(GameObject));
            case 4: return (GameObject)Resources.Load("SiegeWeapons/MortarPrefab", typeof(GameObject));
            case 5: return (GameObject)Resources.Load("SiegeWeapons/BallSiegeWeaponPrefab", typeof(GameObject));
            case 6: return (GameObject)Resources.Load("SiegeWeapons/SiegeShieldPrefab", typeof(GameObject));
            default: print("Switch label missing"); return null;
        }
    }

    /// <summary>
    /// Intializing data etc.
    /// </summary>
    void Awake()
    {
        // NONE ITEM for weapons, shields
        EquipmentDatabase.ED_Object none = new EquipmentDatabase.ED_Object()
        {
            era = Unit.UnitEra.All,
            description = string.Empty,
            icon = Resources.Load<Sprite>("UI/None"),
            id = -1,
            name = "None",
            prefab = null,
        };

        // The primary list takes both primary and secondary weapon types, as does the secondary
        // list below, so any weapon can go in either slot.
        primaryWeapons = GameManager.equipmentDatabase.objects
            .Where(n => n.type == EquipmentDatabase.EquipmentType.PrimaryWeapon || n.type == EquipmentDatabase.EquipmentType.SecondaryWeapon);
        // Prepending the shared "None" object makes it element 0 of every category, so the player
        // can always clear a slot.
        primaryWeapons = new EquipmentDatabase.ED_Object[] { none }.Concat(primaryWeapons ?? new EquipmentDatabase.ED_Object[0]);
        primaryWeaponItems = GetListViewDataFromDatabaseObjects(primaryWeapons);
        primaryWeaponScrollView.SetData(primaryWeaponItems);

        secondaryWeapons = GameManager.equipmentDatabase.objects
            .Where(n => n.type == EquipmentDatabase.EquipmentType.SecondaryWeapon || n.type == EquipmentDatabase.EquipmentType.PrimaryWeapon);
        secondaryWeapons = new EquipmentDatabase.ED_Object[] { none }.Concat(secondaryWeapons ?? new EquipmentDatabase.ED_Object[0]);
        secondaryWeaponItems = GetListViewDataFromDatabaseObjects(secondaryWeapons);
        secondaryWeaponScrollView.SetData(secondaryWeaponItems);

        shields = GameManager.equipmentDatabase.objects
            .Where(n => n.type == EquipmentDatabase.EquipmentType.Shield);
        shields = new EquipmentDatabase.ED_Object[] { none }.Concat(shields ?? new EquipmentDatabase.ED_Object[0]);
        shieldItems = GetListViewDataFromDatabaseObjects(shields);
        shieldScrollView.SetData(shieldItems);

        // The support category also collects grenades and Rpg items.
        supports = GameManager.equipmentDatabase.objects
            .Where(n => n.type == EquipmentDatabase.EquipmentType.Support || n.type == EquipmentDatabase.EquipmentType.Grenade || n.type == EquipmentDatabase.EquipmentType.Rpg);
        supports = new EquipmentDatabase.ED_Object[] { none }.Concat(supports ?? new EquipmentDatabase.ED_Object[0]);
        supportItems = GetListViewDataFromDatabaseObjects(supports);
        supportScrollView.SetData(supportItems);

        helmets = GameManager.equipmentDatabase.objects
            .Where(n => n.type == EquipmentDatabase.EquipmentType.Helmet);
        helmets = new EquipmentDatabase.ED_Object[] { none }.Concat(helmets ?? new EquipmentDatabase.ED_Object[0]);
        helmetItems = GetListViewDataFromDatabaseObjects(helmets);
        helmetScrollView.SetData(helmetItems);

        chestPlates = GameManager.equipmentDatabase.objects
            .Where(n => n.type == EquipmentDatabase.EquipmentType.ChestPlate);
        chestPlates = new EquipmentDatabase.ED_Object[] { none }.Concat(chestPlates ?? new EquipmentDatabase.ED_Object[0]);
        chestPlateItems = GetListViewDataFromDatabaseObjects(chestPlates);
        chestPlateScrollView.SetData(chestPlateItems);

        armPlates = GameManager.equipmentDatabase.objects
            .Where(n => n.type == EquipmentDatabase.EquipmentType.ArmPlate);
        armPlates = new EquipmentDatabase.ED_Object[] { none }.Concat(armPlates ?? new EquipmentDatabase.ED_Object[0]);
        armPlateItems = GetListViewDataFromDatabaseObjects(armPlates);
        armPlateScrollView.SetData(armPlateItems);

        // Categories
        categorySwitch.onValueChanged += delegate { categoryPanels.ToList().ForEach(n => n.SetActive(false)); categoryPanels[categorySwitch.SelectedIndex].SetActive(true); };

        // Listview items selected
        primaryWeaponScrollView.onItemSelected += UpdatePlayer;
        // All seven lists share UpdatePlayer. It picks the slot from categorySwitch.SelectedIndex,
        // not from which list raised the event, so the visible category must match the list being
        // clicked.
        secondaryWeaponScrollView.onItemSelected += UpdatePlayer;
        shieldScrollView.onItemSelected += UpdatePlayer;
        supportScrollView.onItemSelected += UpdatePlayer;
        helmetScrollView.onItemSelected += UpdatePlayer;
        chestPlateScrollView.onItemSelected += UpdatePlayer;
        armPlateScrollView.onItemSelected += UpdatePlayer;

        // Horse/Elephant/Siege
        useHorseToggle.onValueChanged.AddListener(delegate(bool a)
        {
            // Turning a mount on resets the siege dropdown to 0. The dropdown's own listener can
            // then raise onEquipmentChanged as well, so one click may raise the event twice.
            if (useHorseToggle.isOn) { siegeWeaponDropdown.value = 0; }
            if (onEquipmentChanged != null) { onEquipmentChanged(); }
        });
        useElephantToggle.onValueChanged.AddListener(delegate(bool a)
        {
            if (useElephantToggle.isOn) { siegeWeaponDropdown.value = 0; }
            if (onEquipmentChanged != null) { onEquipmentChanged(); }
        });
        siegeWeaponDropdown.onValueChanged.AddListener(delegate(int a)
        {
            // A nonzero siege weapon clears both mounts. The toggle listeners this triggers see
            // isOn false and leave the dropdown alone, so the handlers do not loop. Horse and
            // elephant can still both be on together.
            if (siegeWeaponDropdown.value != 0) { useHorseToggle.isOn = false; useElephantToggle.isOn = false; }
            if (onEquipmentChanged != null) { onEquipmentChanged(); }
        });

        // Filter panel
        filterPanel.anchoredPosition = new Vector2(-100.0f, filterPanel.anchoredPosition.y);
        // Opening activates the panel before Update animates it, because Update only moves an
        // active panel. Closing only changes the target, and Update deactivates the panel once it
        // has slid back.
        filterButton.onClick.AddListener(()=> 
        {
            // The target is only ever exactly -100 or 100, so "<= -99" just means the panel is
            // currently meant to be hidden.
            if (targetFilterPanelPosX <= -99.0f) { targetFilterPanelPosX = 100.0f; filterPanel.gameObject.SetActive(true); }
            else { targetFilterPanelPosX = -100.0f; }
        });
        // Every filter control rebuilds the lists with dontSelect false, so the current picks are
        // looked up again after each change.
        eraEnumDropdown.Dropdown.onValueChanged.AddListener(delegate(int a) { UpdateFilter(); });
        searchInputField.onValueChanged.AddListener(delegate(string a) { UpdateFilter(); });
        rangedWeaponsToggle.onValueChanged.AddListener(delegate(bool a) { UpdateFilter(); });
        meleeWeaponsToggle.onValueChanged.AddListener(delegate(bool a) { UpdateFilter(); });
        sharpWeaponsToggle.onValueChanged.AddListener(delegate(bool a) { UpdateFilter(); });
        bluntWeaponsToggle.onValueChanged.AddListener(delegate(bool a) { UpdateFilter(); });

        // Deselect the items, for better representation to the player at the end
        primaryWeaponScrollView.SelectItem(null);
        // The remaining lists are cleared the same way as the primary list above.
        secondaryWeaponScrollView.SelectItem(null);
        shieldScrollView.SelectItem(null);
        supportScrollView.SelectItem(null);
        helmetScrollView.SelectItem(null);
        chestPlateScrollView.SelectItem(null);
        armPlateScrollView.SelectItem(null);
    }

    /// <summary>
    /// Gets the ListViewItemData from a given database obj
    /// </summary>
    public static List<UI_ListView.UI_ListViewItemData> GetListViewDataFromDatabaseObjects(IEnumerable<EquipmentDatabase.ED_Object> objects)
    {
        // Makes one wrapper per object, in input order, so "None" stays first. An empty input
        // gives an empty list.
        List<UI_ListView.UI_ListViewItemData> itemData = new List<UI_ListView.UI_ListViewItemData>();
        foreach (EquipmentDatabase.ED_Object obj in objects) { itemData.Add(new EquipmentPanelItemData(obj)); }
        return itemData;
    }

    /// <summary>
    /// Updates current filters in the UI
    /// </summary>
    void UpdateFilter(bool dontSelect = false)
    {
        // The ids are captured before any list is replaced, so reselection afterwards uses the
        // picks as they were before filtering.
        EquipmentPanelData oldData = CurrentData;
        primaryWeaponScrollView.SetData(GetFilteredList(primaryWeaponItems));
        secondaryWeaponScrollView.SetData(GetFilteredList(secondaryWeaponItems));
        shieldScrollView.SetData(GetFilteredList(shieldItems));
        supportScrollView.SetData(GetFilteredList(supportItems));
        helmetScrollView.SetData(GetFilteredList(helmetItems));
        chestPlateScrollView.SetData(GetFilteredList(chestPlateItems));
        armPlateScrollView.SetData(GetFilteredList(armPlateItems));

        // Init passes true so it can select saved items itself instead of the previous picks.
        if (dontSelect) { return; }

        // Looks up ids in the full lists, not the filtered ones, so a picked item that is now
        // hidden is still passed to SelectItem. An id not found gives null. An old id of -1
        // matches the "None" entry in every list.
        primaryWeaponScrollView.SelectItem(primaryWeaponItems.FirstOrDefault(n => ((EquipmentPanelItemData)n).item.id == oldData.primaryWeaponId));
        secondaryWeaponScrollView.SelectItem(secondaryWeaponItems.FirstOrDefault(n => ((EquipmentPanelItemData)n).item.id == oldData.secondaryWeaponId));
        shieldScrollView.SelectItem(shieldItems.FirstOrDefault(n => ((EquipmentPanelItemData)n).item.id == oldData.shieldId));
        supportScrollView.SelectItem(supportItems.FirstOrDefault(n => ((EquipmentPanelItemData)n).item.id == oldData.supportId));
        helmetScrollView.SelectItem(helmetItems.FirstOrDefault(n => ((EquipmentPanelItemData)n).item.id == oldData.helmetId));
        chestPlateScrollView.SelectItem(chestPlateItems.FirstOrDefault(n => ((EquipmentPanelItemData)n).item.id == oldData.chestPlateId));
        armPlateScrollView.SelectItem(armPlateItems.FirstOrDefault(n => ((EquipmentPanelItemData)n).item.id == oldData.armPlateId));
    }

    /// <summary>
    /// Returns a filtered items list
    /// </summary>
    List<UI_ListView.UI_ListViewItemData> GetFilteredList(List<UI_ListView.UI_ListViewItemData> data)
    {
        // Decides weapon prefabs only. A null prefab or one without Weapon is rejected.
        // ModernWeapon is checked first and follows the ranged toggle. AncientWeapon needs the
        // melee toggle, then the sharp toggle if cutBodyParts is set, otherwise the blunt toggle.
        // Any other Weapon is rejected.
        System.Func<GameObject, bool> prefabAllowed = delegate(GameObject arg)
        {
            if (arg == null || arg.GetComponent<Weapon>() == null) { return false; }
            // Ranged weapons
            if (arg.GetComponent<ModernWeapon>() != null) { return rangedWeaponsToggle.isOn; }
            // Melee weapons
            else if (arg.GetComponent<AncientWeapon>() != null)
            {
                if (!meleeWeaponsToggle.isOn) { return false; }
                if (arg.GetComponent<AncientWeapon>().cutBodyParts) { return sharpWeaponsToggle.isOn; }
                else { return bluntWeaponsToggle.isOn; }
            }
            return false;
        };

        // "&&" binds tighter than "||", so "None" passes outright and every other item must pass
        // all three tests. The era test passes if the item's era is All, the dropdown is All, or
        // they match. The search is a case-insensitive substring test, so "sw" matches "Long
        // Sword". The prefab test applies only to primary, secondary and Rpg types; shields,
        // armor, support and grenades skip it.
        var items = data.Where(n =>
            // None item is always selectable
            ((EquipmentPanelItemData)n).item.id == -1 ||
            (((EquipmentPanelItemData)n).item.era == Unit.UnitEra.All || eraEnumDropdown.GetEnumValue<Unit.UnitEra>() == Unit.UnitEra.All || ((EquipmentPanelItemData)n).item.era == eraEnumDropdown.GetEnumValue<Unit.UnitEra>()) &&
            (String.IsNullOrEmpty(searchInputField.text) || ((EquipmentPanelItemData)n).item.name.ToLower().Contains(searchInputField.text.ToLower())) &&
            (!(((EquipmentPanelItemData)n).item.type == EquipmentDatabase.EquipmentType.SecondaryWeapon || ((EquipmentPanelItemData)n).item.type == EquipmentDatabase.EquipmentType.Rpg || ((EquipmentPanelItemData)n).item.type == EquipmentDatabase.EquipmentType.PrimaryWeapon) || prefabAllowed(((EquipmentPanelItemData)n).item.prefab)) // ignore all non weapon types
            );
        // Always returns a new list, empty when nothing matches. It holds at least "None" whenever
        // the source list does.
        return (items != null && items.Count() > 0 ? items.ToList() : new List<UI_ListView.UI_ListViewItemData>());
    }

    /// <summary>
    /// Resets the filter of this panel
    /// </summary>
    void ResetFilter()
    {
        // Restores the defaults: the era dropdown's start value, an empty search and all four
        // weapon toggles on. Any assignment that changes a control can run UpdateFilter through
        // the listeners set in Awake.
        eraEnumDropdown.SetDisplayValue(eraEnumDropdown.startValue);
        searchInputField.text = string.Empty;
        rangedWeaponsToggle.isOn = meleeWeaponsToggle.isOn = sharpWeaponsToggle.isOn = bluntWeaponsToggle.isOn = true;
    }

    /// <summary>
    /// Animations, hiding
    /// </summary>
    void Update()
    {
        // The animation runs only while the panel is active, so a hidden panel costs nothing per
        // frame.
        if (filterPanel.gameObject.activeInHierarchy)
        {
            // Moves x toward the target with a step of Time.deltaTime * 7.5. The y position is
            // kept as it is.
            filterPanel.anchoredPosition = new Vector2(Mathp.Lerp(filterPanel.anchoredPosition.x, targetFilterPanelPosX, Time.deltaTime * 7.5f), filterPanel.anchoredPosition.y);
            // The test runs after the move. When the panel opens, the first step toward 100 lifts
            // x above -99 before it is checked. When it closes, the panel is turned off as soon as
            // it gets near -100.
            if (filterPanel.anchoredPosition.x <= -99.0f) { filterPanel.gameObject.SetActive(false); }
        }
    }

    /// <summary>
    /// Intializes the gui with a given data - to load saved data
    /// </summary>
    public void Init(EquipmentPanelData playerData)
    {
        // Filters are cleared and the lists rebuilt without reselection, so every saved item is
        // visible and selectable.
        ResetFilter();
        UpdateFilter(true);

        // Reuses the button's toggle logic. With the target at 100, this sets it to -100, and
        // Update slides the panel out and deactivates it.
        if (filterPanel.gameObject.activeInHierarchy) { filterButton.onClick.Invoke(); }

        // With null, the current picks and mount settings stay as they are; only the filters are
        // reset.
        if (playerData != null)
        {
            // Saved ids are matched against the full item lists. An id no longer in the database
            // gives null.
            primaryWeaponScrollView.SelectItem(primaryWeaponItems.FirstOrDefault(n => ((EquipmentPanelItemData)n).item.id == playerData.primaryWeaponId));
            secondaryWeaponScrollView.SelectItem(secondaryWeaponItems.FirstOrDefault(n => ((EquipmentPanelItemData)n).item.id == playerData.secondaryWeaponId));
            shieldScrollView.SelectItem(shieldItems.FirstOrDefault(n => ((EquipmentPanelItemData)n).item.id == playerData.shieldId));
            supportScrollView.SelectItem(supportItems.FirstOrDefault(n => ((EquipmentPanelItemData)n).item.id == playerData.supportId));
            helmetScrollView.SelectItem(helmetItems.FirstOrDefault(n => ((EquipmentPanelItemData)n).item.id == playerData.helmetId));
            chestPlateScrollView.SelectItem(chestPlateItems.FirstOrDefault(n => ((EquipmentPanelItemData)n).item.id == playerData.chestPlateId));
            armPlateScrollView.SelectItem(armPlateItems.FirstOrDefault(n => ((EquipmentPanelItemData)n).item.id == playerData.armPlateId));

            // Copies each list's reported selection into the selected fields directly. This way
            // the saved picks do not depend on categorySwitch, which UpdatePlayer would use to
            // route them.
            LoadDataFromCurrentListViewState();

            // Mounts are set before the siege value. A saved nonzero siege weapon then clears them
            // again through its listener, which matches the rule kept by the handlers in Awake.
            useHorseToggle.isOn = playerData.horse;
            useElephantToggle.isOn = playerData.elephant;
            siegeWeaponDropdown.value = playerData.siegeWeapon;
        }
    }

    /// <summary>
    /// Loads a ListViewItemData into the selected data 
    /// </summary>
    void LoadDataFromCurrentListViewState()
    {
        // The null check keeps the cast from running on no selection. The cast expects every list
        // item to be an EquipmentPanelItemData, which holds for lists built here.
        selectedPrimaryWeapon = primaryWeaponScrollView.SelectedItemData == null ? null : (EquipmentPanelItemData)primaryWeaponScrollView.SelectedItemData;
        selectedSecondaryWeapon = secondaryWeaponScrollView.SelectedItemData == null ? null : (EquipmentPanelItemData)secondaryWeaponScrollView.SelectedItemData;
        selectedShield = shieldScrollView.SelectedItemData == null ? null : (EquipmentPanelItemData)shieldScrollView.SelectedItemData;
        selectedSupport = supportScrollView.SelectedItemData == null ? null : (EquipmentPanelItemData)supportScrollView.SelectedItemData;
        selectedHelmet = helmetScrollView.SelectedItemData == null ? null : (EquipmentPanelItemData)helmetScrollView.SelectedItemData;
        selectedChestPlate = chestPlateScrollView.SelectedItemData == null ? null : (EquipmentPanelItemData)chestPlateScrollView.SelectedItemData;
        selectedArmPlate = armPlateScrollView.SelectedItemData == null ? null : (EquipmentPanelItemData)armPlateScrollView.SelectedItemData;
    }

    /// <summary>
    /// Only called by listview calls the onequipmentchanged function and updates IDs
    /// </summary>
    void UpdatePlayer(UI_ListView.UI_ListViewItemData data)
    {
        // Cases 0 to 6 must follow the order of categorySwitch and categoryPanels, as noted on
        // each case.
        switch (categorySwitch.SelectedIndex)
        {
            case 0: selectedPrimaryWeapon = data == null ? null : (EquipmentPanelItemData)data; break; // Primary
            case 1: selectedSecondaryWeapon = data == null ? null : (EquipmentPanelItemData)data; break; // Secondary
            case 2: selectedShield = data == null ? null : (EquipmentPanelItemData)data; break; // Shield
            case 3: selectedSupport = data == null ? null : (EquipmentPanelItemData)data; break; // Support
            case 4: selectedHelmet = data == null ? null : (EquipmentPanelItemData)data; break; // Helmet
            case 5: selectedChestPlate = data == null ? null : (EquipmentPanelItemData)data; break; // ChestPlate
            case 6: selectedArmPlate = data == null ? null : (EquipmentPanelItemData)data; break; // ArmPlate
            // An unknown index only logs a message. The event below is still raised.
            default: print("Switch label missing!"); break;
        }

        // Raised even when no slot changed, so subscribers should expect events that carry no real
        // change.
        if (onEquipmentChanged != null) { onEquipmentChanged(); }
    }

    /// <summary>
    /// Convinience data store as serializable class
    /// </summary>
    [Serializable]
    public class EquipmentPanelData
    {
        /// <summary>
        /// Item ids match ED_Object.id. CurrentData writes -1 for an empty slot, which Init matches
        /// to the "None" entry.
        /// </summary>
        public int primaryWeaponId;
        public int secondaryWeaponId;
        public int shieldId;
        public int supportId;
        public int helmetId;
        public int chestPlateId;
        public int armPlateId;
        /// <summary>
        /// Mount flags, restored by Init before the siege value.
        /// </summary>
        public bool horse;
        public bool elephant;
        /// <summary>
        /// Index into the siege dropdown, in the order GetSiegeWeapon expects.
        /// </summary>
        public int siegeWeapon;

        public EquipmentPanelData(int primaryWeaponId, int secondaryWeaponId, int shieldId, int supportId, int helmetId, int chestPlateId, int armPlateId, bool horse, bool elephant, int siegeWeapon)
        {
            this.primaryWeaponId = primaryWeaponId; this.secondaryWeaponId = secondaryWeaponId;
            this.shieldId = shieldId; this.supportId = supportId; this.helmetId = helmetId; this.chestPlateId = chestPlateId; this.armPlateId = armPlateId;
            this.horse = horse; this.elephant = elephant; this.siegeWeapon = siegeWeapon;
        }

        /// <summary>
        /// Parameterless constructor for serialization. Its fields default to 0 and false, so ids
        /// are 0 rather than the -1 used for "None".
        /// </summary>
        public EquipmentPanelData() { }
    }

    /// <summary>
    /// List view data that wraps a single database object so UI_ListView can draw and select it.
    /// </summary>
    public class EquipmentPanelItemData : UI_ListView.UI_ListViewItemData
    {
        public EquipmentDatabase.ED_Object item;

        /// <summary>
        /// Convinience data store, wrapping a ED_Object
        /// </summary>
        public EquipmentPanelItemData(EquipmentDatabase.ED_Object item) { this.item = item; }

        /// <summary>
        /// Redrawing a single item, maps the ED_Object to the UI_ListViewItem
        /// </summary>
        public override void DrawItem(UI_ListViewItem item, bool isSelected)
        {
            ((EquipmentPanelItem)item).iconImage.sprite = this.item.icon;
            ((EquipmentPanelItem)item).nameText.text = this.item.name;

            // The attachment button appears only on the selected item, outside the custom unit
            // creator, for a prefab whose ModernWeapon allows customization. Old listeners are
            // removed first, because the same item is redrawn many times and handlers would
            // otherwise pile up.
            if (isSelected && !GameManager.IsCustomUnitCreator && this.item.prefab != null && this.item.prefab.GetComponent<ModernWeapon>() != null && this.item.prefab.GetComponent<ModernWeapon>().AllowCustomization)
            {
                ((EquipmentPanelItem)item).attachmentButton.gameObject.SetActive(true);
                ((EquipmentPanelItem)item).attachmentButton.onClick.RemoveAllListeners();
                ((EquipmentPanelItem)item).attachmentButton.onClick.AddListener(() => { print("Change Attachments"); });
            }
            else { ((EquipmentPanelItem)item).attachmentButton.gameObject.SetActive(false); }

            // A view item may be drawn again, so the locked flag and any earlier lock overlay are
            // cleared before the lock is decided anew.
            item.deactivated = false;
            if (Version.isDemo && item.transform.Find("DemoLocked") != null) { UnityEngine.Object.Destroy(item.transform.Find("DemoLocked").gameObject); }
            // In demo mode, items not allowed in the demo get an overlay and are marked
            // deactivated.
            if (Version.isDemo && !this.item.allowInDemo)
            {
                GameObject lockItem = new GameObject("DemoLocked");
                RectTransform lockTransform = lockItem.AddComponent<RectTransform>();
                // Unit scale keeps the overlay from taking on a scale left over from reparenting.
                lockTransform.SetParent(item.transform); lockTransform.localScale = Vector3.one;

                lockItem.AddComponent<Image>().sprite = Version.BetaLockedSmallSprite;
                lockItem.GetComponent<Image>().preserveAspect = true;
                lockItem.GetComponent<Image>().color = Version.betaLockedColor;

                // Anchors from 0 to 1 with zero offsets stretch the overlay over the whole item.
                lockTransform.anchorMin = new Vector2(0.0f, 0.0f);
                lockTransform.anchorMax = new Vector2(1.0f, 1.0f);
                lockTransform.offsetMin = new Vector2(0.0f, 0.0f);
                lockTransform.offsetMax = new Vector2(0.0f, 0.0f);

                lockItem.AddComponent<TextTooltip>().text = "This is locked in the demo version!";
                // Marks the item deactivated so the list view can treat it as locked.
                item.deactivated = true;
            }
        }

        public override string ToString()
        {
            // Prints "Null" when no object is wrapped, so logging an empty wrapper does not throw.
            return String.Format("[EquipmentPanelItemData]\n{0}", item == null ? "Null" : item.name);
        }
    }
}
