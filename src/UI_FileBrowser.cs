/*
 * Lets the user browse drives and folders to open a file or name a new .xml file to save,
 * reporting the chosen path through onFileOpen or onFileCreated. Init picks the mode, shows the
 * drive list and reopens the last save folder. updateList and browseDown fill the list with drives
 * or one folder's contents. Both hand the entries to drawList, which clones itemTemplate per entry
 * and attaches a UI_FileBrowserItem whose click calls back into browseDown or OpenFile.
 * lastParentPath holds the folder being shown and is null while drives are listed; browseUp,
 * saving and the name check all rely on that.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UI_FileBrowser : MonoBehaviour
{
    public Text headerText;
    public Button browseUpButton;
    public float entryMargin = 5f;
    public InputField pathInputField;
    public InputField createFileNameInputField;
    public Button saveButton;
    public ScrollRect scrollRect;
    public GameObject itemTemplate;
    /// <summary>
    /// The entries drawn last, in sorted order; browseUp derives the parent folder from them.
    /// </summary>
    private List<FileSystemEntry> currentEntries = new List<FileSystemEntry>();

    public Sprite fileIcon;
    public Sprite fileAcceptedIcon;
    public Sprite directoryIcon;
    public Sprite driveIcon;

    string currentDirectory;
    /// <summary>
    /// The drive roots from the last updateList, used by browseUp to tell when the parent is a
    /// drive.
    /// </summary>
    string[] currentDrives;
    string lastParentPath;
    /// <summary>
    /// True for open mode, false for save mode; OpenFile and CreateFile only raise the event of the
    /// current mode.
    /// </summary>
    bool openFile;

    /// <summary>
    /// Appended to every saved name and used to give matching files the accepted icon.
    /// </summary>
    const string allowedExtension = ".xml";

    public StringEvent onFileOpen = new StringEvent();
    public StringEvent onFileCreated = new StringEvent();

    /// <summary>
    /// A non-generic subclass of UnityEvent&lt;string&gt;, so the events can be serialized and
    /// shown in the Inspector.
    /// </summary>
    public class StringEvent : UnityEvent<string> { }

    public class FileSystemEntry
    {
        public enum FileSystemType
        {
            Drive,
            Directory,
            File
        };
        public FileSystemType type;
        public string path;
        /// <summary>
        /// Every entry built in this class gets string.Empty here.
        /// </summary>
        public string fileEnding;

        public FileSystemEntry(FileSystemType type, string path, string fileEnding)
        {
            this.type = type;
            this.path = path;
            this.fileEnding = fileEnding;
        }

        public FileSystemEntry() { }

    }
    // Use this for initialization
    void Start()
    {

        browseUpButton.onClick.AddListener(browseUp);

        // The template stays hidden as a pattern; drawList activates each clone.
        itemTemplate.SetActive(false);

        pathInputField.onEndEdit.AddListener(new UnityAction<string>(pathInputFieldChanged));
        saveButton.onClick.AddListener(saveButtonClicked);
        createFileNameInputField.onValueChanged.AddListener(new UnityAction<string>(createFileNameInputFieldChanged));
    }

    public void Init(bool openFile) {
        this.openFile = openFile;

        // Open mode hides the name field and save button, since no new file is named there.
        if(openFile) {
            createFileNameInputField.gameObject.SetActive(false);
            saveButton.gameObject.SetActive(false);

            headerText.text = "Open file";
        } else {
            headerText.text = "Save file";

            createFileNameInputField.gameObject.SetActive(true);
            saveButton.gameObject.SetActive(true);
        }

        // Drive list first, then the last saved folder if one was stored and still exists.
        updateList();
        if(PlayerPrefs.HasKey("lastSavePath")) {
            string path = PlayerPrefs.GetString("lastSavePath");
            if(path!=null && path!=String.Empty && Directory.Exists(path))
                browseDown(path);
        }
    }

    void pathInputFieldChanged(string value)
    {
        // A typed folder is listed directly; a typed file path lists the folder that contains it.
        if (Directory.Exists(value))
        {
            browseDown(value);
        } else if(File.Exists(value)) {
            browseDown(Path.GetDirectoryName(value));
        }
        else
        {
            // An unknown path only prints to the console and leaves the list unchanged.
            print("The Path doesn't exist");
        }
    }

    void saveButtonClicked() {
        // Checks run in order: empty name, no folder chosen, existing file; only when all pass is
        // a file created.
        if(String.IsNullOrEmpty(createFileNameInputField.text)) {
            print("You have to add a file name");
            MessageSystem.Instance.ShowMessage("You have to add a file name", 3f);
        } else if(lastParentPath == null) {
            // The drive list is shown: there is no folder to save in.
            MessageSystem.Instance.ShowMessage("You have to choose a folder", 3f);
        } else
        {
            // The path joins folder, name and extension, so "C:\Data", "map" gives
            // "C:\Data/map.xml".
            if(File.Exists(lastParentPath + "/" + createFileNameInputField.text + allowedExtension))
            {
                print("This file does already exists");
                MessageSystem.Instance.ShowMessage("This file does already exists", 3f);
            }
            else
            {
                // CreateFile only raises onFileCreated with the path; no file is written here.
                CreateFile(lastParentPath + "/" + createFileNameInputField.text + allowedExtension);
                // Stored so the next Init opens this folder again.
                PlayerPrefs.SetString("lastSavePath", lastParentPath);
            }
        }
    }

    void createFileNameInputFieldChanged(string value) {
        // Red marks a name that would collide with an existing file. While drives are listed
        // lastParentPath is null, which concatenation treats as empty, so "/name.xml" is checked.
        if(File.Exists(lastParentPath + "/" + createFileNameInputField.text + allowedExtension)) {
            createFileNameInputField.textComponent.color = Color.red;
        } else {
            createFileNameInputField.textComponent.color = Color.green;
        }
    }

    public void OpenFile(string path) {
        if(openFile && onFileOpen!=null)
            onFileOpen.Invoke(path);
    }

    public void CreateFile(string path) {
        if(!openFile && onFileCreated!=null)
            onFileCreated.Invoke(path);
    }
    /// <summary>
    /// Three cases: an empty folder, a folder directly on a drive root, and any deeper folder.
    /// </summary>
    void browseUp()
    {
        // An empty folder has no entry to derive from, so the parent is taken from lastParentPath:
        // "C:\Data\Empty" becomes "C:\Data\".
        if (currentEntries == null || currentEntries.Count == 0)
        {
            string parent = Path.GetFullPath(Path.Combine(lastParentPath, @"..\"));
            browseDown(parent);
            return;
        }
        // If the first entry's parent is a drive root, as for "C:\Data" in "C:\", the drive list
        // is shown instead.
        if (Array.IndexOf(currentDrives, Path.GetFullPath(Path.Combine(currentEntries[0].path, @"..\"))) != -1)
        {
            updateList();
        }
        // After updateList the entries are drives only, so this finds nothing and the drive list
        // stays. Otherwise the first folder or file's grandparent is listed: "C:\Data\Maps\a.xml"
        // leads to "C:\Data\".
        if(currentEntries.FirstOrDefault((n)=>n.type == FileSystemEntry.FileSystemType.Directory || n.type == FileSystemEntry.FileSystemType.File)!=null) {
            string path = currentEntries.FirstOrDefault((n) => n.type == FileSystemEntry.FileSystemType.Directory || n.type == FileSystemEntry.FileSystemType.File).path;

            string parent = Path.GetFullPath(Path.Combine(path, @"..\..\"));
            browseDown(parent);
        }
    }

    public void browseDown(string parentDirectory)
    {
        // Set before drawList, which trims folder names against it.
        lastParentPath = parentDirectory;
        string[] entries = Directory.GetFileSystemEntries(parentDirectory);

        FileSystemEntry[] fileSystemEntries = new FileSystemEntry[entries.Length];

        for (int i = 0; i < entries.Length; i++)
        {
            FileSystemEntry.FileSystemType type;
            // The Directory attribute flag tells folders from files.
            if ((File.GetAttributes(entries[i]) & FileAttributes.Directory) == FileAttributes.Directory)
            {
                type = FileSystemEntry.FileSystemType.Directory;
            }
            else
            {
                type = FileSystemEntry.FileSystemType.File;
            }

            fileSystemEntries[i] = new FileSystemEntry(type, entries[i], string.Empty);
        }

        pathInputField.text = parentDirectory;
        drawList(fileSystemEntries);
    }

    public void updateList()
    {
        string[] entries = Directory.GetLogicalDrives();
        // Kept so browseUp can recognise a drive root.
        currentDrives = entries;

        FileSystemEntry[] fileSystemEntries = new FileSystemEntry[entries.Length];

        for (int i = 0; i < entries.Length; i++)
        {
            fileSystemEntries[i] = new FileSystemEntry(FileSystemEntry.FileSystemType.Drive, entries[i], string.Empty);

        }
        pathInputField.text = string.Empty;
        // A null folder marks the drive view for saving, browseUp and name trimming.
        lastParentPath = null;
        drawList(fileSystemEntries);
    }

    void drawList(FileSystemEntry[] entries)
    {
        clearList();

        currentEntries = new List<FileSystemEntry>();
        // Directories sort first, since true orders above false, then everything by path.
        entries = entries.OrderByDescending(n => n.type == FileSystemEntry.FileSystemType.Directory).ThenBy(n => n.path).ToArray();

        float totalHeightSum = 0;
        for (int i = 0; i < entries.Length; i++)
        {
            currentEntries.Add(entries[i]);

            GameObject item = Instantiate(itemTemplate);
            item.SetActive(true);

            switch (entries[i].type)
            {
                case FileSystemEntry.FileSystemType.Drive:

                    item.transform.GetChild(0).GetComponent<Image>().sprite = driveIcon;
                    item.GetComponentInChildren<Text>().text = entries[i].path;
                    break;

                case FileSystemEntry.FileSystemType.Directory:

                    item.transform.GetChild(0).GetComponent<Image>().sprite = directoryIcon;
                    // A folder shows only its part below lastParentPath; drives keep their full
                    // path and files show only their file name.
                    item.GetComponentInChildren<Text>().text = substractPath(entries[i].path, lastParentPath);
                    break;

                case FileSystemEntry.FileSystemType.File:

                    if(Path.GetExtension(entries[i].path) == allowedExtension) {
                        item.transform.GetChild(0).GetComponent<Image>().sprite = fileAcceptedIcon;
                    } else {
                        item.transform.GetChild(0).GetComponent<Image>().sprite = fileIcon;
                    }
                    item.GetComponentInChildren<Text>().text = Path.GetFileName(entries[i].path);
                    break;
            }

            RectTransform rect = itemTemplate.GetComponent<RectTransform>();

            item.transform.SetParent(scrollRect.content);

            item.GetComponent<RectTransform>().offsetMin = rect.offsetMin;
            item.GetComponent<RectTransform>().offsetMax = rect.offsetMax;
            item.GetComponent<RectTransform>().anchorMin = rect.anchorMin;
            item.GetComponent<RectTransform>().anchorMax = rect.anchorMax;
            // Rows stack downward from the top by height plus margin; with height 30 and margin 5,
            // rows 0, 1 and 2 sit at -15, -50 and -85.
            item.GetComponent<RectTransform>().anchoredPosition = new Vector2(rect.anchoredPosition.x, i * -rect.sizeDelta.y - rect.sizeDelta.y / 2 - entryMargin * i);

            // The content grows by height plus margin per row, so three such rows give 105.
            totalHeightSum += item.GetComponent<RectTransform>().sizeDelta.y + entryMargin;
            item.transform.localScale = new Vector3(1, 1, 1);

            item.AddComponent<UI_FileBrowserItem>().path = entries[i].path;
            // Drives and directories get isFile false, so clicking them browses into them.
            item.GetComponent<UI_FileBrowserItem>().isFile = (entries[i].type == FileSystemEntry.FileSystemType.File);
        }

        scrollRect.content.sizeDelta = new Vector2(scrollRect.content.sizeDelta.x, totalHeightSum);
        // Scrolls back to the top for each new list.
        scrollRect.normalizedPosition = new Vector2(0, 1);
    }

    void clearList()
    {
        foreach (UI_FileBrowserItem fileBrowserItem in scrollRect.content.GetComponentsInChildren<UI_FileBrowserItem>())
        {
            // Skips the template, so only clones are destroyed.
            if (fileBrowserItem.gameObject != this.itemTemplate)
            {
                Destroy(fileBrowserItem.gameObject);
            }
        }
    }

    /// <summary>
    /// Strips root by length without checking that path starts with it, then drops one leading
    /// separator: "C:\Data\Maps" with root "C:\Data" gives "Maps".
    /// </summary>
    string substractPath(string path, string root)
    {
        if (path == null || root == null)
        {
            // A null root, as in the drive view, yields a null label.
            return null;
        }

        if (path.Length < root.Length)
        {
            return null;
        }

        string subPath = path.Remove(0, root.Length);

        if (subPath.Length > 0)
        {
            if (subPath.Substring(0, 1) == "/" || subPath.Substring(0, 1) == "\\")
            {
                subPath = subPath.Remove(0, 1);
            }
        }
        return subPath;

    }

}
