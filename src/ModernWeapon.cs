/*
 * Implements a magazine-fed firearm on top of Weapon. Start prepares the live magazine, muzzle
 * particles, fire rate, a private 3D AudioSource and the attachments, and it must run before Shoot
 * or any sound method. Shoot spends one round, spawns projectiles from pools or prefabs, ejects a
 * pooled shell for most weapon types, plays the shot and sets shootTimer, which Update counts
 * down. The magazine methods manage the magazine object and the round count, and CanFire combines
 * both with the timer. AnimType changes several paths: bows never run empty, and RPGs launch their
 * magazine as the rocket.
 */
using System;
using UnityEngine;

public class ModernWeapon : Weapon
{
    /// <summary>
    /// False only when Start finds no magazinePrefab; CanFire then lets the weapon fire without a
    /// magazine object.
    /// </summary>
    private bool hasMagazine = true;

    /// <summary>
    /// Projectiles spawned per Shoot call, each with its own random spread from GetShotGunAccuracy;
    /// the whole volley costs one round.
    /// </summary>
    public int bulletAmount = 1;

    /// <summary>
    /// Weapon-local firing direction, turned into world space by the weapon transform when Shoot
    /// gets no globalDirection.
    /// </summary>
    public Vector3 bulletDirection = new Vector3(0, 1, 0);

    /// <summary>
    /// Weapon-local direction in which spent shells are thrown, converted to world space in Shoot.
    /// </summary>
    public Vector3 shellDirection = new Vector3(1, 0, 0);

    public float shellForce = 3;

    /// <summary>
    /// Used as the AudioSource maxDistance; with the linear rolloff set in Start, the sound fades
    /// to silence at this distance. The other range fields work the same way.
    /// </summary>
    [Range(1, 300)]
    public float shotSoundRange = 250;

    /// <summary>
    /// Multiplied by Settings.soundEffectVolume each time the sound plays; the other volume fields
    /// work the same way.
    /// </summary>
    public float shotSoundVolume = 1f;

    [Range(1, 300)]
    public float emptyShotSoundRange = 250;

    public float emptyShotSoundVolume = 1f;

    [Range(1, 300)]
    public float dropMagazineSoundRange = 250;

    public float dropMagazineSoundVolume = 1f;

    [Range(1, 300)]
    public float insertMagazineSoundRange = 250;

    public float insertMagazineSoundVolume = 1f;

    [Range(1, 300)]
    public float repeatReloadSoundRange = 250;

    public float repeatReloadSoundVolume = 1f;

    /// <summary>
    /// Besides animation, the type steers logic in this class: Bow always reports one round, RPG
    /// fires its magazine as the projectile, Bow and Crossbow turn projectiles along their
    /// velocity, and Bow, Crossbow, RPG, RepeatRifle and Revolver eject no shells.
    /// </summary>
    public enum AnimType
    {
        Pistol,
        PistolLight,
        Rifle,
        RepeatRifle,
        Shotgun,
        Bow,
        Crossbow,
        RPG,
        Revolver
    }

    /// <summary>
    /// Selects the shell pool in Shoot; _BowArrow, _CrossbowBolt, _Other_Sharp, _Other_Blunt and
    /// _RPG have no pool of their own and reach the default branch there.
    /// </summary>
    public enum Caliber
    {
        _556mm,
        _762mm,
        _127mm,
        _9mm,
        _Gauge12,
        _BowArrow,
        _CrossbowBolt,
        _Other_Sharp,
        _Other_Blunt,
        _45ACP,
        _460mm,
        _44Magnum,
        _RPG
    }

    [Header("Transform Settings")]
    public Vector3 magazineInHandRotation;

    [Header("Child Objects")]
    public Transform bulletSpawnPoint;

    public Transform bulletShellSpawnPoint;

    /// <summary>
    /// Template magazine whose parent and local pose mark where a loaded magazine sits. Start hides
    /// it and works with clones, and both ReloadMagazine and the RPG path need it set.
    /// </summary>
    public GameObject magazinePrefab;

