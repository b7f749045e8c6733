/*
 * Produces PNG icons of units by placing each unit in turn at the origin, rendering the main
 * camera and saving the pixels read from iconRenderTexture. With captureAllUnitScreenshots set,
 * PrepareUnits spawns a Blue and a Red copy of every database unit and runs TakeScreenshots in
 * batches. Otherwise it captures only the units already in the scene. TakeScreenshots destroys
 * every unit it found and sets finished, which PrepareUnits waits on before it continues spawning.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class IconGenerator : MonoBehaviour
{
    /// <summary>
    /// TakeScreenshot makes this the active render texture and reads a 512 by 512 area from it.
    /// </summary>
    public RenderTexture iconRenderTexture;
    public bool captureAllUnitScreenshots;

    /// <summary>
    /// Set to true by TakeScreenshots when a pass ends. PrepareUnits clears it before starting a
    /// pass and waits until it becomes true.
    /// </summary>
    private bool finished;
    /// <summary>
    /// Running count used only in the log messages, starting from 1.
    /// </summary>
    private int amount = 1;

    [Header("UnitDefaultPos")]
    public static Vector3 cameraPosition = new Vector3(2.889996f, 3.85488f, -4.182163f);
    public static Vector3 cameraRotation = new Vector3(18.908f, -35.168f, 0);
    [Header("HorseDefaultPos")]
    public static Vector3 horsePos = new Vector3(3.947892f, 5.36241f, -5.683616f);
    public static Vector3 horseRot = new Vector3(18.908f, -35.168f, 0);

    /// <summary>
    /// Creates a GameManager if none exists, so the calls below always have an instance.
    /// </summary>
    void Awake()
    {
        if (GameManager.Instance == null)
            new GameObject("GameManager").AddComponent<GameManager>();
        
        GameManager.Instance.Awake();

        //Setup temp damage tracker to allow customized units
        GameManager.SimulateCustomBattleEditor();
    }

    void Start()
    {
        //Setup temp damage tracker to allow customized units
        GameManager.SimulateCustomBattleEditor();

        StartCoroutine(PrepareUnits());
    }

    IEnumerator PrepareUnits()
    {
        if (captureAllUnitScreenshots)
        {
            UnitDatabase database = Resources.Load<UnitDatabase>("CustomAssets/UnitDatabase");
            
            for (int i = 0; i < database.units.Length; i++)
            {
                if (database.units[i].prefab == null)
                {
                    continue;
                }

                // Each copy is spawned at a random point between 100 and 1000 on every axis, so it
                // stays away from the origin where the captures are taken. Yielding between spawns
                // spreads the work over frames.
                GameObject unitBlue = Instantiate(database.GetPrefab(database.units[i].id, Unit.UnitType.Blue, null), new Vector3(Random.Range(100f, 1000f), Random.Range(100f, 1000f), Random.Range(100f, 1000f)), Quaternion.Euler(0, 180, 0));
                UnitArmorizer.ArmorizeUnit(unitBlue);
                yield return null;

                GameObject unitRed = Instantiate(database.GetPrefab(database.units[i].id, Unit.UnitType.Red, null), new Vector3(Random.Range(100f, 1000f), Random.Range(100f, 1000f), Random.Range(100f, 1000f)), Quaternion.Euler(0, 180, 0));
                UnitArmorizer.ArmorizeUnit(unitRed);
                print("Spawn " + i + "/" + database.units.Length);
                yield return null;

                // A pass captures and destroys every unit in the scene. Because 0 % 10 is 0, the
                // first pass runs right after unit 0. After that, units 1 to 10 are captured
                // together at i = 10, and so on.
                if (i % 10 == 0)
                {
                    finished = false;
                    StartCoroutine(TakeScreenshots());
                    while (!finished)
                    {
                        yield return null;
                    }
                    finished = false;
                    yield return null;
                }
            }

            // This last pass captures the units spawned after the last multiple of 10.
            finished = false;
            StartCoroutine(TakeScreenshots());
            while (!finished)
            {
                yield return null;
            }
            finished = false;
            yield return null;
        }
        else //Only create screenshots for already spawned units
        {
            // Units without UnitEquipment are not armorized, but they are still moved aside and
            // captured.
            Unit[] units = FindObjectsOfType<Unit>();
            foreach (Unit unit in units)
            {
                if(unit.GetComponent<UnitEquipment>() != null)
                    UnitArmorizer.ArmorizeUnit(unit.gameObject);

                unit.transform.position = new Vector3(1000, 1000, 1000);
                yield return null;
            }

            StartCoroutine(TakeScreenshots());
        }

        yield return null;
    }

    IEnumerator TakeScreenshots()
    {
        yield return new WaitForSeconds(1);
        Unit[] all = FindObjectsOfType<Unit>();

        yield return null;

        foreach (Unit unit in all)
        {
            // Animals themselves get no icon and are skipped. A unit that has an Animal is raised
            // by GetHeightDifference and framed with the horse pose.
            if (unit.GetComponent<Animal>() != null)
            {
                continue;
            }

            unit.transform.position = new Vector3(0, 0, 0);
            
            if(unit.GetComponentInFirstChildRow<Animal>() != null)
            {
                unit.transform.position += new Vector3(0, unit.GetComponentInFirstChildRow<Animal>().GetHeightDifference(), 0);
                
                if(captureAllUnitScreenshots)
                {
                    Camera.main.transform.position = horsePos;
                    Camera.main.transform.rotation = Quaternion.Euler(horseRot);
                }
            }
            else
            {
                if (captureAllUnitScreenshots)
                {
                    Camera.main.transform.position = cameraPosition;
                    Camera.main.transform.rotation = Quaternion.Euler(cameraRotation);
                }
            }

            yield return null;

            // For example, a clone named "Archer(Clone)" of type Blue is saved as "Archer_Blue". A
            // unit of type None gets no suffix.
            TakeScreenshot(unit.name.Replace("(Clone)", string.Empty) + (unit.unitType != Unit.UnitType.None ? "_" + unit.unitType : string.Empty));
            print("Screenshot " + amount + " created");

            yield return null;

            // The unit is moved far away so that only the next unit is at the origin for its
            // capture.
            unit.transform.position = new Vector3(10000, 10000, 10000);
            yield return null;

            amount++;
        }

        // Animals skipped above are destroyed here as well, along with every other unit found.
        for (int i = 0; i < all.Length; i++)
        {
            Destroy(all[i].gameObject);
        }
        yield return null;

        finished = true;
        yield return null;
    }

    /// <summary>
    /// Starts from a zero-size box at the origin, so the result always includes the origin as well
    /// as every child renderer.
    /// </summary>
    Bounds GetUnitBounds(Unit unit)
    {
        Bounds bounds = new Bounds();

        Renderer[] renderers = unit.GetComponentsInChildren<Renderer>();
        foreach (Renderer render in renderers)
        {
            bounds.Encapsulate(render.bounds);
        }

        return bounds;
    }

    /// <summary>
    /// Renders the main camera, copies a 512 by 512 area of iconRenderTexture into a temporary
    /// texture and writes it as PNG to a fixed icon folder, creating the folder if needed.
    /// FileMode.Create overwrites any existing file with the same name.
    /// </summary>
    private void TakeScreenshot(string name)
    {
        Camera.main.Render();

        RenderTexture.active = iconRenderTexture;

        Texture2D tex = new Texture2D(512, 512, TextureFormat.ARGB32, false);
        // Read render texture contents into the texture
        tex.ReadPixels(new Rect(0, 0, 512, 512), 0, 0);
        tex.Apply();

        // Encode texture into PNG
        byte[] bytes = tex.EncodeToPNG();
        Destroy(tex);

        if (!Directory.Exists("D://Desktop/Icons"))
            Directory.CreateDirectory("D://Desktop/Icons");

        FileStream stream = File.Open("D://Desktop/Icons/" + name + ".png", FileMode.Create);
        BinaryWriter binary = new BinaryWriter(stream);
        binary.Write(bytes);
        stream.Close();
        binary.Close();
        stream.Dispose();
    }
}
