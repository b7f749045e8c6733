// Scenes and assets for MenuTests: the menu scenes built as the game's scenes would hold them.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Each helper adds objects to the current Engine state, so a test calls Fresh before anything
/// else; Fresh resets that state and points persistentDataPath at a new folder.
/// </summary>
static class MenuFixtures
{
    // A new game: nothing in the scene, a fresh data folder, the devices and settings at their defaults.
    public static string Fresh()
    {
        Engine.Reset();
        // A new GUID in "N" form (32 hex digits, no hyphens) gives every call its own folder, so
        // saved files never carry over between tests; nothing here deletes the folder.
        string dir = Path.Combine(Path.GetTempPath(), "menus-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        // The folder is also returned, so a test can look at the files the game writes there.
        Application.persistentDataPath = dir;
        Defaults();
        return dir;
    }

    // The network device and the settings the tests change, as the game starts with them.
    public static void Defaults()
    {
        // Any value other than NotReachable counts as a working connection for code that checks
        // reachability.
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Settings.music = true;
        // A chained assignment that sets all three effects to true.
        Settings.bloom = Settings.motionBlur = Settings.sunShafts = true;
        Settings.despawnSpeed = DespawnData.DespawnSpeed.Slow;
        Settings.playerType = Unit.UnitType.Blue;
    }

    /// <summary>
    /// CreatingAssets is true only while build runs; the finally clears it even when build throws,
    /// so a failed builder never leaves the flag set for objects made later.
    /// </summary>
    public static T Asset<T>(Func<T> build)
    {
        Engine.CreatingAssets = true;
        try { return build(); }
        finally { Engine.CreatingAssets = false; }
    }

    public static GameObject Ui(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        // The RectTransform makes it a UI object; with no parent it stays at the scene root.
        go.AddComponent<RectTransform>();
        if (parent != null) go.transform.SetParent(parent);
        return go;
    }

    /// <summary>
    /// Unlike the method above, this overload needs a parent, though it may still be null.
    /// </summary>
    public static T Ui<T>(string name, Transform parent) where T : Component { return Ui(name, parent).AddComponent<T>(); }

    /// <summary>
    /// The child Text named "Text" carries the label, which is what ClickRow matches.
    /// </summary>
    public static Button LabelledButton(string name, Transform parent)
    {
        Button b = Ui<Button>(name, parent);
        Ui<Text>("Text", b.transform);
        return b;
    }

    // A list view as the scenes hold it: a scroll rect with a 300 high viewport and its content.
    public static UI_ListView ListView(string name, Transform parent, UI_ListViewItem itemPrefab)
    {
        GameObject go = Ui(name, parent);
        ScrollRect sr = go.AddComponent<ScrollRect>();
        sr.viewport = Ui("Viewport", go.transform).GetComponent<RectTransform>();
        sr.viewport.sizeDelta = new Vector2(200, 300);
        sr.content = Ui("Content", sr.viewport).GetComponent<RectTransform>();
        UI_ListView lv = go.AddComponent<UI_ListView>();
        lv.itemPrefab = itemPrefab;
        return lv;
    }

    /// <summary>
    /// A 200 by 40 row with an Image and no parent; every caller here builds it inside Asset so it
    /// serves as a prefab.
    /// </summary>
    static T Row<T>(string name) where T : UI_ListViewItem
    {
        GameObject go = Ui(name);
        go.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 40);
        go.AddComponent<Image>();
        return go.AddComponent<T>();
    }

    /// <summary>
    /// In OpenUnitCreator, one instance of this prefab is shared by all five equipment list views.
    /// </summary>
    public static EquipmentPanelItem EquipmentRowPrefab()
    {
        return Asset(() =>
        {
            var row = Row<EquipmentPanelItem>("EquipmentItem");
            row.iconImage = Ui<Image>("Icon", row.transform);
            row.nameText = Ui<Text>("Name", row.transform);
            row.attachmentButton = Ui<Button>("Attachments", row.transform);
            return row;
        });
    }

    public static CustomUnitItem CustomUnitRowPrefab()
    {
        return Asset(() =>
        {
            var row = Row<CustomUnitItem>("CustomUnitItem");
            row.iconImage = Ui<Image>("Icon", row.transform);
            row.nameText = Ui<Text>("Name", row.transform);
            row.descriptionText = Ui<Text>("Description", row.transform);
            row.overwriteButton = Ui<Button>("Overwrite", row.transform);
            row.loadButton = Ui<Button>("Load", row.transform);
            row.deleteButton = Ui<Button>("Delete", row.transform);
            return row;
        });
    }

