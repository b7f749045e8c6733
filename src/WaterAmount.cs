/// <summary>
/// Three water options, implicitly numbered 0, 1 and 2, with None first.
/// </summary>
public enum WaterAmount
{
    None,
    River,
    Swamp
}
