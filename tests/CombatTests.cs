// Units fight: the AIs, their weapons and the damage they deal, run as a battle joins them
// (UnitManager.AddUnit and StartWork, the units' components), with the collisions the engine would
// deliver.
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Xunit;
using static CombatFixtures;

/// <summary>
/// Tests in this collection run one at a time, never alongside each other, because they share
/// static state such as Settings, the GameManager pools and Input; xUnit builds a new CombatTests
/// for each test and calls Dispose after it, whether it passed or failed.
/// </summary>
[Collection("Engine")]
public class CombatTests : System.IDisposable
{
    // The battle ends with the test: its worker thread stops with the UnitManager, and the
    // settings the battles change go back to their defaults.
    public void Dispose()
    {
        Engine.Reset();
        Settings.despawnSpeed = DespawnData.DespawnSpeed.Slow;
        // The chained assignment puts blood and dismemberment back to true together; the sword
        // test turns dismemberment off, and without this every test run after it would fight with
        // it still off.
        Settings.dismemberment = Settings.blood = true;
    }

    [Fact]
    public void ACatapultStoneOnMetalArmourPlaysOnlyTheArmoursImpactSound()
    {
        Fresh();
        Manager();
        GameObject red = RedGuard();
        // Armour with a protection of 0 is fitted to the body part named Head_end; the collision
        // below is aimed at this armour's collider, not at the guard's body.
        Asset(() => AddArmor(red.GetComponentsInChildren<BodyPart>().First(p => p.name == "Head_end").transform, 0f));
        Unit r = Spawn(red, Vector3.zero);
        // The stone starts 3 up and 1 ahead of the guard standing at the origin; wherever it ends
        // up is where the one impact sound must be found.
        CatapultProjectile stone = Object.Instantiate(CatapultPrefab().projectile, new Vector3(0, 3, 1), Quaternion.identity).GetComponent<CatapultProjectile>();

        // The collision pairs the stone with the armour, so what it strikes is the armour; the
        // assertion then allows exactly one fully spatial source at the stone's position, so a
        // second sound played there fails the test.
        Send(stone, "OnCollisionEnter", new Collision(stone.GetComponent<Collider>(), r.GetComponentInChildren<Armor>().GetComponent<Collider>()));

        // A played sound moves one of the pooled 3D sources to where it plays.
        Assert.Single(Object.FindObjectsOfType<AudioSource>(), s => s.transform.position == stone.transform.position && s.spatialBlend == 1f);
    }

    [Fact]
    public void MeleeSidesCloseInAndFightUntilOneSideIsDeadThenTheBodiesDespawn()
    {
        Fresh();
        UnitManager manager = Manager();
        // Both sides swing maces of 25 damage, and each side has two units standing 3 apart on x.
        GameObject blue = Character<Ancient_AI>("BlueSwordsman", Unit.UnitType.Blue, h => Mace(h, 25f));
        GameObject red = Character<Ancient_AI>("RedSwordsman", Unit.UnitType.Red, h => Mace(h, 25f));
        Unit[] blues = { Spawn(blue, new Vector3(0, 0, 0)), Spawn(blue, new Vector3(3, 0, 0)) };
        // The reds stand 30 units away and, turned 180 degrees, face back down the z axis toward
        // the blues, so no one starts within reach and both sides must walk to meet.
        Unit[] reds = { Spawn(red, new Vector3(0, 0, 30), 180), Spawn(red, new Vector3(3, 0, 30), 180) };
        GameObject[] all = blues.Concat(reds).Select(u => u.gameObject).ToArray();
        manager.StartWork();

        var physics = new MeleePhysics();
        // Destroyed Unity components compare equal to null through the engine's overloaded ==, so
        // u == null turns true once a unit's Unit component is gone while the array still holds
        // the reference; the run ends when either side is wholly dead or after 120 seconds.
        bool oneSideDead = RunUntil(() => blues.All(u => u == null) || reds.All(u => u == null), 120f, physics: physics.Step);

        Assert.True(oneSideDead);
        Assert.True(physics.hits >= 4);
        // A body keeps its GameObject after death, so the dead are the objects still present whose
        // Unit component is gone; a finished battle has wiped out a side of two, hence at least
        // two.
        GameObject[] dead = all.Where(g => g.GetComponent<Unit>() == null).ToArray();
        Assert.True(dead.Length >= 2);
        // Each body becomes a ragdoll: no AI left to steer it, its Animator switched off, and its
        // body parts driven by physics rather than kinematics, checked on the first BodyPart's
        // Rigidbody only.
        Assert.All(dead, g => Assert.Null(g.GetComponent<AI>()));
        Assert.All(dead, g => Assert.False(g.GetComponent<Animator>().enabled));
        Assert.All(dead, g => Assert.False(g.GetComponentsInChildren<BodyPart>()[0].GetComponent<Rigidbody>().isKinematic));
        // Despawning takes time, so the run waits up to 30 more seconds; the destroyed GameObjects
        // then read as null through Unity's == even though the array still holds them.
        RunUntil(() => dead.All(g => g == null), 30f);
        Assert.All(dead, g => Assert.True(g == null));
    }

    // Facing 90 or 270, he turns to the bearing 0 of his target from above or below 360.
    [Theory]
    [InlineData(90f)]
    [InlineData(270f)]
    public void RiflemenShootWithSpreadFromThePoolsReloadAndTheirBulletsHurtWhatTheyHit(float yaw)
    {
        Fresh();
        UnitManager manager = Manager();
        GameObject bullet = Bullet();
        // The rifle holds 3 rounds and deals 10 a hit, so a fight that needs ten hits cannot be
        // won without reloading.
        GameObject blue = Character<Modern_AI>("BlueRifleman", Unit.UnitType.Blue, h => Rifle(h, bullet, 3, 10f));
        // The guard gets 200 health where the default is 100, so one magazine cannot kill him.
        GameObject red = Character<Ancient_AI>("RedGuard", Unit.UnitType.Red, h => Mace(h, 25f), 200f);
        // An attack distance of 30 covers the guard 25 units away, so the rifleman is in range
        // where he spawns.
        blue.GetComponent<AI>().attackDistance = 30f;
        blue.GetComponent<AI>().followDistance = 40f;
        red.GetComponent<AI>().behaviour = AI.UnitBehaviour.Guard;
        red.GetComponent<AI>().followDistance = 5f;
        Unit b = Spawn(blue, new Vector3(0, 0, 0), yaw);
        Unit r = Spawn(red, new Vector3(0, 0, 25), 90);
        HealthComponent redHealth = r.GetComponent<HealthComponent>();
        ModernWeapon rifle = b.GetComponent<CharacterHelpComponent>().currentModernWeapon;
        manager.StartWork();

        var physics = new RangedPhysics();
        bool emptied = false, reloaded = false;
        // emptied latches once the magazine reads 0; reloaded latches only when a full 3 is seen
        // after that, so the magazine the rifle starts with never counts as a reload. The rifle !=
        // null checks keep a destroyed weapon from being read.
        RunUntil(() => r == null, 60f, physics: () =>
        {
            physics.Step();
            if (rifle != null && rifle.MagazineContent == 0) emptied = true;
            if (emptied && rifle != null && rifle.MagazineContent == 3) reloaded = true;
        });

        Assert.True(r == null);
        // Ten hits at 3 rounds a magazine need at least four magazines, so any passing run has
        // gone through at least three reloads.
        Assert.True(emptied && reloaded);
        // Head shots: 10 damage times the head's 2, so ten hits kill the guard's 200.
        Assert.Equal(10, physics.hits);
        Assert.True(redHealth.Health <= 0f);
        // Fewer tracked projectiles and shells than hits means the same objects served more than
        // one shot, the reuse from the pools the test's name speaks of.
        Assert.True(physics.projectiles.Count < physics.hits);
        Assert.True(physics.shells.Count < physics.hits);
        // Spread is checked only as more than one distinct direction among the recorded shots; its
        // size is not checked.
        Assert.True(physics.shotDirections.Distinct().Count() > 1);
        // The reload leaves the spent magazine as a loose physics object with no parent, found by
        // its clone name.
        Assert.Contains(Object.FindObjectsOfType<Rigidbody>(), rb => rb.name == "Magazine(Clone)" && rb.transform.parent == null);
    }

    [Theory]
    [InlineData(0.5f, true)]
    [InlineData(0f, false)]
    public void ASwordCutsOnlyThroughArmourWithoutMeleeProtection(float protection, bool survives)
    {
        Fresh();
        // Only this test turns dismemberment off; Dispose sets it back to true afterwards.
        Settings.dismemberment = false;
        Manager();
        // The blue's weapon deals 40 and can cut; the red's own mace plays no part in the hit.
        GameObject blue = Character<Ancient_AI>("BlueSwordsman", Unit.UnitType.Blue, h => Mace(h, 40f, cut: true));
        GameObject red = Character<Ancient_AI>("RedKnight", Unit.UnitType.Red, h => Mace(h, 25f));
        // The red's head armour gets the theory's protection, 0.5 or 0.
        Asset(() => AddArmor(red.GetComponentsInChildren<BodyPart>().First(p => p.name == "Head_end").transform, protection));
        Unit b = Spawn(blue, Vector3.zero);
        // Spawned 1.5 units apart and facing each other, the two are close enough for the swing
        // without any walking.
        Unit r = Spawn(red, new Vector3(0, 0, 1.5f), 180);
        HealthComponent redHealth = r.GetComponent<HealthComponent>();
        // One frame lets the new units' components start before the swing and the hit are
        // delivered.
        Engine.RunFrame();

        AncientWeapon sword = b.GetComponent<CharacterHelpComponent>().currentAncientWeapon;
        // The swing starts before the collision is sent; the player's swing test below shows
        // allowDamage turning true only once an attack has begun.
        b.GetComponent<CharacterAnimationHelper>().Attack(CharacterAnimationHelper.AttackType.TopToBottom);
        Send(sword, "OnCollisionEnter", new Collision(sword.GetComponent<Collider>(), r.GetComponentInChildren<Armor>().GetComponent<Collider>()));
        Engine.RunFrame();

        // r != null tells whether the Unit component outlives the cut; redHealth stays readable
        // either way, which the health check below relies on.
        Assert.Equal(survives, r != null);
        // Damage is 40 reduced by the protection: with 0.5 the knight takes 20 and keeps 80 of 100
        // and stays a unit; with 0 he takes the full 40 and keeps 60, yet loses his Unit. The 3 is
        // the number of decimal places compared.
        Assert.Equal(100f - 40f * (1f - protection), redHealth.Health, 3);
        // The hit sound carries as far as its range (50) at its volume (1).
        AudioSource hitSound = sword.GetComponentInChildren<AudioSource>();
        Assert.Equal(50f, hitSound.maxDistance);
        Assert.Equal(1.25f * Settings.meleeSoundEffectVolume, hitSound.volume);
    }

