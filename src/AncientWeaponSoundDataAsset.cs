/*
 * A ScriptableObject asset that holds an array of GameManager.AncientWeaponSoundData entries.
 */
using UnityEngine;

public class AncientWeaponSoundDataAsset : ScriptableObject
{
	public GameManager.AncientWeaponSoundData[]	data;
}
