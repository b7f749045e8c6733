using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Main class for controlling the HUD.
/// </summary>
public class HUD : MonoBehaviour
{
    [System.Serializable]
    public class HUDItem_Data
    {
        /// <summary>
        /// The icon of the item.
        /// </summary>
        [Header("Data")]
        public Sprite icon;

        /// <summary>
        /// Used to distinguish items.
        /// </summary>
        [Header("Identifier")]
        public int id;
    }

    [Header("Scene Objects")]
    /// <summary>
    /// Health bar of the player.
    /// </summary>
    public Image healthProgressbar;

    /// <summary>
    /// Prefab of the <see cref="HUDItem"/>.
    /// </summary>
    public HUDItem itemPrefab;

    /// <summary>
    /// Only use is to inform the player about destroyable SiegeWeapons. SingleplayerCampaign specific feature!
    /// </summary>
    public RectTransform interactNotice;

    /// <summary>
    /// Text object of 'interactNotice'.
    /// </summary>
    public Text interactNoticeText;

    [Header("ModernWeaponPanel")]
    /// <summary>
    /// Panel containing information about ammo, <see cref="ModernWeapon"/> etc.
    /// </summary>
    public GameObject modernWeaponPanel;

    /// <summary>
    /// Bullets left in the magazine of the currently held <see cref="ModernWeapon"/>
    /// </summary>
    public Text magazineContentText;

    /// <summary>
    /// Simply a '/'. We need to save it so we can modify its color.
    /// </summary>
    public Text slashText;

    /// <summary>
    /// Bullets that are left in the reserve of the player for the currently held <see cref="ModernWeapon"/>.
    /// </summary>
    public Text ammoAmountText;

    /// <summary>
    /// Currently set <see cref="ModernWeapon.Firemode"/> of the held <see cref="ModernWeapon"/>.
    /// </summary>
    public Text fireModeText;

    /// <summary>
    /// Equipped <see cref="SupportEquipment"/> of the player. If there is no equipment we show a icon that we are missing the equipment.
    /// </summary>
    public Image grenadeIconImage;

    /// <summary>
    /// Amount of the <see cref="SupportEquipment"/> that the player has equipped.
    /// </summary>
    public Text grenadeAmountText;

    /// <summary>
    /// Border around the 'grenadeIconImage', needed for colorizing when player has no grenade.
    /// </summary>
    public Image grenadeBorderImage;

    /// <summary>
    /// Background for reloading process.
    /// </summary>
    public Image reloadingBackground;

    /// <summary>
    /// Foreground that displays the progress of reloading.
    /// </summary>
    public Image reloadingProgress;

    /// <summary>
    /// Text that shows 'Loaded' / 'Reloading'.
    /// </summary>
    public Text reloadingText;

    /// <summary>
    /// Icon that represents reloading.
    /// </summary>
    public Image reloadingIconImage;

    /// <summary>
    /// This icon is being shown when a player has no ammo for his currently held <see cref="Weapon"/> -or- when his magazine is empty.
    /// </summary>
    public GameObject noAmmoBackground;

    [Header("Crosshair")]
    /// <summary>
    /// Crosshair / targeting system is basically identifying where the player is aiming at and draws the crosshair over that location.
    /// </summary>
    public Image crosshair;

    /// <summary>
    /// Similar to <see cref="crosshair"/>, but changes its color on hit.
    /// </summary>
    public Image hitMarker;

    [Header("Data")]
    /// <summary>
    /// Datasets of possible <see cref="HUDItem"/>s.
    /// </summary>
    public HUD.HUDItem_Data[] data;

    [Header("RespawnPanel")]
    /// <summary>
    /// GameObject of the respawn screen / panel.
    /// </summary>
    public GameObject respawnPanel;

    /// <summary>
    /// <see cref="Image"/> that has an inline radial filled progress bar displaying the time a unit is dead and cannot rejoin the game instantly.
    /// </summary>
    public Image respawnProgress;

