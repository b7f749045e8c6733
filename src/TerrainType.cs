/// <summary>
/// Eleven terrain kinds numbered 2 through 12, so no member has value 0 or 1.
/// </summary>
public enum TerrainType
{
    Plains = 2,
    Desert = 3,
    Forest = 4,
    Conifer_Forest = 5,
    Snow_Plains = 6,
    Snow_Conifer_Forest = 7,
    Fall_Forest = 8,
    Fall_Plains = 9,
    Swamp = 10,
    Savanna = 11,
    Tundra = 12,
}
