/*
 * Shows the end-of-battle banner and menu once the active game mode's win or loss condition is
 * met. Init supplies the mode index, player, target marker and button setups. Update then polls
 * UnitManager counters each frame and calls EndGame. EndGame acts only on its first call, then
 * tints and shows the banner, removes the HUDs and reveals the menu 1.5 s later. Spectate and
 * LoadCustomBattleEditor are the actions the menu can run.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class EndGamePanel : MonoBehaviour {
    public Color blueColor;
    public Color redColor;
    public Color greenColor;
    public Color zombieColor;

    public GameObject background;
    public Text backgroundText;

    public GameObject endMenu;
    public Button[] endMenuButtons;

    protected Unit player;
    /// <summary>
    /// Stays 0, the team-elimination mode, until Init sets it.
    /// </summary>
    protected int gamemodeIndex;
    protected GameObject targetMarker;
    protected List<GameObject> flags;

    private readonly string[] deathMessages = new string[] { "You died!" };

    private static EndGamePanel instance;
    public static EndGamePanel Instance {
        get {
            return instance;
        }
    }

    protected bool ended;
    public bool Ended {
        get {
            return ended;
        }
    }

    void Awake() {
        instance = this;
    }

    void Start() {
        background.SetActive(false);
        endMenu.SetActive(false);
    }

    void Update() {
        switch (gamemodeIndex) {
            case 0:
                // Mode 0: a side wins when the other side and all None units are gone. None units
                // win alone. If every count is zero, nothing ends.
                if (UnitManager.Instance.BlueAmount <= 0 && UnitManager.Instance.RedAmount > 0 && UnitManager.Instance.NoneAmount <= 0) {
                    EndGame("Red Victory!", redColor);
                } else if (UnitManager.Instance.RedAmount <= 0 && UnitManager.Instance.BlueAmount > 0 && UnitManager.Instance.NoneAmount <= 0) {
                    EndGame("Blue Victory!", blueColor);
                } else if (UnitManager.Instance.NoneAmount > 0 && UnitManager.Instance.RedAmount <= 0 && UnitManager.Instance.BlueAmount <= 0) {
                    EndGame("Zombie Victory!", zombieColor);
                }
                break;
            case 1:
                if(player == null) {
                    // Mode 1 ends in defeat once the player unit is gone, and in victory within 2
                    // units of the target marker.
                    EndGame(deathMessages[Random.Range(0, deathMessages.Length)], redColor);
                } else if (Vector3.Distance(player.transform.position, targetMarker.transform.position) < 2f) {
                    EndGame("Victory!", greenColor);
                }
                break;
            case 2:
                if(UnitManager.Instance.ConquestModule.BlueTickets <= 0) {
                    // Both ticket checks run in one frame. Because EndGame ignores later calls,
                    // blue hitting zero first takes precedence if both do.
                    EndGame("Red Victory!", redColor);
                }
                if(UnitManager.Instance.ConquestModule.RedTickets <= 0) {
                    EndGame("Blue Victory!", blueColor);
                }
                break;
            case 3:
                // In King of the Hill, the side whose own timer runs out wins. Blue is checked
                // first.
                if (UnitManager.Instance.KingOfTheHillModule.BlueTimeLeft <= 0) {
                    EndGame("Blue Victory!", blueColor);
                }
                if (UnitManager.Instance.KingOfTheHillModule.RedTimeLeft <= 0) {
                    EndGame("Red Victory!", redColor);
                }
                break;
            case 4:
                // Mode 4 ends only once both blue and red are wiped out.
                if(UnitManager.Instance.BlueAmount <= 0 && UnitManager.Instance.RedAmount <= 0) {
                    EndGame("Game Over!", redColor);
                }
                break;
            default:
                print("Gamemode label missing");
                break;
        }
    }

    public void Init(Unit player, int gamemodeIndex, GameObject targetMarker, List<GameObject> flags, params Tuple<string, System.Action, bool>[] buttonSettings) {
        this.player = player;
        this.gamemodeIndex = gamemodeIndex;
        this.targetMarker = targetMarker;
        this.flags = flags;

        // Button setups fill endMenuButtons in order, so there must be no more setups than
        // buttons.
        for(int i = 0; i < buttonSettings.Length; i++) {
            endMenuButtons[i].GetComponentInChildren<Text>().text = buttonSettings[i].item1;
            // The action is copied to a local because a for loop's i is shared by every lambda;
            // capturing i would run the last index's action.
            System.Action action = buttonSettings[i].item2;

            endMenuButtons[i].onClick.AddListener(() => { action(); });

            endMenuButtons[i].interactable = buttonSettings[i].item3;
        }
    }

    public void EndGame(string text, Color color) {
        // Later calls, including the ones Update keeps making every frame, return here.
        if (ended) return;

        // Time scale is reset to 1 so the game runs at normal speed while the end screen shows.
        TimeController.Instance.SetTimeScale(1f);

        ended = true;

        background.GetComponent<Image>().color = color;
        backgroundText.text = text;
        background.SetActive(true);

        this.SuperInvoke(() => {
            endMenu.SetActive(true);
        }, 1.5f);

        SpectateHUD spectateHUD = FindObjectOfType<SpectateHUD>();
        if(spectateHUD != null) {
            Destroy(spectateHUD.gameObject);
        }

        HUD hud = FindObjectOfType<HUD>();
        if(hud != null) {
            Destroy(hud.gameObject);
        }
    }

    public void Spectate() {
        Camera.main.transform.SetParent(null);
        // Detaches the camera so it survives the player, then gives it a free-fly controller.
        Camera.main.gameObject.AddComponent<SmoothFlyCamera>();

        if(player.GetComponent<CharacterBodyParts>() != null) {
            player.GetComponent<CharacterBodyParts>().CreateCompleteRagdoll();
        }

        if(HUD.Instance != null) {
            Destroy(HUD.Instance.gameObject);
        }

        // The spectate HUD replaces the player HUD destroyed above; it is loaded by path from
        // Resources.
        Instantiate(Resources.Load<GameObject>("Prefabs/SpectateHUD"));
    }

    //End menu functions
    public void LoadCustomBattleEditor() {
        // The static flag is set before the scene load, so it is already set when the editor scene
        // starts.
        CurrentCustomBattleData.EDITOR_LOAD_AT_START = true;
        SceneManager.LoadScene("CustomBattleEditor");
    }
}
