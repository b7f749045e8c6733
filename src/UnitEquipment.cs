/*
 * Holds a unit's equipment choice as serializable data: the weapon, shield, helmet, chest plate
 * and arm plate ids, the horse and elephant flags, and a siege weapon number, where UnitArmorizer
 * treats 0 as none.
 */
using UnityEngine;

public class UnitEquipment : MonoBehaviour
{
    [System.Serializable]
    public class UnitEquipmentData
    {
        public int weaponId;
        public int shieldId;
        public int helmetId;
        public int chestPlateId;
        public int armPlateId;

        public bool useHorse;
        public bool useElephant;

        public int siegeWeaponPrefab;

        public UnitEquipmentData(int weaponId, int shieldId, int helmetId, int chestPlateId, int armPlateId)
        {
            this.weaponId = weaponId;
            this.shieldId = shieldId;
            this.helmetId = helmetId;
            this.chestPlateId = chestPlateId;
            this.armPlateId = armPlateId;
        }

        public UnitEquipmentData() {}
    }
    public UnitEquipmentData data;

	void Start () {
	
	}
}
