/*
 * A ScriptableObject asset holding serialized equipment entries, each with id, name, icon, prefab,
 * era, type and demo flag. Lookups scan the array by id, so the first entry with a matching id
 * wins, and they return null when none matches. GetRandomEquipment filters by type, then goes
 * through GetPrefab.
 */
using UnityEngine;
using System.Linq;

public class EquipmentDatabase : ScriptableObject
{

    [System.Serializable]
    public class ED_Object
    {
        public string name;
        public int id;
        public string description;
        public Sprite icon;
        public GameObject prefab;
        public Unit.UnitEra era;
        public EquipmentType type;
        public bool allowInDemo;
    }

    public enum EquipmentType
    {
        PrimaryWeapon,
        SecondaryWeapon,
        Shield,
        Grenade,
        Support,
        Rpg,
        Helmet,
        ChestPlate,
        ArmPlate
    }

    public ED_Object[] objects;

    public GameObject GetPrefab(int id)
    {
        for (int i = 0; i < objects.Length; i++)
        {
            if (objects[i].id == id)
            {
                // Writes the id into the SupportEquipment component on the prefab asset itself, so
                // objects instantiated from this prefab afterwards carry that id.
                if (objects[i].prefab.GetComponent<SupportEquipment>() != null)
                {
                    objects[i].prefab.GetComponent<SupportEquipment>().id = id;
                }
                return objects[i].prefab;
            }
        }
        return null;
    }

    public ED_Object GetEquipment(int id)
    {
        for (int i = 0; i < objects.Length; i++)
        {
            if (objects[i].id == id)
            {
                return objects[i];
            }
        }
        return null;
    }

    public Sprite GetIcon(int id)
    {
        for (int i = 0; i < objects.Length; i++)
        {
            if (objects[i].id == id)
            {
                return objects[i].icon;
            }
        }
        return null;
    }

    public GameObject GetRandomEquipment(params EquipmentType[] allowedTypes)
    {
        ED_Object[] filtered = objects.Where(n => System.Array.IndexOf(allowedTypes, n.type) != -1).ToArray();
        // Random.Range with int bounds excludes the maximum, so any matching entry can be chosen;
        // at least one entry must have an allowed type.
        return GetPrefab(filtered[Random.Range(0, filtered.Length)].id);
    }
}
