/*
 * Builds the player character from the "Character/Character" resource for a given side and
 * EquipmentPanelData. It colors the body for that side, copies isPlayer from Unit to the help and
 * health components, then looks up each equipment id in the equipment database and creates only
 * the slots whose prefab is found. The primary weapon and shield go through the ancient animation
 * helper, the secondary weapon and support only when a PlayerHelpComponent exists, and armor is
 * parented to CharacterArmorBones. An optional horse or elephant and siege weapon are placed so
 * that their seat lines up with the player, then parented to it.
 */
using UnityEngine;

public static class Armorizer
{
    public static GameObject CreatePlayer(Unit.UnitType type, EquipmentPanel.EquipmentPanelData data)
    {
        GameObject instance = Object.Instantiate(Resources.Load<GameObject>("Character/Character"));
        instance.GetComponent<Unit>().unitType = type;

        //Primary Material
        SkinnedMeshRenderer[] skinnedMeshRenderers = instance.GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (SkinnedMeshRenderer skinnedMeshRenderer in skinnedMeshRenderers)
        {
            if (type == Unit.UnitType.Blue)
                skinnedMeshRenderer.sharedMaterial = GameManager.BlueUnitMaterial;
            else
                skinnedMeshRenderer.sharedMaterial = GameManager.RedUnitMaterial;
        }

        // Copies the flag already set on the prefab's Unit, so all three components agree.
        instance.GetComponent<CharacterHelpComponent>().isPlayer = instance.GetComponent<Unit>().isPlayer;
        instance.GetComponent<HealthComponent>().isPlayer = instance.GetComponent<Unit>().isPlayer;

        //Get Character Components
        CharacterArmorBones armorBones = instance.GetComponent<CharacterArmorBones>();
        AnimationHelper animationHelper = instance.GetComponent<AnimationHelper>();
        PlayerHelpComponent playerHelpComponent = instance.GetComponent<PlayerHelpComponent>();
        CharacterAnimationHelper ancientAnimationHelper = instance.GetComponent<CharacterAnimationHelper>();

        GameObject primaryWeaponPrefab;
        GameObject secondaryWeaponPrefab;
        GameObject shieldPrefab;
        GameObject supportPrefab;

        primaryWeaponPrefab = GameManager.equipmentDatabase.GetPrefab(data.primaryWeaponId);
        secondaryWeaponPrefab = GameManager.equipmentDatabase.GetPrefab(data.secondaryWeaponId);
        shieldPrefab = GameManager.equipmentDatabase.GetPrefab(data.shieldId);
        supportPrefab = GameManager.equipmentDatabase.GetPrefab(data.supportId);

        if (primaryWeaponPrefab != null)
        {
            GameObject primary = Object.Instantiate(primaryWeaponPrefab);

            ancientAnimationHelper.PickUpWeapon(primary.GetComponent<Weapon>());
        }

        if (shieldPrefab != null)
        {
            GameObject shield = Object.Instantiate(shieldPrefab);

            // Only material slots whose name contains "Color" are swapped for the side's shield
            // material, and the edited array is then assigned back to the renderer.
            Material[] materials = shield.GetComponent<Renderer>().sharedMaterials;
            for (int i = 0; i < materials.Length; i++)
            {
                if (materials[i].name.Contains("Color"))
                {
                    materials[i] = type == Unit.UnitType.Blue ? GameManager.BlueShieldMaterial : GameManager.RedShieldMaterial;
                }
            }
            shield.GetComponent<Renderer>().sharedMaterials = materials;

            ancientAnimationHelper.PickupShield(shield.GetComponent<Shield>());
        }

        if (playerHelpComponent != null)
        {
            if (secondaryWeaponPrefab != null)
            {
                GameObject secondaryWeapon = Object.Instantiate(secondaryWeaponPrefab);
                // restAtPrimary is read from the prefab and decides whether the secondary weapon
                // hangs on the primary or on the secondary rest transform.
                Transform restTransform = secondaryWeaponPrefab.GetComponent<Weapon>().restAtPrimary == true ? playerHelpComponent.primaryWeaponRestTransform : playerHelpComponent.secondaryWeaponRestTransform;
                secondaryWeapon.transform.SetParent(restTransform);
                // The local rest pose is applied 0.05 seconds later through SuperInvoke, not at
                // once.
                secondaryWeapon.GetComponent<Weapon>().SuperInvoke(delegate ()
                {
                    secondaryWeapon.transform.localPosition = secondaryWeapon.GetComponent<Weapon>().restPosition;
                    secondaryWeapon.transform.localRotation = Quaternion.Euler(secondaryWeapon.GetComponent<Weapon>().restRotation);
                }, 0.05f);

                // The secondary weapon is only recorded on the tracker; unlike the primary, it is
                // not passed to the animation helper.
                instance.GetComponent<CharacterWeaponTracker>().secondaryWeapon = secondaryWeapon.GetComponent<Weapon>();
            }
            if (supportPrefab != null)
            {
                GameObject support = Object.Instantiate(supportPrefab);
                support.transform.SetParent(playerHelpComponent.supportRestTransform);

                ancientAnimationHelper.PickupSupport(support.GetComponent<SupportEquipment>());
            }
        }

        GameObject chestPlatePrefab = GameManager.equipmentDatabase.GetPrefab(data.chestPlateId);
        GameObject helmetPrefab = GameManager.equipmentDatabase.GetPrefab(data.helmetId);
        GameObject armPlatePrefab = GameManager.equipmentDatabase.GetPrefab(data.armPlateId);

        if (chestPlatePrefab != null)
        {
            GameObject chestPlate = Object.Instantiate(chestPlatePrefab);
            // Armor pieces are only parented here; each Armor's Start then moves the piece to its
            // own local pose.
            chestPlate.transform.SetParent(armorBones.middle);
        }


        if (helmetPrefab != null)
        {
            GameObject helmet = Object.Instantiate(helmetPrefab);
            helmet.transform.SetParent(armorBones.head_end);
        }


        if (armPlatePrefab != null)
        {
            GameObject rightArmPlate = Object.Instantiate(armPlatePrefab);
            rightArmPlate.transform.SetParent(armorBones.rightArm);
            // The right plate is flagged before its Armor.Start runs, so it takes rightArmPosition
            // and rightArmRotation, while the left plate keeps the default pose.
            rightArmPlate.GetComponent<Armor>().isRightPlate = true;

            GameObject leftArmPlate = Object.Instantiate(armPlatePrefab);
            leftArmPlate.transform.SetParent(armorBones.leftArm);
        }


        //Elephant or horse
        GameObject animal = null;
        // If both horse and elephant are set, only the horse is created.
        if (data.horse)
        {
            animal = Object.Instantiate(GameManager.HorsePrefab);
        }
        else if (data.elephant)
        {
            animal = Object.Instantiate(GameManager.ElephantPrefab);
        }
        if (animal != null)
        {
            animal.transform.position = instance.transform.position;
            animal.GetComponent<Animal>().SetRider(instance.GetComponent<Unit>());
            animal.transform.rotation = Quaternion.Euler(animal.transform.eulerAngles.x, instance.transform.rotation.eulerAngles.y, animal.transform.eulerAngles.z);
            // Shifts the animal by its root-to-seat offset so that riderPos lands on the player:
            // with the seat 1.5 units above the animal root, the animal ends up 1.5 units below
            // the player.
            animal.transform.position = instance.transform.position + (animal.transform.position - animal.GetComponent<Animal>().riderPos.TransformPoint(Mathp.zeroVector));
            // As a child of the player, the animal moves with the player's transform.
            animal.transform.SetParent(instance.transform);
        }

        //Siege weapon
        if (data.siegeWeapon != 0)
        {
            // A siegeWeapon of 0 means none; otherwise the siege weapon gets the same seat
            // alignment as the animal, using unitSpawnPos.
            GameObject siegeWeaponPrefab = EquipmentPanel.GetSiegeWeapon(data.siegeWeapon);
            if (siegeWeaponPrefab != null)
            {
                GameObject siege = Object.Instantiate(siegeWeaponPrefab);
                siege.transform.position = instance.transform.position;
                siege.GetComponent<SiegeWeapon>().SetControlUnit(instance.GetComponent<Unit>());
                siege.transform.rotation = Quaternion.Euler(siege.transform.eulerAngles.x, instance.transform.rotation.eulerAngles.y, siege.transform.eulerAngles.z);
                siege.transform.position = instance.transform.position + (siege.transform.position - siege.GetComponent<SiegeWeapon>().unitSpawnPos.TransformPoint(Mathp.zeroVector));
                siege.transform.SetParent(instance.transform);
            }
        }

        return instance;
    }
}
