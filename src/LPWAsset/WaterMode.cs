/*
 * Declares a flags enum of water modes whose bit values can be combined.
 */
namespace LPWAsset
{
    [System.Flags]
    public enum WaterMode
    {
        Simple = 0,
        Reflective = 1,
        Refractive = 2
    }
}