    /// <summary>
    /// Instantiated once in Start as a child of the weapon; Shoot emits 4 particles from it per
    /// shot.
    /// </summary>
    [Header("Visuals")]
    public GameObject shootParticleSystemPrefab;

    /// <summary>
    /// When set, projectiles come from GameManager.PROJECTILE_DEFAULT and are not told to ignore
    /// the weapon collider; otherwise projectilePrefab is instantiated.
    /// </summary>
    [Header("Projectile Prefab")]
    public bool useDefaultProjectile = false;

    public GameObject projectilePrefab;

    [Header("Weapon Settings")]
    public Caliber caliber;

    /// <summary>
    /// Start sets this to true, and every Shoot call sets it to false.
    /// </summary>
    [HideInInspector]
    public bool repeatRifleLoaded = true;

    /// <summary>
    /// Rounds per minute, converted in Start to seconds between shots: 600 gives 0.1 s, and 0 gives
    /// 1 s.
    /// </summary>
    public float rpm;

    /// <summary>
    /// Seconds until the next shot is allowed. Shoot sets it and Update counts it down, sometimes
    /// slightly below zero, which the &gt; 0 and &lt;= 0 checks accept.
    /// </summary>
    float shootTimer;

    float rpmAsShootTimer;

    public int magazineCapacity;

    /// <summary>
    /// Rounds left; Start fills it to magazineCapacity and Shoot takes one per call.
    /// </summary>
    int magazineContent;

    /// <summary>
    /// A bow always reads as holding one round, so it never runs empty through this property, even
    /// though Shoot still decrements magazineContent.
    /// </summary>
    public int MagazineContent
    {
        get
        {
            if (animType == AnimType.Bow)
                return 1;
            return magazineContent;
        }
    }

    public float damage;

    /// <summary>
    /// Spread added to each axis of the normalized direction: 0.05 shifts each component by up to
    /// ±0.05 before the result is normalized again.
    /// </summary>
    public float accuracy;

    /// <summary>
    /// Final projectile speed, since Shoot normalizes the direction before scaling by this.
    /// </summary>
    public float bulletForce;

    /// <summary>
    /// Shoot fires one shot per call whatever the mode; this class only stores the mode and cycles
    /// through it.
    /// </summary>
    public enum Firemode
    {
        Repeating,
        Semi,
        Burst_x2,
        Burst_x3,
        Auto
    }

    /// <summary>
    /// The first entry becomes the starting mode; a null or empty array leaves the enum's zero
    /// value, Repeating.
    /// </summary>
    public Firemode[] supportedFireModes;

    public Firemode currentFireMode { get; private set; }

    public AnimType animType;

    ParticleSystem gunFireParticleSystem;

    /// <summary>
    /// Null after DropMagazine or after an RPG shot, until ReloadMagazine sets a new one.
    /// </summary>
    public GameObject currentMagazine { get; private set; }

    [Header("Sound Effects")]
    public AudioClip shotSound;

    /// <summary>
    /// Sound that gets played when Unit run out of ammo when firing.
    /// </summary>
    public AudioClip emptyShotSound;

    /// <summary>
    /// Sound that gets played when drops magazine.
    /// </summary>
    public AudioClip dropMagazineSound;

    /// <summary>
    /// Sound that gets played when insert magazine.
    /// </summary>
    public AudioClip insertMagazineSound;

    /// <summary>
    /// Sound that gets played when infantry is repeat reloading his slug.
    /// </summary>
    public AudioClip repeatReloadSound;

    AudioSource audioSource;

    public AudioClip explosionSound;

    /// <summary>
    /// The context menu copies and pastes this value through a static field shared by every
    /// ModernWeapon, so an aim position can be moved from one weapon to another.
    /// </summary>
    [Header("FPS Aim Data")]
    [ContextMenuItem("Copy", "CopyAimPosition")]
    [ContextMenuItem("Paste", "PasteAimPosition")]
    public Vector3 fpsCameraLocalPosition;

    /// <summary>
    /// Any value other than the enum's zero value makes AllowCustomization true.
    /// </summary>
    [Header("AttachmentData")]
    public AttachmentDatabase.ScopeSize scopeSize;