    [Fact]
    public void AThrownGrenadeHurtsLessWithDistanceDownToNothingAtItsRange()
    {
        Fresh();
        Manager();
        // The reds get 1000 health so a blast can be measured without killing either of them.
        GameObject red = Character<Ancient_AI>("RedSoldier", Unit.UnitType.Red, h => Mace(h, 10f), 1000f);
        Unit thrower = Spawn(Character<Ancient_AI>("BlueGrenadier", Unit.UnitType.Blue, h => Mace(h, 10f)), new Vector3(0, 0, -15));
        HealthComponent near = Spawn(red, new Vector3(0, 0, 5)).GetComponent<HealthComponent>();
        // Both reds stand on the z axis, 5 and 12 units from the origin, where the grenade is made
        // to go off.
        HealthComponent far = Spawn(red, new Vector3(0, 0, 12)).GetComponent<HealthComponent>();
        GameObject ground = new GameObject("Ground");
        ground.AddComponent<BoxCollider>().size = new Vector3(100, 0.1f, 100);
        // The grenade prefab is built with 100 and 10, which the checks below bear out as its
        // damage and its blast range.
        Grenade grenade = Object.Instantiate(GrenadePrefab(100f, 10f)).GetComponent<Grenade>();
        // The grenade is put straight into the thrower's support slot rather than picked up.
        thrower.GetComponent<CharacterWeaponTracker>().support = grenade.GetComponent<SupportEquipment>();
        Engine.RunFrame();

        // The throw animation's events: the grenade into the left hand, then released.
        CharacterAnimationHelper hands = thrower.GetComponent<CharacterAnimationHelper>();
        hands.ThrowGrenade();
        Send(hands, "GrabSupport");
        Send(hands, "ThrowSupport");
        // The release speed is read before the test moves the grenade by hand; its flight is never
        // simulated.
        Assert.Equal(12f, grenade.GetComponent<Rigidbody>().velocity.magnitude, 3);
        // Setting the grenade at the origin makes the distances to the two reds exact: 5 and 12.
        grenade.transform.position = Vector3.zero;
        grenade.OnCollisionEnter(new Collision(grenade.GetComponent<Collider>(), ground.GetComponent<Collider>()));
        Engine.RunFrame();

        // 950 fits a linear fall-off: 100 × (1 − 5/10) = 50 damage at 5 units. The red at 12 is
        // past the range of 10 and keeps all 1000. The mortar tests follow the same rule: 200 at 0
        // units does 200, and 100 at 4 of 8 does 50.
        Assert.Equal(950f, near.Health, 3);
        Assert.Equal(1000f, far.Health);
        // Having gone off, the grenade has destroyed itself.
        Assert.True(grenade == null);
    }

    [Fact]
    public void APooledBulletGoesBackToThePoolOnceAfterItHits()
    {
        Fresh();
        Manager();
        // A 30-round rifle dealing 10 a hit, against a red whose 1000 health keeps him alive
        // through it.
        Unit b = Spawn(Character<Modern_AI>("BlueRifleman", Unit.UnitType.Blue, h => Rifle(h, Bullet(), 30, 10f)), Vector3.zero);
        Unit r = Spawn(Character<Ancient_AI>("RedGuard", Unit.UnitType.Red, h => Mace(h, 10f), 1000f), new Vector3(0, 0, 10));
        Engine.RunFrame();

        // One shot aimed at the red's position 10 ahead; the frame after it puts the bullet into
        // the scene.
        b.GetComponent<AnimationHelper>().Shoot(1, new Vector3(0, 0, 10));
        Engine.RunFrame();
        Projectile bullet = Object.FindObjectOfType<Projectile>();
        // The bullet's 10 damage takes the red from 1000 to 990.
        Send(bullet, "OnCollisionEnter", new Collision(bullet.GetComponent<Collider>(), BodyCollider(r.gameObject)));
        Assert.Equal(990f, r.GetComponent<HealthComponent>().Health);

        // The condition is never true, so this simply runs 4 seconds of frames; every RunUntil(()
        // => false, ...) below works the same way.
        RunUntil(() => false, 4f);
        // Back in the pool 3 s after the hit; taken out again, it flies.
        Assert.Same(bullet.gameObject, GameManager.PROJECTILE_DEFAULT.Get());
        // Once the test has taken it from the pool, the bullet must not come back on its own: a
        // second return left over from the same hit would let Get hand it out again here instead
        // of null.
        RunUntil(() => false, 5f);
        Assert.Null(GameManager.PROJECTILE_DEFAULT.Get());
    }

    [Fact]
    public void AUnitIsKilledOnceHoweverManyHitsFollow()
    {
        Fresh();
        Manager();
        Unit b = Spawn(Character<Modern_AI>("BlueRifleman", Unit.UnitType.Blue, h => Rifle(h, Bullet(), 30, 10f)), Vector3.zero);
        // The red's 10 health equals one bullet's damage, so the first hit kills and the second
        // lands on a unit already dead.
        Unit r = Spawn(Character<Ancient_AI>("RedGuard", Unit.UnitType.Red, h => Mace(h, 10f), 10f), new Vector3(0, 0, 10));
        int kills = 0;
        // kills counts every time the health component reports a kill.
        r.GetComponent<HealthComponent>().onKill += () => kills++;
        Engine.RunFrame();

        // Two bullets of one burst hit in the same frame: the first kills.
        foreach (int shot in new[] { 1, 2 })
        {
            // Each shot comes after 0.2 s of game time, so the two are fired apart but both are in
            // the scene when the hits are sent.
            Engine.RunFrame(0.2f);
            b.GetComponent<AnimationHelper>().Shoot(1, new Vector3(0, 0, 10));
        }
        // Both hits are sent in one loop with no frame between them, so the second arrives before
        // any frame has run after the first kill.
        foreach (Projectile bullet in Object.FindObjectsOfType<Projectile>())
            Send(bullet, "OnCollisionEnter", new Collision(bullet.GetComponent<Collider>(), BodyCollider(r.gameObject)));

        // One kill for two lethal-sized hits: the dead unit is not killed a second time.
        Assert.Equal(1, kills);
    }

    [Fact]
    public void AWeaponWithItsOwnProjectileLeavesThePooledDefaultProjectiles()
    {
        Fresh();
        Manager();
        Unit b = Spawn(Character<Modern_AI>("BlueCrossbowman", Unit.UnitType.Blue, h => Crossbow(h, Bolt())), Vector3.zero);
        // One bullet is put into the default pool by hand; a shot drawing from the pool would take
        // this one.
        GameObject pooled = Object.Instantiate(Bullet());
        GameManager.PROJECTILE_DEFAULT.Add(pooled);
        Engine.RunFrame();

        b.GetComponent<AnimationHelper>().Shoot(1, new Vector3(0, 0, 10));

        Projectile bolt = Object.FindObjectOfType<Projectile>();
        // The name tells the crossbow's own bolt from the pooled bullet, which is a Projectile
        // too.
        Assert.Equal("Bolt(Clone)", bolt.name);
        Assert.Equal(60f, bolt.GetComponent<Rigidbody>().velocity.magnitude, 3);
        // Get still returns the very bullet put in above, so the shot took nothing from the pool.
        Assert.Same(pooled, GameManager.PROJECTILE_DEFAULT.Get());
    }

    [Fact]
    public void AHwachaWithAnOperatorFiresItsVolleyAtTheTargetAndReloads()
    {
        Fresh();
        UnitManager manager = Manager();
        Hwacha hwacha = Object.Instantiate(HwachaPrefab());
        GameObject blue = Character<Ancient_AI>("BlueOperator", Unit.UnitType.Blue, h => Mace(h, 10f));
        // Both distances are set to 40 in one chained assignment, so the red guard 30 units ahead
        // is in range from the operator's post.
        blue.GetComponent<AI>().attackDistance = blue.GetComponent<AI>().followDistance = 40f;
        Unit operatorUnit = Spawn(blue, new Vector3(0, 0, -2));
        hwacha.SetControlUnit(operatorUnit);
        Unit red = Spawn(Character<Ancient_AI>("RedGuard", Unit.UnitType.Red, h => Mace(h, 10f)), new Vector3(0, 0, 30));
        red.GetComponent<AI>().behaviour = AI.UnitBehaviour.Guard;
        manager.StartWork();

        // Loaded arrows are the Projectiles still under the spawn points; a fired arrow is no
        // longer found there.
        Projectile[] Loaded() { return hwacha.bulletSpawnPoints.SelectMany(t => t.GetComponentsInChildren<Projectile>()).ToArray(); }
        Assert.True(RunUntil(() => Loaded().Length == 3, 1f));
        Projectile[] volley = Loaded();
        // Fired means every arrow of the volley is active and moving along +z, toward the red at z
        // 30.
        Assert.True(RunUntil(() => volley.All(p => !p.deactivated && p.GetComponent<Rigidbody>().velocity.z > 0), 5f));
        Assert.Empty(Loaded());
        // The volley lands; the cooldown (1 s) ends before the reload (2 s): nothing is fired again.
        Quaternion[] facing = volley.Select(p => p.transform.rotation).ToArray();
        // The arrows are stopped by hand as if they had landed; any velocity they show later would
        // mean the hwacha fired them again.
        foreach (Projectile p in volley) p.GetComponent<Rigidbody>().velocity = Vector3.zero;
        // 1.5 s lies after the 1 s cooldown but before the 2 s reload, the window where a second
        // firing of the old volley would show.
        RunUntil(() => false, 1.5f);
        Assert.All(volley, p => Assert.Equal(Vector3.zero, p.GetComponent<Rigidbody>().velocity));
        // At rest, the arrows keep the facing of their flight.
        Assert.Equal(facing, volley.Select(p => p.transform.rotation));
        // Its target dead, the loaded hwacha holds its arrows.
        red.GetComponent<HealthComponent>().AddDamage(1000f);
        // Within 3 seconds the hwacha has three fresh arrows loaded.
        Assert.True(RunUntil(() => Loaded().Length == 3, 3f));
        RunUntil(() => false, 2f);
        // Two more seconds pass and all three are still loaded and inactive, so none was fired at
        // the dead red.
        Assert.Equal(3, Loaded().Length);
        Assert.All(Loaded(), p => Assert.True(p.deactivated));
    }

