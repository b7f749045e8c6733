/// <summary>
/// Lists three terrain height choices, implicitly numbered 0, 1 and 2.
/// </summary>
public enum TerrainHeightType
{
    Flat,
    Plains,
    Hills
}
