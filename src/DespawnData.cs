/*
 * Holds one global set of minimum and maximum despawn times for five kinds of object: body parts,
 * units, magazines, general objects and blood. SetCurrentDespawnSpeed writes all ten values
 * together from one of five presets, and other code can only read them. Until that method is first
 * called, every value is the float default of 0.
 */
using UnityEngine;

public static class DespawnData
{
    public static float minBodyPartTime { get; private set; }
    public static float maxBodyPartTime { get; private set; }

    public static float minUnitTime { get; private set; }
    public static float maxUnitTime { get; private set; }

    public static float minMagazineTime { get; private set; }
    public static float maxMagazineTime { get; private set; }

    public static float minObjectTime { get; private set; }
    public static float maxObjectTime { get; private set; }

    public static float minBloodTime { get; private set; }
    public static float maxBloodTime { get; private set; }

    /// <summary>
    /// Listed from the shortest times to the longest. Each step keeps or raises every minimum and
    /// maximum; for example, the unit range goes from 10–20 for Very_Fast to 40–50 for Very_Slow.
    /// </summary>
    public enum DespawnSpeed
    {
        Very_Fast,
        Fast,
        Medium,
        Slow,
        Very_Slow,
    }

    /// <summary>
    /// Overwrites all ten ranges with the preset for the given speed. For example, Medium gives
    /// units 20–30, magazines 15–25 and blood 8–18.
    /// </summary>
    public static void SetCurrentDespawnSpeed(DespawnSpeed speed)
    {
        switch (speed)
        {
            case DespawnSpeed.Very_Fast:
                minBodyPartTime = 7.5f;
                maxBodyPartTime = 10;

                minUnitTime = 10;
                maxUnitTime = 20;

                minMagazineTime = 10;
                maxMagazineTime = 15;

                minObjectTime = 7.5f;
                maxObjectTime = 12.5f;

                minBloodTime = 5;
                maxBloodTime = 10;
                break;
            case DespawnSpeed.Fast:
                minBodyPartTime = 7.5f;
                maxBodyPartTime = 15;

                minUnitTime = 15;
                maxUnitTime = 20;

                minMagazineTime = 10;
                maxMagazineTime = 20;

                minObjectTime = 7.5f;
                maxObjectTime = 15;

                minBloodTime = 5;
                maxBloodTime = 15;
                break;
            case DespawnSpeed.Medium:
                minBodyPartTime = 10;
                maxBodyPartTime = 20;

                minUnitTime = 20;
                maxUnitTime = 30;

                minMagazineTime = 15;
                maxMagazineTime = 25;

                minObjectTime = 10;
                maxObjectTime = 20;

                minBloodTime = 8;
                maxBloodTime = 18;
                break;
            case DespawnSpeed.Slow:
                minBodyPartTime = 15;
                maxBodyPartTime = 25;

                minUnitTime = 30;
                maxUnitTime = 40;

                minMagazineTime = 20;
                maxMagazineTime = 30;

                minObjectTime = 15;
                maxObjectTime = 25;

                minBloodTime = 10;
                maxBloodTime = 20;
                break;
            case DespawnSpeed.Very_Slow:
                minBodyPartTime = 20;
                maxBodyPartTime = 30;

                minUnitTime = 40;
                maxUnitTime = 50;

                minMagazineTime = 25;
                maxMagazineTime = 35;

                minObjectTime = 15;
                maxObjectTime = 30;

                minBloodTime = 15;
                maxBloodTime = 25;
                break;
            // A value outside the enum, such as a cast integer, only logs a message, and the
            // previous ranges stay in effect.
            default:
                Debug.Log("Switch label missing");
                break;
        }
    }


}
