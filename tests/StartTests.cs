/*
 * Drives the loading scene through engine frames and checks what it leaves behind. Opening
 * "LoadingScene" runs BuildLoadingScene, which stores the LoadingScene component in the loading
 * field; the tests then act on it. They cover the first-run name prompt and its saved preferences,
 * the "No Name" default, progress-driven loading on later runs, and the simulated editor flag.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The start: LoadingScene and GameManager as the loading scene joins them (the host builds the same).
[Collection("Engine")]
public class StartTests
{
    LoadingScene loading;

    public StartTests()
    {
        // Each test starts from a reset engine, and a Guid in the data path keeps every test's
        // data apart.
        Engine.Reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "start-tests-" + System.Guid.NewGuid());
        // Registering the builder here is what lets SceneManager.Open("LoadingScene") call
        // BuildLoadingScene; loading stays null until then.
        Engine.SceneBuilders["LoadingScene"] = BuildLoadingScene;
    }

    static GameObject Child(Transform parent, string name)
    {
        var go = new GameObject(name);
        // Passing false keeps the child's local transform instead of its world position.
        go.transform.SetParent(parent, false);
        return go;
    }

    void BuildLoadingScene()
    {
        new GameObject("GameManager").AddComponent<GameManager>();
        var startCanvas = new GameObject("StartCanvas").AddComponent<Canvas>();
        GameObject background = Child(startCanvas.transform, "Background");
        GameObject background2 = Child(startCanvas.transform, "Background2");
        // Confirm takes the first InputField and Button under Background2, so this prompt should
        // keep exactly one of each.
        Child(background2.transform, "NameField").AddComponent<InputField>();
        Child(background2.transform, "ConfirmButton").AddComponent<Button>();
        loading = new GameObject("LoadingScene").AddComponent<LoadingScene>();
        loading.startCanvas = startCanvas;
        loading.loadCanvas = new GameObject("LoadCanvas").AddComponent<Canvas>();
        loading.loadingProgress = Child(loading.loadCanvas.transform, "Progress").AddComponent<Image>();
        loading.playButton = Child(background.transform, "PlayButton").AddComponent<Button>();
    }

    void Confirm(string name)
    {
        Transform prompt = loading.startCanvas.transform.Find("Background2");
        prompt.GetComponentInChildren<InputField>().text = name;
        prompt.GetComponentInChildren<Button>().onClick.Invoke();
    }

    [Fact]
    public void FirstRunSavesNameAndControlsAndLoadsMainMenu()
    {
        SceneManager.Open("LoadingScene");
        Engine.RunFrame();
        Assert.True(loading.startCanvas.transform.Find("Background").gameObject.activeSelf);
        Assert.False(loading.loadCanvas.gameObject.activeSelf);

        loading.playButton.onClick.Invoke();
        // The name is confirmed before the next frame, so the single RunFrame below must finish
        // the switch to MainMenu.
        Confirm("Ada");
        Engine.RunFrame();

        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal("Ada", PlayerPrefs.GetString("PlayerName"));
        Assert.Equal(1, PlayerPrefs.GetInt("FirstRun"));
        // A first run also stores default controls; the jump key defaults to Space.
        Assert.Equal((int)KeyCode.Space, PlayerPrefs.GetInt("jumpKey"));
    }

    [Fact]
    public void EmptyNameBecomesNoName()
    {
        SceneManager.Open("LoadingScene");
        Engine.RunFrame();
        loading.playButton.onClick.Invoke();
        Confirm("");
        Engine.RunFrame();

        Assert.Equal("No Name", PlayerPrefs.GetString("PlayerName"));
    }

    [Fact]
    public void LaterRunFillsProgressAndActivatesOnlyWhenAllowed()
    {
        // With FirstRun already 1 the name prompt is skipped and the load canvas shows at once.
        PlayerPrefs.SetInt("FirstRun", 1);
        SceneManager.Open("LoadingScene");
        GameManager manager = GameManager.Instance;
        Engine.RunFrame();
        Assert.False(loading.startCanvas.gameObject.activeSelf);
        Assert.True(loading.loadCanvas.gameObject.activeSelf);

        float fill = 0;
        // Up to 10 frames: the fill must never fall, and the scene must not change before
        // AC_ALLOW_ACTIVATION.
        for (int frame = 0; frame < 10 && !manager.AC_ALLOW_ACTIVATION; frame++)
        {
            Engine.RunFrame();
            Assert.True(loading.loadingProgress.fillAmount >= fill);
            fill = loading.loadingProgress.fillAmount;
            Assert.Equal("LoadingScene", SceneManager.GetActiveScene().name);
        }
        Assert.True(manager.AC_ALLOW_ACTIVATION);
        // Once activation is allowed, the switch has at most 5 more frames.
        for (int frame = 0; frame < 5 && SceneManager.GetActiveScene().name == "LoadingScene"; frame++)
            Engine.RunFrame();

        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        // Unity's overloaded != treats a destroyed object as null, so this checks that the
        // GameManager survived the scene change.
        Assert.True(manager != null);
    }

    [Fact]
    public void SimulatedEditorLastsUntilTheNextScene()
    {
        SceneManager.Open("LoadingScene");
        // The flag set here lasts only until the next scene opens.
        GameManager.SimulateCustomBattleEditor();
        Assert.True(GameManager.IsCustomBattleEditor);

        SceneManager.Open("MainMenu");

        Assert.False(GameManager.IsCustomBattleEditor);
        Assert.True(GameManager.IsMainMenu);
    }
}