    [Fact]
    public void ACatapultAimsAtItsOperatorsTargetAgainAfterAPlayersShot()
    {
        Fresh();
        UnitManager manager = Manager();
        Catapult catapult = Object.Instantiate(CatapultPrefab());
        Unit red = Spawn(Character<Ancient_AI>("RedGuard", Unit.UnitType.Red, h => Mace(h, 10f)), new Vector3(0, 0, 35));
        red.GetComponent<AI>().behaviour = AI.UnitBehaviour.Guard;
        GameObject blue = Character<Ancient_AI>("BlueOperator", Unit.UnitType.Blue, h => Mace(h, 10f));
        // The operator's post at (−5, 0, 0) is √(5² + 35²) ≈ 35.4 units from the red, inside this
        // attack distance of 40.
        blue.GetComponent<AI>().attackDistance = 40f;
        blue.GetComponent<AI>().followDistance = 100f;
        blue.GetComponent<AI>().behaviour = AI.UnitBehaviour.Guard;
        Unit operatorUnit = Spawn(blue, new Vector3(-5, 0, 0));
        manager.StartWork();
        Rigidbody Stone() { return catapult.projectileSpawnPoint.GetComponentInChildren<Rigidbody>(); }
        // Waits up to a second for the catapult's timer to run out before the player's shot.
        RunUntil(() => catapult.timer <= 0f, 1f);

        // The player's shot at the marker, as CharacterMovementController fires it.
        catapult.playerTargetPos = new Vector3(20, 0, 20);
        catapult.Invoke("OnAttackPossible", 0f);
        catapult._ipC = true;
        Engine.RunFrame();
        Rigidbody first = Stone();
        // AnimEvent releases the stone that was loaded; its velocity is read on the Rigidbody
        // taken just before.
        catapult.mechanics.GetComponent<CatapultMechanics>().AnimEvent();
        // The marker lies at (20, 0, 20), so a shot toward it must move along +x.
        Assert.True(first.velocity.x > 1f);

        // The operator takes over once the catapult is loaded again.
        RunUntil(() => Stone() != null && catapult.timer <= 0f, 5f);
        catapult.SetControlUnit(operatorUnit);
        // A timer above 0 marks the operator's own shot having begun.
        Assert.True(RunUntil(() => catapult.timer > 0f, 2f));
        Rigidbody second = Stone();
        catapult.mechanics.GetComponent<CatapultMechanics>().AnimEvent();
        // x under a fifth of z keeps the bearing within about 11 degrees of straight down z, where
        // the red stands at (0, 0, 35); the marker's 45-degree bearing from the origin lies well
        // outside it, so the catapult cannot still be aiming there.
        Assert.True(Mathf.Abs(second.velocity.x) < 0.2f * second.velocity.z);
    }

    [Fact]
    public void AZombieWalksUpAndBitesUntilItsVictimIsDead()
    {
        Fresh();
        UnitManager manager = Manager();
        // The zombie starts 15 units ahead of its victim at the origin.
        Unit zombie = Spawn(Zombie(15f), new Vector3(0, 0, 15));
        GameObject blue = Character<Ancient_AI>("BlueSoldier", Unit.UnitType.Blue, h => Mace(h, 10f));
        blue.GetComponent<AI>().behaviour = AI.UnitBehaviour.Guard;
        blue.GetComponent<AI>().followDistance = 1f;
        Unit victim = Spawn(blue, Vector3.zero);
        manager.StartWork();

        int bites = 0;
        float first = 0f;
        bool dead = RunUntil(() => victim == null, 30f, physics: () =>
        {
            // Each physics step, every active bite within 2.5 units of the victim is delivered as
            // a trigger; bites counts these deliveries, and the first one's time is kept for the
            // timing check.
            foreach (ZombieBiteWeapon bite in Object.FindObjectsOfType<ZombieBiteWeapon>())
                if (!bite.deactivated && victim != null && Vector3.Distance(bite.transform.position, victim.transform.position) < 2.5f)
                {
                    Send(bite, "OnTriggerEnter", BodyCollider(victim.gameObject));
                    if (bites++ == 0) first = Time.time;
                }
        });

        Assert.True(dead);
        Assert.True(bites >= 7);
        // A bite a second: the seven that kill take six seconds.
        Assert.True(Time.time - first >= 5.9f);
        // By the end the zombie has walked from z 15 to within 3 of the origin.
        Assert.True(zombie.transform.position.z < 3f);
    }

    [Fact]
    public void ADroppedMedikitHealsWhoStandsInItUntilItsHealthIsUsedUp()
    {
        Fresh();
        Manager();
        HealthComponent hurt = Spawn(Character<Ancient_AI>("BlueSoldier", Unit.UnitType.Blue, h => Mace(h, 10f)), Vector3.zero).GetComponent<HealthComponent>();
        Medikit kit = Object.Instantiate(Asset(() =>
        {
            var go = new GameObject("Medikit");
            go.AddComponent<Rigidbody>();
            go.AddComponent<BoxCollider>();
            Medikit m = go.AddComponent<Medikit>();
            // The kit holds 50 health to give away.
            m.healthToHeal = 50f;
            return m;
        }));
        // 80 damage leaves the soldier 20 of his 100.
        hurt.AddDamage(80f);
        kit.Drop();
        // The asset adds only a box collider, so the single trigger sphere here is one the kit
        // made itself.
        Collider trigger = kit.GetComponentsInChildren<SphereCollider>().Single(c => c.isTrigger);
        Assert.Equal(5f, ((SphereCollider)trigger).radius);

        // The soldier is reported inside the trigger every step until the kit destroys itself.
        RunUntil(() => kit == null, 5f, physics: () => { if (kit != null) Send(kit, "OnTriggerStay", hurt.GetComponent<Collider>()); });

        Assert.True(kit == null);
        // 20 + 50 = 70: the kit gives all of its 50 and no more, then disappears; a precision of 0
        // compares whole numbers.
        Assert.Equal(70f, hurt.Health, 0);
    }

    [Fact]
    public void ADroppedAmmokitRefillsTheCaliberOfTheCarriedGunOneTickAtATime()
    {
        Fresh();
        Manager();
        Hud();
        Unit soldier = Spawn(Character<Modern_AI>("BlueRifleman", Unit.UnitType.Blue, h => Rifle(h, Bullet(), 30, 10f)), Vector3.zero);
        Ammokit kit = Object.Instantiate(Asset(() =>
        {
            var go = new GameObject("Ammokit");
            go.AddComponent<Rigidbody>();
            go.AddComponent<BoxCollider>();
            Ammokit a = go.AddComponent<Ammokit>();
            a.getBulletsSounds = new AudioClip[1];
            // The kit carries 50 rounds of 7.62 mm and 25 of 5.56 mm.
            a.content = new[]
            {
                new Ammokit.Item { caliber = ModernWeapon.Caliber._762mm, amount = 50 },
                new Ammokit.Item { caliber = ModernWeapon.Caliber._556mm, amount = 25 }
            };
            return a;
        }));
        Engine.RunFrame();
        CharacterWeaponTracker tracker = soldier.GetComponent<CharacterWeaponTracker>();
        // Rounds reads the soldier's reserve of one caliber; Single fails unless that caliber has
        // exactly one entry.
        int Rounds(ModernWeapon.Caliber c) { return tracker.ammunition.bullets.Single(t => t.item1 == c).item2; }
        // The 5.56 mm reserve starts at 90, three of the rifle's 30-round magazines; the player
        // test's reserve of 9 for a 3-round magazine fits the same rule.
        Assert.Equal(90, Rounds(ModernWeapon.Caliber._556mm));

        kit.Drop();
        // Five seconds of steps inside the trigger give the kit ample ticks to hand over all it
        // can.
        RunUntil(() => false, 5f, physics: () => Send(kit, "OnTriggerStay", soldier.GetComponent<Collider>()));

        // 90 + 25 = 115: every 5.56 mm round moves to the soldier and the kit's entry drops to 0,
        // while the 50 rounds of 7.62 mm stay in the kit and his 7.62 mm reserve stays at 90.
        Assert.Equal(115, Rounds(ModernWeapon.Caliber._556mm));
        Assert.Equal(90, Rounds(ModernWeapon.Caliber._762mm));
        Assert.Equal(0, kit.content[1].amount);
        Assert.Equal(50, kit.content[0].amount);
    }

    [Fact]
    public void AnAirStrikeGrenadeSmokesTheTargetAndCallsInAJetWhoseBombsHitAroundIt()
    {
        Fresh();
        // A fixed seed makes every random draw in the run repeat from one run to the next.
        Random.InitState(1);
        Manager();
        GameObject bomb = GrenadePrefab(200f, 8f);
        // Registered as the resource Prefabs/Jet, the jet carries bombs of 200 damage and range 8
        // and flies at 90.
        Resources.Add("Prefabs/Jet", Asset(() =>
        {
            var go = new GameObject("Jet");
            Jet jet = go.AddComponent<Jet>();
            jet.bombPrefab = bomb;
            // With the seed above, this range gives the ten bombs counted at the end.
            jet.bombAmountRange = new Vector2(10, 11);
            jet.speed = 90f;
            jet.bombSpawnPoint = new GameObject("Bay").transform;
            jet.bombSpawnPoint.SetParent(go.transform);
            return go;
        }));
        GameObject smoke = Asset(() => new GameObject("Smoke").AddComponent<ParticleSystem>().gameObject);
        GameObject marker = Asset(() =>
        {
            // The marker is a grenade of 0 damage and 0 range without a shockwave: going off, it
            // starts only the smoke and the air strike.
            GameObject g = GrenadePrefab(0f, 0f);
            Grenade grenade = g.GetComponent<Grenade>();
            grenade.createShockwave = false;
            grenade.particleSystemPrefabs = new[] { new Grenade.ParticleSystemPrefab(smoke, false, Vector3.zero, Vector3.zero, 0f, 5f) };
            g.AddComponent<SmokeGrenade>();
            g.AddComponent<AirStrikeGrenade>();
            return g;
        });
        // Far from the map's origin, where the jet's flight line must still cross the target.
        HealthComponent target = Spawn(Character<Ancient_AI>("RedSoldier", Unit.UnitType.Red, h => Mace(h, 10f), 1000f), new Vector3(-300, 0, -300)).GetComponent<HealthComponent>();
        HealthComponent far = Spawn(Character<Ancient_AI>("BlueSoldier", Unit.UnitType.Blue, h => Mace(h, 10f)), new Vector3(-300, 0, -220)).GetComponent<HealthComponent>();
        GameObject ground = new GameObject("Ground");
        ground.AddComponent<BoxCollider>().size = new Vector3(1000, 0.1f, 1000);

        // The marker is made at the target's own position, so it goes off at his feet.
        Grenade thrown = Object.Instantiate(marker, target.transform.position, Quaternion.identity).GetComponent<Grenade>();
        // The marker is made active before its collision; the gas grenade test does the same.
        thrown.deactivated = false;
        thrown.OnCollisionEnter(new Collision(thrown.GetComponent<Collider>(), ground.GetComponent<Collider>()));
        Engine.RunFrame();
        Assert.True(thrown == null);
        Assert.Equal(1000f, target.Health);
        // Exactly one smoke clone shows the marker's particle prefab was spawned once.
        Assert.Single(Object.FindObjectsOfType<ParticleSystem>(), p => p.name == "Smoke(Clone)");

        var landed = new System.Collections.Generic.HashSet<Grenade>();
        // Twelve seconds at a fixed 1/60 s step; each new active grenade is a bomb, dropped to the
        // ground plane and set off, and the HashSet keeps any bomb from going off twice.
        RunUntil(() => false, 12f, 1f / 60f, () =>
        {
            foreach (Grenade g in Object.FindObjectsOfType<Grenade>().Where(g => !g.deactivated && landed.Add(g)))
            {
                Vector3 p = g.transform.position;
                g.transform.position = new Vector3(p.x, 0f, p.z);
                g.OnCollisionEnter(new Collision(g.GetComponent<Collider>(), ground.GetComponent<Collider>()));
            }
        });

        Assert.Equal(10, landed.Count);
        Assert.True(target.Health < 1000f);
        // The blue stands 80 units from the target, ten times the bombs' range of 8, and keeps his
        // 100.
        Assert.Equal(100f, far.Health);
    }

