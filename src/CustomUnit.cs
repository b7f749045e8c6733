using UnityEngine;

/// <summary>
/// Sits on the prefab of a unit made in the custom unit creator and carries its data.
/// </summary>
public class CustomUnit : MonoBehaviour
{
    public CustomUnitCreator.CustomUnitData data;
}
