/*
 * Prepares a zombie survival match. It fills the map dropdown from the maps assigned in the
 * inspector, keeps the preview sprite in step with the selection and opens the equipment panel on
 * request. On play it builds battle data from the chosen map's XML, adds the equipment and player
 * type, and loads the runtime scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ZombieModePreparePanel : MonoBehaviour
{
    [Header("SceneObjects")]
    public Text headerText;
    public Button equipmentButton;
    public Button playButton;
    public Text difficultySliderText;
    public Slider difficultySlider;
    public SliderValueToText difficultySliderValueToText;
    public Dropdown mapDropdown;
    public RectTransform mapImage;
    public Image mapSourceImage;

    [Header("Maps")]
    public GamePreparePanel.Map[] zombieSurvivalMaps;

    private GamePreparePanel.Map[] currentMaps;

    [Header("Other")]
    public EquipmentPanel equipmentPanel;

    private void Start()
    {
        mapDropdown.onValueChanged.AddListener(delegate(int index)
        {
            mapSourceImage.sprite = currentMaps[mapDropdown.value].icon;
        });
        equipmentButton.onClick.AddListener(delegate
        {
            equipmentPanel.gameObject.SetActive(true);
        });
        playButton.onClick.AddListener(delegate
        {
            // Battle data is decoded again from the map's XML on each press, so the fields set
            // below replace whatever the decoded file held.
            CurrentCustomBattleData.data = CustomBattleData.EncodeFromResource(currentMaps[mapDropdown.value].xmlFile);
            CurrentCustomBattleData.data.equipmentData = equipmentPanel.CurrentData;
            CurrentCustomBattleData.data.playerType = Settings.playerType;
            CurrentCustomBattleData.data.gameModeIndex = 4;
            CurrentCustomBattleData.data.fromMainMenu = true;
            SceneManager.LoadScene("CustomBattleRuntime");
        });

        // currentMaps must be set before any listener fires, because the handlers above index into
        // it with the dropdown value.
        currentMaps = zombieSurvivalMaps;
        var list = new List<Dropdown.OptionData>();
        for (int i = 0; i < currentMaps.Length; i++)
        {
            list.Add(new Dropdown.OptionData(currentMaps[i].name));
        }
        mapDropdown.options = list;
        // Fires the listener once so the preview shows the icon of the initially selected map.
        mapDropdown.onValueChanged.Invoke(mapDropdown.value);
    }
}