    [Fact]
    public void AUnitWalkingIntoTrapsIsSpearedThenCaughtByTheSnapTrap()
    {
        Fresh();
        UnitManager manager = Manager();
        Unit walker = Spawn(Character<Ancient_AI>("BlueSoldier", Unit.UnitType.Blue, h => Mace(h, 10f)), Vector3.zero);
        GameObject red = RedGuard();
        // The red 30 ahead lies up the z axis, past the spear at z 5 and the snap trap at z 10.
        Spawn(red, new Vector3(0, 0, 30));
        GameObject spear = new GameObject("SpearTrap");
        spear.transform.position = new Vector3(0, 0, 5);
        spear.AddComponent<BoxCollider>().isTrigger = true;
        spear.AddComponent<SpearTrap>().damage = 30f;
        GameObject snap = new GameObject("SnapTrap");
        snap.transform.position = new Vector3(0, 0, 10);
        // The snap trap gets a skinned mesh whose blend shape 0 is read once the trap has closed.
        snap.AddComponent<SkinnedMeshRenderer>();
        snap.AddComponent<BoxCollider>().isTrigger = true;
        snap.AddComponent<SnapTrap>();
        HealthComponent health = walker.GetComponent<HealthComponent>();
        manager.StartWork();

        var entered = new System.Collections.Generic.HashSet<GameObject>();
        RunUntil(() => walker == null, 20f, physics: () =>
        {
            // Each trap is triggered once, on the first step the walker is within 1 unit of it;
            // entered keeps it from firing again.
            foreach (GameObject trap in new[] { spear, snap })
                if (trap != null && walker != null && Vector3.Distance(trap.transform.position, walker.transform.position) < 1f && entered.Add(trap))
                    Send(trap.GetComponent<MonoBehaviour>(), "OnTriggerEnter", walker.GetComponent<Collider>());
        });

        Assert.True(walker == null);
        // 100 − 30 = 70: the spear's damage is all he took, and the snap trap stopped him without
        // hurting him further.
        Assert.Equal(70f, health.Health);
        Assert.False(health.GetComponent<Animator>().enabled);
        // One more second lets the trap finish closing: blend shape 0 near 100 and a MeshCollider
        // that the trap was not built with.
        RunUntil(() => false, 1f);
        Assert.True(snap.GetComponent<SkinnedMeshRenderer>().GetBlendShapeWeight(0) >= 99f);
        Assert.NotNull(snap.GetComponent<MeshCollider>());
    }

    [Fact]
    public void AGasGrenadeHurtsWhoStandsInItsCloudEverySecondOnceItHasGoneOff()
    {
        Fresh();
        Manager();
        GameObject red = Character<Ancient_AI>("RedSoldier", Unit.UnitType.Red, h => Mace(h, 10f));
        HealthComponent inside = Spawn(red, new Vector3(0, 0, 2)).GetComponent<HealthComponent>();
        HealthComponent outside = Spawn(red, new Vector3(0, 0, 8)).GetComponent<HealthComponent>();
        GameObject ground = new GameObject("Ground");
        ground.AddComponent<BoxCollider>().size = new Vector3(100, 0.1f, 100);
        Grenade gas = Object.Instantiate(Asset(() =>
        {
            GameObject g = GrenadePrefab(0f, 0f);
            // No damage, no range, no shockwave, and the object is kept: the harm comes only from
            // the cloud's DamageSphere, range 4 and 10 a second.
            g.GetComponent<Grenade>().createShockwave = g.GetComponent<Grenade>().destroyGameObject = false;
            DamageSphere cloud = g.AddComponent<DamageSphere>();
            cloud.range = 4f;
            cloud.damagePerSecond = 10f;
            return g;
        })).GetComponent<Grenade>();
        // A second before the grenade goes off, its cloud hurts no one.
        RunUntil(() => false, 1f);
        Assert.Equal(100f, inside.Health);

        gas.deactivated = false;
        gas.OnCollisionEnter(new Collision(gas.GetComponent<Collider>(), ground.GetComponent<Collider>()));
        RunUntil(() => false, 2f);

        // Two seconds at 10 a second: 100 − 20 = 80 for the red 2 units away; the red at 8 is
        // outside the range of 4 and unhurt. A precision of 0 compares whole numbers.
        Assert.Equal(80f, inside.Health, 0);
        Assert.Equal(100f, outside.Health);
    }

    [Fact]
    public void TwoHorsesChargingIntoAHorseTrapTogetherBothFallAndThrowTheirRiders()
    {
        Fresh();
        UnitManager manager = Manager();
        GameObject knight = Character<Ancient_AI>("BlueKnight", Unit.UnitType.Blue, h => Mace(h, 25f));
        Unit[] riders = { Spawn(knight, new Vector3(-1, 0, 0)), Spawn(knight, new Vector3(1, 0, 0)) };
        // Each horse is placed under its knight, and SetRider mounts him.
        Horse[] horses = riders.Select(r => Object.Instantiate(Mount<Horse>("Horse"), r.transform.position, Quaternion.identity)).ToArray();
        horses[0].SetRider(riders[0]);
        horses[1].SetRider(riders[1]);
        GameObject red = RedGuard();
        Spawn(red, new Vector3(0, 0, 25));
        GameObject trap = new GameObject("HorseTrap");
        trap.transform.position = new Vector3(0, 0, 10);
        trap.AddComponent<BoxCollider>().isTrigger = true;
        trap.AddComponent<HorseTrap>();
        manager.StartWork();

        // Side by side, both enter within the 0.2 s the trap waits before it strikes.
        var entered = new System.Collections.Generic.HashSet<Horse>();
        RunUntil(() => riders.All(r => r == null), 10f, physics: () =>
        {
            foreach (Horse horse in horses)
                if (horse != null && horse.transform.position.z > 9f && entered.Add(horse))
                    Send(trap.GetComponent<HorseTrap>(), "OnTriggerEnter", horse.GetComponent<Collider>());
        });

        Assert.Equal(2, entered.Count);
        // Both horses end with no health left and both riders have lost their Unit.
        Assert.All(horses, h => Assert.True(h.GetComponent<HealthComponent>().Health <= 0f));
        Assert.All(riders, r => Assert.True(r == null));
    }

    [Fact]
    public void ARiderChargesOnHisHorseAndStrikesFromTheSaddle()
    {
        Fresh();
        UnitManager manager = Manager();
        Horse horse = Object.Instantiate(Mount<Horse>("Horse"));
        Unit rider = Spawn(Character<Ancient_AI>("BlueKnight", Unit.UnitType.Blue, h => Mace(h, 25f)), Vector3.zero);
        horse.SetRider(rider);
        GameObject red = RedGuard(50f);
        Unit enemy = Spawn(red, new Vector3(0, 0, 20));
        manager.StartWork();

        var physics = new MeleePhysics();
        // True only if the guard dies within 40 seconds.
        Assert.True(RunUntil(() => enemy == null, 40f, physics: physics.Step));

        // Mounted, the rider has no NavMeshAgent of his own.
        Assert.Null(rider.GetComponent<NavMeshAgent>());
        Assert.True(rider.GetComponent<Animator>().GetBool("IsRiding"));
        Assert.True(Vector3.Distance(horse.riderPos.position, rider.transform.position) < 0.5f);
        // Against 50 health, blows of 25 need at least two.
        Assert.True(physics.hits >= 2);
    }

    // A knight and a hwacha's crewman built a second time, as the icon generator rebuilds the units
    // of a scene, keep one horse and one hwacha, the last ones built.
    [Fact]
    public void AUnitRebuiltKeepsOneMountOrSiegeWeaponAndRidesTheNewOne()
    {
        Fresh();
        // The equipment database is emptied before any unit is armorized.
        GameManager.equipmentDatabase.objects = new EquipmentDatabase.ED_Object[0];
        GameManager.HorsePrefab = Mount<Horse>("Horse").gameObject;
        Resources.Add("SiegeWeapons/HwachaPrefab", HwachaPrefab().gameObject);
        GameObject knight = Object.Instantiate(Character<Ancient_AI>("BlueKnight", Unit.UnitType.Blue, h => Mace(h, 25f)));
        // Only useHorse asks for something; every id is −1.
        knight.AddComponent<UnitEquipment>().data = new UnitEquipment.UnitEquipmentData(-1, -1, -1, -1, -1) { useHorse = true };
        // The crewman is a copy of the knight, equipment component included; its data is then
        // replaced to ask for a siege weapon instead of a horse.
        GameObject crewman = Object.Instantiate(knight);
        crewman.GetComponent<UnitEquipment>().data = new UnitEquipment.UnitEquipmentData(-1, -1, -1, -1, -1) { siegeWeaponPrefab = 3 };
        // Each unit is armorized twice, interleaved knight, crewman, knight, crewman; the checks
        // then allow one horse and one hwacha.
        foreach (GameObject unit in new[] { knight, crewman, knight, crewman }) UnitArmorizer.ArmorizeUnit(unit);
        Engine.RunFrame();

        Horse horse = knight.GetComponentsInChildren<Horse>().Single();
        Assert.Same(horse.GetComponent<Unit>(), knight.GetComponent<AI>().animal);
        Assert.Same(crewman.GetComponent<Unit>(), crewman.GetComponentsInChildren<Hwacha>().Single().controlUnit);
    }

