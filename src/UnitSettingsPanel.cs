/*
 * Sets how many of each eligible unit type go on the red and blue sides, with playerAmountSlider
 * as the cap for each side. Awake builds one list row per eligible database unit and wires the
 * clear and random buttons. Each row's UnitSettingsItemData holds its counts, and its buttons
 * change them and call DrawProgress. The totals and SelectedUnits are read back from the list view
 * data. Load fills the rows from a list of (unit id, side, count) entries, where id -1 marks the
 * player-controlled unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class UnitSettingsPanel : MonoBehaviour
{
    [Header("Scene Objects")]
    public Button deleteButton;
    public Button randomEqualButton;
    public Button randomButton;
    public Image redProgressbar;
    public Image blueProgressbar;
    public Text redAmountText;
    public Text blueAmountText;
    /// <summary>
    /// Shown when the red total is above the slider value.
    /// </summary>
    public GameObject tooManyUnitsRed;
    public GameObject tooManyUnitsBlue;
    /// <summary>
    /// When on, SelectedUnits adds a single entry with id -1 for the player.
    /// </summary>
    public Toggle controlPlayerToggle;

    [Header("Prefabs")]
    public GameObject itemPrefab;

    [Header("Other Scene Objects")]
    public Slider playerAmountSlider;
    public Slider ticketSlider;
    public Text ticketSliderText;
    public SliderValueToText ticketsSliderValueToText;

    /// <summary>
    /// Found in Awake; every data item is a UnitSettingsItemData, which all the casts in this class
    /// rely on.
    /// </summary>
    private UI_ListView listView;
    /// <summary>
    /// Guards Awake so that Load can call it early without wiring the listeners twice.
    /// </summary>
    private bool init = false;

    public int RedUnitsAmount
    {
        get
        {
            // Summed over all rows on every read; DrawProgress reads it several times per call.
            int amount = 0;
            listView.data.ForEach(n =>
            {
                amount += ((UnitSettingsItemData)n).redAmount;
            });
            return amount;
        }
    }

    public int BlueUnitsAmount
    {
        get
        {
            int amount = 0;
            listView.data.ForEach(n =>
            {
                amount += ((UnitSettingsItemData)n).blueAmount;
            });
            return amount;
        }
    }

    public List<Tuple<int, Unit.UnitType, int>> SelectedUnits
    {
        get
        {
            // Adds red entries first, then blue, in list order, each only with a count above zero.
            // For example, id 4 with red 3 and id 7 with blue 2, with the toggle on and the player
            // blue, gives (4,Red,3), (7,Blue,2), (-1,Blue,1).
            List<Tuple<int, Unit.UnitType, int>> selectedUnits = new List<Tuple<int, Unit.UnitType, int>>();
            listView.data.Where(n => ((UnitSettingsItemData)n).redAmount > 0).ToList().ForEach(delegate (UI_ListView.UI_ListViewItemData n)
            {
                selectedUnits.Add(new Tuple<int, Unit.UnitType, int>(((UnitSettingsItemData)n).unitId, Unit.UnitType.Red, ((UnitSettingsItemData)n).redAmount));
            });
            listView.data.Where(n => ((UnitSettingsItemData)n).blueAmount > 0).ToList().ForEach(delegate (UI_ListView.UI_ListViewItemData n)
            {
                selectedUnits.Add(new Tuple<int, Unit.UnitType, int>(((UnitSettingsItemData)n).unitId, Unit.UnitType.Blue, ((UnitSettingsItemData)n).blueAmount));
            });

            if (controlPlayerToggle.isOn)
            {
                // The player's side comes from the editor's switch when an editor exists,
                // otherwise from Settings.playerType.
                selectedUnits.Add(new Tuple<int, Unit.UnitType, int>(-1, (Unit.UnitType)(CustomBattleEditor.Instance != null ? CustomBattleEditor.Instance.playerTypeSwitch.SelectedIndex : (int)Settings.playerType), 1));
            }

            return selectedUnits;
        }
    }

    public void Load(List<Tuple<int, Unit.UnitType, int>> data)
    {
        // Ensures the rows exist even if the object has not woken yet.
        if (!init) Awake();
        deleteButton.onClick.Invoke();

        // The side totals include the player entry, since it carries a side and a count of 1.
        int amountBlue = 0;
        int amountRed = 0;

        for (int j = 0; j < data.Count; j++)
        {
            if (data[j].item2 == Unit.UnitType.Blue)
            {
               amountBlue += data[j].item3; 
            }
            if (data[j].item2 == Unit.UnitType.Red)
            {
               amountRed += data[j].item3; 
            }
        }

        // Uses the larger side total; for example, blue 12 and red 8 set the slider to 12.
        // Slider.value is clamped to the slider's range.
        playerAmountSlider.value = Mathf.Max(amountBlue, amountRed);

        controlPlayerToggle.isOn = false;
        for (int i = 0; i < data.Count; i++)
        {
            //Assign unit amounts to the ListView
            for (int x = 0; x < listView.data.Count; x++)
            {
                // Matches by unit id and stops at the first matching row. Counts are assigned, not
                // added, so a later entry for the same id and side replaces the earlier one.
                if (((UnitSettingsItemData)listView.data[x]).unitId == data[i].item1)
                {
                    if (data[i].item2 == Unit.UnitType.Blue)
                    {
                        ((UnitSettingsItemData)listView.data[x]).blueAmount = data[i].item3;
                    }
                    else if (data[i].item2 == Unit.UnitType.Red)
                    {
                        ((UnitSettingsItemData)listView.data[x]).redAmount = data[i].item3;
                    }
                    break;
                }
            }
            
            if (data[i].item1 == -1)
            {
                controlPlayerToggle.isOn = true;
            }
        }

        listView.ForceDrawAllItems();
        DrawProgress();
    }

    void Awake()
    {
        if (init) return;
        init = true;

        listView = gameObject.GetComponentInChildren<UI_ListView>();

        // Keeps units whose prefab has UnitEquipment without a horse, elephant or siege weapon,
        // and no Zombie_AI. Demo builds keep only units flagged allowInDemo. The list is sorted by
        // database name.
        UnitDatabase.UD_Unit[] infUnits = GameManager.unitDatabase.units.Where(n => n.prefab != null && n.prefab.GetComponent<UnitEquipment>() != null
        && !n.prefab.GetComponent<UnitEquipment>().data.useHorse && !n.prefab.GetComponent<UnitEquipment>().data.useElephant && n.prefab.GetComponent<UnitEquipment>().data.siegeWeaponPrefab == 0
        && n.prefab.GetComponent<Zombie_AI>() == null
        && (!Version.isDemo || (Version.isDemo && n.allowInDemo == true))).OrderBy(n => n.name).ToArray();

        List<UI_ListView.UI_ListViewItemData> itemsData = new List<UI_ListView.UI_ListViewItemData>();
        for (int i = 0; i < infUnits.Length; i++)
        {
            // For example, a prefab name "Spear_Character_LightArmored" becomes "Spear Unit
            // LightArmored", then "Spear Unit LA".
            string displayName = infUnits[i].prefab.name.Replace("_", " ").Replace("Character", "Unit");
            if (displayName.Contains("LightArmored"))
            {
                // Remove cuts everything from the armour word onward, so any text after it is lost
                // as well.
                displayName = displayName.Remove(displayName.IndexOf("LightArmored"));
                displayName += "LA";
            }
            else if (displayName.Contains("MediumArmored"))
            {
                displayName = displayName.Remove(displayName.IndexOf("MediumArmored"));
                displayName += "MA";
            }
            else if (displayName.Contains("HeavyArmored"))
            {
                displayName = displayName.Remove(displayName.IndexOf("HeavyArmored"));
                displayName += "HA";
            }
            itemsData.Add(new UnitSettingsItemData(displayName, infUnits[i].id, this));
        }

        listView.SetData(itemsData);

        playerAmountSlider.onValueChanged.AddListener(delegate (float a)
        {
            DrawProgress();
        });

        DrawProgress();

        if (deleteButton != null)
        {
            deleteButton.onClick.AddListener(delegate
            {
                for (int i = 0; i < listView.data.Count; i++)
                {
                    ((UnitSettingsItemData)listView.data[i]).redAmount = 0;
                    ((UnitSettingsItemData)listView.data[i]).blueAmount = 0;
                }
                DrawProgress();
                listView.ForceDrawAllItems();
            });
        }
        if (randomButton != null)
        {
            randomButton.onClick.AddListener(delegate
            {
                for (int i = 0; i < listView.data.Count; i++)
                {
                    ((UnitSettingsItemData)listView.data[i]).redAmount = 0;
                    ((UnitSettingsItemData)listView.data[i]).blueAmount = 0;
                }
                // Each of the slider-value draws adds one to a row picked at random, separately
                // for red and blue. For example, a value of 5 gives each side a total of 5 with
                // different mixes.
                for (int i = 0; i < (int)playerAmountSlider.value; i++)
                {
                    ((UnitSettingsItemData)listView.data[Random.Range(0, listView.data.Count)]).redAmount++;
                }
                for (int i = 0; i < (int)playerAmountSlider.value; i++)
                {
                    ((UnitSettingsItemData)listView.data[Random.Range(0, listView.data.Count)]).blueAmount++;
                }
                DrawProgress();
                listView.ForceDrawAllItems();
            });
        }
        if (randomEqualButton != null)
        {
            randomEqualButton.onClick.AddListener(delegate
            {
                for (int i = 0; i < listView.data.Count; i++)
                {
                    ((UnitSettingsItemData)listView.data[i]).redAmount = 0;
                    ((UnitSettingsItemData)listView.data[i]).blueAmount = 0;
                }
                for (int i = 0; i < (int)playerAmountSlider.value; i++)
                {
                    // Uses the same row for both sides, so red and blue get identical mixes.
                    int row = Random.Range(0, listView.data.Count);
                    ((UnitSettingsItemData)listView.data[row]).redAmount++;
                    ((UnitSettingsItemData)listView.data[row]).blueAmount++;
                }
                DrawProgress();
                listView.ForceDrawAllItems();
            });
        }
    }

    private void DrawProgress()
    {
        // The int count over the float slider value is a float division. With a slider value of 0,
        // the fill becomes infinite or NaN.
        redProgressbar.fillAmount = RedUnitsAmount / playerAmountSlider.value;
        blueProgressbar.fillAmount = BlueUnitsAmount / playerAmountSlider.value;
        redAmountText.text = RedUnitsAmount + "/" + playerAmountSlider.value;
        blueAmountText.text = BlueUnitsAmount + "/" + playerAmountSlider.value;

        // Only a total strictly above the cap counts. This can come from Load or from lowering the
        // slider, because the plus buttons stop at the cap.
        if (RedUnitsAmount > playerAmountSlider.value)
        {
            tooManyUnitsRed.SetActive(true);
        }
        else
        {
            tooManyUnitsRed.SetActive(false);
        }

        if (BlueUnitsAmount > playerAmountSlider.value)
        {
            tooManyUnitsBlue.SetActive(true);
        }
        else
        {
            tooManyUnitsBlue.SetActive(false);
        }
    }

    /// <summary>
    /// One row's data, which keeps the counts between redraws; panel is used for the side totals
    /// and for redrawing the bars.
    /// </summary>
    public class UnitSettingsItemData : UI_ListView.UI_ListViewItemData
    {
        public int unitId = -1;
        public string name;
        public int redAmount = 0;
        public int blueAmount = 0;
        public UnitSettingsPanel panel;

        public UnitSettingsItemData(string name, int unitId, UnitSettingsPanel panel)
        {
            this.name = name;
            this.unitId = unitId;
            this.redAmount = 0;
            this.blueAmount = 0;
            this.panel = panel;
        }

        /// <summary>
        /// Row views are reused, so old listeners are removed first. Otherwise, clicks would also
        /// change the rows that used this view earlier.
        /// </summary>
        public override void DrawItem(UI_ListViewItem item, bool isSelected)
        {
            UnitSelectionItem _item = (UnitSelectionItem)item;
            _item.nameText.text = name;
            _item.redText.text = redAmount.ToString();
            _item.blueText.text = blueAmount.ToString();
            _item.redMinusButton.onClick.RemoveAllListeners();
            _item.redPlusButton.onClick.RemoveAllListeners();
            _item.blueMinusButton.onClick.RemoveAllListeners();
            _item.bluePlusButton.onClick.RemoveAllListeners();
            _item.redMinusButton.onClick.AddListener(delegate ()
            {
                if (redAmount > 0)
                {
                    redAmount--;
                    _item.redText.text = redAmount.ToString();
                    panel.DrawProgress();
                }
            });
            _item.redPlusButton.onClick.AddListener(delegate ()
            {
                // The plus button works only below the cap; for example, with a slider of 10 and a
                // red total of 10, the click does nothing.
                if (panel.RedUnitsAmount < (int)panel.playerAmountSlider.value)
                {
                    redAmount++;
                    _item.redText.text = redAmount.ToString();
                    panel.DrawProgress();
                }
            });
            _item.blueMinusButton.onClick.AddListener(delegate ()
            {
                if (blueAmount > 0)
                {
                    blueAmount--;
                    _item.blueText.text = blueAmount.ToString();
                    panel.DrawProgress();
                }
            });
            _item.bluePlusButton.onClick.AddListener(delegate ()
            {
                if (panel.BlueUnitsAmount < (int)panel.playerAmountSlider.value)
                {
                    blueAmount++;
                    _item.blueText.text = blueAmount.ToString();
                    panel.DrawProgress();
                }
            });
        }
    }
}
