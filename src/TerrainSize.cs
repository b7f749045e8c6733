/// <summary>
/// Two terrain sizes with explicit integer values of 100 and 200.
/// </summary>
public enum TerrainSize
{
    Default = 100,
    Large = 200
}