    [Fact]
    public void ARiderOnAnElephantTramplesWhomItsLegHitsOnlyWhileItWalks()
    {
        Fresh();
        UnitManager manager = Manager();
        Elephant prefab = Mount<Elephant>("Elephant");
        Asset(() =>
        {
            var leg = new GameObject("Leg");
            leg.transform.SetParent(prefab.transform);
            leg.AddComponent<BoxCollider>();
            // The leg is added to the prefab, its elephant set to the prefab itself.
            return leg.AddComponent<ElephantBodyPart>().elephant = prefab;
        });
        // Instantiate remaps references within the copied hierarchy, so the clone's leg points at
        // the clone elephant, not at the prefab.
        Elephant elephant = Object.Instantiate(prefab);
        Unit rider = Spawn(Character<Ancient_AI>("BlueMahout", Unit.UnitType.Blue, h => Mace(h, 25f)), Vector3.zero);
        elephant.SetRider(rider);
        GameObject red = RedGuard(66f);
        Unit enemy = Spawn(red, new Vector3(0, 0, 15));
        HealthComponent health = enemy.GetComponent<HealthComponent>();
        ElephantBodyPart leg = elephant.GetComponentInChildren<ElephantBodyPart>();
        // Trample delivers one collision between the leg and the guard's body.
        void Trample() { Send(leg, "OnCollisionEnter", new Collision(leg.GetComponent<Collider>(), BodyCollider(enemy.gameObject))); }
        // Waiting for a target it stands: the leg hurts nobody.
        Engine.RunFrame();
        Trample();
        Assert.Equal(66f, health.Health);

        manager.StartWork();
        int hits = 0;
        Assert.True(RunUntil(() => enemy == null, 10f, physics: () =>
        {
            // A trample is sent every step while the elephant is within 3 units; hits counts the
            // sends, so exactly 2 means the second one killed: each trample does at least 33 of
            // the guard's 66 and less than 66.
            if (enemy != null && Vector3.Distance(elephant.transform.position, enemy.transform.position) < 3f) { Trample(); hits++; }
        }));

        Assert.Equal(2, hits);
        Assert.True(rider.GetComponent<Animator>().GetBool("IsRidingElephant"));
        Assert.True(Vector3.Distance(elephant.riderPos.position, rider.transform.position) < 0.5f);
    }

    [Fact]
    public void AShieldBearerPushesHisSiegeShieldUpToTheEnemyAndItFallsApartWhenDestroyed()
    {
        Fresh();
        UnitManager manager = Manager();
        // A one-triangle mesh and a material with no shader give the planks something to render.
        Mesh plank = new Mesh { vertices = new[] { Vector3.zero, Vector3.up, Vector3.right } };
        Material wood = new Material((Shader)null);
        SiegeShield shield = Object.Instantiate(Siege<SiegeShield>("SiegeShield", (s, go) =>
        {
            // SetField writes the shield's health field as 200.
            SetField(go.AddComponent<HealthComponent>(), "health", 200f);
            s.speed = 3f;
            s.parts = Enumerable.Range(0, 3).Select(i =>
            {
                var part = new GameObject("Plank" + i);
                part.transform.SetParent(go.transform);
                part.AddComponent<MeshFilter>().sharedMesh = plank;
                part.AddComponent<MeshRenderer>().sharedMaterial = wood;
                part.AddComponent<BoxCollider>();
                part.AddComponent<Rigidbody>().isKinematic = true;
                return part;
            }).ToArray();
        }));
        GameObject blue = Character<Ancient_AI>("BlueShieldBearer", Unit.UnitType.Blue, h => Mace(h, 10f));
        blue.GetComponent<AI>().attackDistance = 5f;
        Unit bearer = Spawn(blue, new Vector3(0, 0, -2));
        shield.SetControlUnit(bearer);
        GameObject red = RedGuard();
        Unit enemy = Spawn(red, new Vector3(0, 0, 15));
        manager.StartWork();

        float Gap() { return Vector3.Distance(shield.transform.position, enemy.transform.position); }
        // Gap measures shield to enemy; the shield must come within 5, the bearer's attack
        // distance, in 10 seconds.
        Assert.True(RunUntil(() => Gap() <= 5f, 10f));
        RunUntil(() => false, 1f);
        // A second later it is still between 4.8 and 5: the shield stops at the attack distance
        // rather than pushing on.
        Assert.InRange(Gap(), 4.8f, 5f);
        Assert.True(Vector3.Distance(shield.unitSpawnPos.position, bearer.transform.position) < 0.01f);
        // While intact, the shield keeps its planks hidden.
        Assert.All(shield.parts, p => Assert.False(p.GetComponent<Renderer>().enabled));

        // 200 damage uses up all of its health: the planks show and are handed to physics, so the
        // shield falls apart.
        shield.GetComponent<HealthComponent>().AddDamage(200f);
        Assert.All(shield.parts, p => Assert.True(p.GetComponent<Renderer>().enabled));
        Assert.All(shield.parts, p => Assert.False(p.GetComponent<Rigidbody>().isKinematic));
    }

    [Fact]
    public void AVehicleSeatsItsGunnerWhoShootsFromItAndDiesWithIt()
    {
        Fresh();
        UnitManager manager = Manager();
        GameObject bullet = Bullet();
        GameObject gunner = Character<Modern_AI>("BlueGunner", Unit.UnitType.Blue, h => Rifle(h, bullet, 30, 10f));
        gunner.GetComponent<AI>().attackDistance = 20f;
        gunner.GetComponent<AI>().followDistance = 20f;
        Unit jeep = Spawn(Jeep(gunner, 10f).gameObject, Vector3.zero);
        GameObject red = RedGuard(1000f);
        HealthComponent enemy = Spawn(red, new Vector3(0, 0, 40)).GetComponent<HealthComponent>();
        manager.StartWork();

        var physics = new RangedPhysics { bone = "Middle" };
        Assert.True(RunUntil(() => physics.hits >= 3, 20f, physics: physics.Step));

        Vehicle vehicle = jeep.GetComponent<Vehicle>();
        Unit seated = vehicle.places[0].currentUnit;
        // The gunner prefab was given 20, yet the seated gunner holds 30.
        Assert.Equal(30f, vehicle.places[0].currentAI.attackDistance);
        Assert.Equal(vehicle.places[0].unitSpawnPos.position, seated.transform.position);
        // 1000 − 3 × 10 = 970: three hits of 10 at the least.
        Assert.True(enemy.Health <= 970f);
        // The jeep drove on from z 0 past z 10, toward the enemy at 40.
        Assert.True(jeep.transform.position.z > 10f);

        // Destroying the jeep kills the seated gunner too; the Vehicle component remains, its
        // NavMeshAgent turned off.
        jeep.GetComponent<HealthComponent>().AddDamage(1000f);
        Engine.RunFrame();
        Assert.True(seated == null);
        Assert.True(jeep == null);
        Assert.False(vehicle.GetComponent<NavMeshAgent>().enabled);
    }

    [Fact]
    public void ARiflemanOnATowerShootsFartherWithoutLeavingItAndFallsWhenItIsDestroyed()
    {
        Fresh();
        UnitManager manager = Manager();
        GameObject towerObject = new GameObject("Tower");
        SetField(towerObject.AddComponent<HealthComponent>(), "health", 300f);
        Tower tower = towerObject.AddComponent<Tower>();
        GameObject wall = new GameObject("Wall");
        wall.transform.SetParent(towerObject.transform);
        wall.AddComponent<BoxCollider>().size = new Vector3(4, 5, 4);
        GameObject platform = new GameObject("Platform");
        platform.transform.SetParent(towerObject.transform);
        platform.transform.localPosition = new Vector3(0, 5, 0);
        // Turned and doubled, its box of 2 by 2 off its centre stands over (0, 5, -3).
        platform.transform.localRotation = Quaternion.Euler(0, 90, 0);
        platform.transform.localScale = new Vector3(2, 1, 2);
        tower.parts = new[] { wall };
        tower.placementColliders = new Collider[] { platform.AddComponent<BoxCollider>() };
        ((BoxCollider)tower.placementColliders[0]).size = new Vector3(1, 1, 1);
        ((BoxCollider)tower.placementColliders[0]).center = new Vector3(1.5f, 0, 0);
        tower.placementCollidersHeight = new[] { 5f };
        GameObject blue = Character<Modern_AI>("BlueRifleman", Unit.UnitType.Blue, h => Rifle(h, Bullet(), 30, 10f));
        blue.GetComponent<AI>().attackDistance = 20f;
        blue.GetComponent<AI>().followDistance = 30f;
        // The rifleman starts on the platform box, 0.5 above its height of 5.
        Unit rifleman = Spawn(blue, new Vector3(0, 5.5f, -3));
        GameObject red = RedGuard(1000f);
        Spawn(red, new Vector3(0, 0, 21));
        Engine.RunFrame();
        // PrepareUnitsOnTop runs after a frame, once the units exist, and before the battle
        // starts.
        tower.PrepareUnitsOnTop();
        manager.StartWork();

        var physics = new RangedPhysics { bone = "Middle" };
        Assert.True(RunUntil(() => physics.hits >= 2, 10f, physics: physics.Step));
        // Horizontally the red at z 21 is 24 from the rifleman at z −3, beyond the 20 he was given
        // but within the 26 he holds on the tower, so the hits above needed the longer range.
        Assert.Equal(26f, rifleman.GetComponent<AI>().attackDistance);
        // His position is unchanged to the exact vector: he shot without leaving the platform.
        Assert.Equal(new Vector3(0, 5.5f, -3), rifleman.transform.position);

        // 300 damage destroys the tower: the rifleman loses his Unit, the wall gets a
        // non-kinematic Rigidbody it was built without, and the platform's placement collider is
        // removed.
        towerObject.GetComponent<HealthComponent>().AddDamage(300f);
        Engine.RunFrame();
        Assert.True(rifleman == null);
        Assert.False(wall.GetComponent<Rigidbody>().isKinematic);
        Assert.True(platform.GetComponent<BoxCollider>() == null);
    }

    [Fact]
    public void AMortarCrewShellsTheTargetFromBetweenItsMinimumAndMaximumRange()
    {
        Fresh();
        UnitManager manager = Manager();
        GameObject shell = GrenadePrefab(200f, 6f);
        Mortar mortar = Object.Instantiate(Siege<Mortar>("Mortar", (m, go) =>
        {
            // The mortar stays put and its timer is fixed at 2 s, so its shots come two seconds
            // apart.
            m.canMove = false;
            m.timerRange = new Vector2(2f, 2f);
            m.projectilePrefab = shell;
            m.projectileSpawnPoint = m.unitSpawnPos;
        }));
        GameObject blue = Character<Ancient_AI>("BlueCrew", Unit.UnitType.Blue, h => Mace(h, 10f));
        blue.GetComponent<AI>().attackDistance = 60f;
        // The target at 40 lies between this minimum of 10 and the maximum of 60.
        blue.GetComponent<AI>().minAttackDistance = 10f;
        blue.GetComponent<AI>().followDistance = 60f;
        mortar.SetControlUnit(Spawn(blue, new Vector3(0, 0, -2)));
        GameObject red = RedGuard(1000f);
        HealthComponent target = Spawn(red, new Vector3(0, 0, 40)).GetComponent<HealthComponent>();
        GameObject ground = new GameObject("Ground");
        ground.AddComponent<BoxCollider>().size = new Vector3(200, 0.1f, 200);
        manager.StartWork();

        var fired = new System.Collections.Generic.List<Grenade>();
        // Each step collects any active grenade not yet seen; two shells within 10 seconds fit the
        // fixed 2 s timer.
        Assert.True(RunUntil(() => fired.Count == 2, 10f, physics: () => fired.AddRange(Object.FindObjectsOfType<Grenade>().Where(g => !g.deactivated && !fired.Contains(g)))));
        Grenade first = fired[0];
        Vector3 v = first.GetComponent<Rigidbody>().velocity;
        Assert.True(v.z > 0 && v.y > 0);
        // It lands where the arc ends, within the scatter of the target.
        first.transform.position = new Vector3(0, 0, 40);
        first.OnCollisionEnter(new Collision(first.GetComponent<Collider>(), ground.GetComponent<Collider>()));
        // At 0 units from a shell of 200 damage and range 6 the full 200 lands: 1000 − 200 = 800.
        Assert.Equal(800f, target.Health, 0);
        // Its target dead, the crew fires no more.
        target.AddDamage(1000f);
        // With a 2 s timer, five more seconds would bring two more shells if the crew kept firing;
        // the count staying at 2 shows it stopped.
        RunUntil(() => false, 5f, physics: () => fired.AddRange(Object.FindObjectsOfType<Grenade>().Where(g => !g.deactivated && !fired.Contains(g))));
        Assert.Equal(2, fired.Count);
    }

