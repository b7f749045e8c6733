/*
 * On first run it asks for a player name, saves default controls and loads the main menu directly.
 * On later runs it loads the main menu in the background behind a progress bar. The bar gives 30%
 * to scene loading and 70% to the game manager's own loading. The scene is activated only once the
 * game manager allows it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingScene : MonoBehaviour
{
    public Canvas startCanvas;
    public Canvas loadCanvas;

    public Image loadingProgress;

    public Button playButton;

    void Start()
    {
        if (!PlayerPrefs.HasKey("FirstRun"))
        {
            startCanvas.gameObject.SetActive(true);
            startCanvas.transform.Find("Background2").gameObject.SetActive(false);
            loadCanvas.gameObject.SetActive(false);

            Controls.RestoreDefaults();
            Controls.SaveControls();

            playButton.onClick.AddListener(delegate
            {
                startCanvas.transform.Find("Background2").gameObject.SetActive(true);
                startCanvas.transform.Find("Background").gameObject.SetActive(false);

                // The name field starts with the operating system user name.
                startCanvas.transform.Find("Background2").GetComponentInChildren<InputField>().text = System.Environment.UserName;

                startCanvas.transform.Find("Background2").GetComponentInChildren<Button>().onClick.AddListener(delegate
                {
                    string playerName = startCanvas.transform.Find("Background2").GetComponentInChildren<InputField>().text;

                    if (string.IsNullOrEmpty(playerName)) playerName = "No Name";

                    PlayerPrefs.SetString("PlayerName", playerName);

                    // Setting this key sends every later start down the background loading path.
                    PlayerPrefs.SetInt("FirstRun", 1);

                    RunGame();
                });
            });
        }
        else
        {
            loadCanvas.gameObject.SetActive(true);
            startCanvas.gameObject.SetActive(false);

            AsyncOperation loadOperation = SceneManager.LoadSceneAsync("MainMenu");
            // Holding activation keeps the loaded scene from showing until PrepareSceneStart
            // allows it.
            loadOperation.allowSceneActivation = false;

            StartCoroutine(PrepareSceneStart(loadOperation));
        }
    }

    System.Collections.IEnumerator PrepareSceneStart(AsyncOperation loadOperation)
    {
        while (!loadOperation.isDone)
        {
            loadingProgress.fillAmount = loadOperation.progress * 0.3f;

            // With activation held, Unity stops progress at 0.9 and never sets isDone, so this
            // break ends the first phase; at 0.9 the bar shows 0.27.
            if (loadOperation.progress >= 0.85f)
                break;

            yield return null;
        }

        while (!GameManager.Instance.AC_ALLOW_ACTIVATION)
        {
            // A loading result of 0.5, for example, fills the bar to 0.65.
            loadingProgress.fillAmount = 0.3f + (GameManager.Instance.AC_LOADING.result * 0.7f);

            yield return null;
        }

        print("Finished");

        loadOperation.allowSceneActivation = true;
        yield return null;
    }

    void RunGame()
    {
        SceneManager.LoadScene("MainMenu");
    }
}