    [Header("CapturePanel")]
    /// <summary>
    /// Panel that appears when player is in range of a captureable <see cref="Flag"/>.
    /// </summary>
    public GameObject capturePanel;

    /// <summary>
    /// Inline radial filled progress bar of the player capturing a <see cref="Flag"/>.
    /// </summary>
    public Image captureProgress;

    [Header("SiegeReload")]
    /// <summary>
    /// Background of the siege reload progress bar.
    /// </summary>
    public GameObject siegeReloadBackground;

    /// <summary>
    /// Inline radial filled progress bar of the player reloading a <see cref="SiegeWeapon"/>.
    /// </summary>
    public Image siegeReloadProgress;

    [Header("Other")]
    /// <summary>
    /// Instance of the <see cref="ConquestHUD"/> component.
    /// </summary>
    public ConquestHUD conquestHUD;

    /// <summary>
    /// Instance of the <see cref="KingOfTHeHillHUD"/> component.
    /// </summary>
    public KingOfTHeHillHUD kingOfTheHillHUD;

    /// <summary>
    /// Red unit color.
    /// </summary>
    public Color redColor;

    /// <summary>
    /// Blue unit color.
    /// </summary>
    public Color blueColor;

    /// <summary>
    /// Default flag color.
    /// </summary>
    public Color defaultColor;

    /// <summary>
    /// In-game static instance of the gameObject to make global access possible.
    /// </summary>
    private static HUD instance;

    /// <summary>
    /// List of items.
    /// </summary>
    private List<Tuple<HUDItem, bool, HUDItem_Data>> items = new List<Tuple<HUDItem, bool, HUDItem_Data>>();

    /// <summary>
    /// Gets the instance of this component. Static / global access.
    /// </summary>
    public static HUD Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Gets or sets a reference to this <see cref="HealthComponent"/>.
    /// </summary>
    private HealthComponent player;

    /// <summary>
    /// Gets or sets the current weapon of the player. Used for retriving the player's look direction and displaying the crosshair respectivly.
    /// </summary>
    private ModernWeapon currentPlayerWeapon;

    /// <summary>
    /// Array of found player objects by using 'FindGameObjectsWithTag' Unity function.
    /// </summary>
    private GameObject[] tempPlayers;

    private Coroutine crosshairCoroutine;

    /// <summary>
    /// Plain function. Gets called on initialization (when the object is created).
    /// Sets the static instance of the component to global access.
    /// </summary>
    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Function that gets called after Awake.
    /// Makes the ItemPrefab inactive (only a prefab, invisible) and instantiate the preregistered data ('HUDItem_Data') at the prefab's position.
    /// Add the newly created object to the list with information.
    /// Sets a few UI elements invisible that must be invisible at the beginning.
    /// </summary>
    void Start()
    {
        // The template is deactivated before cloning, so every clone also starts inactive and
        // stays hidden until ShowItem is called.
        itemPrefab.gameObject.SetActive(false);

        for (int i = 0; i < data.Length; i++)
        {
            // One HUDItem is created per data entry, in array order, and that order is the
            // stacking order used by DrawItems.
            HUDItem hudItem = Instantiate(itemPrefab.gameObject).GetComponent<HUDItem>();

            // Parenting the clone to the prefab's parent keeps it inside the same layout area; the
            // scale is then reset to 1 because reparenting can leave a different local scale.
            hudItem.transform.SetParent(itemPrefab.transform.parent);
            hudItem.transform.localScale = new Vector3(1, 1, 1);

            hudItem.iconImage.sprite = data[i].icon;

            // The bool in the tuple is never read in this class; visibility is taken from the
            // item's active state instead.
            items.Add(new Tuple<HUDItem, bool, HUDItem_Data>(hudItem, false, data[i]));
        }

        DrawItems();

        HideInteractionNotice();

        hitMarker.enabled = false;

        // If there is no UnitManager or the mode is different, the mode-specific HUD is destroyed,
        // so later code must not touch conquestHUD or kingOfTheHillHUD outside their own mode.
        if (UnitManager.Instance == null || UnitManager.Instance.gameType != UnitManager.GameType.Conquest)
        {
            Destroy(conquestHUD.gameObject);
        }

        if (UnitManager.Instance == null || UnitManager.Instance.gameType != UnitManager.GameType.KingOfTheHill)
        {
            Destroy(kingOfTheHillHUD.gameObject);
        }

        HideRespawnPanel();
        HideCapturePanel();
        HideReloadSiegeWeapon();
    }