    [Fact]
    public void ThePlayerWalksSprintsJumpsFiresReloadsFiresABurstDropsAndPicksUpHisRifleWithTheKeysOfControls()
    {
        Fresh();
        Manager();
        HUD hud = Hud();
        GameObject ground = new GameObject("Ground");
        // The ground's top face lies at y 0: a box 0.1 high centred 0.05 below.
        ground.transform.position = new Vector3(0, -0.05f, 0);
        ground.AddComponent<BoxCollider>().size = new Vector3(200, 0.1f, 200);
        GameObject player = Object.Instantiate(Player(Unit.UnitType.Blue, h => Rifle(h, Bullet(), 3, 10f)));
        Engine.RunFrame();
        ModernWeapon rifle = player.GetComponent<CharacterHelpComponent>().currentModernWeapon;
        // Auto and Burst_x3 are the only modes; one press of the fire-mode key moves from the
        // first to the second.
        rifle.supportedFireModes = new[] { ModernWeapon.Firemode.Auto, ModernWeapon.Firemode.Burst_x3 };
        int Reserve() { return player.GetComponent<CharacterWeaponTracker>().ammunition.bullets.Single(t => t.item1 == ModernWeapon.Caliber._556mm).item2; }
        // Press holds a key down for exactly one frame.
        void Press(KeyCode key) { Input.SetKey(key, true); Engine.RunFrame(); Input.SetKey(key, false); }

        Input.SetAxis("Vertical", 1f);
        RunUntil(() => false, 1f);
        float walked = player.transform.position.z;
        Input.SetKey(Controls.sprintKey, true);
        RunUntil(() => false, 1f);
        Input.SetKey(Controls.sprintKey, false);
        Input.SetAxis("Vertical", 0f);
        // One second at a walk covers 4 units and a second of sprint 8 more: sprinting doubles the
        // speed. A precision of 0 compares whole numbers.
        Assert.Equal(4f, walked, 0);
        Assert.Equal(8f, player.transform.position.z - walked, 0);
        Assert.Equal(0f, player.transform.position.y, 1);

        // The jump lifts him off the ground and he lands again.
        Press(Controls.jumpKey);
        float top = 0f;
        RunUntil(() => false, 1.5f, physics: () => top = System.Math.Max(top, player.transform.position.y));
        Assert.InRange(top, 2f, 3f);
        Assert.Equal(0f, player.transform.position.y, 1);

        // Auto fire empties the magazine while the key is held; the reload takes from the reserve.
        Input.SetKey(Controls.attackKey, true);
        // Half a second of held fire empties the 3-round magazine, one projectile per round.
        RunUntil(() => false, 0.5f);
        Input.SetKey(Controls.attackKey, false);
        Assert.Equal(0, rifle.MagazineContent);
        Assert.Equal(3, Object.FindObjectsOfType<Projectile>().Length);
        Press(Controls.reloadKey);
        // The reload is still running 1.1 s after the key and done 0.4 s later, so it ends between
        // 1.1 and 1.5 s.
        RunUntil(() => false, 1.1f);
        Assert.Equal("Reloading...", hud.reloadingText.text);
        RunUntil(() => false, 0.4f);
        Assert.Equal("Loaded", hud.reloadingText.text);
        Assert.Equal(3, rifle.MagazineContent);
        // The reserve started at 9, three magazines of 3, and the refill took one magazine's
        // worth.
        Assert.Equal(9 - 3, Reserve());

        // A burst of three for one press of the key, one shot at a time.
        Press(Controls.fireModeKey);
        Assert.Equal(ModernWeapon.Firemode.Burst_x3, rifle.currentFireMode);
        Press(Controls.attackKey);
        // One press fires the first round at once; the other two follow over the next half second.
        Assert.Equal(2, rifle.MagazineContent);
        RunUntil(() => false, 0.5f);
        Assert.Equal(0, rifle.MagazineContent);

        Press(Controls.dropKey);
        Assert.Null(rifle.transform.parent);
        Assert.Null(player.GetComponent<CharacterHelpComponent>().currentModernWeapon);
        RunUntil(() => false, 0.2f);
        // After 0.2 s the pickup key puts the same rifle back in the hand at Middle/RightHand_end.
        Press(Controls.pickupWeaponKey);
        Assert.Same(rifle, player.GetComponent<CharacterHelpComponent>().currentModernWeapon);
        Assert.Same(player.transform.Find("Middle/RightHand_end"), rifle.transform.parent);
    }

    [Fact]
    public void ThePlayerClimbsALadderThrowsHisGrenadeAndPicksUpAShieldWithTheKeysOfControls()
    {
        Fresh();
        Manager();
        Hud();
        GameObject ground = new GameObject("Ground");
        ground.transform.position = new Vector3(0, -0.05f, 0);
        ground.AddComponent<BoxCollider>().size = new Vector3(200, 0.1f, 200);
        GameObject player = Object.Instantiate(Player(Unit.UnitType.Blue, h => Mace(h, 20f)));
        player.tag = "ControlledPlayer";
        player.GetComponent<CharacterHelpComponent>().currentAncientWeapon.allowShield = true;
        // The controller holds one state named and tagged Grenade, so the equipment key's effect
        // can be read from the current state's tag.
        player.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { states = { new AnimatorControllerState { name = "Grenade", tag = "Grenade" } } };
        // The grenade is handed to the player as his support item before anything is pressed.
        player.GetComponent<CharacterAnimationHelper>().PickupSupport(Object.Instantiate(GrenadePrefab(100f, 5f)).GetComponent<SupportEquipment>());
        GameObject ladder = new GameObject("Ladder");
        ladder.AddComponent<BoxCollider>().isTrigger = true;
        ladder.AddComponent<Ladder>();
        // The shield lies 1.5 units to his side and 0.5 up, within reach of the pickup key.
        Shield shield = Object.Instantiate(Asset(() =>
        {
            var go = new GameObject("Shield");
            go.AddComponent<Rigidbody>();
            go.AddComponent<BoxCollider>();
            return go.AddComponent<Shield>();
        }), new Vector3(1.5f, 0.5f, 0), Quaternion.identity);
        void Press(KeyCode key) { Input.SetKey(key, true); Engine.RunFrame(); Input.SetKey(key, false); }
        Engine.RunFrame();

        // Up the ladder while W is held inside it, down again once it is let go.
        Input.SetKey(KeyCode.W, true);
        // The trigger stay is sent each step for the whole second that W is held.
        RunUntil(() => false, 1f, physics: () => Send(ladder.GetComponent<Ladder>(), "OnTriggerStay", player.GetComponent<Collider>()));
        Input.SetKey(KeyCode.W, false);
        // A precision of 1 compares to one decimal place, so he is about 1.8 up after a second's
        // climb.
        Assert.Equal(1.81f, player.transform.position.y, 1);
        RunUntil(() => false, 0.5f);
        // Once W is let go, he is back on the ground within half a second.
        Assert.Equal(0f, player.transform.position.y, 1);

        Press(Controls.equipmentKey);
        Assert.True(player.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsTag("Grenade"));
        Press(Controls.pickupShieldKey);
        Assert.Same(shield.gameObject, player.GetComponent<CharacterHelpComponent>().leftHandItem);
        Assert.Same(player.transform.Find("Middle/LeftHand_end"), shield.transform.parent);
    }

    [Fact]
    public void ThePlayersCameraFollowsBehindAndTheViewKeyPutsItInTheHead()
    {
        Fresh();
        Manager();
        Hud();
        GameObject cameraObject = new GameObject("Main Camera");
        cameraObject.tag = "MainCamera";
        Camera camera = cameraObject.AddComponent<Camera>();
        GameObject player = Object.Instantiate(Player(Unit.UnitType.Blue, h => Mace(h, 20f)), new Vector3(10, 0, 10), Quaternion.identity);
        player.AddComponent<CameraTarget>();
        // Three seconds let the camera settle behind him.
        RunUntil(() => false, 3f);

        Vector3 offset = camera.transform.position - player.transform.position;
        Assert.True(offset.z < -1f && offset.y > 1f);
        Vector3 look = (player.transform.position + Vector3.up * 2 - camera.transform.position).normalized;
        // A dot product above 0.99 keeps the camera's forward within about 8 degrees of the line
        // to a point 2 above the player.
        Assert.True(Vector3.Dot(camera.transform.forward, look) > 0.99f);

        Input.SetKey(Controls.changeViewKey, true);
        Engine.RunFrame();
        Input.SetKey(Controls.changeViewKey, false);
        // The view key moves the camera into the transform at Middle/Head_end.
        Assert.Same(player.transform.Find("Middle/Head_end"), camera.transform.parent);
    }

    [Fact]
    public void TheFlyCameraMovesWithTheKeysAndTheOrbitCameraCirclesItsTarget()
    {
        Fresh();
        new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        SmoothFlyCamera fly = new GameObject("FlyCamera").AddComponent<SmoothFlyCamera>();
        GameObject target = new GameObject("Target");
        target.transform.position = new Vector3(5, 0, 5);
        OrbitCamera orbit = new GameObject("OrbitCamera").AddComponent<OrbitCamera>();
        orbit.target = target.transform;

        Input.SetAxis("Vertical", 1f);
        Input.SetKey(KeyCode.LeftShift, true);
        Input.SetKey(KeyCode.Y, true);
        RunUntil(() => false, 1f);
        Input.SetKey(KeyCode.LeftShift, false);
        Input.SetKey(KeyCode.Y, false);

        // Forward at 9 * 4 * 7 and up at 9 * 4 units per second; the orbit's pitch stops at 75.
        Assert.Equal(252f, fly.transform.position.z, 0);
        Assert.Equal(36f, fly.transform.position.y, 0);
        Vector3 center = target.transform.position + Vector3.up * 1.5f;
        // The orbit camera keeps 8 units from a centre 1.5 above its target.
        Assert.Equal(8f, Vector3.Distance(orbit.transform.position, center), 1);
        Assert.Equal(75f, orbit.transform.rotation.eulerAngles.x, 1);
        // A dot product above 0.999 keeps it within about 2.6 degrees of facing that centre.
        Assert.True(Vector3.Dot(orbit.transform.forward, (center - orbit.transform.position).normalized) > 0.999f);
    }

