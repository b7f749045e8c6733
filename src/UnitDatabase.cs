using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

public class UnitDatabase : ScriptableObject
{
    [Serializable]
    public class UD_Unit
    {
        /// <summary>
        /// name of the soldier/unit
        /// </summary>
        public string name;
        /// <summary>
        /// unique id
        /// </summary>
        public int id;
        /// <summary>
        /// description of the unit
        /// </summary>
        public string description;
        public Sprite blueIcon;
        public Sprite redIcon;
        /// <summary>
        /// prefab containing unit behaviour (weapons, animator, etc.)
        /// </summary>
        public GameObject prefab;

        /// <summary>
        /// Used to determine which tech of weapons and armor the unit will eqipped with (E.g. modern weapons for a modern area unit)
        /// </summary>
        public Unit.UnitEra area;

        /// <summary>
        /// Determines if this unit is for free available in the demo version
        /// </summary>
        public bool allowInDemo;

        /// <summary>
        /// Determines if this unit was downloaded and is a custom unit!
        /// </summary>
        public bool isCustomUnit;

        /// <summary>
        /// The custom unit data, only if isCustomUnit is true!
        /// </summary>
        public CustomUnitCreator.CustomUnitData customUnitData;

        public UD_Unit Copy()
        {
            return (UD_Unit)MemberwiseClone();
        }
    }
    public UD_Unit[] units;

    public UD_Unit[] customUnits;

    public void EditorInit()
    {

    }
    
    public IEnumerator Init()
    {
        yield return 1f;
    }

    public void LoadCustomUnits()
    {
        List<CustomUnitCreator.CustomUnitData> list = null;

        // If loading throws, customUnits keeps its previous contents.
        try
        {
            list = CustomUnitCreator.LoadAllCustomUnits();
        }
        catch (Exception e)
        {
            Debug.Log("Error while merging custom units to UnitDatabase!" + e.Message + e.StackTrace);
        }

        if (list != null)
        {
            List<UD_Unit> _customUnits = new List<UD_Unit>();
            for (int i = 0; i < list.Count; i++)
            {
                UD_Unit _unit = new UD_Unit();
                _unit.name = list[i].name;

                // Custom unit ids are offset by 10000 so they never clash with built-in ids. For
                // example, index 3 becomes 10003.
                _unit.id = 10000 + list[i].index;

                _unit.description = list[i].description;
                _unit.blueIcon = list[i].blueIcon;
                _unit.redIcon = list[i].redIcon;

                _unit.isCustomUnit = true;
                _unit.customUnitData = list[i];

                EquipmentDatabase.ED_Object weapon = GameManager.equipmentDatabase.GetEquipment(list[i].data.weaponId);
                // A modern weapon picks the modern AI body. Anything else, including no weapon,
                // gets the ancient AI body.
                if (weapon != null && weapon.prefab != null && weapon.prefab.GetComponent<ModernWeapon>() != null)
                {
                    _unit.prefab = Resources.Load("Character/CustomUnits/Character_CustomUnit_ModernAI") as GameObject;
                }
                else
                {
                    _unit.prefab = Resources.Load("Character/CustomUnits/Character_CustomUnit_AncientAI") as GameObject;
                }

                _customUnits.Add(_unit);
            }

            // This replaces the whole custom list. It is not merged with the earlier entries.
            customUnits = _customUnits.ToArray();
        }
    }

    public GameObject GetPrefab(int id, Unit.UnitType type, CustomUnitCreator.CustomUnitData customData = null)
    {
        UD_Unit unit = null;

        if (customData == null)
        {
            // Ids below 10000 are looked up among built-in units, and the rest among custom units.
            if (id < 10000)
                unit = units.FirstOrDefault(n => n.id == id);
            else
                unit = customUnits.FirstOrDefault(n => n.id == id);
            // An id no unit has (a removed custom unit, say) has no prefab.
            if (unit == null)
                return null;
            // The team's name below goes on a copy, so the shared entry keeps its own name.
            unit = unit.Copy();
        }
        else
        {
            unit = new UD_Unit();
            unit.name = customData.name;
            // This is a placeholder id that keeps the id >= 10000 check below pointing at custom
            // data only when the caller's id is custom.
            unit.id = 10000; // i doesn't really matter
            unit.isCustomUnit = true;
            unit.customUnitData = customData;

            EquipmentDatabase.ED_Object weapon = GameManager.equipmentDatabase.GetEquipment(customData.data.weaponId);
            if (weapon != null && weapon.prefab != null && weapon.prefab.GetComponent<ModernWeapon>() != null)
            {
                unit.prefab = Resources.Load("Character/CustomUnits/Character_CustomUnit_ModernAI") as GameObject;
            }
            else
            {
                unit.prefab = Resources.Load("Character/CustomUnits/Character_CustomUnit_AncientAI") as GameObject;
            }
        }

        unit.name = unit.name.Replace("Unit", type == Unit.UnitType.Blue ? "Ally" : "Enemy");
        // The prefab returned by Resources.Load is edited in place. Materials, name and team
        // persist on it for later callers.
        PreparePrefab(ref unit.prefab, type);

        // Custom data is attached only for custom ids and only when the prefab has a CustomUnit
        // component.
        if (id >= 10000 && unit.prefab.GetComponent<CustomUnit>() != null)
        {
            unit.prefab.GetComponent<CustomUnit>().data = unit.customUnitData;
        }

        return unit.prefab;
    }

    public void PreparePrefab(ref GameObject prefab, Unit.UnitType type)
    {
        // Vehicles, animals and zombies keep their own body materials in this step.
        if (prefab.GetComponent<Vehicle>() == null && !prefab.GetComponent<CharacterBodyParts>().isAnimal && prefab.GetComponent<Zombie_AI>() == null)
        {
            prefab.GetComponent<CharacterBodyParts>().combinedRenderer.sharedMaterial = type == Unit.UnitType.Blue ? GameManager.BlueUnitMaterial : GameManager.RedUnitMaterial;
            foreach (SkinnedMeshRenderer r in prefab.GetComponent<CharacterBodyParts>().singlePartRenderer)
            {
                r.sharedMaterial = type == Unit.UnitType.Blue ? GameManager.BlueUnitMaterial : GameManager.RedUnitMaterial;
            }
        }

        // for zombies differnet procdure
        if (prefab.GetComponent<Zombie_AI>() != null)
        {
            prefab.GetComponent<CharacterBodyParts>().combinedRenderer.sharedMaterial = GameManager.ZombieUnitMaterial;
            foreach (SkinnedMeshRenderer r in prefab.GetComponent<CharacterBodyParts>().singlePartRenderer)
            {
                r.sharedMaterial = GameManager.ZombieUnitMaterial;
            }
        }
        else
        {

            // Zombies get no team. Other prefabs are tagged with the team and renamed to match it.
            prefab.GetComponent<Unit>().unitType = type;
            if (type == Unit.UnitType.Blue)
            {
                prefab.name = prefab.name.Replace("Enemy", "Ally");
            }
            else if (type == Unit.UnitType.Red)
            {
                prefab.name = prefab.name.Replace("Ally", "Enemy");
            }
        }

    }

    public UD_Unit GetUnit(int id, Unit.UnitType type)
    {
        // Only built-in units are searched, so a custom id returns null.
        return units.FirstOrDefault(n => n.id == id);
    }
}
