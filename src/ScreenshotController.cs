/*
 * Saves PNG screenshots named from the current date and time, on F12 or through CaptureScreenshot.
 * Awake stores the object in the static Instance and keeps it across scene loads. The coroutine
 * hides the requested objects and, in units-only mode, narrows the main camera to character,
 * weapon, shield, projectile and armor layers with a depth-only clear. It then waits a frame,
 * hides the cursor, captures at end of frame, and restores everything one frame later.
 */
using System;
using System.Collections;
using UnityEngine;

public class ScreenshotController : MonoBehaviour
{
    private static ScreenshotController instance;

    public static ScreenshotController Instance => instance;

    private void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.F12))
        {
            StartCoroutine(internal_CaptureScreenshot(unitsOnly: false));
        }
    }

    public void CaptureScreenshot(bool unitsOnly, params GameObject[] objectsToHide)
    {
        StartCoroutine(internal_CaptureScreenshot(unitsOnly, objectsToHide));
    }

    private IEnumerator internal_CaptureScreenshot(bool unitsOnly, params GameObject[] objectsToHide)
    {
        // The date and time formats follow the current culture; only ':' and '/' are stripped, so
        // any other separators stay in the name.
        string fileName = DateTime.Now.ToShortDateString() + DateTime.Now.ToLongTimeString();
        fileName = fileName.Replace(":", string.Empty).Replace("/", string.Empty);
        fileName += ".png";
        // -1 is only an initial value; the mask is written back only when unitsOnly has saved a
        // real one.
        int originalMask = -1;
        if(unitsOnly)
        {
            originalMask = Camera.main.cullingMask;
            Camera.main.cullingMask = LayerMask.GetMask(
                "Character_ArmatureCollider",
                "Character_MovementCollider",
                "Weapon_HelpCollider",
                "Shield_Layer",
                "ProjectileCollider",
                "Armor"
            );
            Camera.main.clearFlags = CameraClearFlags.Depth;
        }
        if(objectsToHide != null && objectsToHide.Length > 0)
        {
            for(int i = 0; i < objectsToHide.Length; i++)
            {
                objectsToHide[i].SetActive(false);
            }
        }
        // Waiting one frame lets the deactivations and the mask change take effect before the
        // capture.
        yield return null;
        bool cursorWasVisible = Cursor.visible;
        Cursor.visible = false;
        yield return new WaitForEndOfFrame();
        string finalPath = "Screenshot_" + fileName;
        ScreenCapture.CaptureScreenshot(finalPath);
        // The shot is taken when the frame is drawn, so everything is restored only after it.
        yield return new WaitForEndOfFrame();
        if(cursorWasVisible)
        {
            Cursor.visible = true;
        }
        if(unitsOnly)
        {
            Camera.main.cullingMask = originalMask;
            Camera.main.clearFlags = CameraClearFlags.Skybox;
        }
        if(objectsToHide != null && objectsToHide.Length > 0)
        {
            for(int i = 0; i < objectsToHide.Length; i++)
            {
                objectsToHide[i].SetActive(true);
            }
        }
        yield break;
    }
}
