/// <summary>
/// Names five cloud levels, each with an explicit integer value from 0 to 160.
/// </summary>
public enum CloudAmount
{
    None = 0,
    Less = 30,
    Middle = 50,
    Many = 100,
    Extreme = 160
}
