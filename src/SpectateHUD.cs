/*
 * Drives the spectator HUD: a time-scale slider, a pause/play button, a screenshot button and live
 * red and blue unit counts. Awake publishes the instance through Instance. Start wires the
 * controls and subscribes SetPauseButton to PauseMenu.onChanged, which OnDestroy removes again.
 * The slider and button act only while the pause menu is inactive, and buttonPaused tracks the
 * button's own pause so that moving the slider or pressing again resumes play.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpectateHUD : MonoBehaviour
{
    public static SpectateHUD Instance { get; private set; }

    public Slider timeSlider;
    public Button pauseButton;
    public Button screenshotButton;
    public Text redUnitsAmountText;
    public Text blueUnitsAmountText;

    [Space]
    public Sprite pauseSprite;
    public Sprite playSprite;

    bool buttonPaused = false;

    void Awake() {
        Instance = this;
    }

    void Start()
    {
        PauseMenu.Instance.onChanged += SetPauseButton;

        timeSlider.onValueChanged.AddListener((value) => {
            if(!PauseMenu.Instance.isActive) {
                TimeController.Instance.SetTimeScale(timeSlider.value);
                if(buttonPaused)
                    SetPauseButton( false );
            }
        });

        pauseButton.onClick.AddListener(() => {
            if(!PauseMenu.Instance.isActive) {
                if(buttonPaused) {
                    SetPauseButton( false );
                } else {
                    // Pausing sets the time scale to 0 but leaves the slider value, which
                    // SetPauseButton(false) restores on resume.
                    TimeController.Instance.SetTimeScale(0f);
                    SetPauseButton( true );
                }
            }
        });

        screenshotButton.onClick.AddListener(() => {
            ScreenshotController.Instance.CaptureScreenshot(false, new GameObject[1] { gameObject });
        });
    }

    void OnDestroy()
    {
        PauseMenu.Instance.onChanged -= SetPauseButton;
    }

    void Update()
    {
        // Counts are read every frame, so the texts follow UnitManager without any event.
        blueUnitsAmountText.text = UnitManager.Instance.BlueAmount.ToString();
        redUnitsAmountText.text = UnitManager.Instance.RedAmount.ToString();
    }

    void SetPauseButton(bool paused)
    {
        if(paused) {
            // While paused the button shows the play sprite, offering to resume.
            pauseButton.transform.GetChild(0).GetComponent<Image>().sprite = playSprite;

            buttonPaused = true;
        } else {
            pauseButton.transform.GetChild(0).GetComponent<Image>().sprite = pauseSprite;

            buttonPaused = false;
            TimeController.Instance.SetTimeScale(timeSlider.value);
        }
    }
}