    // The rows a list view shows, as the player sees them.
    public static T[] Rows<T>(UI_ListView lv) where T : UI_ListViewItem
    {
        // Only rows under the scroll rect's content are searched, so the prefab itself is never
        // counted; the default overload also skips inactive rows.
        return lv.GetComponent<ScrollRect>().content.GetComponentsInChildren<T>();
    }

    public static void ClickRow(UI_ListView lv, string label)
    {
        // First throws if no row holds a Text with exactly this label; the click passes null as
        // its pointer event data.
        Rows<UI_ListViewItem>(lv).First(r => r.GetComponentsInChildren<Text>().Any(t => t.text == label)).OnPointerClick(null);
    }

    static T Item<T>(string name) where T : Component
    {
        var go = new GameObject(name);
        // Each equipment item gets a MeshRenderer, as a model on a prefab would have.
        go.AddComponent<MeshRenderer>();
        return go.AddComponent<T>();
    }

    // The equipment database asset: a sword, a rifle, a shield, a helmet, a chest plate and an arm
    // plate; the rifle is not in the demo.
    public static EquipmentDatabase EquipmentDatabaseAsset()
    {
        // The database is created outside Asset; only the item objects and the array are built
        // while the flag is set.
        var db = ScriptableObject.CreateInstance<EquipmentDatabase>();
        Asset(() =>
        {
            var sword = Item<AncientWeapon>("Sword");
            sword.damage = 75;
            sword.cutBodyParts = true;
            sword.allowShield = true;
            sword.type = Weapon.WeaponAnimationType.OneHandMeleeWeapon;
            var rifle = Item<ModernWeapon>("Rifle");
            rifle.damage = 40;
            rifle.rpm = 600;
            rifle.magazineCapacity = 30;
            rifle.caliber = ModernWeapon.Caliber._556mm;
            rifle.supportedFireModes = new[] { ModernWeapon.Firemode.Semi, ModernWeapon.Firemode.Auto };
            rifle.type = Weapon.WeaponAnimationType.Rifle;
            // Ids run from 1 to 6 in this order; only the rifle entry passes false for
            // allowInDemo.
            db.objects = new[]
            {
                Entry(1, "Sword", EquipmentDatabase.EquipmentType.PrimaryWeapon, sword.gameObject, true),
                Entry(2, "Rifle", EquipmentDatabase.EquipmentType.PrimaryWeapon, rifle.gameObject, false),
                Entry(3, "Shield", EquipmentDatabase.EquipmentType.Shield, Item<Shield>("Shield").gameObject, true),
                Entry(4, "Helmet", EquipmentDatabase.EquipmentType.Helmet, Item<Armor>("Helmet").gameObject, true),
                Entry(5, "Chest", EquipmentDatabase.EquipmentType.ChestPlate, Item<Armor>("Chest").gameObject, true),
                Entry(6, "Arms", EquipmentDatabase.EquipmentType.ArmPlate, Item<Armor>("Arms").gameObject, true),
            };
            return db;
        });
        // Registered under this path so that code loading the database through Resources finds
        // this instance.
        Resources.Add("CustomAssets/EquipmentDatabase", db);
        return db;
    }

    static EquipmentDatabase.ED_Object Entry(int id, string name, EquipmentDatabase.EquipmentType type, GameObject prefab, bool inDemo)
    {
        return new EquipmentDatabase.ED_Object { id = id, name = name, description = "", type = type, prefab = prefab, allowInDemo = inDemo };
    }

    // A character as the unit prefabs hold it: team, equipment, animator and the armature bones.
    public static GameObject Character(string name, bool withBody = false)
    {
        var unit = new GameObject(name);
        unit.AddComponent<Unit>();
        // A fresh data object is given here, so the equipment component does not start with a null
        // data field.
        unit.AddComponent<UnitEquipment>().data = new UnitEquipment.UnitEquipmentData();
        unit.AddComponent<Animator>();
        unit.AddComponent<CharacterHelpComponent>();
        var skin = new GameObject("Body").AddComponent<SkinnedMeshRenderer>();
        skin.transform.SetParent(unit.transform);
        // With withBody the body component gets empty arrays, so code that walks its parts finds
        // none.
        if (withBody)
        {
            var body = unit.AddComponent<CharacterBodyParts>();
            body.combinedRenderer = skin;
            body.singlePartRenderer = new SkinnedMeshRenderer[0];
            body.bodyParts = new BodyPart[0];
        }
        var armature = new GameObject("Armature").transform;
        armature.SetParent(unit.transform);
        // The bones are flat children of Armature, not nested in a hierarchy.
        foreach (string bone in new[] { "RightHand_end", "LeftHand_end", "Head_end", "Middle", "LeftArm", "RightArm" })
            new GameObject(bone).transform.SetParent(armature);
        return unit;
    }

