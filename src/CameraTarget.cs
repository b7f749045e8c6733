/*
 * Drives the main camera around a character in two views, toggled by the change-view key. In third
 * person the camera eases toward a point behind and above the character, or to a closer
 * over-the-shoulder point while a modern weapon is aimed; in first person it is parented to the
 * head bone. Update records the spine and head bone rotations, and LateUpdate adds mouse pitch
 * onto the spine, so vertical look bends the body rather than turning the camera itself.
 */
using UnityEngine;

public class CameraTarget : MonoBehaviour {

	bool firstPerson;
	Camera cam;
	CharacterArmorBones armorBones;
	CharacterHelpComponent helpComponent;
	Animator animator;
	Vector3 lastHeadRotation;
	Vector3 lastMiddleRotation;
	float smoothTimer;
	GameObject helmet;
	bool isAiming;

	void Start () {
		armorBones = gameObject.GetComponent<CharacterArmorBones>();
		Armor armor = armorBones.head_end.transform.parent.GetComponentInChildren<Armor>();
		if(armor != null)helmet = armor.gameObject;
		helpComponent = gameObject.GetComponent<CharacterHelpComponent>();
		animator = gameObject.GetComponent<Animator>();
		cam = Camera.main;
		cam.transform.position = GetThirdPersonTargetPos();
	}
	
	void Update () {
		if(UnityEngine.Input.GetKeyDown(Controls.changeViewKey)) {
			ChangeView();
			if(helmet != null) {
				if(firstPerson)helmet.layer = UnityEngine.LayerMask.NameToLayer("OwnHelmetLayer");
				else  helmet.layer = UnityEngine.LayerMask.NameToLayer("Default");
			}
		}
		// Read here, before this frame's animation pass, so the spine still holds the pitch
		// LateUpdate wrote last frame and it carries over.
		lastMiddleRotation = armorBones.middle.localRotation.eulerAngles;
		lastHeadRotation = armorBones.head_end.localRotation.eulerAngles;
	}

	void LateUpdate () {
		isAiming = helpComponent.currentModernWeapon != null && UnityEngine.Input.GetKey(Controls.aimKey);
		if(!firstPerson) {
			Vector3 center = gameObject.transform.position + Vector3.up * 2;
			Vector3 forwardPos = center + gameObject.transform.forward * 5f;
			if(isAiming) {
				cam.transform.position = Vector3.Lerp(cam.transform.position, GetThirdPersonAimPos(), Time.deltaTime * 15f);
				cam.transform.LookAt(forwardPos);
				// After aiming ends, this half-second lets the rotation ease back toward the
				// character instead of snapping.
				smoothTimer = 0.5f;
			}
			else {
				cam.transform.position = Vector3.Lerp(cam.transform.position, GetThirdPersonTargetPos(), Time.deltaTime * 5f);
				if(smoothTimer > 0) {
					cam.transform.rotation = Quaternion.Lerp(cam.transform.rotation, Quaternion.LookRotation(center - cam.transform.position), Time.deltaTime * 10f);
					smoothTimer -= Time.deltaTime;
				}
				else {
					cam.transform.LookAt(center);
				}
			}
		}
		if(firstPerson) {	
			// Mouse pitch in degrees: with sensitivity 2, axis 1 and a 0.02 s frame, z drops by 1
			// * 0.02 * 20 = 0.4, then is clamped to 80–125.
			lastMiddleRotation.z -= UnityEngine.Input.GetAxis("Mouse Y") * Time.deltaTime * (Settings.mouseSensitivity*10);
			if(lastMiddleRotation.z < 80) {
				lastMiddleRotation.z = 80;
			}
			if(lastMiddleRotation.z > 125) {
				lastMiddleRotation.z = 125;
			}
			armorBones.middle.localRotation = Quaternion.Euler(lastMiddleRotation);
			if(!isAiming) {
				cam.transform.localPosition = Vector3.Lerp(cam.transform.localPosition, new Vector3(-0.00184f, -0.00236f, 0), Time.deltaTime * 15f);
				cam.nearClipPlane = 0.25f;
				if(cam.fieldOfView != 60)cam.fieldOfView = Mathp.Lerp(cam.fieldOfView, 60f, Time.deltaTime * 15f);
				animator.SetBool("Aim_HoldStill", false);
			}

		}
		else {
			if(isAiming) {
				lastMiddleRotation.z -= UnityEngine.Input.GetAxis("Mouse Y") * Time.deltaTime * (Settings.mouseSensitivity*10);
				// Third-person aiming uses a narrower 75–115 range.
				if(lastMiddleRotation.z < 75) {
					lastMiddleRotation.z = 75;
				}
				if(lastMiddleRotation.z > 115) {
					lastMiddleRotation.z = 115;
				}
				armorBones.middle.localRotation = Quaternion.Euler(lastMiddleRotation);
			}
			if(cam.fieldOfView != 60)cam.fieldOfView = 60;
		}

	}

	void ChangeView () {
		firstPerson = !firstPerson;
		if(!firstPerson) {
			// Leaving first person unparents the camera and zeroes the head bone's roll so the
			// head is not left tilted.
			cam.transform.SetParent(null);
			Camera.main.nearClipPlane = 0.3f;
			lastHeadRotation.z = 0;
			armorBones.head_end.localRotation = Quaternion.Euler(lastHeadRotation);
		}
		else {
			cam.transform.SetParent(armorBones.head_end);
			cam.transform.localPosition = new Vector3(-0.00184f, -0.00236f, 0);
			cam.transform.localRotation = Quaternion.Euler(0, 270, 0);
			cam.transform.localScale = new Vector3(1,1,1);
			cam.nearClipPlane = 0.25f;
		}
		cam.transform.localScale = new Vector3(1,1,1);
		// Set on every switch; in first person without aiming, LateUpdate clears it again on the
		// next frame.
		animator.SetBool("Aim_HoldStill", true);
	}

	Vector3 GetThirdPersonTargetPos () {
		return gameObject.transform.position - gameObject.transform.forward * 4 + Vector3.up * 4;
	}

	Vector3 GetThirdPersonAimPos () {
		return gameObject.transform.position - gameObject.transform.forward * 1.5f + Vector3.up * 3 + gameObject.transform.right * 1f;
	}
}
