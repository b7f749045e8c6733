/*
 * Turns an animated character into a physics ragdoll and handles dismemberment. Awake hides the
 * per-part renderers and tags every body part. CreateCompleteRagdoll stops the animator, adds
 * joints and removes the movement, AI and control components. It also resets a player's stored
 * equipment, schedules despawn and raises onCreatedCompleteRagdoll. DestroyBodyPart detaches one
 * removable part, with optional blood, switches to per-part meshes and then ragdolls.
 */
using System;
using UnityEngine;

public class CharacterBodyParts : MonoBehaviour
{
	public BodyPart[] bodyParts;
	public SkinnedMeshRenderer[] singlePartRenderer;
	public SkinnedMeshRenderer combinedRenderer;
	public Transform middleBone;
	public bool isAnimal;
		
	private Animator animator;
	/// <summary>
	/// Makes CreateCompleteRagdoll run at most once.
	/// </summary>
	private bool isRagdoll = false;
	private CharacterHelpComponent characterHelpComponent;

	private AnimationHelper animHelper;
	
	private Collider movementCollider;
	private Rigidbody rb;
	private Unit unit;

	public delegate void CreatedCompleteRagdoll();
	public event CreatedCompleteRagdoll onCreatedCompleteRagdoll;

	void Awake()
	{
		animator = gameObject.GetComponent<Animator>();
		animHelper = gameObject.GetComponent<AnimationHelper>();
		for (int i = 0; i < singlePartRenderer.Length; i++)
		{
			singlePartRenderer[i].enabled = false;
			singlePartRenderer[i].gameObject.SetActive(false);
		}
		unit = gameObject.GetComponent<Unit>();
		movementCollider = gameObject.GetComponent<Collider>();
		rb = gameObject.GetComponent<Rigidbody>();
		characterHelpComponent = gameObject.GetComponent<CharacterHelpComponent>();
		for (int i = 0; i < bodyParts.Length; i++)
		{
			bodyParts[i].tag = "BodyPart";
		}
	}

	public void CreateCompleteRagdoll()
	{
		if (isRagdoll) return;
		isRagdoll = true;
		
		animator.enabled = false;
		for (int i = 0; i < bodyParts.Length; i++)
		{
			bodyParts[i].CreateCharacterJoint();
		}
		
		if (!isAnimal)
		{
			animHelper.DropCurrentWeapon();
		}
		
		if (unit != null) Destroy(unit);

		AI ai = gameObject.GetComponent<AI>();
		if (ai != null)
		{
			if (ai.agent != null) Destroy(ai.agent);
			Destroy(ai);
		}
		else
		{
			CharacterMovementController cmc = gameObject.GetComponent<CharacterMovementController>();
			if (cmc != null) Destroy(cmc);
		}
		
		// Only a player's stored equipment is reset; non-players are checked for the tracker only
		// on this path.
		if (!isAnimal && characterHelpComponent.isPlayer)
		{
			CharacterWeaponTracker cwt = gameObject.GetComponent<CharacterWeaponTracker>();
			if (cwt != null)
			{
				if (cwt.support != null)
				{
					cwt.support.ResetSupport();
				}
				if (cwt.primaryWeapon != null)
				{
					cwt.primaryWeapon.ResetWeapon();
				}
				if (cwt.secondaryWeapon != null)
				{
					cwt.secondaryWeapon.ResetWeapon();
				}
				if (cwt.shield != null)
				{
					cwt.shield.ResetShield();
				}
			}
		}
		
		// The corpse despawns after a random delay unless noDespawn is set and a custom battle is
		// running.
		if (!Settings.noDespawn || !GameManager.IsCustomBattleRuntime)
		{
			Destroy(gameObject, UnityEngine.Random.Range(DespawnData.minUnitTime, DespawnData.maxUnitTime));
		}

		// The root collider and body are removed; the body parts carry physics from here on.
		Destroy(movementCollider);
		Destroy(rb);

		if (onCreatedCompleteRagdoll != null)
		{
			onCreatedCompleteRagdoll();
		}
	}

	public void DestroyBodyPart(GameObject part)
	{
		if (!Settings.dismemberment)
		{
			CreateCompleteRagdoll();
			return;
		}
		
		// Only a removable part that matches the given object acts; any other object leaves the
		// character unchanged.
		for (int i = 0; i < bodyParts.Length; i++)
		{
			if (bodyParts[i].removable && bodyParts[i].gameObject == part)
			{
				ShowPartMeshRenderer();
				
				bodyParts[i].addCharacterJoint = false;
				
				GameObject bloodParent = null;
				
				bloodParent = bodyParts[i].transform.parent.gameObject;
				
				// Blood attaches to the part's parent if that parent has a Rigidbody, otherwise to
				// the middle bone.
				if (bloodParent.GetComponent<Rigidbody>() == null)
				{
					bloodParent = middleBone.gameObject;
				}

				if (Settings.blood)
				{
					GameObject blood = BloodManager.GetBlood(unit.unitType);
					blood.transform.SetParent(bloodParent.transform);

					blood.transform.localPosition = bodyParts[i].transform.localPosition;
					blood.transform.localRotation = bodyParts[i].transform.localRotation;
					blood.transform.localScale = new Vector3(1, 1, 1);

					Destroy(blood, UnityEngine.Random.Range(DespawnData.minBloodTime, DespawnData.maxBloodTime));
				}
				
				// The part is unparented and loses its joint, so it falls on its own.
				bodyParts[i].transform.SetParent(null);

				if (bodyParts[i].GetComponent<Joint>() != null)
				{
					Destroy(bodyParts[i].GetComponent<Joint>());
				}
				
				if (!Settings.noDespawn || !GameManager.IsCustomBattleRuntime)
				{
					Destroy(bodyParts[i].gameObject, UnityEngine.Random.Range(DespawnData.minBodyPartTime, DespawnData.maxBodyPartTime));
				}
				
				CreateCompleteRagdoll();
				return;
			}
		}
	}
	
	/// <summary>
	/// Switches from the single combined mesh to the per-part meshes that Awake hid.
	/// </summary>
	public void ShowPartMeshRenderer()
	{
		for (int i = 0; i < singlePartRenderer.Length; i++)
		{
			singlePartRenderer[i].gameObject.SetActive(true);
			singlePartRenderer[i].enabled = true;
		}
		combinedRenderer.gameObject.SetActive(false);
	}


}