    // The game as it starts: the databases as assets, the camera prefab and the GameManager object.
    public static GameManager StartGame()
    {
        // The database and the camera prefab are registered before the GameManager component is
        // added, so they exist whenever it first runs.
        EquipmentDatabaseAsset();
        Resources.Add("Prefabs/CameraSettings/Main Camera", Asset(() => new GameObject("Main Camera").AddComponent<Camera>().gameObject));
        return new GameObject("GameManager").AddComponent<GameManager>();
    }

    /// <summary>
    /// Filled in by the scene builder below, so its fields stay null until SceneManager.Open runs
    /// that builder.
    /// </summary>
    public class CreatorScene
    {
        public CustomUnitCreator creator;
        public Text message;
        public QuestionPanel question;
    }

    public static MessageSystem Messages(Transform parent)
    {
        GameObject go = Ui("MessageSystem", parent);
        Ui<Text>("Text", go.transform);
        return go.AddComponent<MessageSystem>();
    }

    public static QuestionPanel Question(Transform parent)
    {
        QuestionPanel q = Ui<QuestionPanel>("QuestionPanel", parent);
        q.headerText = Ui<Text>("Header", q.transform);
        q.informationText = Ui<Text>("Information", q.transform);
        q.button1 = LabelledButton("Yes", q.transform);
        q.button2 = LabelledButton("No", q.transform);
        return q;
    }

    // The custom unit creator scene, opened after the game has started, one frame run.
    public static CreatorScene OpenUnitCreator()
    {
        StartGame();
        var s = new CreatorScene();
        // The builder is stored under the scene name and runs when Open is called, not here.
        Engine.SceneBuilders["CustomUnitCreator"] = () =>
        {
            GameObject canvas = Ui("Canvas");
            // The canvas stays inactive while it is wired, so Unity delays Awake and OnEnable of
            // every component under it until all fields are set at the end.
            canvas.SetActive(false);
            Transform root = canvas.transform;
            s.message = Messages(root).GetComponentInChildren<Text>(true);
            s.question = Question(root);
            CustomUnitCreator c = s.creator = Ui<CustomUnitCreator>("CustomUnitCreator", root);
            c.customUnitsListView = ListView("CustomUnits", root, CustomUnitRowPrefab());
            c.nameInputField = Ui<InputField>("Name", root);
            c.descriptionInputField = Ui<InputField>("Description", root);
            c.healthInputField = Ui<InputField>("Health", root);
            c.healthInputField.text = "100";
            c.followDistanceSlider = Ui<Slider>("FollowDistance", root);
            c.followDistanceSlider.maxValue = 100;
            c.attackDistanceSlider = Ui<Slider>("AttackDistance", root);
            c.attackDistanceSlider.maxValue = 50;
            c.equipmentSwitch = Ui<ToggleButtonSwitch>("EquipmentSwitch", root);
            // Five tabs, five panels and five list views are built, so index i of each array
            // belongs to the same equipment slot.
            c.equipmentSwitch.buttons = Enumerable.Range(0, 5).Select(i => LabelledButton("Tab" + i, c.equipmentSwitch.transform)).ToArray();
            EquipmentPanelItem row = EquipmentRowPrefab();
            c.panels = Enumerable.Range(0, 5).Select(i => Ui("Panel" + i, root)).ToArray();
            c.listViews = c.panels.Select(p => ListView("List", p.transform, row)).ToArray();
            c.saveAsNewButton = LabelledButton("SaveAsNew", root);
            c.currentUnit = Character("Character_CustomUnit");
            canvas.SetActive(true);
        };
        // Open runs the builder registered above, filling s; the single frame after it lets the
        // components' Start methods run.
        SceneManager.Open("CustomUnitCreator");
        Engine.RunFrame();
        return s;
    }