    /// <summary>
    /// Slot positions are weapon-local; AttachmentSetup adds each attachment's own localPosition on
    /// top of them.
    /// </summary>
    public Vector3 weaponSightPosition = new Vector3();

    public bool allowBarrelCustomization;

    public Vector3 weaponBarrelPosition;

    public bool allowModificationCustomization;

    public Vector3 weaponModificationPosition;

    public Vector3 weaponModificationRotation;

    [Header("Attachments")]
    public WeaponSight currentWeaponSight;

    public WeaponBarrel currentWeaponBarrel;

    public WeaponModification currentWeaponModification;

    /// <summary>
    /// Reading this has a side effect: with zero rounds it plays the empty click every time it is
    /// read. Firing needs rounds, a magazine unless the weapon has none, and an elapsed timer.
    /// Shoot itself checks only the timer and the rounds.
    /// </summary>
    public bool CanFire
    {
        get
        {
            if (MagazineContent <= 0)
            {
                PlayEmptyShotSound();
            }
            return MagazineContent > 0 && (currentMagazine != null || hasMagazine != true) && shootTimer <= 0;
        }
    }

    public Rigidbody ConnectedRigidbody { get; private set; }

    public bool AllowCustomization
    {
        get
        {
            return scopeSize != 0 || allowBarrelCustomization || allowModificationCustomization;
        }
    }

    public float ShootTimer
    {
        get
        {
            return shootTimer;
        }
    }

    /// <summary>
    /// Database ids for the attachments spawned in Start; an id whose GetPrefab result is null
    /// leaves that slot empty.
    /// </summary>
    [Serializable]
    public class AttachmentStartData
    {
        public int sightId;

        public int barrelId;

        public int modificationId;
    }

    public AttachmentStartData attachmentStartData;

    Transform thisTransform;

    Collider thisCollider;

    /// <summary>
    /// Makes Start run only once, even if other code calls it before Unity does.
    /// </summary>
    bool started = false;

    public void Start()
    {
        if (started)
            return;
        started = true;
        // Resets the held pose only when the weapon has a parent, since defaultPosition and
        // defaultRotation are local to the holder.
        if (gameObject.transform.parent != null)
        {
            gameObject.transform.localRotation = Quaternion.Euler(defaultRotation);
            gameObject.transform.localPosition = defaultPosition;
        }
        if (magazinePrefab != null)
        {
            // Keeps the template hidden so that only the clone from GetMagazine is visible.
            magazinePrefab.SetActive(false);
            currentMagazine = GetMagazine();
            currentMagazine.transform.SetParent(magazinePrefab.transform.parent);
            currentMagazine.transform.localPosition = magazinePrefab.transform.localPosition;
            currentMagazine.transform.localRotation = magazinePrefab.transform.localRotation;
            currentMagazine.SetActive(true);
            hasMagazine = true;
        }
        else
        {
            hasMagazine = false;
        }
        if (shootParticleSystemPrefab != null)
        {
            gunFireParticleSystem = Instantiate(shootParticleSystemPrefab).GetComponent<ParticleSystem>();
            gunFireParticleSystem.transform.SetParent(gameObject.transform);
            gunFireParticleSystem.transform.localPosition = bulletSpawnPoint.localPosition;
            gunFireParticleSystem.transform.localRotation = Quaternion.Euler(-90, 0, 0);
            gunFireParticleSystem.transform.localScale = new Vector3(1, 1, 1);
            }
        ConnectedRigidbody = gameObject.GetComponent<Rigidbody>();
        magazineContent = magazineCapacity;
        // Guards the 60 / rpm division against an rpm of 0.
        if (rpm == 0)
        {
            rpmAsShootTimer = 1;
        }
        else
        {
            rpmAsShootTimer = 60 / rpm;
        }
        repeatRifleLoaded = true;
        // Creates a child AudioSource that is fully 3D with linear rolloff, so the range fields
        // act as distances at which the sound has faded out.
        audioSource = new GameObject("AudioSource").AddComponent<AudioSource>();
        audioSource.playOnAwake = false;
        audioSource.transform.SetParent(gameObject.transform);
        audioSource.transform.localPosition = new Vector3(0, 0, 0);
        audioSource.loop = false;
        audioSource.rolloffMode = AudioRolloffMode.Linear;
        audioSource.spatialBlend = 1;
        thisTransform = gameObject.transform;
        if (supportedFireModes != null && supportedFireModes.Length > 0)
        {
            currentFireMode = supportedFireModes[0];
        }
        // A bow starts with one round instead of magazineCapacity.
        if (animType == AnimType.Bow)
        {
            magazineContent = 1;
        }

        // The RPG's rocket is its magazine, so the spawn point moves to where the magazine sits;
        // this needs magazinePrefab to be set.
        if(animType == AnimType.RPG)
        {
            bulletSpawnPoint.localPosition = magazinePrefab.transform.localPosition;
        }
        // Cached for Physics.IgnoreCollision in Shoot; attachments are spawned last.
        thisCollider = gameObject.GetComponent<Collider>();
        AttachmentSetup();
    }