    [Fact]
    public void ThePlayerOpensAnAirdropCrateAndItsGearLiesReadyBesideIt()
    {
        Fresh();
        Manager();
        Hud();
        // A fixed seed makes the crate's random draws repeat from one run to the next.
        Random.InitState(3);
        GameObject bullet = Bullet();
        GameManager.equipmentDatabase.objects = new[]
        {
            new EquipmentDatabase.ED_Object { id = 1, type = EquipmentDatabase.EquipmentType.PrimaryWeapon, prefab = Asset(() => Rifle(new GameObject("Rack").transform, bullet, 30, 10f).gameObject) },
            new EquipmentDatabase.ED_Object { id = 2, type = EquipmentDatabase.EquipmentType.Support, prefab = Asset(() =>
            {
                var kit = new GameObject("Medikit");
                kit.AddComponent<Rigidbody>();
                kit.AddComponent<Medikit>();
                return kit;
            }) },
            new EquipmentDatabase.ED_Object { id = 3, type = EquipmentDatabase.EquipmentType.Shield, prefab = Asset(() =>
            {
                var shield = new GameObject("Shield");
                shield.AddComponent<Rigidbody>();
                shield.AddComponent<Shield>();
                return shield;
            }) }
        };
        AirdropPackage crate = Object.Instantiate(Asset(() =>
        {
            var go = new GameObject("AirdropPackage");
            go.AddComponent<Rigidbody>();
            go.AddComponent<BoxCollider>().isTrigger = true;
            // The parachute is the crate's first child, the child the package is told about; the
            // smoke is its second.
            new GameObject("Parachute").transform.SetParent(go.transform);
            new GameObject("Smoke").AddComponent<ParticleSystem>().transform.SetParent(go.transform);
            AirdropPackage package = go.AddComponent<AirdropPackage>();
            package.parachute = go.transform.GetChild(0).gameObject;
            return package;
        }), new Vector3(0, 0, 1), Quaternion.identity);
        GameObject player = Object.Instantiate(Player(Unit.UnitType.Blue, h => Mace(h, 20f)));
        player.tag = "ControlledPlayer";
        Engine.RunFrame();

        // The interact key is held across a frame and the trigger stay, then let go.
        Input.SetKey(Controls.interactKey, true);
        Engine.RunFrame();
        Send(crate, "OnTriggerStay", player.GetComponent<Collider>());
        Input.SetKey(Controls.interactKey, false);
        Engine.RunFrame();

        Assert.True(crate == null);
        // Exactly one ModernWeapon exists and the player carries a mace, so it came from the
        // crate.
        ModernWeapon rifle = Object.FindObjectsOfType<ModernWeapon>().Single();
        Assert.Null(rifle.transform.parent);
        Assert.False(rifle.GetComponent<Rigidbody>().isKinematic);
        Assert.Equal(30, rifle.MagazineContent);
        // The rifle lies 2 above the crate's spot at (0, 0, 1), loose and under physics, with its
        // full 30 rounds.
        Assert.Equal(new Vector3(0, 2, 1), rifle.transform.position);
    }

    [Theory]
    [InlineData(true, 0)]
    [InlineData(false, 1)]
    public void APatrolGoesRoundItsWaypointsAndAfterTheLastRepeatsOrTurnsBack(bool repeat, int afterLast)
    {
        Fresh();
        UnitManager manager = Manager();
        GameObject blue = Character<Ancient_AI>("BluePatrol", Unit.UnitType.Blue, h => Mace(h, 10f));
        AI patrol = blue.GetComponent<AI>();
        patrol.behaviour = AI.UnitBehaviour.Patrol;
        patrol.repeat = repeat;
        // Three waypoints 8 apart in an L; the unit starts on the first.
        patrol.waypoints = new[] { new Vector3(0, 0, 0), new Vector3(8, 0, 0), new Vector3(8, 0, 8) };
        Unit unit = Spawn(blue, Vector3.zero);
        GameObject red = RedGuard();
        // The red guard at (100, 0, 100), about 141 from the origin, is far from every waypoint.
        Spawn(red, new Vector3(100, 0, 100));
        manager.StartWork();

        AI ai = unit.GetComponent<AI>();
        var visited = new System.Collections.Generic.List<int>();
        RunUntil(() => visited.Count == 4, 30f, physics: () =>
        {
            // A waypoint counts as reached within 2 units.
            int index = System.Array.FindIndex(ai.waypoints, w => Vector3.Distance(w, unit.transform.position) < 2.2f);
            // Only a change of index is recorded, so lingering at one waypoint for many steps adds
            // it once.
            if (index != -1 && (visited.Count == 0 || visited[visited.Count - 1] != index)) visited.Add(index);
        });

        // After 0, 1, 2 a repeating patrol heads back to waypoint 0; one that turns back goes to
        // 1, the waypoint before the last.
        Assert.Equal(new[] { 0, 1, 2, afterLast }, visited);
    }

    [Fact]
    public void ABallistaCrewShootsItsBoltThroughTheTargetAndLoadsTheNext()
    {
        Fresh();
        UnitManager manager = Manager();
        GameObject bolt = Arrow();
        Ballista ballista = Object.Instantiate(Siege<Ballista>("Ballista", (b, go) =>
        {
            b.canMove = false;
            b.timerRange = new Vector2(1f, 1f);
            b.projectilePrefab = bolt;
            b.horizontalMechanic = go.transform;
            b.verticalMechanic = go.transform;
            // The bolt spawns at the child named UnitSpawnPos under the parent of unitSpawnPos.
            b.projectileSpawnPoint = b.unitSpawnPos.parent.Find("UnitSpawnPos");
        }));
        GameObject blue = Character<Ancient_AI>("BlueCrew", Unit.UnitType.Blue, h => Mace(h, 10f));
        // Both distances are 50 and the minimum is 5, so the red at 40 is in range.
        blue.GetComponent<AI>().attackDistance = blue.GetComponent<AI>().followDistance = 50f;
        blue.GetComponent<AI>().minAttackDistance = 5f;
        ballista.SetControlUnit(Spawn(blue, new Vector3(0, 0, -2)));
        GameObject red = RedGuard(250f);
        Unit enemy = Spawn(red, new Vector3(0, 0, 40));
        manager.StartWork();

        var physics = new RangedPhysics { bone = "Middle" };
        Assert.True(RunUntil(() => enemy == null, 5f, physics: physics.Step));
        // A single bolt kills the red's 250 health.
        Assert.Equal(1, physics.hits);
        // Within 3.5 s a new bolt sits loaded and inactive at the spawn point.
        Assert.True(RunUntil(() => ballista.projectileSpawnPoint.GetComponentInChildren<Projectile>() != null, 3.5f));
        Assert.True(ballista.projectileSpawnPoint.GetComponentInChildren<Projectile>().deactivated);
        // Its target dead, the loaded ballista holds its bolt.
        RunUntil(() => false, 2f);
        Assert.True(ballista.projectileSpawnPoint.GetComponentInChildren<Projectile>().deactivated);
    }

    [Fact]
    public void ABallSiegeWeaponIsPushedUpToTheEnemyAndItsBallCrushesHim()
    {
        Fresh();
        UnitManager manager = Manager();
        GameObject ball = Asset(() =>
        {
            var go = new GameObject("Ball");
            go.AddComponent<Rigidbody>();
            go.AddComponent<SphereCollider>().isTrigger = true;
            go.AddComponent<BallSiegeWeapon_Ball>();
            return go;
        });
        BallSiegeWeapon weapon = Object.Instantiate(Siege<BallSiegeWeapon>("BallSiegeWeapon", (b, go) =>
        {
            b.speed = 3f;
            b.timerRange = new Vector2(2f, 2f);
            b.projectilePrefab = ball;
            b.projectileSpawnPoint = b.unitSpawnPos.parent.Find("UnitSpawnPos");
        }));
        GameObject blue = Character<Ancient_AI>("BluePusher", Unit.UnitType.Blue, h => Mace(h, 10f));
        // An attack distance of 3 stops the weapon close to the enemy before it drops its ball.
        blue.GetComponent<AI>().attackDistance = 3f;
        Unit pusher = Spawn(blue, new Vector3(0, 0, -2));
        weapon.SetControlUnit(pusher);
        GameObject red = RedGuard(150f);
        Unit enemy = Spawn(red, new Vector3(0, 0, 15));
        manager.StartWork();

        BallSiegeWeapon_Ball dropped = null;
        Assert.True(RunUntil(() => (dropped = Object.FindObjectOfType<BallSiegeWeapon_Ball>()) != null, 10f));
        // The ball drops when the weapon is between 2 and 3 units from the enemy.
        Assert.InRange(Vector3.Distance(weapon.transform.position, enemy.transform.position), 2f, 3f);
        Assert.True(Vector3.Distance(weapon.unitSpawnPos.position, pusher.transform.position) < 0.2f);
        // Rolling over two of his body parts, the ball crushes him once; 2 s later it is gone.
        GameObject first = dropped.gameObject;
        // The same ball meets two of his body parts; 150 − 120 = 30 means one crush of 120, not
        // two.
        Send(dropped, "OnTriggerEnter", BodyCollider(enemy.gameObject));
        Send(dropped, "OnTriggerEnter", BodyCollider(enemy.gameObject, "Head_end"));
        Assert.Equal(30f, enemy.GetComponent<HealthComponent>().Health);
        Assert.True(RunUntil(() => first == null, 2.1f));
        Assert.True(RunUntil(() => (dropped = Object.FindObjectOfType<BallSiegeWeapon_Ball>()) != null, 3f));
        // A crush from the next ball kills him with his remaining 30.
        Send(dropped, "OnTriggerEnter", BodyCollider(enemy.gameObject));
        Engine.RunFrame();
        Assert.True(enemy == null);
    }

    // A smoothness below one half, which the summary accepts, still gives one point per source point.
    [Fact]
    public void ASmoothCurveWithLowSmoothnessKeepsItsEnds()
    {
        Vector3[] curve = Math3D.SmoothCurve(new[] { Vector3.zero, Vector3.one, new Vector3(2, 0, 2) }, 0.3f);

        // The ends come through unchanged; the middle point (1, 1, 1) becomes (1, 0.5, 1).
        Assert.Equal(new[] { Vector3.zero, new Vector3(1, 0.5f, 1), new Vector3(2, 0, 2) }, curve);
    }

    // The colour helpers change the caller's colour.
    [Fact]
    public void ColourMultiplyAddAndSubstractChangeTheColour()
    {
        // Multiply gives (0.25, 0.5, 0.5, 1), Add brings red back to 0.5, Substract takes green to
        // 0.25. Color is a struct, so calls on the local c can only change it if the helpers take
        // it by reference.
        Color c = new Color(0.5f, 0.5f, 0.5f, 1);
        c.Multiply(new Color(0.5f, 1, 1, 1));
        c.Add(new Color(0.25f, 0, 0, 0));
        c.Substract(new Color(0, 0.25f, 0, 0));

        Assert.Equal(new Color(0.5f, 0.25f, 0.5f, 1), c);
    }

