using UnityEngine;

public class Unit : MonoBehaviour {

    /// <summary>
    /// The team decides shield and body materials and the Ally/Enemy naming.
    /// </summary>
    public enum UnitType { Blue, Red,  None }
    public UnitType unitType;
    /// <summary>
    /// Historical area from era
    /// </summary>
    public enum UnitEra { All, Modern, WWII, WWI, Future, StoneAge, HighCulture, Medieval, Prominent };
    public UnitEra unitArea;

    /// <summary>
    /// Determines if the player controls this unit
    /// </summary>
    public bool isPlayer;

    /// <summary>
    /// Used with Zombie_AI, useful for other instanced (N.P.C.s)
    /// </summary>
    public bool nonTargetable;
}