    // Runs frames until the condition holds, at most for the given real seconds.
    public static bool RunUntil(Func<bool> done, double seconds = 10, float dt = 1f / 60f)
    {
        // The deadline is measured in real time, while dt is the simulated time of each frame.
        DateTime end = DateTime.UtcNow.AddSeconds(seconds);
        // The condition is checked before every frame, so a condition that already holds returns
        // true without running any frame.
        while (!done())
        {
            // On timeout the result is false rather than an exception; the caller decides what to
            // assert.
            if (DateTime.UtcNow > end) return false;
            Engine.RunFrame(dt);
            // The short sleep yields to other threads, such as a PageServer answering a request.
            Thread.Sleep(5);
        }
        return true;
    }

    // Runs the action with the working folder set to a fresh temporary one (files the game writes
    // relative to it land there).
    public static void InTempDirectory(Action<string> action)
    {
        string old = Environment.CurrentDirectory;
        string dir = Path.Combine(Path.GetTempPath(), "menus-cwd-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.CurrentDirectory = dir;
        // The previous working folder comes back even if the action throws; the temporary folder
        // is left on disk.
        try { action(dir); }
        finally { Environment.CurrentDirectory = old; }
    }

    public static bool IsPng(string file)
    {
        // Only the first four bytes are compared; a file shorter than that yields fewer bytes and
        // so gives false.
        byte[] head = File.ReadAllBytes(file).Take(4).ToArray();
        return head.SequenceEqual(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' });
    }
}

// A small web server on 127.0.0.1 (a free port) that serves one page and honours byte ranges (or,
// whole, ignores them), or answers every request with an error status; it records the Range header
// of each request.
sealed class PageServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    readonly Thread thread;
    public readonly byte[] page;
    public readonly int errorStatus;
    readonly bool whole;
    /// <summary>
    /// Read for each request, so a test may change it while the server runs.
    /// </summary>
    public int pauseMs;     // a pause in the middle of the page's bytes
    /// <summary>
    /// Requests are recorded on the server thread and read by the test thread, hence the concurrent
    /// queue; an empty string marks a request without a Range header.
    /// </summary>
    public readonly System.Collections.Concurrent.ConcurrentQueue<string> ranges = new System.Collections.Concurrent.ConcurrentQueue<string>();
    public string Url { get; private set; }

    public PageServer(string page, int errorStatus = 0, bool whole = false)
    {
        this.page = Encoding.UTF8.GetBytes(page);
        this.errorStatus = errorStatus;
        this.whole = whole;
        // Port 0 lets the system choose a free port; the probe releases it before HttpListener
        // binds, and the port can be taken in between, so the binding is retried.
        for (int attempt = 0; ; attempt++)
        {
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/devblog/";
            listener.Prefixes.Add(Url);
            try { listener.Start(); break; }
            catch (HttpListenerException) when (attempt < 5) { listener.Prefixes.Clear(); }
        }
        // A background thread, so it never keeps the process alive.
        thread = new Thread(Serve) { IsBackground = true };
        thread.Start();
    }

    void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            // GetContext blocks until a request comes; it throws once Dispose stops the listener,
            // which ends this loop.
            try { ctx = listener.GetContext(); }
            catch (Exception) { return; }
            string range = ctx.Request.Headers["Range"];
            ranges.Enqueue(range ?? "");
            HttpListenerResponse res = ctx.Response;
            // In error mode the Range header is still recorded, then the response closes with no
            // body.
            if (errorStatus != 0)
            {
                res.StatusCode = errorStatus;
                res.Close();
                continue;
            }
            int from = 0;
            // In whole mode the header was already recorded but is ignored here, so the reply is a
            // plain 200 with the full page.
            if (whole) range = null;
            // Only an open-ended range is parsed: "bytes=40-" gives from 40; for a 100-byte page
            // the reply is 206 with "bytes 40-99/100" and 60 bytes.
            if (range != null && range.StartsWith("bytes=")) from = int.Parse(range.Substring(6).TrimEnd('-'));
            if (range != null)
            {
                res.StatusCode = 206;
                res.AddHeader("Content-Range", "bytes " + from + "-" + (page.Length - 1) + "/" + page.Length);
            }
            res.ContentLength64 = page.Length - from;
            // The body goes out in two writes around the pause; with 61 bytes left, 30 are written
            // first, then 31.
            int half = (page.Length - from) / 2;
            res.OutputStream.Write(page, from, half);
            Thread.Sleep(pauseMs);
            res.OutputStream.Write(page, from + half, page.Length - from - half);
            res.Close();
        }
    }

    public void Dispose()
    {
        // Stopping the listener unblocks GetContext in Serve; Join then waits at most two seconds
        // for that thread to end.
        listener.Stop();
        listener.Close();
        thread.Join(2000);
    }
}