    [Fact]
    public void ThePlayerRidesAHorseLeavesItSwingsDefendsThenMansABallistaAndFiresIt()
    {
        Fresh();
        Manager();
        HUD hud = Hud();
        GameObject ground = new GameObject("Ground");
        ground.transform.position = new Vector3(0, -0.05f, 0);
        ground.AddComponent<BoxCollider>().size = new Vector3(200, 0.1f, 200);
        GameObject player = Object.Instantiate(Player(Unit.UnitType.Blue, h => Mace(h, 20f)));
        CharacterMovementController cmc = player.GetComponent<CharacterMovementController>();
        Horse horse = Object.Instantiate(Mount<Horse>("Horse"), new Vector3(0, 0, 2), Quaternion.identity);
        Ballista ballista = Object.Instantiate(Siege<Ballista>("Ballista", (b, go) =>
        {
            b.canMove = false;
            b.timerRange = new Vector2(1f, 1f);
            b.projectilePrefab = Arrow();
            b.horizontalMechanic = b.verticalMechanic = go.transform;
            b.projectileSpawnPoint = go.transform;
        }), new Vector3(30, 0, 0), Quaternion.identity);
        // This Press runs one more frame after the key is let go.
        void Press(KeyCode key) { Input.SetKey(key, true); Engine.RunFrame(); Input.SetKey(key, false); Engine.RunFrame(); }
        RunUntil(() => false, 0.5f);

        Press(Controls.interactKey);
        Assert.Same(horse, cmc.CurrentAnimal);
        Assert.True(player.GetComponent<Animator>().GetBool("IsRiding"));
        Input.SetAxis("Vertical", 1f);
        RunUntil(() => false, 1f);
        Input.SetAxis("Vertical", 0f);
        // The horse started at z 2 and stands at 7: 5 units in a second ridden forward.
        Assert.Equal(7f, horse.transform.position.z, 0);
        Assert.True(Vector3.Distance(horse.riderPos.position, player.transform.position) < 0.01f);
        Press(Controls.interactKey);
        Assert.Null(horse.rider);
        Assert.False(player.GetComponent<Animator>().GetBool("IsRiding"));

        Press(Controls.attackKey);
        // The swing turns the mace's allowDamage on.
        Assert.True(player.GetComponent<CharacterHelpComponent>().currentAncientWeapon.allowDamage);
        Input.SetKey(Controls.defendKey, true);
        Engine.RunFrame();
        Input.SetKey(Controls.defendKey, false);
        Assert.Equal(1, player.GetComponent<Animator>().GetInteger("IsDefending"));

        // Moved onto the ballista's unit spawn point, the player is given half a second before he
        // interacts.
        player.transform.position = ballista.unitSpawnPos.position;
        RunUntil(() => false, 0.5f);
        Press(Controls.interactKey);
        Assert.Same(ballista, cmc.currentSiegeWeapon);
        Projectile bolt = ballista.projectileSpawnPoint.GetComponentInChildren<Projectile>();
        Press(Controls.attackKey);
        // The loaded bolt is made active and sent along +z, and the HUD shows its siege reload
        // background.
        Assert.False(bolt.deactivated);
        Assert.True(bolt.GetComponent<Rigidbody>().velocity.z > 0f);
        Assert.True(hud.siegeReloadBackground.activeSelf);
    }

    // A swing of 0.5 s with nothing queued leaves the mace harmless once its 0.77 s are up; a mace
    // thrown during a swing with a second one queued leaves the hand without the swing's end failing.
    [Fact]
    public void ThePlayersSwingEndsHarmlessAndHisMaceThrownMidSwingLeavesHisHand()
    {
        Fresh();
        Hud();
        GameObject player = Object.Instantiate(Player(Unit.UnitType.Blue, h => Mace(h, 20f)));
        // The swing state sits on layer 1, which needs a controller of two layers.
        var controller = new RuntimeAnimatorController { layerCount = 2 };
        controller.states.Add(new AnimatorControllerState { name = "Attack[Right->Left]", tag = "Attack", layer = 1, length = 0.5f });
        player.GetComponent<Animator>().runtimeAnimatorController = controller;
        CharacterHelpComponent help = player.GetComponent<CharacterHelpComponent>();
        AncientWeapon mace = help.currentAncientWeapon;
        void Press(KeyCode key) { Input.SetKey(key, true); Engine.RunFrame(); Input.SetKey(key, false); Engine.RunFrame(); }
        Press(KeyCode.Alpha1);

        Press(Controls.attackKey);
        Assert.True(mace.allowDamage);
        RunUntil(() => false, 1f);
        // A second on, past the 0.77 s, the mace can no longer do damage.
        Assert.False(mace.allowDamage);

        Press(Controls.attackKey);
        Press(Controls.attackKey);
        // The throw event is sent with the second attack still queued.
        Send(player.GetComponent<CharacterAnimationHelper>(), "Anim_ThrowCurrentWeapon");
        RunUntil(() => false, 1f);
        Assert.Null(help.currentAncientWeapon);
    }

    // Queued units join the battle together; guards stop chasing an enemy who left their range.
    [Fact]
    public void GuardsAddedDuringABattleAllJoinInOnePassAndLetAnEnemyWhoLeftTheirRangeGo()
    {
        Fresh();
        UnitManager manager = Manager();
        // The red stands √(1.5² + 3²) ≈ 3.35 units from the guards at x 0 and x 3 and nearer to
        // the others, inside their follow distance of 5.
        Unit red = Spawn(RedGuard(), new Vector3(1.5f, 0, 3));
        GameObject blue = Character<Ancient_AI>("BlueGuard", Unit.UnitType.Blue, h => Mace(h, 10f));
        blue.GetComponent<AI>().behaviour = AI.UnitBehaviour.Guard;
        blue.GetComponent<AI>().followDistance = 5f;
        manager.StartWork();
        // Four copies of the guard prefab at x 0 to 3, made after StartWork and added to the
        // running manager.
        AI[] guards = Enumerable.Range(0, 4).Select(i => Object.Instantiate(blue, new Vector3(i, 0, 0), Quaternion.identity).GetComponent<AI>()).ToArray();
        foreach (AI guard in guards) manager.AddUnit(guard.GetComponent<Unit>(), true);

        Assert.True(RunUntil(() => guards.Any(g => g.Target != null), 10f));
        // A short sleep gives the manager's worker thread time to finish the pass in which the
        // first guard got his target; every guard must then hold the same red.
        System.Threading.Thread.Sleep(10);
        Assert.All(guards, g => Assert.Same(red, g.Target));
        // At z 20 the red is far beyond the guards' follow distance of 5.
        red.transform.position = new Vector3(1.5f, 0, 20);
        RunUntil(() => false, 3f);
        Assert.All(guards, g => Assert.True(g.Target == null && g.transform.position.z < 10f));
    }

    // The player's mortar shot without a marker: the shell flies from its spawn point to the point
    // 30 ahead of him, and the blast hurts a tower once and a foe beyond its range not at all.
    [Fact]
    public void ThePlayersMortarShellLandsThirtyAheadOfHimAndItsBlastHurtsOnlyWithinItsRange()
    {
        Fresh();
        Manager();
        Hud();
        GameObject shell = GrenadePrefab(100f, 8f);
        Mortar mortar = Object.Instantiate(Siege<Mortar>("Mortar", (m, go) =>
        {
            m.canMove = false;
            m.precision = 0f;
            m.projectilePrefab = shell;
            m.projectileSpawnPoint = m.unitSpawnPos;
        }), new Vector3(60, 0, 0), Quaternion.identity);
        // Turned −90 about y, the player at (60, 0, 0) faces −x, so 30 ahead is (30, 0, 0).
        GameObject player = Object.Instantiate(Player(Unit.UnitType.Blue, h => Mace(h, 20f)), new Vector3(60, 0, 0), Quaternion.Euler(0, -90, 0));
        player.GetComponent<CharacterMovementController>().currentSiegeWeapon = mortar;
        GameObject tower = new GameObject("Tower");
        tower.transform.position = new Vector3(30, 0, 4);
        tower.AddComponent<BoxCollider>();
        SetField(tower.AddComponent<HealthComponent>(), "health", 300f);
        tower.AddComponent<Tower>();
        // The foe at x 38.3 is 8.3 from the landing point, just past the shell's range of 8.
        HealthComponent foe = Spawn(RedGuard(), new Vector3(38.3f, 0, 0)).GetComponent<HealthComponent>();
        Engine.RunFrame();
        Input.SetKey(Controls.attackKey, true);
        // One frame with the attack key held fires the shell.
        Engine.RunFrame();
        Input.SetKey(Controls.attackKey, false);

        Grenade fired = Object.FindObjectOfType<Grenade>();
        Vector3 v = fired.GetComponent<Rigidbody>().velocity;
        // Back at its starting height after 2 v.y / g.
        fired.transform.position += new Vector3(v.x, 0, v.z) * (2f * v.y / -Physics.gravity.y);
        Assert.True(Vector3.Distance(new Vector3(30, 0, 0), fired.transform.position) < 0.1f);
        fired.OnCollisionEnter(new Collision(fired.GetComponent<Collider>(), tower.GetComponent<Collider>()));
        // The tower at (30, 0, 4) is 4 from the blast: 100 × (1 − 4/8) = 50, leaving 250 of 300;
        // the foe 8.3 away keeps his 100.
        Assert.Equal(250f, tower.GetComponent<HealthComponent>().Health, 3);
        Assert.Equal(100f, foe.Health);
    }

    [Fact]
    public void TheMeleeVolumeSliderPreviewsAHitAtItsShareOfTheSoundsVolume()
    {
        Fresh();
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>().gameObject.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();
        // A mono clip of 4410 samples at 44100 Hz, a tenth of a second long.
        AudioClip hit = AudioClip.Create("Hit", 4410, 1, 44100, false);
        UnityEngine.UI.Slider slider = new GameObject("MeleeVolume").AddComponent<UnityEngine.UI.Slider>();
        slider.value = 0.5f;
        PlayEffectsOnChangeSlider preview = slider.gameObject.AddComponent<PlayEffectsOnChangeSlider>();
        preview.isAncient = true;
        preview.soundAsset = ScriptableObject.CreateInstance<AncientWeaponSoundDataAsset>();
        // The asset's single entry has one body-hit clip, the clip the preview must play.
        preview.soundAsset.data = new[] { new GameManager.AncientWeaponSoundData { bodyHitData = new[] { new AncientWeapon.AudioData { clip = hit } } } };
        Engine.RunFrame();

        preview.OnDrag();
        Engine.RunFrame();
        // The playing source takes the slider's value of 0.5 as its volume.
        Assert.Equal(0.5f, Object.FindObjectsOfType<AudioSource>().Single(a => a.clip == hit).volume);
    }
}