    /// <summary>
    /// For each of the sight, barrel and modification, looks up a prefab by id, spawns it as a
    /// child and places it at the slot position plus the prefab's Attachment.localPosition, so each
    /// such prefab needs an Attachment component. The sight and barrel get identity rotation, and
    /// the modification gets weaponModificationRotation. Nothing happens when attachmentStartData
    /// is null.
    /// </summary>
    public void AttachmentSetup()
    {
        if (attachmentStartData != null)
        {
            GameObject sight = GameManager.attachmentDatabase.GetPrefab(attachmentStartData.sightId);
            if (sight != null)
            {
                GameObject sight_go = Instantiate(sight);
                sight_go.transform.SetParent(gameObject.transform);
                sight_go.transform.localPosition = weaponSightPosition + sight_go.GetComponent<Attachment>().localPosition;
                sight_go.transform.localRotation = Quaternion.identity;
                currentWeaponSight = sight_go.GetComponent<WeaponSight>();
            }
            GameObject barrel = GameManager.attachmentDatabase.GetPrefab(attachmentStartData.barrelId);
            if (barrel != null)
            {
                GameObject barrel_go = Instantiate(barrel);
                barrel_go.transform.SetParent(gameObject.transform);
                barrel_go.transform.localPosition = weaponBarrelPosition + barrel_go.GetComponent<Attachment>().localPosition;
                barrel_go.transform.localRotation = Quaternion.identity;
                currentWeaponBarrel = barrel_go.GetComponent<WeaponBarrel>();
            }
            GameObject modification = GameManager.attachmentDatabase.GetPrefab(attachmentStartData.modificationId);
            if (modification != null)
            {
                GameObject modification_go = Instantiate(modification);
                modification_go.transform.SetParent(gameObject.transform);
                modification_go.transform.localPosition = weaponModificationPosition + modification_go.GetComponent<Attachment>().localPosition;
                modification_go.transform.localRotation = Quaternion.Euler(weaponModificationRotation);
                currentWeaponModification = modification_go.GetComponent<WeaponModification>();
            }
        }
    }

    /// <summary>
    /// Counts the cooldown down once per frame; Shoot is blocked while it is above zero.
    /// </summary>
    void Update()
    {
        if (shootTimer > 0)
        {
            shootTimer -= Time.deltaTime;
        }
    }

    /// <summary>
    /// Releases the held magazine as a physics object that despawns after a random time in the
    /// DespawnData range. magazineContent is not reset here; ReloadMagazine sets it. Does nothing
    /// when no magazine is held.
    /// </summary>
    public void DropMagazine()
    {
        if (currentMagazine != null)
        {
            Rigidbody magazineRigidbody = currentMagazine.GetComponent<Rigidbody>();
            if (magazineRigidbody == null)
            {
                magazineRigidbody = currentMagazine.AddComponent<Rigidbody>();
            }
            magazineRigidbody.isKinematic = false;
            magazineRigidbody.useGravity = true;
            magazineRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            currentMagazine.transform.SetParent(null);
            Destroy(currentMagazine, UnityEngine.Random.Range(DespawnData.minMagazineTime, DespawnData.maxMagazineTime));
            currentMagazine = null;
            PlayDropMagazineSound();
        }
    }

