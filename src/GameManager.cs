/*
 * Loads the shared assets once into static fields that any scene reads, and keeps one instance
 * alive across scene loads. Awake does the synchronous part: it registers the instance, fills the
 * statics and runs the start-up calls. Start then waits for the unit database's Init coroutine,
 * moving AC_LOADING from 0.5 to 1 and only then setting AC_ALLOW_ACTIVATION. The static
 * simulateEditor flag is set by SimulateCustomBattleEditor and cleared on every level load. Unit
 * deaths reported through OnUnitWasKilled are passed on to the subscribers of onUnitKilled.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Starts the game: loads the databases, materials, prefabs and pools that every scene reads,
/// runs the start-up calls and reports its loading progress to LoadingScene. It lives through
/// scene loads; Awake may run twice (IconGenerator calls it by hand).
/// </summary>
public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Serializable so that the four arrays can be stored inside the AncientWeaponSoundDataAsset
    /// that Awake loads.
    /// </summary>
    [Serializable]
    public class AncientWeaponSoundData
    {
        public AncientWeapon.AudioData[] metalHitData;
        public AncientWeapon.AudioData[] bodyHitData;
        public AncientWeapon.AudioData[] softHitData;
        public AncientWeapon.AudioData[] lightMetalHitData;
    }

    /// <summary>
    /// Progress of the start-up loading, from 0 to 1.
    /// </summary>
    public class LoadingProgress
    {
        public float result;
    }

    public static GameManager Instance { get; private set; }

    public static UnitDatabase unitDatabase;
    public static EquipmentDatabase equipmentDatabase;
    public static ObjectDatabase objectDatabase;
    public static AttachmentDatabase attachmentDatabase;
    /// <summary>
    /// Holds the asset's data array, not the asset itself.
    /// </summary>
    public static AncientWeaponSoundData[] ancientWeaponSoundData;

    public static Material BlueUnitMaterial, RedUnitMaterial, ZombieUnitMaterial;
    public static Material BlueShieldMaterial, RedShieldMaterial;
    public static GameObject HorsePrefab, ElephantPrefab;
    public static GameObject SHELL_556_PREFAB, SHELL_762_PREFAB, SHELL_127_PREFAB, SHELL_9MM_PREFAB,
        SHELL_G12_PREFAB, SHELL_45ACP_PREFAB, SHELL_460_PREFAB, SHELL_44MAGNUM_PREFAB;

    /// <summary>
    /// The pools are created when the class is first used, before Awake runs; nothing in this class
    /// fills them.
    /// </summary>
    public static GameObjectPool PROJECTILE_DEFAULT = new GameObjectPool();
    public static GameObjectPool SHELLS_556_POOL = new GameObjectPool(), SHELLS_762_POOL = new GameObjectPool(),
        SHELLS_127_POOL = new GameObjectPool(), SHELLS_9MM_POOL = new GameObjectPool(),
        SHELLS_G12_POOL = new GameObjectPool(), SHELLS_45ACP_POOL = new GameObjectPool(),
        SHELLS_460_POOL = new GameObjectPool(), SHELLS_44MAGNUM_POOL = new GameObjectPool();

    public static bool AllowPauseMenu = true;
    /// <summary>
    /// Static, so it outlives the component that set it until OnLevelWasLoaded clears it.
    /// </summary>
    static bool simulateEditor;

    public static bool IsMainMenu { get { return IsScene("MainMenu"); } }
    /// <summary>
    /// While the flag is set, this is true in whatever scene is active.
    /// </summary>
    public static bool IsCustomBattleEditor { get { return simulateEditor || IsScene("CustomBattleEditor"); } }
    public static bool IsCustomBattleRuntime { get { return IsScene("CustomBattleRuntime"); } }
    public static bool IsCustomUnitCreator { get { return IsScene("CustomUnitCreator"); } }
    public static bool IsGladiatorArena { get { return IsScene("GladiatorArena"); } }

    /// <summary>
    /// Custom units are saved here as index.xml with their icons.
    /// </summary>
    public static string CustomUnitSavePath
    {
        // Ends with a separator so that callers can append a file name directly, for example
        // persistentDataPath + "/CustomUnits/" + "index.xml".
        get { return Path.Combine(Application.persistentDataPath, "CustomUnits") + Path.DirectorySeparatorChar; }
    }

    public bool AC_ALLOW_ACTIVATION;
    public LoadingProgress AC_LOADING = new LoadingProgress();

    public event Action<Unit.UnitType> onUnitKilled;

    /// <summary>
    /// An instance field, so a second Awake on the same object re-registers it but skips the
    /// loading below.
    /// </summary>
    bool started;

    static bool IsScene(string name)
    {
        return SceneManager.GetActiveScene().name == name;
    }

    /// <summary>
    /// Units in a scene that is not the editor (icons, the unit creator) behave as in the editor.
    /// </summary>
    public static void SimulateCustomBattleEditor()
    {
        simulateEditor = true;
    }

    public void Awake()
    {
        // A GameManager arriving with a later scene destroys itself, which keeps the first
        // instance and the statics it filled.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        // Set before the started check so that a repeated call on the same object still leaves it
        // registered and persistent.
        Instance = this;
        DontDestroyOnLoad(gameObject);
        if (started) return;
        started = true;

        unitDatabase = Resources.Load<UnitDatabase>("CustomAssets/UnitDatabase");
        equipmentDatabase = Resources.Load<EquipmentDatabase>("CustomAssets/EquipmentDatabase");
        objectDatabase = Resources.Load<ObjectDatabase>("CustomAssets/ObjectDatabase");
        attachmentDatabase = Resources.Load<AttachmentDatabase>("CustomAssets/AttachmentDatabase");
        ancientWeaponSoundData = Resources.Load<AncientWeaponSoundDataAsset>("CustomAssets/AncientWeaponSoundData").data;

        BlueUnitMaterial = Resources.Load<Material>("Materials/BlueUnitMaterial");
        RedUnitMaterial = Resources.Load<Material>("Materials/RedUnitMaterial");
        ZombieUnitMaterial = Resources.Load<Material>("Materials/ZombieUnitMaterial");
        BlueShieldMaterial = Resources.Load<Material>("Materials/BlueShieldMaterial");
        RedShieldMaterial = Resources.Load<Material>("Materials/RedShieldMaterial");
        HorsePrefab = Resources.Load<GameObject>("Prefabs/Horse");
        ElephantPrefab = Resources.Load<GameObject>("Prefabs/Elephant");
        SHELL_556_PREFAB = Resources.Load<GameObject>("Prefabs/Shells/Shell_556");
        SHELL_762_PREFAB = Resources.Load<GameObject>("Prefabs/Shells/Shell_762");
        SHELL_127_PREFAB = Resources.Load<GameObject>("Prefabs/Shells/Shell_127");
        SHELL_9MM_PREFAB = Resources.Load<GameObject>("Prefabs/Shells/Shell_9MM");
        SHELL_G12_PREFAB = Resources.Load<GameObject>("Prefabs/Shells/Shell_G12");
        SHELL_45ACP_PREFAB = Resources.Load<GameObject>("Prefabs/Shells/Shell_45ACP");
        SHELL_460_PREFAB = Resources.Load<GameObject>("Prefabs/Shells/Shell_460");
        SHELL_44MAGNUM_PREFAB = Resources.Load<GameObject>("Prefabs/Shells/Shell_44MAGNUM");

        Controls.LoadControls();
        DespawnData.SetCurrentDespawnSpeed(Settings.despawnSpeed);
        CustomAudioEffectManager.Init();
        // Does nothing if the folder already exists; it must run before LoadCustomUnits so that
        // the folder can be read.
        Directory.CreateDirectory(CustomUnitSavePath);
        unitDatabase.LoadCustomUnits();
    }

    /// <summary>
    /// Unity runs Start after Awake, so 0.5 marks the end of Awake's loading; the yield holds the
    /// coroutine until Init has finished.
    /// </summary>
    IEnumerator Start()
    {
        AC_LOADING.result = 0.5f;
        yield return StartCoroutine(unitDatabase.Init());
        AC_LOADING.result = 1f;
        AC_ALLOW_ACTIVATION = true;
    }

    /// <summary>
    /// A new scene starts without the simulated editor: the scenes that want it ask again in Start.
    /// </summary>
    void OnLevelWasLoaded()
    {
        // Unity sends this message after each scene load.
        simulateEditor = false;
    }

    public void OnUnitWasKilled(Unit.UnitType type)
    {
        // The null check covers the case where nobody has subscribed yet.
        if (onUnitKilled != null) onUnitKilled(type);
    }
}
