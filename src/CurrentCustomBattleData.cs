/// <summary>
/// Holds the custom battle chosen for the next scene. It is null until something sets it.
/// </summary>
public static class CurrentCustomBattleData
{
    /// <summary>
    /// Loads a Empty Custombattle data entry if no data is present. (ONLY IN EDITOR!)
    /// </summary>
    public static bool EDITOR_LOAD_AT_START = false;

    public static CustomBattleData data = null;
}
