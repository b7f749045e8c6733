using UnityEngine;

/// <summary>
/// Put by the custom battle editor in place of a placed unit's Unit (and on placed objects, the
/// player, flags and the target). Saving and selection read only this component.
/// </summary>
public class CustomBattleEditorUnit : MonoBehaviour
{
    /// <summary>
    /// Database id; -1 is the player, -2 a flag, -3 the target, 10000 and up a custom unit.
    /// </summary>
    public int id;
    public Unit.UnitType unitType;
    public bool isObject;
    public bool isPlayer;
    public Unit.UnitEra unitArea;
    /// <summary>
    /// Null until the unit behaviour panel edits the unit.
    /// </summary>
    public CustomBattleData.CustomBattleObject.UnitBehaviour behaviour;
    /// <summary>
    /// Where the unit was last put, used to re-seat it when the terrain changes.
    /// </summary>
    public Vector3 lastPosition;
}
