using UnityEngine;

/// <summary>
/// Capture point of Conquest and King of the Hill, on the "Prefabs/Flag" object.
/// position and spawnPoints are read on the unit manager's worker thread.
/// </summary>
public class Flag : MonoBehaviour
{
    public Unit.UnitType owner = Unit.UnitType.None;
    /// <summary>
    /// Signed capture progress; the HUDs show its absolute value.
    /// </summary>
    public float captureState;
    public bool playerInRange;
    public bool isChanging;
    public Vector3 position;
    public Vector3[] spawnPoints;
}