    /// <summary>
    /// Places the given magazine at the template's parent and local pose and sets the round count.
    /// customContent -1 means full, so with a capacity of 30 a call with 12 loads 12 rounds and a
    /// call with -1 loads 30.
    /// </summary>
    public void ReloadMagazine(GameObject magazine, int customContent = -1)
    {
        currentMagazine = magazine;
        currentMagazine.transform.SetParent(magazinePrefab.transform.parent);
        currentMagazine.transform.localPosition = magazinePrefab.transform.localPosition;
        currentMagazine.transform.localRotation = magazinePrefab.transform.localRotation;
        magazineContent = customContent == -1 ? magazineCapacity : customContent;
        PlayInsertMagazineSound();
    }

    /// <summary>
    /// Returns null when there is no template; otherwise clones the template under the template's
    /// parent and activates the clone, because the template itself is kept inactive.
    /// </summary>
    public GameObject GetMagazine()
    {
        if (magazinePrefab == null)
            return null;
        GameObject result = Instantiate(magazinePrefab, magazinePrefab.transform.localPosition, magazinePrefab.transform.localRotation, magazinePrefab.transform.parent);
        result.SetActive(true);
        return result;
    }

    
    /// <summary>
    /// A zero globalDirection means firing along the weapon's own bulletDirection. Returns quietly
    /// while the cooldown runs or when there are no rounds; callers that want the empty click use
    /// CanFire.
    /// </summary>
    public void Shoot(bool isFromPlayer = false, Vector3 globalDirection = new Vector3())
    {
        if (shootTimer > 0)
        {
            return;
        }
        if (MagazineContent <= 0)
        {
            return;
        }
        if (gunFireParticleSystem != null)
        {
            gunFireParticleSystem.Emit(4);
        }
        // One round per call, even when bulletAmount spawns several pellets.
        magazineContent--;
        for (int i = 0; i < bulletAmount; i++)
        {
            GameObject projectile = null;
            if (animType == AnimType.RPG)
            {
                // The RPG launches its loaded magazine object as the rocket and clears
                // currentMagazine, so a reload is needed. The object must already carry Rigidbody,
                // Collider and Grenade components, and a Projectile component is added to it.
                projectile = currentMagazine;
                currentMagazine = null;
                projectile.transform.SetParent(null);
                Physics.IgnoreCollision(thisCollider, projectile.GetComponent<Collider>());
                Rigidbody projectileRigidbody = projectile.GetComponent<Rigidbody>();
                projectileRigidbody.isKinematic = false;
                projectileRigidbody.useGravity = true;
                projectile.AddComponent<Projectile>();
                Grenade grenade = projectile.GetComponent<Grenade>();
                grenade.deactivated = false;
                grenade.impactDamage = damage;
                grenade.soundRange = 250;
                grenade.soundDuration = 3;
                grenade.soundVolume = 1;
                grenade.soundClip = explosionSound;
            }
            else
            {
                // A weapon using the default projectile reuses a pooled one first. A new one is
                // created when there is none.
                projectile = useDefaultProjectile ? GameManager.PROJECTILE_DEFAULT.Get() : null;
                if (projectile == null)
                {
                    projectile = Instantiate(projectilePrefab);
                }
            }
            if (!useDefaultProjectile)
            {
                Physics.IgnoreCollision(thisCollider, projectile.GetComponent<Collider>());
            }
            projectile.transform.position = bulletSpawnPoint.transform.TransformPoint(Vector3.zero);
            // The direction is globalDirection unless Mathp.CompareVector3 matches it with
            // Vector3.zero, in which case bulletDirection in world space is used. Spread is added,
            // then the vector is normalized and scaled by bulletForce. For example, with
            // bulletDirection (0,1,0), accuracy 0.1 and bulletForce 100, an upright weapon fires
            // at speed 100 along roughly (±0.1, 1±0.1, ±0.1).
            projectile.GetComponent<Rigidbody>().velocity = (bulletAmount <= 0 ? (!Mathp.CompareVector3(globalDirection, Vector3.zero) ? globalDirection : thisTransform.TransformDirection(bulletDirection)) : GetShotGunAccuracy(!Mathp.CompareVector3(globalDirection, Vector3.zero) ? globalDirection : thisTransform.TransformDirection(bulletDirection))).normalized * bulletForce;
            if (animType == ModernWeapon.AnimType.Bow || animType == ModernWeapon.AnimType.Crossbow)
            {
                // Arrows and bolts are turned to face their direction of flight.
                projectile.transform.rotation = Quaternion.LookRotation(projectile.GetComponent<Rigidbody>().velocity);
            }
            // Every projectile needs a Projectile component, which receives damage, source and
            // activation here.
            Projectile p = projectile.GetComponent<Projectile>();
            p.damage = damage;
            p.isDefaultProjectile = useDefaultProjectile;
            p.isFromPlayer = isFromPlayer;
            p.deactivated = false;
        }
        // Shells are ejected only for the remaining types; each caliber draws from its own pool
        // and instantiates the prefab when the pool returns null.
        if (animType != AnimType.Bow && animType != AnimType.Crossbow && animType != AnimType.RPG && animType != AnimType.RepeatRifle && animType != AnimType.Revolver)
        {
            GameObject shell = null;
            switch (caliber)
            {
                case Caliber._556mm:
                    shell = GameManager.SHELLS_556_POOL.Get();
                    if (shell == null)
                    {
                        shell = Instantiate(GameManager.SHELL_556_PREFAB);
                    }
                    break;
                case Caliber._762mm:
                    shell = GameManager.SHELLS_762_POOL.Get();
                    if (shell == null)
                    {
                        shell = Instantiate(GameManager.SHELL_762_PREFAB);
                    }
                    break;
                case Caliber._127mm:
                    shell = GameManager.SHELLS_127_POOL.Get();
                    if (shell == null)
                    {
                        shell = Instantiate(GameManager.SHELL_127_PREFAB);
                    }
                    break;
                case Caliber._9mm:
                    shell = GameManager.SHELLS_9MM_POOL.Get();
                    if (shell == null)
                    {
                        shell = Instantiate(GameManager.SHELL_9MM_PREFAB);
                    }
                    break;
                case Caliber._Gauge12:
                    shell = GameManager.SHELLS_G12_POOL.Get();
                    if (shell == null)
                    {
                        shell = Instantiate(GameManager.SHELL_G12_PREFAB);
                    }
                    break;
                case Caliber._45ACP:
                    shell = GameManager.SHELLS_45ACP_POOL.Get();
                    if (shell == null)
                    {
                        shell = Instantiate(GameManager.SHELL_45ACP_PREFAB);
                    }
                    break;
                case Caliber._460mm:
                    shell = GameManager.SHELLS_460_POOL.Get();
                    if (shell == null)
                    {
                        shell = Instantiate(GameManager.SHELL_460_PREFAB);
                    }
                    break;
                case Caliber._44Magnum:
                    shell = GameManager.SHELLS_44MAGNUM_POOL.Get();
                    if (shell == null)
                    {
                        shell = Instantiate(GameManager.SHELL_44MAGNUM_PREFAB);
                    }
                    break;
                default:
                    print("Switch label missing!");
                    break;
            }
            shell.transform.position = bulletShellSpawnPoint.transform.TransformPoint(Vector3.zero);
            // Multiplication binds before addition, so only the random jitter is scaled: with
            // shellForce 3 the factor is 2 to 4.2, giving up to about ±0.84 per axis on top of
            // shellDirection.
            shell.GetComponent<Rigidbody>().velocity = thisTransform.TransformDirection(shellDirection) +
                new Vector3(UnityEngine.Random.Range(-0.2f, 0.2f), UnityEngine.Random.Range(-0.2f, 0.2f), UnityEngine.Random.Range(-0.2f, 0.2f)) *
                (shellForce + UnityEngine.Random.Range(-1f, 1.2f));
            // Schedules the shell's AddToPool method, called by name, 5 seconds later.
            shell.GetComponent<Shell>().Invoke("AddToPool", 5);
        }
        repeatRifleLoaded = false;
        audioSource.clip = shotSound;
        audioSource.maxDistance = shotSoundRange;
        audioSource.volume = shotSoundVolume * Settings.soundEffectVolume;
        audioSource.Play();
        // Starts the cooldown; at 600 rpm the next shot is possible 0.1 s later.
        shootTimer = rpmAsShootTimer;
    }