    /// <summary>
    /// Private function. Simple just iterates over every HUDItem and resets their positions to nice values if their not drawn close to eachother.
    /// </summary>
    private void DrawItems()
    {
        // The first visible item sits 30 units below the prefab's anchor plus half an item height;
        // each following active item drops one full item height, so with a 40-unit item the slots
        // fall at y = -50, -90, -130.
        Vector2 pos = new Vector2(itemPrefab.GetComponent<RectTransform>().anchoredPosition.x, -30f - itemPrefab.GetComponent<RectTransform>().rect.height / 2f);

        for (int i = 0; i < items.Count; i++)
        {
            // Hidden items are skipped, so the visible ones stay packed together with no gaps
            // where hidden entries are.
            if (items[i].item1.isActiveAndEnabled)
            {
                items[i].item1.GetComponent<RectTransform>().anchoredPosition = pos;

                pos.y -= itemPrefab.GetComponent<RectTransform>().rect.height;
            }
        }
    }

    /// <summary>
    /// Shows item on the right side of the screen.
    /// </summary>
    /// <param name="id"><see cref="HUDItem_Data.id"/></param>
    /// <param name="message">Text that this item displays.</param>
    public void ShowItem(int id, string message)
    {
        for (int i = 0; i < items.Count; i++)
        {
            // Only an inactive item is activated, so calling this again for an item that is
            // already shown leaves its message unchanged. Every entry with a matching id is
            // affected.
            if (items[i].item3.id == id && items[i].item1 != null && !items[i].item1.gameObject.activeInHierarchy)
            {
                items[i].item1.gameObject.SetActive(true);
                items[i].item1.text.text = message;

                DrawItems();
            }
        }
    }

    /// <summary>
    /// Hides item.
    /// </summary>
    /// <param name="id">Item to hide.</param>
    public void HideItem(int id)
    {
        for (int i = 0; i < items.Count; i++)
        {
            // Hiding an item that is already hidden does nothing and does not trigger a relayout.
            if (items[i].item3.id == id && items[i].item1 != null && items[i].item1.gameObject.activeInHierarchy)
            {
                items[i].item1.gameObject.SetActive(false);

                DrawItems();
            }
        }
    }

    /// <summary>
    /// Shows <see cref="interactNotice"/>. See <see cref="interactNotice"/> for more information.
    /// </summary>
    /// <param name="worldPos">3D world position of the notification.</param>
    /// <param name="message">Text of the notification.</param>
    public void ShowInteractionNotice(Vector3 worldPos, string message)
    {
        // While the notice is visible, later calls neither move it nor change its text; it has to
        // be hidden first.
        if (!interactNotice.gameObject.activeInHierarchy)
        {
            interactNotice.gameObject.SetActive(true);
            interactNoticeText.text = message;

            // The screen-space point is written to localPosition directly, so it only lines up
            // when the notice's parent origin matches the screen origin.
            interactNotice.localPosition = Camera.main.WorldToScreenPoint(worldPos);
        }
    }

