using UnityEngine;

/// <summary>
/// Sets the game speed for the pause menu, the spectate HUD and the end panel. A scale of 0
/// pauses the game. The controller is created when it is first needed.
/// </summary>
public class TimeController : MonoBehaviour
{
    private static TimeController instance;

    public static TimeController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("TimeController").AddComponent<TimeController>();
            }
            return instance;
        }
    }

    public void SetTimeScale(float timeScale)
    {
        Time.timeScale = timeScale;
    }
}
