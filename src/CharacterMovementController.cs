/*
 * Drives a player-controlled character every frame by routing keyboard and mouse input to one of
 * three modes: riding an animal, operating a siege weapon, or walking with a CharacterController.
 * Three coroutines started in Awake scan tagged scene objects in the background. They store the
 * nearest loose shield, loose weapon, and free animal or siege weapon in fields that Update reads
 * to show HUD prompts and to act on the pickup and interact keys. The riding and walking paths
 * share attack and equipment input through ExecuteAttackCode and ExecuteSwitchWeaponCode.
 * InteractLadder suspends gravity through an Invoke timer that it re-arms on every climbing call.
 */
using System;
using System.Linq;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CharacterMovementController : MonoBehaviour
{
	/// <summary>
	/// Horizontal displacement per second on foot; Update multiplies it by the axis value and
	/// deltaTime.
	/// </summary>
	public float speed;
	public float runSpeedMultiplier;
	/// <summary>
	/// Set by InteractLadder and cleared 0.1 s later by MoveDownNextFrame. While it is true, Update
	/// skips jumping and gravity and cancels any jump in progress.
	/// </summary>
	bool dontMoveDownNextFrame;
	
	/// <summary>
	/// Each jump frame adds deltaTime * jumpForce * leftJumpDuration upward, so the lift fades
	/// linearly while gravity stays constant. At 60 fps the first frame nets 0.333 - 0.164 ≈ 0.17
	/// units up. At leftJumpDuration 0.5 it nets about 0.003, so the character stops rising after
	/// roughly half a second.
	/// </summary>
	const float jumpForce = 20f;
	const float jumpDuration = 1f;
	/// <summary>
	/// Counts down by deltaTime every frame, even when idle, so it is normally negative. Checks
	/// therefore use &lt;= 0 and &gt; 0.
	/// </summary>
	float leftJumpDuration;
	/// <summary>
	/// Horizontal movement captured at takeoff and scaled by 0.6. During the jump, live input
	/// contributes only 20% on top of it.
	/// </summary>
	Vector3 lastJumpInput;
	
	private CharacterController cc;
	private CharacterAnimationHelper animHelper;
	private Animator anim;
	private CharacterHelpComponent helpComponent;
	private AnimationHelper modernAnimHelper;
	
	public const float mouseSpeed = 10f;
	/// <summary>
	/// Refreshed at the start of Update and again after cc.Move.
	/// </summary>
	[HideInInspector] public Vector3 currentPos;
	[HideInInspector] public CharacterAnimationHelper.AttackType attackQueue;

    /// <summary>
    /// Assigning through this property keeps the animator riding bools in step. Null clears both
    /// bools. The checks use exact types, so only Horse sets IsRiding and only Elephant sets
    /// IsRidingElephant; a subclass or any other Animal sets neither.
    /// </summary>
    public Animal CurrentAnimal {
        get {
            return currentAnimal;
        }
        set {
            currentAnimal = value;

            if(currentAnimal == null) {
                anim.SetBool("IsRiding", false);
                anim.SetBool("IsRidingElephant", false);
            } else if(currentAnimal.GetType() == typeof(Horse)) {
                anim.SetBool("IsRiding", true);
            } else if(currentAnimal.GetType() == typeof(Elephant)) {
                anim.SetBool("IsRidingElephant", true);
            }
        }
    }

    /// <summary>
    /// Backing field. Writing it directly skips the animator update done by the property setter.
    /// </summary>
    Animal currentAnimal;
    /// <summary>
    /// While non-null, Update runs the siege-weapon branch and returns before any on-foot movement,
    /// attack or weapon-switch code.
    /// </summary>
    [HideInInspector] public SiegeWeapon currentSiegeWeapon;

	public GameObject targetMarkerPrefab;
	GameObject currentTargetMarker;
	/// <summary>
	/// Kept within 5..100. It starts at 0 and becomes 5 on the first adjustable siege frame.
	/// </summary>
	float currentRange;
	/// <summary>
	/// The next three fields are written only by the scanning coroutines and read by Update. A null
	/// value means nothing is in range.
	/// </summary>
	GameObject selectedShield;
	GameObject selectedInteractableObject;
	GameObject selectedWeapon;
	Coroutine burstShootCoroutine;
	/// <summary>
	/// Holds "Animal", "SiegeWeapon" or empty, matching the tag of selectedInteractableObject.
	/// </summary>
	string selectedInteractableTag = string.Empty;
	
	/// <summary>
	/// In a custom battle the character becomes the camera target; OnDestroy removes that component
	/// again.
	/// </summary>
	void Awake() {
		if(GameManager.IsCustomBattleRuntime) {
			gameObject.AddComponent<CameraTarget>();
			gameObject.tag = "ControlledPlayer";
		}
		
		cc = gameObject.GetComponent<CharacterController>();
		animHelper = gameObject.GetComponent<CharacterAnimationHelper>();
		anim = gameObject.GetComponent<Animator>();
		helpComponent = gameObject.GetComponent<CharacterHelpComponent>();
		modernAnimHelper = gameObject.GetComponent<AnimationHelper>();
		
		StartCoroutine(ShieldUpdate());
		StartCoroutine(WeaponUpdate());
		StartCoroutine(InteractableObjectUpdate());
	}

	void Update() {
		// && binds tighter than ||. Input is therefore ignored either in a custom battle with the
		// cursor not locked, or whenever the end-game background is shown.
		if (GameManager.IsCustomBattleRuntime && !CustomBattleStartCanvas.LockCursor || (EndGamePanel.Instance != null && EndGamePanel.Instance.background.activeInHierarchy)) return;

        currentPos = transform.position;

        // Below y = -50, 1000 damage is applied on every frame the character stays there.
        if(currentPos.y < -50) {
        	if(gameObject.GetComponent<HealthComponent>() != null)
            	gameObject.GetComponent<HealthComponent>().AddDamage(1000);
        }
        
        if(currentAnimal != null) {
        	// Riding branch: the horizontal axis turns the animal instead of strafing. The
        	// vertical axis moves it along the rider's own forward direction.
        	HUD.Instance.ShowItem(4, "Press " + Controls.interactKey + " to leave " + currentAnimal.name.Replace("(Clone)", string.Empty).Replace("Prefab", string.Empty));
        	if(Input.GetKeyDown(Controls.interactKey)) {
        		CurrentAnimal.ResetRider();
        		CurrentAnimal = null;
        		HUD.Instance.HideItem(4);
        		return;
        	}
        	CurrentAnimal.Rotate(new Vector3(0, Input.GetAxis("Horizontal") * Time.deltaTime * currentAnimal.speed * mouseSpeed, 0), Space.World);
        	
        	var moveVec = Vector3.zero;
        	moveVec.z = Input.GetAxis("Vertical") * Time.deltaTime * currentAnimal.speed;
        	moveVec = gameObject.transform.TransformDirection(moveVec);
        	// The walking animation follows whether this frame produced any displacement.
        	if(!Mathp.CompareVector3(Mathp.zeroVector, moveVec)) {
        		CurrentAnimal.SetIsWalkingBool(true);
        	} else {
        		CurrentAnimal.SetIsWalkingBool(false);
        	}
        	CurrentAnimal.MoveRelative(moveVec);
        	
        	ExecuteAttackCode();
			ExecuteSwitchWeaponCode();
			return;
        } else if(currentSiegeWeapon != null) {
        	HUD.Instance.ShowItem(4, "Press " + Controls.interactKey + " to leave " + currentSiegeWeapon.name.Replace("(Clone)", string.Empty).Replace("Prefab", string.Empty));
        	if(Input.GetKeyDown(Controls.interactKey)) {
        		currentSiegeWeapon.ResetControlUnit();
        		currentSiegeWeapon = null;
        		HUD.Instance.HideItem(4);
        		HUD.Instance.HideReloadSiegeWeapon();
        		return;
        	}
        	
        	// Only the capabilities the weapon allows are driven. A non-moving weapon keeps the
        	// operator's walk animation at idle.
        	if(currentSiegeWeapon.canRotate) {
        		currentSiegeWeapon.Rotate(new Vector3(0, Input.GetAxis("Horizontal") * Time.deltaTime * currentSiegeWeapon.speed * mouseSpeed, 0), Space.World);
        	}
        	
        	if(currentSiegeWeapon.canMove) {
        		var moveVec = Vector3.zero;
        		moveVec.z = Input.GetAxis("Vertical") * Time.deltaTime * currentSiegeWeapon.speed;
        		moveVec = currentSiegeWeapon.transform.TransformDirection(moveVec);
        		if(!Mathp.CompareVector3(Mathp.zeroVector, moveVec)) {
        			currentSiegeWeapon.MoveAxis();
        			anim.SetInteger("WalkingState", 1);
        		} else {
        			anim.SetInteger("WalkingState", 0);
        		}
        		currentSiegeWeapon.MoveRelative(moveVec);
        	} else {
        		anim.SetInteger("WalkingState", 0);
        	}

        	// The range changes by 5 units per second while a key is held. For a Catapult the
        	// marker is projected from the weapon's own position and forward direction, otherwise
        	// from the player's. For example, range 20 places it at the weapon position + (0, 2.5,
        	// 0) + forward * 20.
        	if (currentSiegeWeapon.playerCanAdjustTarget) {
	        	if (currentTargetMarker == null) currentTargetMarker = Instantiate(targetMarkerPrefab);
	        	if (Input.GetKey(Controls.increaseSiegeRangeKey)) currentRange += Time.deltaTime * 5;
	        	else if (Input.GetKey(Controls.decreaseSiegeRangeKey)) currentRange -= Time.deltaTime * 5;
	        	currentRange = Mathp.Clamp(currentRange, 5, 100);
	        	currentTargetMarker.transform.position = currentSiegeWeapon.GetComponent<Catapult>() != null ? currentSiegeWeapon.transform.position + Vector3.up * 2.5f + currentSiegeWeapon.transform.forward * currentRange : 
	        		gameObject.transform.position + Vector3.up * 2.5f + gameObject.transform.forward * currentRange;
	        } else if(currentTargetMarker != null) {
	        	Destroy(currentTargetMarker);
	        }

        	if(Input.GetKeyDown(Controls.attackKey)) {
        		// Without a marker the target is the point 30 units ahead of the player.
        		currentSiegeWeapon.playerTargetPos = currentTargetMarker == null ? gameObject.transform.position + gameObject.transform.forward * 30 : currentTargetMarker.transform.position;
        		// Catapults fire by name through OnAttackPossible and have _ipC set. Other weapons
        		// shoot directly and show the reload timer at once.
        		if(currentSiegeWeapon.GetComponent<Catapult>() != null) {
        			currentSiegeWeapon.Invoke("OnAttackPossible", 0f);
        			currentSiegeWeapon._ipC = true;
        			// The reload display is delayed 0.1 s so that it reads the timer after the
        			// catapult's attack has been triggered; it is not shown once the player has left.
        			this.SuperInvoke(() => {if(currentSiegeWeapon != null) HUD.Instance.ReloadSiegeWeapon(currentSiegeWeapon.timer);}, 0.1f, false);
        		} else {
        			currentSiegeWeapon.Shoot(true);
        			HUD.Instance.ReloadSiegeWeapon(currentSiegeWeapon.timer);
        		}
        	}
        	// The siege branch ends here, so weapon switching and on-foot attacks are unavailable
        	// while operating.
        	return;
        } else {
        	// On foot, a marker left over from siege mode is removed.
        	if(currentSiegeWeapon == null && currentTargetMarker != null) Destroy(currentTargetMarker);
        }
		
		// Without a CharacterController nothing else runs, including the pickup and interact
		// prompts.
		if(cc == null)
			return;
		
		var moveDirection = Vector3.zero;
		var moveX = Input.GetAxis("Horizontal") * Time.deltaTime;
		var moveZ = Input.GetAxis("Vertical") * Time.deltaTime;

		if(Input.GetKey(Controls.sprintKey)) {
			moveX *= speed * runSpeedMultiplier;
			moveZ *= speed * runSpeedMultiplier;
		} else {
			moveX *= speed;
			moveZ *= speed;
		}
		
		moveDirection.x = moveX;
		moveDirection.z = moveZ;
		
		// Diagonal input is scaled by 0.7, roughly 1/√2, to keep diagonal speed close to straight
		// speed. With speed 5, dt 0.02 and both axes at 1, each component is 0.1 and the raw
		// length 0.141 drops to about 0.099.
		if(moveX != 0 && moveZ != 0) {
			moveDirection *= 0.7f;
		}
		
		moveDirection = gameObject.transform.TransformDirection(moveDirection);
		
		if(!dontMoveDownNextFrame) {
			// A new jump needs the previous one finished, the controller grounded and a fresh key
			// press.
			if(leftJumpDuration <= 0 && cc.isGrounded && Input.GetKeyDown(Controls.jumpKey)) {
				lastJumpInput = moveDirection * 0.6f;
				leftJumpDuration = jumpDuration;
			}

			if(leftJumpDuration > 0) {
				moveDirection.y += Time.deltaTime * (jumpForce * leftJumpDuration);
				moveDirection.x = lastJumpInput.x + moveDirection.x * 0.2f;
	         	moveDirection.z = lastJumpInput.z + moveDirection.z * 0.2f;
			}

			// Gravity is a constant 9.81 units per second of downward displacement, not an
			// accumulating velocity.
			moveDirection.y -= Time.deltaTime * 9.81f;
		} else {
			leftJumpDuration = 0;
		}
		leftJumpDuration -= Time.deltaTime;
		
		// With timeScale 0 the controller is neither moved nor animated.
		if(cc != null && Time.timeScale > 0) {
			// WalkingState is 2 for sprinting, 1 for walking and 0 for idle. It is forced to 0
			// while a jump is active.
			if((moveX != 0 || moveZ != 0) && leftJumpDuration <= 0) {
				if(Input.GetKey(Controls.sprintKey)) {
					anim.SetInteger("WalkingState", 2);
				} else {
					anim.SetInteger("WalkingState", 1);
				}
			} else {
				anim.SetInteger("WalkingState", 0);
			}
			
			cc.Move(moveDirection);
		}
		
		currentPos = gameObject.transform.position;
		
		// Turning runs at full rate only when both world-space x and z components are nonzero.
		// Standing still, or moving exactly along a world axis, turns at half rate.
		var rotAmount = Input.GetAxis("Mouse X") * Time.deltaTime * (Settings.mouseSensitivity * mouseSpeed);
		if(moveDirection.x != 0 && moveDirection.z != 0) {
			gameObject.transform.Rotate(new Vector3(0, rotAmount, 0));
		} else {
			gameObject.transform.Rotate(new Vector3(0, rotAmount * 0.5f, 0));
		}
		
		ExecuteAttackCode();
		
		if(selectedWeapon != null) {
			// A Weapon component's displayName is preferred over the cleaned object name.
			HUD.Instance.ShowItem(1, "Press " + Controls.pickupWeaponKey + " to pick up " + (selectedWeapon.GetComponent<Weapon>() != null
			                                                                    ? selectedWeapon.GetComponent<Weapon>().displayName : selectedWeapon.name.Replace("(Clone)", string.Empty)));
			if(Input.GetKeyDown(Controls.pickupWeaponKey)) {
				animHelper.PickUpWeapon(selectedWeapon.GetComponent<Weapon>());
			}
		} else {
			HUD.Instance.HideItem(1);
		}

		if(selectedShield != null) {
			HUD.Instance.ShowItem(2, "Press " + Controls.pickupShieldKey + " to pick up " + selectedShield.name.Replace("(Clone)", string.Empty));
			if(Input.GetKeyDown(Controls.pickupShieldKey)) {
				animHelper.PickupShield(selectedShield.GetComponent<Shield>());
			}
		} else {
			HUD.Instance.HideItem(2);
		}
		
		// Mounting and entering are offered only while neither is in use. Going through the
		// CurrentAnimal property updates the animator before the rider is registered.
		if(currentAnimal == null && currentSiegeWeapon == null && selectedInteractableObject != null && selectedInteractableTag == "Animal") {
			HUD.Instance.ShowItem(4, "Press " + Controls.interactKey + " to use " + selectedInteractableObject.name.Replace("(Clone)", string.Empty).Replace("Prefab", string.Empty));
			if(Input.GetKeyDown(Controls.interactKey)) {
				if(selectedInteractableObject.GetComponent<Animal>() != null) {
					CurrentAnimal = selectedInteractableObject.GetComponent<Animal>();
					CurrentAnimal.SetRider(GetComponent<Unit>());
					anim.SetInteger("WalkingState", 0);
					HUD.Instance.HideItem(4);
				}
			}
		} else if(currentSiegeWeapon == null && currentAnimal == null && selectedInteractableObject != null && selectedInteractableTag == "SiegeWeapon") {
			HUD.Instance.ShowItem(4, "Press " + Controls.interactKey + " to use " + selectedInteractableObject.name.Replace("(Clone)", string.Empty).Replace("Prefab", string.Empty));
			if(Input.GetKeyDown(Controls.interactKey)) {
				if(selectedInteractableObject.GetComponent<SiegeWeapon>() != null) {
					currentSiegeWeapon = selectedInteractableObject.GetComponent<SiegeWeapon>();
					currentSiegeWeapon.SetControlUnit(GetComponent<Unit>());
					HUD.Instance.HideItem(4);
				}
			}
		} else if(selectedInteractableObject == null && currentAnimal == null) {
			HUD.Instance.HideItem(4);
		}
		
		ExecuteSwitchWeaponCode();
	}

	/// <summary>
	/// ExecuteAttackCode is called from both the riding and walking paths, and the pause menu
	/// blocks it. Ancient weapons map secondary+attack to a left-to-right swing and attack alone to
	/// right-to-left, with riding variants when mounted. Top and stab attacks, triggered by the
	/// scroll wheel or their keys, exist only on foot.
	/// </summary>
	void ExecuteAttackCode() {
		if(PauseMenu.Instance != null && PauseMenu.Instance.isActive)
			return;
		if(helpComponent.currentAncientWeapon != null) {
			if(Input.GetKey(Controls.secondaryAttackKey) && (Input.GetKeyDown(Controls.attackKey))) {
				if(CurrentAnimal == null) {
					animHelper.Attack(CharacterAnimationHelper.AttackType.LeftToRight);
				} else {
					animHelper.Attack(CharacterAnimationHelper.AttackType.Riding_Left);
				}
			}
			else if(Input.GetKeyDown(Controls.attackKey)) {
				if(currentAnimal == null) {
					animHelper.Attack(CharacterAnimationHelper.AttackType.RightToLeft);
				} else {
					animHelper.Attack(CharacterAnimationHelper.AttackType.Riding_Right);
				}
			}
			
			if(CurrentAnimal == null) {
				if(Input.GetAxis("Mouse ScrollWheel") > 0 || Input.GetKeyDown(Controls.topAttackKey)) {
					animHelper.Attack(CharacterAnimationHelper.AttackType.TopToBottom);
				}
				else if((Input.GetAxis("Mouse ScrollWheel") < 0 || Input.GetKeyDown(Controls.stabAttackKey))) {
					animHelper.Attack(CharacterAnimationHelper.AttackType.Stab);
				}
			}
			
			// Defend is re-sent every frame, so releasing the key lowers the guard on the next
			// frame.
			if(Input.GetKey(Controls.defendKey)) {
				animHelper.Defend(true);
			}
			else {
				animHelper.Defend(false);
			}
			
			if(Input.GetKeyDown(Controls.throwKey)) {
				animHelper.ThrowCurrentWeapon();
			}
		}
		
		if(helpComponent.currentModernWeapon != null) {
			// Auto fire shoots on every frame the key is held while the magazine is not empty.
			// Burst modes start a coroutine only when none is running, and any other mode shoots
			// once per press.
			if(helpComponent.currentModernWeapon.currentFireMode == ModernWeapon.Firemode.Auto && helpComponent.currentModernWeapon.MagazineContent > 0) {
				if(Input.GetKey(Controls.attackKey)) {
					modernAnimHelper.Shoot(helpComponent.GetCurrentWeaponLayer(), new Vector3());
				}
			} else if(helpComponent.currentModernWeapon.currentFireMode == ModernWeapon.Firemode.Burst_x2) {
				if(Input.GetKeyDown(Controls.attackKey) && burstShootCoroutine == null)
					burstShootCoroutine = StartCoroutine(BurstShootLoop(2));
			} else if(helpComponent.currentModernWeapon.currentFireMode == ModernWeapon.Firemode.Burst_x3) {
				if(Input.GetKeyDown(Controls.attackKey) && burstShootCoroutine == null)
					burstShootCoroutine = StartCoroutine(BurstShootLoop(3));
			} else {
				if(Input.GetKeyDown(Controls.attackKey)) {
					modernAnimHelper.Shoot(helpComponent.GetCurrentWeaponLayer(), new Vector3());
				}
			}
			
			if(Input.GetKeyDown(Controls.reloadKey)) {
				modernAnimHelper.Reload(helpComponent.GetCurrentWeaponLayer());
			}
			
			if(Input.GetKeyDown(Controls.dropKey)) {
				modernAnimHelper.DropCurrentWeapon();
			}
			
			if(Input.GetKeyDown(Controls.fireModeKey)) {
				helpComponent.currentModernWeapon.NextFireMode();
				helpComponent.UpdateModernHud(helpComponent.currentModernWeapon, modernAnimHelper.weaponTracker.support);
			}
		}
		
		// Grenades are thrown regardless of which weapon type is held.
		if(Input.GetKeyDown(Controls.equipmentKey)) {
			animHelper.ThrowGrenade();
		}
	}
	
	/// <summary>
	/// Number keys 1 to 3 select equipment slots 1 to 3.
	/// </summary>
	void ExecuteSwitchWeaponCode() {
		if(Input.GetKeyDown(KeyCode.Alpha1)) {
			animHelper.UseEquipment(1);
		}
		
		if(Input.GetKeyDown(KeyCode.Alpha2)) {
			animHelper.UseEquipment(2);
		}
		
		if(Input.GetKeyDown(KeyCode.Alpha3)) {
			animHelper.UseEquipment(3);
		}
	}

	/// <summary>
	/// Meant to be called each frame while the character is on a ladder. With W held it lifts the
	/// character at 1.81 units per second. Restarting the 0.1 s timer keeps gravity off until 0.1 s
	/// after the last climbing call.
	/// </summary>
	public void InteractLadder() {
		if(Input.GetKey(KeyCode.W)) {
			dontMoveDownNextFrame = true;
			cc.Move(Vector3.up * Time.deltaTime * 1.81f);
			CancelInvoke("MoveDownNextFrame");
			Invoke("MoveDownNextFrame", .1f);
		}
	}	

    /// <summary>
    /// Uses HUD slot 5, separate from the riding and siege prompts in slot 4.
    /// </summary>
    public void InteractAirdropPackage(AirdropPackage ap) {
        HUD.Instance.ShowItem(5, "Press " + Controls.interactKey + " to open airdrop");
        if(Input.GetKeyDown(Controls.interactKey)) {
            ap.Interact();
            HUD.Instance.HideItem(5);
        }
    }
    #region Invokes and Coroutines

    void MoveDownNextFrame() {
		dontMoveDownNextFrame = false;
	}

	/// <summary>
	/// The scan takes a snapshot of tagged objects, waits a frame, then yields at i = 0, 10, 20 and
	/// so on, so 25 shields span several frames. Unity's null check skips objects destroyed
	/// meanwhile. Only unparented shields strictly closer than 2.5 count, and the field is
	/// published only after a full pass.
	/// </summary>
	IEnumerator ShieldUpdate() {
		while(true) {
			GameObject[] shields = GameObject.FindGameObjectsWithTag("Shield");

			GameObject selectedShield = null;
			var minDst = 2.5f;

			yield return null;
			
			for(int i = 0; i < shields.Length; i++) {
				var s = shields[i];
				if(s != null && s.transform.parent == null) {
					var dst = Vector3.Distance(s.transform.position, gameObject.transform.position);
					if(dst < minDst) {
						minDst = dst;
						selectedShield = s;
					}
				}
				
				if(i % 10 == 0)
					yield return null;
			}
			
			this.selectedShield = selectedShield;
			yield return null;
		}
	}
	
	/// <summary>
	/// Animals without a rider and siege weapons without a control unit compete within 4 units. The
	/// nearest wins whatever its type, and its tag is stored so Update knows which prompt to show.
	/// </summary>
	IEnumerator InteractableObjectUpdate() {
		Animal animal = null;
		SiegeWeapon siege = null;
		
		while(true) {
			GameObject[] candidates = GameObject.FindGameObjectsWithTag("Animal");
			yield return null;
			candidates = candidates.Concat(GameObject.FindGameObjectsWithTag("SiegeWeapon")).ToArray();
			yield return null;
			
			GameObject selectedObject = null;
			var minDst = 4f;
			
			for(int i = 0; i < candidates.Length; i++) {
				var g = candidates[i];
				if(g != null) {
					if(g.tag == "Animal") {
						animal = g.GetComponent<Animal>();
						if(animal != null && animal.rider == null) {
							var dst = Vector3.Distance(g.transform.position, gameObject.transform.position);
							if(dst < minDst) {
								minDst = dst;
								selectedObject = g;
							}
						}
						animal = null;
					} else if(g.tag == "SiegeWeapon") {
						siege = g.GetComponent<SiegeWeapon>();
						if(siege != null && siege.controlUnit == null) {
							var dst = Vector3.Distance(g.transform.position, gameObject.transform.position);
							if(dst < minDst) {
								minDst = dst;
								selectedObject = g;
							}
						}
						siege = null;
					}
				}
				
				if(i % 10 == 0)
					yield return null;
			}
			
			this.selectedInteractableObject = selectedObject;
			selectedInteractableTag = selectedObject != null ? selectedObject.tag : string.Empty;
			
			yield return null;
		}
	}
	
	/// <summary>
	/// Weapons are picked within 3.5 units using &lt;=, so among equally distant weapons the later
	/// one in the array wins.
	/// </summary>
	IEnumerator WeaponUpdate() {
		while(true) {
			GameObject[] weapons = GameObject.FindGameObjectsWithTag("Weapon");

			GameObject selectedWeapon = null;
			var minDst = 3.5f;

			yield return null;
			
			for(int i = 0; i < weapons.Length; i++) {
				if(weapons[i] != null && weapons[i].transform.parent == null) {
					var dst = Vector3.Distance(weapons[i].transform.position, gameObject.transform.position);
					if(dst <= minDst) {
						minDst = dst;
						selectedWeapon = weapons[i];
					}
				}
				
				if(i % 10 == 0)
					yield return null;
			}
			
			this.selectedWeapon = selectedWeapon;
			yield return null;
		}
	}

	/// <summary>
	/// Shots are spaced 60 / rpm * 1.1 seconds apart; at 600 rpm that is 0.11 s. If Shoot throws,
	/// the burst ends early. Clearing the handle on every exit lets the next press start a new
	/// burst.
	/// </summary>
	IEnumerator BurstShootLoop(int amount) {
		for(int i = 0; i < amount; i++) {
			try {
				modernAnimHelper.Shoot(helpComponent.GetCurrentWeaponLayer(), new Vector3());
			} catch {
				burstShootCoroutine = null;
				yield break;
			}
			yield return new WaitForSeconds(60f / helpComponent.currentModernWeapon.rpm * 1.1f);
		}
		burstShootCoroutine = null;
		yield return null;
	}

    #endregion
	
	/// <summary>
	/// Removes the CameraTarget that Awake may have added.
	/// </summary>
	void OnDestroy() {
		if(gameObject.GetComponent<CameraTarget>() != null) {
			Destroy(gameObject.GetComponent<CameraTarget>());
		}
	}
}