    /// <summary>
    /// Adds uniform noise in [-accuracy, accuracy] to each axis of the unit direction, then scales
    /// by the source length; because of the noise, the result's length is only close to the
    /// source's.
    /// </summary>
    Vector3 GetShotGunAccuracy(Vector3 source)
    {
        Vector3 result = source.normalized;
        result.x += UnityEngine.Random.Range(-accuracy, accuracy);
        result.y += UnityEngine.Random.Range(-accuracy, accuracy);
        result.z += UnityEngine.Random.Range(-accuracy, accuracy);
        return result * source.magnitude;
    }

    /// <summary>
    /// One bullet is added. Used top up repeat rifle slugs.
    /// </summary>
    public void AddBullet()
    {
        // Capped at magazineCapacity; each accepted round plays the insert sound.
        if (MagazineContent < magazineCapacity)
        {
            magazineContent++;
            PlayInsertMagazineSound();
        }
    }

    /// <summary>
    /// Moves to the next supported mode, wrapping at the end: with [Semi, Auto] and Auto current,
    /// index 1 becomes 2 and wraps to 0, giving Semi. A current mode not in the list gives index
    /// -1, so the first entry is chosen. At least two modes are needed for any change.
    /// </summary>
    public void NextFireMode()
    {
        if (supportedFireModes != null && supportedFireModes.Length > 1)
        {
            int currentId = Array.IndexOf(supportedFireModes, currentFireMode);
            currentId++;
            if (currentId > supportedFireModes.Length - 1)
            {
                currentId = 0;
            }
            currentFireMode = supportedFireModes[currentId];
        }
    }

