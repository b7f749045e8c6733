/*
 * Rebuilds a unit's gear from its UnitEquipment data. ArmorizeUnit first removes the weapons,
 * shields, armor, mounts and siege engines left under the unit, so it can run again on the same
 * unit. It then looks up five equipment ids in GameManager.equipmentDatabase, instantiates each
 * found prefab on a bone located by GetBone, and stores the weapon and shield on the unit's
 * CharacterHelpComponent. The weapon's animation type picks the Animator controller loaded from
 * Resources, and melee types get a CharacterAnimationHelper. Last, a horse or elephant and a siege
 * weapon can be spawned, aligned so their seat point matches the unit, and parented to it.
 */
using UnityEngine;

public static class UnitArmorizer
{
    public static void ArmorizeUnit(GameObject unit)
    {
        CustomUnit custom = unit.GetComponent<CustomUnit>();
        UnitEquipment equipment = unit.GetComponent<UnitEquipment>();

        // A unit without UnitEquipment is left untouched, and its old items are not removed
        // either.
        if (equipment == null)
            return;

        if (custom != null && custom.data != null)
        {
            // A custom unit's stored equipment replaces the component's data before any ids are
            // read below.
            equipment.data = custom.data.data; // now load the equipment, because this is a custom unit!
        }
        // Object.Destroy takes effect at the end of the frame, so the removed objects still exist
        // for the rest of this call.
        foreach (Weapon w in unit.GetComponentsInChildren<Weapon>())
            GameObject.Destroy(w.gameObject);
        foreach (Shield s in unit.GetComponentsInChildren<Shield>())
            GameObject.Destroy(s.gameObject);
        foreach (Armor a in unit.GetComponentsInChildren<Armor>())
            GameObject.Destroy(a.gameObject);
        // A mount or siege engine of an earlier call lets go of the unit and goes too.
        foreach (Animal a in unit.GetComponentsInChildren<Animal>())
        {
            a.ResetRider();
            GameObject.Destroy(a.gameObject);
        }
        foreach (SiegeWeapon s in unit.GetComponentsInChildren<SiegeWeapon>())
        {
            s.ResetControlUnit();
            GameObject.Destroy(s.gameObject);
        }

        // Each lookup may yield null or an entry without a prefab; every slot below checks both
        // and skips itself if either is missing.
        EquipmentDatabase.ED_Object weapon = GameManager.equipmentDatabase.GetEquipment(equipment.data.weaponId);
        EquipmentDatabase.ED_Object shield = GameManager.equipmentDatabase.GetEquipment(equipment.data.shieldId);
        EquipmentDatabase.ED_Object helmet = GameManager.equipmentDatabase.GetEquipment(equipment.data.helmetId);
        EquipmentDatabase.ED_Object chestPlate = GameManager.equipmentDatabase.GetEquipment(equipment.data.chestPlateId);
        EquipmentDatabase.ED_Object armPlate = GameManager.equipmentDatabase.GetEquipment(equipment.data.armPlateId);

        Weapon usedWeapon = null;
        Shield usedShield = null;

        // This stays true when no weapon is placed, so an unarmed unit can still carry a shield.
        bool allowShield = true;

        // now set the corresponding items
        // first weapon
        if (weapon != null && weapon.prefab != null)
        {
            GameObject weaponItem = GameObject.Instantiate(weapon.prefab);
            // A weapon prefab without a Weapon component is removed again and usedWeapon stays
            // null, which later selects the one-hand fallback controller.
            if (weaponItem.GetComponent<Weapon>() == null)
            {
                Debug.Log("Critical Error[UnitArmorizer]->The weapon prefab doesn't have the script \"weapon\" attacked!");
                GameObject.Destroy(weaponItem);
            }
            else
            {
                // GetBone returns null when no bone has that name, and SetParent(null) then leaves
                // the item at the scene root.
                weaponItem.transform.SetParent(GetBone(unit, "RightHand_end"));
                weaponItem.transform.localPosition = weaponItem.GetComponent<Weapon>().defaultPosition;
                weaponItem.transform.localRotation = Quaternion.Euler(weaponItem.GetComponent<Weapon>().defaultRotation);

                usedWeapon = weaponItem.GetComponent<Weapon>();
                // A weapon that disallows shields blocks the shield step below even when a shield
                // id is set.
                allowShield = usedWeapon.allowShield;
            }
        }

        // second shield
        if (shield != null && shield.prefab != null && allowShield)
        {
            GameObject shieldItem = GameObject.Instantiate(shield.prefab);

            shieldItem.transform.SetParent(GetBone(unit, "LeftHand_end"));
            // The shield prefab must carry a Shield component for its pose.
            shieldItem.transform.localPosition = shieldItem.GetComponent<Shield>().defaultPosition;
            shieldItem.transform.localRotation = Quaternion.Euler(shieldItem.GetComponent<Shield>().defaultRotation);

            usedShield = shieldItem.GetComponent<Shield>();

            // sharedMaterials returns a copy of the array, so the edited array has to be assigned
            // back after the loop.
            Material[] materials = shieldItem.GetComponent<Renderer>().sharedMaterials;
             
            for (int i = 0; i < materials.Length; i++)
            {
                // Only slots whose material name contains Color are swapped; Blue units get the
                // blue shield material, and Red and None units get the red one.
                if (materials[i].name.Contains("Color"))
                    materials[i] = unit.GetComponent<Unit>().unitType == Unit.UnitType.Blue ? GameManager.BlueShieldMaterial : GameManager.RedShieldMaterial;
            }
            shieldItem.GetComponent<Renderer>().sharedMaterials = materials;
        }

        // third helmet
        if (helmet != null && helmet.prefab != null)
        {
            GameObject helmetItem = GameObject.Instantiate(helmet.prefab);
            helmetItem.transform.SetParent(GetBone(unit, "Head_end"));
            helmetItem.transform.localPosition = helmetItem.GetComponent<Armor>().defaultPosition;
            helmetItem.transform.localRotation = Quaternion.Euler(helmetItem.GetComponent<Armor>().defaultRotation);
        }

        // fourth chestPlate
        if (chestPlate != null && chestPlate.prefab != null)
        {
            GameObject chestPlateItem = GameObject.Instantiate(chestPlate.prefab);
            chestPlateItem.transform.SetParent(GetBone(unit, "Middle"));
            chestPlateItem.transform.localPosition = chestPlateItem.GetComponent<Armor>().defaultPosition;
            chestPlateItem.transform.localRotation = Quaternion.Euler(chestPlateItem.GetComponent<Armor>().defaultRotation);
        }

        // fivth arms
        if (armPlate != null && armPlate.prefab != null)
        {
            // The single arm plate prefab is instantiated twice. The left copy uses the default
            // pose, and the right copy uses the rightArm pose and is flagged isRightPlate.
            GameObject leftArmPlateItem = GameObject.Instantiate(armPlate.prefab);
            leftArmPlateItem.transform.SetParent(GetBone(unit, "LeftArm"));
            leftArmPlateItem.transform.localPosition = leftArmPlateItem.GetComponent<Armor>().defaultPosition;
            leftArmPlateItem.transform.localRotation = Quaternion.Euler(leftArmPlateItem.GetComponent<Armor>().defaultRotation);

            GameObject rightArmPlateItem = GameObject.Instantiate(armPlate.prefab);
            rightArmPlateItem.transform.SetParent(GetBone(unit, "RightArm"));
            rightArmPlateItem.transform.localPosition = rightArmPlateItem.GetComponent<Armor>().rightArmPosition;
            rightArmPlateItem.transform.localRotation = Quaternion.Euler(rightArmPlateItem.GetComponent<Armor>().rightArmRotation);
            rightArmPlateItem.GetComponent<Armor>().isRightPlate = true;
        }

        if (usedWeapon != null)
        {
            // isAncientWeapon decides the cast, so a weapon flagged ancient must be an
            // AncientWeapon and any other weapon a ModernWeapon, or the cast throws.
            if (usedWeapon.isAncientWeapon)
            {
                // The unit needs a CharacterHelpComponent whenever a weapon has been placed.
                unit.GetComponent<CharacterHelpComponent>().currentAncientWeapon = (AncientWeapon) usedWeapon;
            }
            else
            {
                unit.GetComponent<CharacterHelpComponent>().currentModernWeapon = (ModernWeapon) usedWeapon;
            }
        }
        if (usedShield != null)
        {
            // The shield's object becomes the unit's left-hand item.
            unit.GetComponent<CharacterHelpComponent>().leftHandItem = usedShield.gameObject;
        }

        if (usedWeapon != null)
        {
            // Only the melee controllers get a CharacterAnimationHelper, one at most. Ranged types
            // use the controller alone and drop the one an earlier call added.
            if (!usedWeapon.isAncientWeapon)
                GameObject.Destroy(unit.GetComponent<CharacterAnimationHelper>());
            // The three melee types load their controller and make sure one
            // CharacterAnimationHelper exists. The seven ranged types only swap the controller,
            // and an unlisted type logs a message and keeps the current controller.
            switch (usedWeapon.type)
            {
                case Weapon.WeaponAnimationType.OneHandMeleeWeapon:
                    unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load("Character/Character_OneHandMeleeWeapon_AnimationController") as RuntimeAnimatorController;
                    // also add the attack animation helper
                    if (unit.GetComponent<CharacterAnimationHelper>() == null)
                        unit.AddComponent<CharacterAnimationHelper>();
                    break;
                case Weapon.WeaponAnimationType.TwoHandMeleeWeapon:
                    unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load("Character/Character_TwoHandMeleeWeapon_AnimationController") as RuntimeAnimatorController;
                    // also add the attack animation helper
                    if (unit.GetComponent<CharacterAnimationHelper>() == null)
                        unit.AddComponent<CharacterAnimationHelper>();
                    break;
                case Weapon.WeaponAnimationType.SpearMeleeWeapon:
                    unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load("Character/Character_SpearMeleeWeapon_AnimationController") as RuntimeAnimatorController;
                    // also add the attack animation helper
                    if (unit.GetComponent<CharacterAnimationHelper>() == null)
                        unit.AddComponent<CharacterAnimationHelper>();
                    break;
                case Weapon.WeaponAnimationType.Pistol:
                    unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load("Character/Character_Pistol_AnimationController") as RuntimeAnimatorController;
                    break;
                case Weapon.WeaponAnimationType.Rifle:
                    unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load("Character/Character_Rifle_AnimationController") as RuntimeAnimatorController;
                    break;
                case Weapon.WeaponAnimationType.Bow:
                    unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load("Character/Character_Bow_AnimationController") as RuntimeAnimatorController;
                    break;
                case Weapon.WeaponAnimationType.Crossbow:
                    unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load("Character/Character_Crossbow_AnimationController") as RuntimeAnimatorController;
                    break;
                case Weapon.WeaponAnimationType.Blowpipe:
                    unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load("Character/Character_Blowpipe_AnimationController") as RuntimeAnimatorController;
                    break;
                case Weapon.WeaponAnimationType.Sling:
                    unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load("Character/Character_Sling_AnimationController") as RuntimeAnimatorController;
                    break;
                case Weapon.WeaponAnimationType.RPG:
                    unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load("Character/Character_RPG_AnimationController") as RuntimeAnimatorController; 
                    break;
                default:
                    Debug.Log("Missing switch label!");
                    break;
            }
        }
        else
        {
            // fallback to onehand attacks
            unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load("Character/Character_OneHandMeleeWeapon_AnimationController") as RuntimeAnimatorController;
            // An unarmed unit gets the one-hand melee controller and a helper like melee weapons;
            // an existing helper is kept, so there is at most one.
            if (unit.GetComponent<CharacterAnimationHelper>() == null)
                unit.AddComponent<CharacterAnimationHelper>();
        }

        // if a animal should be placed ont the unit!
        GameObject instancedAnimal = null;
        // The horse wins when both flags are set; an elephant spawns only when useHorse is false.
        if (equipment.data.useHorse)
        {
            instancedAnimal = GameObject.Instantiate(GameManager.HorsePrefab);
        }
        else if (equipment.data.useElephant)
        {
            instancedAnimal = GameObject.Instantiate(GameManager.ElephantPrefab);
        }
        if (instancedAnimal != null)
        {
            instancedAnimal.transform.position = unit.transform.position;
            // The rider is assigned while the animal still stands exactly at the unit's position.
            instancedAnimal.GetComponent<Animal>().SetRider(unit.GetComponent<Unit>());

            // Only the yaw is taken from the unit; the animal keeps its own x and z angles.
            instancedAnimal.transform.rotation = Quaternion.Euler(instancedAnimal.transform.eulerAngles.x, unit.transform.rotation.eulerAngles.y, instancedAnimal.transform.eulerAngles.z);

            // Shifts the animal by its offset from the point riderPos.TransformPoint gives, so
            // that point lands on the unit. With the animal at the unit's origin and that point at
            // (0, 1.5, 0.2) relative to it, the animal moves to (0, -1.5, -0.2) relative to the
            // unit.
            instancedAnimal.transform.position = unit.transform.position + (instancedAnimal.transform.position - instancedAnimal.GetComponent<Animal>().riderPos.TransformPoint(Mathp.zeroVector));

            // set the parent
            instancedAnimal.transform.SetParent(unit.transform);
        }

        // 0 means no siege weapon; a null result from EquipmentPanel.GetSiegeWeapon is skipped as
        // well.
        if (equipment.data.siegeWeaponPrefab != 0)
        {
            GameObject siegeWeapon = EquipmentPanel.GetSiegeWeapon(equipment.data.siegeWeaponPrefab);

            if (siegeWeapon != null)
            {
                GameObject instance = GameObject.Instantiate(siegeWeapon);
                instance.transform.position = unit.transform.position;
                instance.GetComponent<SiegeWeapon>().SetControlUnit(unit.GetComponent<Unit>());

                instance.transform.rotation = Quaternion.Euler(instance.transform.eulerAngles.x, unit.transform.rotation.eulerAngles.y, instance.transform.eulerAngles.z);

                // Uses the same seat alignment as the mount, with unitSpawnPos as the point that
                // must meet the unit's position.
                instance.transform.position = unit.transform.position + (instance.transform.position - instance.GetComponent<SiegeWeapon>().unitSpawnPos.TransformPoint(Mathp.zeroVector));

                // set the parent
                instance.transform.SetParent(unit.transform);
            }
        }
    }

    /// <summary>
    /// Searches the unit's direct child named Armature and everything under it, and returns the
    /// first transform whose name matches exactly, or null. A unit without an Armature child throws
    /// here.
    /// </summary>
    static Transform GetBone(GameObject unit, string name)
    {
        Transform[] bones = unit.transform.Find("Armature").GetComponentsInChildren<Transform>();
        foreach (Transform bone in bones)
        {
            if (bone.name == name)
                return bone;
        }

        return null;
    }
}
