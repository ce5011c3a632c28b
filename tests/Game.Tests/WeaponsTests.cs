/*
 * Holds the shared fixtures of WeaponsTests and its tests of weapon upgrades, lasers, missiles and
 * black holes. Load builds each scene by first making a GameManager world of the given half size,
 * then running the test's build action and taking one Step. Bodies, owners, targets and prefabs
 * come from the static helpers; prefabs stay inactive and PoolsManager copies them, so Live finds
 * only active copies. Instance fields hold what a build action creates so that the assertions can
 * reach it after Load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static ShootingDirection;
using static UnityEngine.EngineHost;
using Object = UnityEngine.Object;

/// Jobs 6-9 (helpers shared with PoisonExplosionBeamTests.cs): everything stands at z = 1, where the casts look.
public partial class WeaponsTests : EngineTest
{
    /// <summary>
    /// Layer numbers used for bodies, prefabs and Ignore masks; only bodies on Player are tagged
    /// "Player".
    /// </summary>
    const int Player = 8, Enemy = 9, Projectile = 10, Ground = 11;
    /// <summary>
    /// Owners at x 0 stand here, and explosions are set off here.
    /// </summary>
    static readonly Vector3 At = new Vector3(0, 0, 1);

    // What the scene of a test holds.
    SimpleWeaponBehaviour gun, gun2;
    WeaponBehaviour playerGun;
    HealthBehaviour health;
    ContinuousWeaponBehaviour beamGun;
    WeaponOwner owner;
    SimpleHealthBehaviour player, enemy, ally, far;

    /// <summary>
    /// 1000 samples at 1000 Hz in one channel make a clip of exactly one second, which keeps lasers
    /// and explosions active until it ends.
    /// </summary>
    static AudioClip Second() { return AudioClip.Create("Clip", 1000, 1, 1000, false); }

    /// A poolable prefab on the Projectile layer, kept inactive.
    static GameObject Prefab<T>(string name, Action<T> set, params Type[] types) where T : Component
    {
        // set runs on the new component before the object is deactivated, so copies made from the
        // prefab start inactive until Spawn or a weapon turns them on.
        return MakePrefab(name, go => { go.layer = Projectile; set(go.AddComponent<T>()); go.SetActive(false); }, types);
    }

    /// A body at (x, y, 1) that dies through its animator; players are tagged for GameManager.
    static GameObject Body(int layer, float x, float y, params Type[] more)
    {
        // Every body gets a sprite, an animator, a box of default size 1 and a blink, followed by
        // the types in more.
        var go = new GameObject("Body", new[] { typeof(SpriteRenderer), typeof(Animator), typeof(BoxCollider2D), typeof(BlinkBehaviour) }.Concat(more).ToArray());
        go.layer = layer;
        if (layer == Player) go.tag = "Player";
        go.transform.position = new Vector3(x, y, 1);
        // DyingController's PleaseDie trigger sends the body to its Dead state from any state.
        go.GetComponent<Animator>().runtimeAnimatorController = DyingController();
        var health = go.GetComponent<SimpleHealthBehaviour>();
        // Bodies without a SimpleHealthBehaviour skip this, since a missing component converts to
        // false.
        if (health) health.MaxHealth = 100;
        return go;
    }

    /// A target of health 100; a moving one has a body without gravity.
    static SimpleHealthBehaviour Target(int layer, float x, float y = 0, bool moving = false)
    {
        // A moving target's Rigidbody2D is added before SimpleHealthBehaviour; a still one gets
        // only the health.
        var go = Body(layer, x, y, (moving ? new[] { typeof(Rigidbody2D) } : new Type[0]).Append(typeof(SimpleHealthBehaviour)).ToArray());
        if (moving) go.GetComponent<Rigidbody2D>().gravityScale = 0;
        return go.GetComponent<SimpleHealthBehaviour>();
    }

    static Vector2 Velocity(Component c) { return c.GetComponent<Rigidbody2D>().velocity; }

    /// An owner at (x, 0, 1) with a kinematic body and gun tips Up, DiagonalUp, Forward, DiagonalDown, Down.
    static WeaponOwner Owner(int layer, float x, params Type[] more)
    {
        // With no extra types the owner gets a SimpleHealthBehaviour; with some, it gets only
        // those, so callers that need health must list it.
        var go = Body(layer, x, 0, more.Length > 0 ? more : new[] { typeof(SimpleHealthBehaviour) });
        var owner = go.AddComponent<WeaponOwner>();
        (go.GetComponent<Rigidbody2D>() ?? go.AddComponent<Rigidbody2D>()).isKinematic = true;
        owner.GunTips = new GameObject[5];
        for (int i = 0; i < 5; i++)
        {
            var tip = owner.GunTips[i] = new GameObject("Tip");
            tip.transform.SetParent(go.transform, false);
            // Tip i is turned 90 - 45 i degrees: 90, 45, 0, -45 and -90 for i from 0 to 4;
            // SetParent with false keeps each tip at the owner's position.
            tip.transform.localRotation = Quaternion.AngleAxis(90 - 45 * i, Vector3.forward);
        }
        return owner;
    }

    static SimpleWeaponBehaviour Gun(WeaponOwner owner, GameObject prefab)
    {
        var weapon = owner.gameObject.AddComponent<SimpleWeaponBehaviour>();
        weapon.ProjectilePrefab = prefab;
        return weapon;
    }

    static void Load(Action build, float world = 100)
    {
        // The world comes first, so GameManager and PoolsManager exist when the build action's
        // objects are made.
        Scene(() => { World(world); build(); });
        // One step lets the loaded scene run a frame before the test acts.
        Step();
    }

    /// An explosion 2 units wide (radius 1.5) whose animation lasts 0.5 s and sound 1 s.
    static GameObject Boom(float damage)
    {
        return Prefab<ExplosionBehaviour>("Boom", e =>
        {
            e.BaseDamage = damage;
            // A 200 x 200 texture at the default 100 pixels per unit gives a sprite 2 units wide.
            e.GetComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(200, 200), new Rect(0, 0, 200, 200), Vector2.one / 2);
            // The single Burst state lasts 0.5, the time the sprite stays shown.
            e.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController("Boom").AddState("Burst", 0.5f);
            e.GetComponent<AudioSource>().clip = Second();
        }, typeof(SpriteRenderer), typeof(Animator), typeof(AudioSource));
    }

    /// The camera that explosions shake; it follows the first player, so a level with it has one.
    static CameraFollower Cam()
    {
        var cam = Make<CameraFollower>("Camera", new Vector3(0, 10, -1.5f), typeof(Camera), typeof(Rigidbody2D));
        // A kinematic body keeps the camera from falling under gravity.
        cam.GetComponent<Rigidbody2D>().isKinematic = true;
        return cam;
    }

    /// Active copies of the named prefab.
    static GameObject[] Live(string name)
    {
        // Matching name + "(Clone)" leaves out the prefab itself, whose name has no suffix.
        return Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.name.StartsWith(name + "(Clone)")).ToArray();
    }

    /// <summary>
    /// Fails when the two vectors differ by 0.001 or more, and prints both.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) { Assert.True((expected - actual).magnitude < 1e-3f, expected + " != " + actual); }

    static void Spawn(GameObject prefab, float x, float y, float angle, GameObject owner)
    {
        var go = Manager<PoolsManager>.Instance.Instantiate(prefab, new Vector3(x, y, 1), Quaternion.AngleAxis(angle, Vector3.forward));
        go.GetComponent<IHasOwner<GameObject>>().SetOwner(owner);
        go.SetActive(true);
    }

    static float[] Angles(string name)
    {
        // Each heading comes from the copy's right vector: (0, -1) gives atan2(-1, 0) = -90.
        // Rounding and sorting make the result independent of the order of the copies.
        return Live(name).Select(g => (float)Math.Round(Math.Atan2(g.transform.right.y, g.transform.right.x) * 180 / Math.PI)).OrderBy(a => a).ToArray();
    }

    // ---- 6. Weapon upgrades ----

    void LoadPlayerGun()
    {
        Load(() =>
        {
            // The player's gun owner has a full HealthBehaviour, whose respawn point sits at (0,
            // 5, 1).
            var go = Owner(Player, 0, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(HumanoidMovementBehaviour), typeof(HealthBehaviour)).gameObject;
            health = go.GetComponent<HealthBehaviour>();
            health.RespawnPoint = Make<RespawnBehaviour>("Respawn", new Vector3(0, 5, 1), typeof(BoxCollider2D));
            playerGun = go.AddComponent<WeaponBehaviour>();
            playerGun.ProjectilePrefab = Prefab<ProjectileBehaviour>("Shot", p => { });
        });
    }

    [Fact]
    public void UpgradedWeaponFiresAFanOfOwnedShotsThroughThePools()
    {
        LoadPlayerGun();
        playerGun.ProjectilePrefab = Scenes.Bullet("Shot");
        // Two extra shots for one second give a fan of three.
        playerGun.AddToCountTemporarily(2, 1f);
        playerGun.AttackImmediately();
        // The shots of a fan start at one point; the Projectile layer does not collide with itself.
        Step(10);
        // The three shots keep their 15-degree spacing up from Forward after 10 steps.
        Assert.Equal(new[] { 0f, 15f, 30f }, Angles("Shot"));
        Assert.All(Live("Shot"), s => Assert.Same(playerGun.gameObject, s.GetComponent<ProjectileBehaviour>().GetOwner()));
    }

    [Fact]
    public void SpreadIsMirroredFacingLeftAndLastsItsLifetimeOnly()
    {
        LoadPlayerGun();
        playerGun.transform.TurnToDirection(-1);
        playerGun.AddToCountTemporarily(2, 1f);
        playerGun.AttackImmediately();
        // Facing left mirrors the fan: 180 - 30, 180 - 15 and 180.
        Assert.Equal(new[] { 150f, 165f, 180f }, Angles("Shot"));
        // After 61 steps the one-second extra count has run out, so the next attack adds one shot,
        // for 4 in all.
        Step(61);
        playerGun.AttackImmediately();
        Assert.Equal(4, Live("Shot").Length);
    }

    [Fact]
    public void FireRatePickupsDivideTheIntervalUntilTheOwnerRespawns()
    {
        LoadPlayerGun();
        playerGun.ModifierPickups = 3; // interval 1 / (1 + ln 4) = 0.42 s
        playerGun.EnterAttackState();
        // 90 steps of 0.01 s give 0.9 s, which holds three shots 0.42 s apart.
        Step(90, 0.01f);
        Assert.Equal(3, Live("Shot").Length);
        health.Respawn();
        // After the respawn the next full second adds only one shot, so the pickups no longer
        // divide the interval.
        Step(100, 0.01f);
        Assert.Equal(4, Live("Shot").Length);
    }

    // ---- 7. Laser ----

    static GameObject Laser(GameObject explosion)
    {
        // The laser reaches at most 10, fades for 0.5 s, stays active while its one-second start
        // sound plays and passes through Player bodies.
        return Prefab<LineProjectileBehaviour>("Laser", l => { l.MaxDistance = 10; l.FadeOutTime = 0.5f; l.AtStart = Second(); l.ExplosionPrefab = explosion; l.Ignore = 1 << Player; }, typeof(LineRenderer));
    }

    static LineRenderer Line(int i) { return Live("Laser")[i].GetComponent<LineRenderer>(); }

    [Fact]
    public void LaserHitsDrawsItsLineAndSetsOffAnExplosionThere()
    {
        Load(() => { Cam(); gun = Gun(Owner(Player, 0), Laser(Boom(0))); enemy = Target(Enemy, 4); });
        gun.EnterAttackState(Forward);
        // The enemy's centre is 4 units from the owner, giving 10 / 4 damage, while the line stops
        // at its box edge, 3.5.
        Assert.Equal(100 - 10 / 4f, enemy.GetCurrentHealth());
        Assert.Equal(At, Line(0).GetPosition(0));
        Assert.Equal(new Vector3(3.5f, 0, 1), Line(0).GetPosition(1));
        var boom = Live("Boom").Single();
        Assert.Equal(new Vector3(3.5f, 0, 1), boom.transform.position);
        // The blast is owned by the gun's object, not by the laser copy.
        Assert.Same(gun.gameObject, boom.GetComponent<ExplosionBehaviour>().GetOwner());
    }

    [Fact]
    public void LaserSkipsIgnoredLayersPressesButtonsAndFadesBackToItsPool()
    {
        ToggleButton button = null;
        // The ally at 2 is on the ignored Player layer; the button's box starts at 4.5.
        Load(() => { gun = Gun(Owner(Player, 0), Laser(null)); ally = Target(Player, 2); button = Make<ToggleButton>("Button", new Vector3(5, 0, 1), typeof(Animator), typeof(BoxCollider2D)); });
        gun.AttackImmediately(Forward);
        Assert.True(button.IsPressed);
        Assert.Equal(100, ally.GetCurrentHealth());
        Assert.Equal(new Vector3(4.5f, 0, 1), Line(0).GetPosition(1));
        gun.AttackImmediately(Up);
        // Nothing stands above the owner, so the line runs its full MaxDistance of 10.
        Near(new Vector3(0, 10, 1), Line(1).GetPosition(1));
        var laser = Live("Laser")[0];
        Step(15); // a quarter of the half second fade
        Assert.Equal(0.5, Line(0).material.color.a, 1);
        Step(40); // the fade is over, the one second start sound is not
        Assert.True(laser.activeSelf);
        Step(6);
        Assert.False(laser.activeSelf);
        gun.AttackImmediately(Forward);
        // The second Forward shot reuses the same pooled laser object.
        Assert.Same(laser, Live("Laser")[0]);
    }

    // ---- 8. Missiles ----

    /// A small trigger box that flies without gravity.
    static void Shell(Component c)
    {
        c.GetComponent<Rigidbody2D>().gravityScale = 0;
        c.GetComponent<BoxCollider2D>().isTrigger = true;
        c.GetComponent<BoxCollider2D>().size = Vector2.one / 5;
    }

    static GameObject Missile<T>(float impulse, float force, float lifetime, GameObject smoke = null) where T : MissileBehaviour
    {
        return Prefab<T>("Missile", m =>
        {
            // Every missile prefab carries its own 5-damage blast.
            m.InitialImpulseForce = impulse; m.ConstantForce = force; m.Lifetime = lifetime; m.SmokeTrailPrefab = smoke; m.ExplosionPrefab = Boom(5);
            Shell(m);
        }, typeof(Rigidbody2D), typeof(BoxCollider2D));
    }

    [Fact]
    public void MissileHitsThePlayerThenExplodesLeavingASmokeTrail()
    {
        var smoke = Prefab<ProjectileBehaviour>("Smoke", p => { });
        // The player target at 3 has its box edge at 2.5.
        Load(() => { Cam(); gun = Gun(Owner(Enemy, 0), Missile<MissileBehaviour>(5, 0, 2, smoke)); player = Target(Player, 3); });
        var givers = new List<IDamageGiver>();
        player.TookDamage += (s, e) => givers.Add(e.DamageGiver);
        gun.AttackImmediately(Forward);
        Step(40);
        Assert.Empty(Live("Missile"));
        Assert.IsType<MissileBehaviour>(givers[0]);
        // The player is hit first by the missile and then by the blast it sets off.
        Assert.IsNotType<MissileBehaviour>(givers[1]); // then the explosion's
        // The blast goes off near the player's box edge at 2.5.
        Assert.InRange(Live("Boom").Single().transform.position.x, 2.3f, 2.5f);
        // A range rather than an exact count allows for how the smoke trail falls across 40 steps.
        Assert.InRange(Live("Smoke").Length, 4, 6);
    }

    [Fact]
    public void MissileExplodesAtItsEndButNotOutOfTheWorld()
    {
        // A world half size of 3 bounds x to -3..3; the player's gun2 at -2.5 shares the enemy
        // gun's missile prefab.
        Load(() => { Cam(); gun = Gun(Owner(Enemy, 0), Missile<MissileBehaviour>(2, 0, 1)); gun2 = Gun(Owner(Player, -2.5f), gun.ProjectilePrefab); ally = Target(Enemy, 1); }, 3);
        gun2.transform.TurnToDirection(-1);
        gun.AttackImmediately(Forward);
        gun2.AttackImmediately(Forward); // the player's, to the left
        var missiles = Live("Missile");
        Step(40);
        Assert.True(missiles[0].activeSelf);
        // Within 40 steps the player's leftward missile leaves the world and is put away with no
        // blast, while the enemy's missile is still flying.
        Assert.False(missiles[1].activeSelf);
        Assert.Empty(Live("Boom"));
        // The enemy's missile passes the ally on its owner's layer without hurting it.
        Assert.Equal(100, ally.GetCurrentHealth());
        Step(25);
        Assert.False(missiles[0].activeSelf);
        // After 65 steps in all the enemy's missile has outlived its lifetime of 1 and exploded
        // near x 2.
        Assert.InRange(Live("Boom").Single().transform.position.x, 1.9f, 2.1f);
    }

    [Fact]
    public void SeekingMissileTurnsTowardTheClosestPlayerEachStep()
    {
        // The player at (-2, 2) is about 2.83 away, closer than the one at 4.
        Load(() => { Cam(); gun = Gun(Owner(Enemy, 0), Missile<SeekingMissileBehaviour>(1, 20, 0)); far = Target(Player, 4); player = Target(Player, -2, 2); });
        gun.AttackImmediately(Forward);
        var missile = Live("Missile")[0].transform;
        for (int i = 0; i < 10; i++)
        {
            var from = missile.position;
            Step();
            // After each step the missile's heading points from where it was to the player.
            Near((player.transform.position - from).normalized, missile.right);
        }
        Step(60);
        Assert.True(player.GetCurrentHealth() < 100);
        Assert.Equal(100, far.GetCurrentHealth());
    }

    // ---- 9. Black hole ----

    static GameObject BF(float impulse)
    {
        // The hole reaches 3 units, acts on every layer (~0) and lasts 0.5.
        var hole = Prefab<BodyOfMassBehaviour>("Hole", b => { b.SuckRadius = 3; b.Include = ~0; b.Mass = 1; b.Lifetime = 0.5f; });
        return Prefab<BFProjectileBehaviour>("BF", p => { p.BlackHolePrefab = hole; p.InitialImpulseForce = impulse; Shell(p); }, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(BoxCollider2D));
    }

    [Fact]
    public void BFShotMeetingAnEnemyLeavesABlackHoleThatHurtsIt()
    {
        Load(() => { gun = Gun(owner = Owner(Player, 0), BF(5)); enemy = Target(Enemy, 4, 0, true); });
        gun.AttackImmediately(Forward);
        Step(45);
        var hole = Live("Hole").Single();
        // The hole appears near the enemy's box edge at 3.5.
        Assert.InRange(hole.transform.position.x, 3.3f, 3.5f);
        Assert.True(enemy.GetCurrentHealth() < 100);
        // A negative x velocity shows the enemy pulled back toward the hole.
        Assert.True(Velocity(enemy).x < 0);
        Step(30);
        // After 30 more steps the hole has outlived its 0.5 lifetime.
        Assert.False(hole.activeSelf);
        var spawner = new GameObject("Spawner").transform; // under a moved and turned parent
        spawner.SetParent(owner.transform, false);
        spawner.localPosition = new Vector3(1, 2, 0);
        owner.transform.rotation = Quaternion.AngleAxis(90, Vector3.forward);
        // BlackHole places its copy at the spawner's world position and heading, not its local
        // ones.
        SceneUtilities.BlackHole(spawner, gun.GetComponent<SimpleWeaponBehaviour>().ProjectilePrefab.GetComponent<BFProjectileBehaviour>().BlackHolePrefab);
        Near(spawner.position, Live("Hole").Single().transform.position);
        Near(spawner.right, Live("Hole").Single().transform.right);
    }

    [Fact]
    public void ReleasingFire1LeavesAHoleThatPullsGrowsAndEndsWithABurst()
    {
        var prefab = BF(0);
        // The ally is above the shot, the enemy below, and far at y 5 lies beyond the 3-unit
        // radius.
        Load(() => { owner = Owner(Player, -5); ally = Target(Player, 2, 1.5f, true); enemy = Target(Enemy, 2, -1.5f, true); far = Target(Enemy, 2, 5, true); });
        Spawn(prefab, 2, 0, 0, owner.gameObject);
        // While Fire1 is held the shot leaves no hole; Hold(0, 0) releases it.
        Hold(0, 0, "Fire1");
        Step(3);
        Assert.Empty(Live("Hole"));
        Hold(0, 0);
        Step();
        var hole = Live("Hole").Single();
        Near(new Vector3(2, 0, 1), hole.transform.position);
        ally.GetComponent<Rigidbody2D>().velocity = new Vector2(0, -20);
        Step();
        // A body moving at 20 is slowed to a speed of the square root of 10.
        Assert.Equal(Mathf.Sqrt(10), Velocity(ally).magnitude, 3); // a fast body slows to the cap
        int hits = 0, steps = 0;
        enemy.TookDamage += (s, e) => hits++;
        for (; steps < 5; steps++) Step();
        Assert.True(hole.transform.localScale.x > 0.1f);
        // Both bodies are pulled toward the hole: the ally down, the enemy up.
        Assert.True(Velocity(ally).y < 0 && Velocity(enemy).y > 0);
        Assert.Equal(Vector2.zero, Velocity(far));
        for (; hole.activeSelf; steps++) Step();
        // Each step's pull hurts the enemy once, and the final burst adds one more hit.
        Assert.Equal(steps + 1, hits); // a pull each step, then the last burst
        // The ally shares the owner's Player layer and takes no damage.
        Assert.Equal(100, ally.GetCurrentHealth());
        Assert.Equal(100, far.GetCurrentHealth());
    }
}
