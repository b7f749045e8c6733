/*
 * Static pool that caps how many blood particle systems exist at once and creates them coloured by
 * unit type. On its first call, GetBlood loads the prefab and both materials from Resources. Each
 * call then instantiates a copy and registers it. Registering destroys the oldest system once more
 * than 30 are tracked and drops entries already destroyed elsewhere.
 */
using System.Collections.Generic;
using UnityEngine;

public class BloodManager : MonoBehaviour {

    static List<GameObject> bloodParticleSystems = new List<GameObject>();
    static int maxParticleSystemAmount = 30;
    static GameObject bloodPrefab;
    static Material redBloodMaterial;
    static Material blueBloodMaterial;
    static bool preparedPrefabs = false;

    public static void registerBloodParticleSystem(GameObject particleSystem)
    {
		bloodParticleSystems.Add(particleSystem);
		if(bloodParticleSystems.Count > maxParticleSystemAmount)
		{
			// New systems are appended, so index 0 is always the oldest.
			Destroy(bloodParticleSystems[0]);
			bloodParticleSystems.RemoveAt(0);
		}
		// Iterates backwards so RemoveAt does not skip entries. Unity objects that were destroyed
		// compare equal to null.
		for(int i = bloodParticleSystems.Count - 1; i >= 0; i--)
		{
			if(bloodParticleSystems[i] == null)
			{
				bloodParticleSystems.RemoveAt(i);
			}
		}
            
    }
    /// <summary>
    /// Forgets the tracked systems without destroying them.
    /// </summary>
    public static void Clear()
    {
        bloodParticleSystems.Clear();
    }
    public static GameObject GetBlood(Unit.UnitType type)
    {
        if(!preparedPrefabs)
        {
            bloodPrefab = Resources.Load<GameObject>("Prefabs/ParticleSystems/BloodParticleSystem");
            redBloodMaterial = Resources.Load<Material>("Materials/RedBlood_ParticleMaterial");
            blueBloodMaterial = Resources.Load<Material>("Materials/BlueBlood_ParticleMaterial");
            preparedPrefabs = true;
        }
        GameObject blood = GameObject.Instantiate(bloodPrefab);
        // Blue units get blue blood and every other unit type gets red.
        blood.GetComponent<ParticleSystemRenderer>().sharedMaterial = type == Unit.UnitType.Blue ? blueBloodMaterial : redBloodMaterial;
        registerBloodParticleSystem(blood);
		return blood;
    }
}
