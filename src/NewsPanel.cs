/*
 * Downloads a news page into a temporary file on a background thread each time the panel is
 * enabled, and shows the download's progress on a fill bar. The worker thread only writes a float,
 * which Update copies to the bar on the main thread, where Unity UI objects are handled. The
 * static regex helpers pull link, src and image addresses out of an HTML string and do not use the
 * panel's state.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Threading;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using FensaRel.Downloader;

public class NewsPanel : MonoBehaviour {

    public Text errorText;
    public Image progressBar;
    public GameObject progressBarBackground;
    public GameModeSelectionPanel gmsp;

    public static string devblogPath = "https://www.studio.example/devblog/";
    private const string basePath = "https://www.studio.example/devblog/ancientwarfaredevblog";
    /// <summary>
    /// Fraction from 0 to 1, written by the download thread and read by Update.
    /// </summary>
    private float currentProgress;
    /// <summary>
    /// Held by each download thread, so the downloads of quick reopenings run one after another
    /// instead of writing the same file at once.
    /// </summary>
    private readonly object downloading = new object();

    public List<NewsEntry> news = new List<NewsEntry>();

    /// <summary>
    /// Awake runs before the first OnEnable, so the bar starts hidden and UpdateNews shows it only
    /// when a download starts.
    /// </summary>
    private void Awake() {
        progressBarBackground.SetActive(false);
    }

    private void OnEnable() {
        UpdateNews();
    }

    private void Update() {
        progressBar.fillAmount = currentProgress;
    }

    public void Show() {
        // Toggles the panel, and when it ends up open, the game mode selection panel is closed.
        gameObject.SetActive(!gameObject.activeInHierarchy);
        if(gameObject.activeInHierarchy) {
            gmsp.gameObject.SetActive(false);
        }
    }

    public void Hide() {

    }

    public void UpdateNews() {
        // With no network the error text is shown and no thread starts, and the progress bar is
        // left as it was.
        if(Application.internetReachability == NetworkReachability.NotReachable) {
            errorText.gameObject.SetActive(true);
            return;
        }
        else {
            errorText.gameObject.SetActive(false);
        }
        progressBarBackground.SetActive(true);
        Thread thread = new Thread(delegate () {
            FileDownload download = new FileDownload();

            download.DownloadProgressChanged += delegate (object sender, DownloadProgressChangedEventArgs e) {
                // A reported 45 percent becomes a fill amount of 0.45.
                currentProgress = e.progressPercentage / 100f;
            };

            // A finished page is removed so the next opening fetches it anew; a part left by a
            // broken-off download stays and is resumed.
            download.DownloadCompleted += delegate { System.IO.File.Delete(Application.persistentDataPath + "/temp.txt"); };

            lock (downloading)
                download.DownloadFile(devblogPath, Application.persistentDataPath + "/temp.txt");
        });
        // A background thread does not keep the process alive when the application quits.
        thread.IsBackground = true;
        thread.Start();
    }

    [Serializable]
    public class NewsEntry {
        public string imagePath;
        public string text;
        public string rawHTML;

        public NewsEntry(string imagePath, string text, string rawHTML) {
            this.imagePath = imagePath;
            this.text = text;
            this.rawHTML = rawHTML;
        }

        public NewsEntry() {

        }
    }

    public static List<string> GetAllLinks(string source) {
        List<string> list = new List<string>();
        // Without Singleline the dot does not match a newline, so each match stays on one line and
        // the greedy group runs to the last double quote on that line.
        string regExpression = "a href=\"(?<link>.+)\"";
        Regex regex = new Regex(regExpression, RegexOptions.IgnoreCase);
        foreach(Match m in regex.Matches(source)) {
            list.Add(m.Groups["link"].ToString());
        }
        return list;
    }

    /// <summary>
    /// Search all the "src=" elements in the source given
    /// </summary>
    /// <returns>List of the Urls</returns>
    /// <param name="source">Source.</param>
    public static List<string> SrcLinkSearch(string source) {
        List<string> tagContents = new List<string>();
        // The lazy group stops at the first quote of either kind, so src='a.png' yields a.png, and
        // Singleline lets a value span line breaks.
        string pattern = @"src=[""'](.+?)[""']";
        foreach(Match m in Regex.Matches(source, pattern, RegexOptions.Singleline | RegexOptions.IgnoreCase)) {
            tagContents.Add(m.Groups[1].Value);
        }
        return tagContents;
    }

    public static List<string> FindAllImages(string source) {
        List<string> tagContents = new List<string>();
        string pattern = @"<img.+?src=[""'](.+?)[""'].+?";
        foreach(Match m in Regex.Matches(source, pattern, RegexOptions.Singleline | RegexOptions.IgnoreCase)) {
            tagContents.Add("https:" + m.Groups[1].Value);
        }
        return tagContents;
    }
}