    /// <summary>
    /// Hides <see cref="interactNotice"/>. See <see cref="interactNotice"/> for more information.
    /// </summary>
    public void HideInteractionNotice()
    {
        if (interactNotice.gameObject.activeInHierarchy)
        {
            interactNotice.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Plain function. Gets called with unity's global update cycle (once per frame).
    /// Puts the crosshair (the white cross displaying the player's looking direction) to the right position.
    /// Also updates the player's health bar in the left bottom corner
    /// </summary>
    void Update()
    {
        // Nothing updates until SetPlayer has been called with a HealthComponent present.
        if (player != null)
        {
            if (currentPlayerWeapon != null)
            {
                // The crosshair is placed at a point 35 units along the weapon's bullet direction
                // in world space, not at the screen centre.
                Vector3 crosshairPosition = Camera.main.WorldToScreenPoint(currentPlayerWeapon.transform.position + currentPlayerWeapon.transform.TransformDirection(currentPlayerWeapon.bulletDirection) * 35.0f);

                // Dividing by the HUD's own scale turns screen pixels into canvas units; a canvas
                // scaled by 0.5 makes a 400-pixel position become 800 units.
                crosshairPosition.x /= gameObject.transform.localScale.x;
                crosshairPosition.y /= gameObject.transform.localScale.y;

                crosshair.GetComponent<RectTransform>().anchoredPosition = crosshairPosition;
            }

            healthProgressbar.fillAmount = player.NormalizedHealth;
        }
    }

    /// <summary>
    /// Initializes player for the HUD, so that all player specific information can be displayed properly.
    /// </summary>
    /// <param name="player">GameObject of the player.</param>
    public void SetPlayer(GameObject player)
    {
        if (player == null)
            return;

        // A handler is added to onUpdateModernHud on every call and is never removed, so calling
        // this more than once stacks handlers on the same player.
        this.player = player.GetComponent<HealthComponent>();

        Action<Color> colorizeAmmoUI = delegate (Color color)
        {
            magazineContentText.color = color;
            slashText.color = color;
            ammoAmountText.color = color;
            fireModeText.color = color;
        };

        Action<Color> colorizeGrenadeUI = delegate (Color color)
        {
            grenadeBorderImage.color = color;
            grenadeIconImage.color = color;
            grenadeAmountText.color = color;
        };

        reloadingText.text = "Loaded";
        // An alpha of 0.33 is the dimmed "idle / not applicable" look used throughout the panel;
        // full white marks the active state.
        ColorizeReloadUI(new Color(1, 1, 1, 0.33f));

        player.GetComponent<CharacterHelpComponent>().onUpdateModernHud += delegate (ModernWeapon weapon, SupportEquipment equipment, CharacterWeaponTracker weaponTracker)
        {
            // Weapon and equipment decide four states: the panel is hidden when both are missing,
            // and whichever one is missing is dimmed.
            if (weapon == null && equipment == null)
            {
                if (modernWeaponPanel.activeInHierarchy)
                    modernWeaponPanel.SetActive(false);
            }
            else if (weapon == null)
            {
                if (!modernWeaponPanel.activeInHierarchy)
                    modernWeaponPanel.SetActive(true);

                colorizeAmmoUI(new Color(1, 1, 1, 0.33f));
                colorizeGrenadeUI(Color.white);
                ColorizeReloadUI(new Color(1, 1, 1, 0.33f));
            }
            else if (equipment == null)
            {
                if (!modernWeaponPanel.activeInHierarchy)
                    modernWeaponPanel.SetActive(true);

                colorizeAmmoUI(Color.white);
                colorizeGrenadeUI(new Color(1, 1, 1, 0.33f));
            }
            else
            {
                if (!modernWeaponPanel.activeInHierarchy)
                    modernWeaponPanel.SetActive(true);

                colorizeAmmoUI(Color.white);
                colorizeGrenadeUI(Color.white);
            }

            if (weapon != null)
            {
                magazineContentText.text = weapon.MagazineContent.ToString();

                string fireModeString = string.Empty;
                // Repeating is shown as "Single", and both burst modes share the label "Burst".
                switch (weapon.currentFireMode)
                {
                    case ModernWeapon.Firemode.Repeating:
                        fireModeString = "Single";
                        break;
                    case ModernWeapon.Firemode.Semi:
                        fireModeString = "Semi";
                        break;
                    case ModernWeapon.Firemode.Burst_x2:
                        fireModeString = "Burst";
                        break;
                    case ModernWeapon.Firemode.Burst_x3:
                        fireModeString = "Burst";
                        break;
                    case ModernWeapon.Firemode.Auto:
                        fireModeString = "Auto";
                        break;
                    default:
                        print("Missing switch label");
                        break;
                }

                fireModeText.text = "[    " + fireModeString + "    ]";

                // A magazine at zero or below shows the no-ammo background regardless of how much
                // reserve ammunition there is.
                if (weapon.MagazineContent <= 0)
                {
                    if (!noAmmoBackground.activeInHierarchy)
                        noAmmoBackground.SetActive(true);
                }
                else
                {
                    if (noAmmoBackground.activeInHierarchy)
                        noAmmoBackground.SetActive(false);
                }

                // The tracker's Start is called on every HUD update, before its ammunition is
                // read.
                weaponTracker.Start();

                // Reserve ammunition is the first entry whose caliber matches; "0" is shown when
                // no entry for that caliber exists.
                Tuple<ModernWeapon.Caliber, int> reserveBullets = weaponTracker.ammunition.bullets.FirstOrDefault(n => n.item1 == weapon.caliber);

                if (reserveBullets != null)
                {
                    ammoAmountText.text = reserveBullets.item2.ToString();
                }
                else
                {
                    ammoAmountText.text = "0";
                }

                currentPlayerWeapon = weapon;

                ShowCrosshair();
            }
            else
            {
                magazineContentText.text = "0";

                if (noAmmoBackground.activeInHierarchy)
                    noAmmoBackground.SetActive(false);

                currentPlayerWeapon = null;
                HideCrosshair();

                hitMarker.enabled = false;

                // A pending hit-marker callback is cancelled so it cannot turn the crosshair back
                // on after the weapon is put away.
                if (crosshairCoroutine != null) StopCoroutine(crosshairCoroutine);
            }

            if (equipment != null)
            {
                grenadeIconImage.sprite = GameManager.equipmentDatabase.GetIcon(equipment.id);
                // The count is always "1" whenever any equipment is present.
                grenadeAmountText.text = "1";
            }
            else
            {
                grenadeAmountText.text = "0";
            }
        };
    }

    /// <summary>
    /// Shows crosshair on player's screen.
    /// </summary>
    /// <param name="hideHitMarker">Useful if player has a current currosshair in its view & we want it to change. In that case we would hide the crosshair and set 'hideHitMarker' to true so that the hitmarker will be hidden again when 'ShowCrosshair' will be called after that.</param>
    void ShowCrosshair(bool hideHitMarker = false)
    {
        if (hideHitMarker)
            hitMarker.enabled = false;

        // The crosshair stays off while the hit marker is showing, so the two are never drawn at
        // the same time.
        if (!crosshair.enabled && !hitMarker.enabled)
            crosshair.enabled = true;
    }

    /// <summary>
    /// Hides player's crosshair from the screen.
    /// </summary>
    void HideCrosshair()
    {
        if (crosshairCoroutine != null) StopCoroutine(crosshairCoroutine);

        if (crosshair.enabled)
        {
            crosshair.enabled = false;
            hitMarker.enabled = false;
        }
    }

    /// <summary>
    /// Shows hitmarker -> used for shooting units.
    /// </summary>
    public void ShowHitMarker()
    {
        // The hit marker replaces the crosshair for 0.3 s. Each hit overwrites crosshairCoroutine,
        // so only the most recent callback can be stopped.
        hitMarker.enabled = true;
        crosshairCoroutine = this.SuperInvokeWithCoroutine(() => {
            ShowCrosshair(true);
        }, 0.3f, false);
    }

    /// <summary>
    /// Only a part of UI colorization.
    /// </summary>
    /// <param name="color">Color to colorize.</param>
    void ColorizeReloadUI(Color color)
    {
        reloadingBackground.color = color;
        reloadingText.color = color;
        reloadingIconImage.color = color;
    }

    /// <summary>
    /// Shows reloading UI.
    /// </summary>
    /// <param name="time">Time per reload cycle.</param>
    public void ShowReloading(float time)
    {
        ColorizeReloadUI(Color.white);
        reloadingText.text = "Reloading...";

        // Every call starts another coroutine without stopping earlier ones, so overlapping
        // reloads all write to the same progress bar.
        StartCoroutine(AnimateReloading(time));
    }

    IEnumerator AnimateReloading(float time)
    {
        float t = 0.0f;

        // A time of zero or less skips the loop and resets the bar straight away. Fill climbs from
        // 0 toward 1; a 2 s reload is about half full after 1 s.
        while (t < time)
        {
            t += Time.deltaTime;

            reloadingProgress.fillAmount = t / time;

            yield return null;
        }

        // The fill drops back to empty and the text returns to the dimmed "Loaded" state once the
        // cycle ends.
        reloadingProgress.fillAmount = 0.0f;
        reloadingText.text = "Loaded";

        ColorizeReloadUI(new Color(1, 1, 1, 0.33f));
    }

    /// <summary>
    /// Show UI that informs us about death.
    /// </summary>
    public void ShowRespawnPanel(float respawnTime)
    {
        respawnPanel.SetActive(true);

        // Earlier respawn coroutines keep running as well and can hide the panel early.
        StartCoroutine(AnimateRespawnProgress(respawnTime));
    }

    IEnumerator AnimateRespawnProgress(float respawnTime)
    {
        float t = 0.0f;

        while (t < respawnTime)
        {
            t += Time.deltaTime;

            respawnProgress.fillAmount = t / respawnTime;

            yield return null;
        }
        
        HideRespawnPanel();
    }

    public void HideRespawnPanel()
    {
        respawnPanel.SetActive(false);
    }

    public void ShowCapturePanel(Flag flag)
    {
        capturePanel.SetActive(true);

        switch (flag.owner)
        {
            case Unit.UnitType.Blue:
                captureProgress.color = blueColor;
                break;
            case Unit.UnitType.Red:
                captureProgress.color = redColor;
                break;
            case Unit.UnitType.None:
                captureProgress.color = defaultColor;
                break;
            default:
                print("Missing switch label!");
                break;
        }

        // The absolute value is used so progress toward either team fills the bar the same way;
        // the sign of captureState is not shown.
        captureProgress.fillAmount = Mathp.Abs(flag.captureState);
    }

    public void HideCapturePanel()
    {
        capturePanel.SetActive(false);
    }

    public void ReloadSiegeWeapon(float time)
    {
        siegeReloadBackground.SetActive(true);
        // Only the latest coroutine handle is kept, so HideReloadSiegeWeapon can stop only the
        // most recent one.
        siegeReloadCoroutine = StartCoroutine(AnimateSiegeReloading(time));
    }

    IEnumerator AnimateSiegeReloading(float time)
    {
        float t = 0.0f;

        while (t < time)
        {
            t += Time.deltaTime;

            siegeReloadProgress.fillAmount = t / time;

            yield return null;
        }

        siegeReloadProgress.fillAmount = 0.0f;
        HideReloadSiegeWeapon();
    }

    Coroutine siegeReloadCoroutine;
    public void HideReloadSiegeWeapon()
    {
        if (siegeReloadCoroutine != null) StopCoroutine(siegeReloadCoroutine);
        siegeReloadBackground.SetActive(false);
    }
}
