using UnityEngine;

/// <summary>
/// Capture point of Conquest and King of the Hill, on the "Prefabs/Flag" object.
/// position and spawnPoints are read on the unit manager's worker thread.
/// </summary>
public class Flag : MonoBehaviour
{
    public Unit.UnitType owner = Unit.UnitType.None;
    /// <summary>
    /// Signed capture progress, 1 held by Blue and -1 held by Red; the HUDs show its absolute
    /// value.
    /// </summary>
    public float captureState;
    public bool playerInRange;
    public bool isChanging;
    public Vector3 position;
    public Vector3[] spawnPoints;

    /// <summary>
    /// Units within this distance take part in the capture; the spawn points are 5 away.
    /// </summary>
    public float captureRange = 8f;
    /// <summary>
    /// Seconds the side with more units needs to take a neutral flag, twice that for an enemy one.
    /// </summary>
    public float captureTime = 10f;

    void Update()
    {
        // The living units of each side at the flag, found as DamageSphere finds them: the dead
        // lose their Unit and their movement collider.
        int blue = 0, red = 0;
        playerInRange = false;
        Collider[] c = Physics.OverlapSphere(transform.position, captureRange, LayerMask.GetMask("Character_MovementCollider"));
        for (int i = 0; i < c.Length; i++)
        {
            Unit u = c[i].GetComponent<Unit>();
            if (u == null)
                continue;
            if (u.unitType == Unit.UnitType.Blue)
                blue++;
            else if (u.unitType == Unit.UnitType.Red)
                red++;
            playerInRange |= u.isPlayer;
        }

        // The side with more units pushes the state towards its end; equal numbers hold it.
        float last = captureState;
        if (blue != red)
            captureState = Mathf.MoveTowards(captureState, blue > red ? 1f : -1f, Time.deltaTime / captureTime);
        isChanging = captureState != last;

        // A side owns the flag once fully captured, and loses it when it is pushed back past 0.
        if (Mathf.Abs(captureState) >= 1f)
            owner = captureState > 0f ? Unit.UnitType.Blue : Unit.UnitType.Red;
        else if (owner == Unit.UnitType.Blue && captureState <= 0f || owner == Unit.UnitType.Red && captureState >= 0f)
            owner = Unit.UnitType.None;
    }
}