    #region audio_method
    /// <summary>
    /// Each sound method reuses the AudioSource made in Start, so none may run before Start.
    /// Setting a new clip and playing it stops whatever was playing.
    /// </summary>
    public void PlayEmptyShotSound()
    {
        audioSource.clip = emptyShotSound;
        audioSource.maxDistance = emptyShotSoundRange;
        audioSource.volume = emptyShotSoundVolume * Settings.soundEffectVolume;
        audioSource.Play();
    }

    public void PlayDropMagazineSound()
    {
        audioSource.clip = dropMagazineSound;
        audioSource.maxDistance = dropMagazineSoundRange;
        audioSource.volume = dropMagazineSoundVolume * Settings.soundEffectVolume;
        audioSource.Play();
    }

    public void PlayInsertMagazineSound()
    {
        audioSource.clip = insertMagazineSound;
        audioSource.maxDistance = insertMagazineSoundRange;
        audioSource.volume = insertMagazineSoundVolume * Settings.soundEffectVolume;
        audioSource.Play();
    }

    public void PlayRepeatReloadSound()
    {
        audioSource.clip = repeatReloadSound;
        audioSource.maxDistance = repeatReloadSoundRange;
        audioSource.volume = repeatReloadSoundVolume * Settings.soundEffectVolume;
        audioSource.Play();
    }
    #endregion

    /// <summary>
    /// Removes any Rigidbody from the held magazine before the base Weapon reset.
    /// </summary>
    public override void ResetWeapon()
    {
        if (currentMagazine != null)
        {
            Destroy(currentMagazine.GetComponent<Rigidbody>());
        }
        base.ResetWeapon();
    }

    /// <summary>
    /// Static, so one copied aim position is shared across all ModernWeapon instances.
    /// </summary>
    static Vector3 currentAimPosition;

    void CopyAimPosition()
    {
        currentAimPosition = fpsCameraLocalPosition;
    }

    void PasteAimPosition()
    {
        fpsCameraLocalPosition = currentAimPosition;
    }
}
