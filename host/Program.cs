// The short example that plays the engine's part: it builds the loading scene's objects that
// LoadingScene names, starts the game and runs frames, acting as the player on a first run, and
// prints what the screen shows until the main menu is up.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    static LoadingScene loading;

    public static int Main(string[] args)
    {
        string playerName = args.Length > 0 ? args[0] : null;
        Screen.width = 1920;
        Screen.height = 1080;
        Engine.SceneBuilders["LoadingScene"] = BuildLoadingScene;
        SceneManager.Open("LoadingScene");

        string shown = null;
        for (int frame = 0; frame < 1000; frame++)
        {
            Engine.RunFrame();
            string scene = SceneManager.GetActiveScene().name;
            string screen = scene == "LoadingScene" ? Describe() : "scene " + scene;
            if (screen != shown) Console.WriteLine(shown = screen);
            if (scene == "MainMenu") return 0;
            if (scene == "LoadingScene") Play(playerName);
        }
        Console.WriteLine("The main menu did not come up.");
        return 1;
    }

    // What the loading scene shows: the name prompt, or the loading bar with its fill.
    static string Describe()
    {
        Transform start = loading.startCanvas.transform;
        if (start.gameObject.activeInHierarchy)
        {
            if (start.Find("Background").gameObject.activeSelf) return "start screen: [Play]";
            InputField field = start.Find("Background2").GetComponentInChildren<InputField>();
            return "name prompt: \"" + field.text + "\" [OK]";
        }
        if (loading.loadCanvas.gameObject.activeInHierarchy)
            return "loading: " + Mathf.RoundToInt(loading.loadingProgress.fillAmount * 100) + "%";
        return "blank";
    }

    // A first-run player: clicks Play, types the name (if one was given) and confirms.
    static void Play(string playerName)
    {
        Transform start = loading.startCanvas.transform;
        if (!start.gameObject.activeInHierarchy) return;
        if (start.Find("Background").gameObject.activeSelf)
        {
            loading.playButton.onClick.Invoke();
            return;
        }
        Transform prompt = start.Find("Background2");
        InputField field = prompt.GetComponentInChildren<InputField>();
        if (playerName != null && field.text != playerName) field.text = playerName;
        else prompt.GetComponentInChildren<Button>().onClick.Invoke();
    }

    static GameObject Child(Transform parent, string name)
    {
        var go = new GameObject(name);
        go.AddComponent<RectTransform>();
        go.transform.SetParent(parent, false);
        return go;
    }

    static void BuildLoadingScene()
    {
        new GameObject("GameManager").AddComponent<GameManager>();

        var startCanvas = new GameObject("StartCanvas").AddComponent<Canvas>();
        GameObject background = Child(startCanvas.transform, "Background");
        Button playButton = Child(background.transform, "PlayButton").AddComponent<Button>();
        GameObject background2 = Child(startCanvas.transform, "Background2");
        Child(background2.transform, "NameField").AddComponent<InputField>();
        Child(background2.transform, "ConfirmButton").AddComponent<Button>();

        var loadCanvas = new GameObject("LoadCanvas").AddComponent<Canvas>();
        Image progress = Child(loadCanvas.transform, "Progress").AddComponent<Image>();

        loading = new GameObject("LoadingScene").AddComponent<LoadingScene>();
        loading.startCanvas = startCanvas;
        loading.loadCanvas = loadCanvas;
        loading.loadingProgress = progress;
        loading.playButton = playButton;
    }
}
