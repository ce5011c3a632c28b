using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// Jobs 6-9 and 11-13: weapons, projectiles, explosions and beams (shared helpers here).
public partial class WeaponsTests : EngineTest
{
    const int PlayerLayer = 8, EnemyLayer = 9, ProjectileLayer = 10, GroundLayer = 11;
    static readonly Vector3 At = new Vector3(0, 0, 1);

    static RuntimeAnimatorController Dying()
    {
        return new RuntimeAnimatorController("Dying").AddState("Alive")
            .AddState("Dead", 1f, 1f, ScriptableObject.CreateInstance<DieStateBehaviour>())
            .AddAnyStateTransition("Dead", false, AnimatorCondition.Trigger("PleaseDie"));
    }

    static AudioClip Clip(float seconds) { return AudioClip.Create("Clip", (int)(1000 * seconds), 1, 1000, false); }

    /// A poolable prefab, kept inactive; set fills in T's fields.
    static GameObject Prefab<T>(string name, Action<T> set, params Type[] types) where T : Component
    {
        return EngineHost.MakePrefab(name, go => { go.layer = ProjectileLayer; set(go.AddComponent<T>()); go.SetActive(false); }, types);
    }

    /// A body at (x, y, 1) with a resolver (of full health 100); players are tagged so GameManager finds them.
    static GameObject Body(int layer, float x, float y, params Type[] more)
    {
        var go = new GameObject("Body", new[] { typeof(SpriteRenderer), typeof(Animator), typeof(BoxCollider2D), typeof(BlinkBehaviour) }.Concat(more).ToArray());
        go.layer = layer;
        if (layer == PlayerLayer) go.tag = "Player";
        go.transform.position = new Vector3(x, y, 1);
        go.GetComponent<Animator>().runtimeAnimatorController = Dying();
        var health = go.GetComponent<SimpleHealthBehaviour>();
        if (health) health.MaxHealth = 100;
        return go;
    }

    static SimpleHealthBehaviour Target(int layer, float x, float y = 0)
    {
        return Body(layer, x, y, typeof(SimpleHealthBehaviour)).GetComponent<SimpleHealthBehaviour>();
    }

    /// A damageable body that physics moves, without gravity.
    static SimpleHealthBehaviour Mover(int layer, float x, float y)
    {
        var go = Body(layer, x, y, typeof(Rigidbody2D), typeof(SimpleHealthBehaviour));
        go.GetComponent<Rigidbody2D>().gravityScale = 0;
        return go.GetComponent<SimpleHealthBehaviour>();
    }

    static Vector2 Velocity(Component c) { return c.GetComponent<Rigidbody2D>().velocity; }

    /// An owner at (x, 0, 1) with a kinematic body and five gun tips (up to down).
    static WeaponOwner Owner(int layer, float x, params Type[] more)
    {
        var go = Body(layer, x, 0, more.Length > 0 ? more : new[] { typeof(SimpleHealthBehaviour) });
        var owner = go.AddComponent<WeaponOwner>();
        (go.GetComponent<Rigidbody2D>() ?? go.AddComponent<Rigidbody2D>()).isKinematic = true;
        owner.GunTips = new GameObject[5];
        for (int i = 0; i < 5; i++)
        {
            owner.GunTips[i] = new GameObject("Tip" + i);
            owner.GunTips[i].transform.SetParent(owner.transform, false);
            owner.GunTips[i].transform.localRotation = Quaternion.AngleAxis(90 - 45 * i, Vector3.forward);
        }
        return owner;
    }

    static T Weapon<T>(WeaponOwner owner, GameObject prefab) where T : SimpleWeaponBehaviour
    {
        var weapon = owner.gameObject.AddComponent<T>();
        weapon.ProjectilePrefab = prefab;
        return weapon;
    }

    static void Load(Action build, float world = 100)
    {
        Scene(() => { World(world); build(); });
        EngineHost.Step();
    }

    /// An explosion 3 units wide (radius 1.5) that lasts 0.5 s and sounds for 1 s.
    static GameObject Boom(float damage)
    {
        return Prefab<ExplosionBehaviour>("Boom", e =>
        {
            e.BaseDamage = damage;
            e.GetComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(200, 200), new Rect(0, 0, 200, 200), Vector2.one / 2);
            e.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController("Boom").AddState("Burst", 0.5f);
            e.GetComponent<AudioSource>().clip = Clip(1f);
        }, typeof(SpriteRenderer), typeof(Animator), typeof(AudioSource));
    }

    static CameraFollower Cam()
    {
        var cam = Make<CameraFollower>("Camera", new Vector3(0, 10, -1.5f), typeof(Camera), typeof(Rigidbody2D));
        cam.GetComponent<Rigidbody2D>().isKinematic = true;
        return cam;
    }

    static GameObject[] Live(string name) { return Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.name.StartsWith(name + "(Clone)")).ToArray(); }

    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected + ", got " + actual);
    }

    static GameObject Spawn(GameObject prefab, float x, float y, float angle, GameObject owner)
    {
        var go = Manager<PoolsManager>.Instance.Instantiate(prefab, new Vector3(x, y, 1), Quaternion.AngleAxis(angle, Vector3.forward));
        go.GetComponent<IHasOwner<GameObject>>().SetOwner(owner);
        go.SetActive(true);
        return go;
    }

    static float Angle(Vector3 v) { return (float)Math.Round(Math.Atan2(v.y, v.x) * 180 / Math.PI); }

    // ---- 6. Weapon upgrades ----

    static WeaponBehaviour PlayerGun(out HealthBehaviour health)
    {
        var owner = Owner(PlayerLayer, 0, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(HumanoidMovementBehaviour), typeof(HealthBehaviour));
        health = owner.GetComponent<HealthBehaviour>();
        health.RespawnPoint = Make<RespawnBehaviour>("Respawn", At, typeof(BoxCollider2D));
        return Weapon<WeaponBehaviour>(owner, Prefab<ProjectileBehaviour>("Shot", p => { }));
    }

    [Fact]
    public void UpgradedWeaponFiresAFanOfOwnedShotsThroughThePools()
    {
        WeaponBehaviour gun = null;
        Load(() => gun = PlayerGun(out _));

        gun.AddToCountTemporarily(2, 1f);
        gun.AttackImmediately();
        var shots = Live("Shot");
        Assert.Equal(new[] { 0f, 15f, 30f }, shots.Select(s => Angle(s.transform.right)).OrderBy(a => a));
        Assert.All(shots, s => Assert.Same(gun.gameObject, s.GetComponent<ProjectileBehaviour>().GetOwner()));
    }

    [Fact]
    public void SpreadIsMirroredFacingLeftAndLastsItsLifetimeOnly()
    {
        WeaponBehaviour gun = null;
        Load(() => gun = PlayerGun(out _));

        gun.transform.TurnToDirection(-1);
        gun.AddToCountTemporarily(2, 1f);
        gun.AttackImmediately();
        Assert.Equal(new[] { 150f, 165f, 180f }, Live("Shot").Select(s => Angle(s.transform.right)).OrderBy(a => a));
        EngineHost.Step(61);
        gun.AttackImmediately();
        Assert.Equal(4, Live("Shot").Length);
    }

    [Fact]
    public void FireRatePickupsDivideTheIntervalUntilTheOwnerRespawns()
    {
        WeaponBehaviour gun = null;
        HealthBehaviour health = null;
        Load(() => gun = PlayerGun(out health));

        gun.ModifierPickups = 3; // interval 1 / (1 + ln 4) = 0.42 s
        gun.EnterAttackState();
        EngineHost.Step(90, 0.01f);
        Assert.Equal(3, Live("Shot").Length);
        health.Respawn();
        EngineHost.Step(100, 0.01f);
        Assert.Equal(4, Live("Shot").Length);
    }

    // ---- 7. Laser ----

    static GameObject Laser(GameObject explosion)
    {
        return Prefab<LineProjectileBehaviour>("Laser", l =>
        {
            l.MaxDistance = 10;
            l.FadeOutTime = 0.5f;
            l.AtStart = Clip(1f);
            l.ExplosionPrefab = explosion;
            l.Ignore = 1 << PlayerLayer;
        }, typeof(LineRenderer));
    }

    [Fact]
    public void LaserDamagesWhatItHitsDrawsTheLineAndSetsOffAnExplosionThere()
    {
        SimpleWeaponBehaviour gun = null;
        SimpleHealthBehaviour target = null;
        Load(() => { Cam(); gun = Weapon<SimpleWeaponBehaviour>(Owner(PlayerLayer, 0), Laser(Boom(0))); target = Target(EnemyLayer, 4); });

        gun.EnterAttackState(ShootingDirection.Forward);
        Assert.Equal(100 - 10 / 4f, target.GetCurrentHealth());
        var line = Live("Laser")[0].GetComponent<LineRenderer>();
        Assert.Equal(At, line.GetPosition(0));
        Assert.Equal(new Vector3(3.5f, 0, 1), line.GetPosition(1));
        var boom = Live("Boom").Single();
        Assert.Equal(new Vector3(3.5f, 0, 1), boom.transform.position);
        Assert.Same(gun.gameObject, boom.GetComponent<ExplosionBehaviour>().GetOwner());
    }

    [Fact]
    public void LaserSkipsIgnoredLayersPressesAButtonOnceAndReachesMaxDistanceOnAMiss()
    {
        SimpleWeaponBehaviour gun = null;
        SimpleHealthBehaviour ally = null;
        ToggleButton button = null;
        Load(() =>
        {
            gun = Weapon<SimpleWeaponBehaviour>(Owner(PlayerLayer, 0), Laser(null));
            ally = Target(PlayerLayer, 2);
            button = Make<ToggleButton>("Button", new Vector3(5, 0, 1), typeof(Animator), typeof(BoxCollider2D));
        });

        gun.AttackImmediately(ShootingDirection.Forward);
        Assert.True(button.IsPressed);
        Assert.Equal(100, ally.GetCurrentHealth());
        Assert.Equal(new Vector3(4.5f, 0, 1), Live("Laser")[0].GetComponent<LineRenderer>().GetPosition(1));
        gun.AttackImmediately(ShootingDirection.Up);
        Near(new Vector3(0, 10, 1), Live("Laser")[1].GetComponent<LineRenderer>().GetPosition(1));
    }

    [Fact]
    public void LaserFadesAndReturnsToItsPoolAfterTheLongerOfFadeAndSound()
    {
        SimpleWeaponBehaviour gun = null;
        Load(() => gun = Weapon<SimpleWeaponBehaviour>(Owner(PlayerLayer, 0), Laser(null)));

        gun.AttackImmediately(ShootingDirection.Forward);
        var laser = Live("Laser")[0];
        EngineHost.Step(15); // a quarter second of the half second fade
        Assert.Equal(0.5, laser.GetComponent<LineRenderer>().material.color.a, 1);
        EngineHost.Step(40); // the fade is over, the one second start sound is not
        Assert.True(laser.activeSelf);
        EngineHost.Step(6);
        Assert.False(laser.activeSelf);
        gun.AttackImmediately(ShootingDirection.Forward);
        Assert.Same(laser, Live("Laser")[0]);
    }

    // ---- 8. Missiles ----

    static GameObject Missile<T>(float impulse, float force, float lifetime, GameObject smoke = null) where T : MissileBehaviour
    {
        return Prefab<T>("Missile", m =>
        {
            m.InitialImpulseForce = impulse;
            m.ConstantForce = force;
            m.Lifetime = lifetime;
            m.SmokeTrailPrefab = smoke;
            m.ExplosionPrefab = Boom(5);
            m.GetComponent<Rigidbody2D>().gravityScale = 0;
            m.GetComponent<BoxCollider2D>().isTrigger = true;
            m.GetComponent<BoxCollider2D>().size = Vector2.one / 5;
        }, typeof(Rigidbody2D), typeof(BoxCollider2D));
    }

    [Fact]
    public void MissileDamagesThePlayerItMeetsThenExplodesLeavingASmokeTrail()
    {
        SimpleWeaponBehaviour gun = null;
        SimpleHealthBehaviour player = null;
        var smoke = Prefab<ProjectileBehaviour>("Smoke", p => { });
        Load(() => { Cam(); gun = Weapon<SimpleWeaponBehaviour>(Owner(EnemyLayer, 0), Missile<MissileBehaviour>(5, 0, 2, smoke)); player = Target(PlayerLayer, 3); });
        var givers = new System.Collections.Generic.List<IDamageGiver>();
        player.TookDamage += (s, e) => givers.Add(e.DamageGiver);

        gun.AttackImmediately(ShootingDirection.Forward);
        var missile = Live("Missile")[0];
        EngineHost.Step(40);
        Assert.False(missile.activeSelf);
        Assert.IsType<MissileBehaviour>(givers[0]);
        Assert.IsNotType<MissileBehaviour>(givers[1]);
        Assert.InRange(Live("Boom").Single().transform.position.x, 2.3f, 2.5f);
        Assert.InRange(Live("Smoke").Length, 4, 6);
    }

    [Fact]
    public void MissilePassesItsOwnersLayerExplodesAtItsEndButNotWhenItLeavesTheWorld()
    {
        SimpleWeaponBehaviour enemyGun = null, playerGun = null;
        SimpleHealthBehaviour ally = null;
        Load(() =>
        {
            Cam();
            enemyGun = Weapon<SimpleWeaponBehaviour>(Owner(EnemyLayer, 0), Missile<MissileBehaviour>(2, 0, 1));
            playerGun = Weapon<SimpleWeaponBehaviour>(Owner(PlayerLayer, -2.5f), enemyGun.ProjectilePrefab);
            playerGun.transform.TurnToDirection(-1);
            ally = Target(EnemyLayer, 1);
        }, 3);

        enemyGun.AttackImmediately(ShootingDirection.Forward);
        playerGun.AttackImmediately(ShootingDirection.Forward);
        var missiles = Live("Missile");
        EngineHost.Step(40);
        Assert.True(missiles[0].activeSelf);
        Assert.False(missiles[1].activeSelf);
        Assert.Empty(Live("Boom"));
        Assert.Equal(100, ally.GetCurrentHealth());
        EngineHost.Step(25);
        Assert.False(missiles[0].activeSelf);
        Assert.InRange(Live("Boom").Single().transform.position.x, 1.9f, 2.1f);
    }

    [Fact]
    public void SeekingMissileTurnsTowardTheClosestPlayerEachStep()
    {
        SimpleWeaponBehaviour gun = null;
        SimpleHealthBehaviour near = null, far = null;
        Load(() =>
        {
            Cam();
            gun = Weapon<SimpleWeaponBehaviour>(Owner(EnemyLayer, 0), Missile<SeekingMissileBehaviour>(1, 20, 0));
            far = Target(PlayerLayer, 4);
            near = Target(PlayerLayer, -2, 2);
        });

        gun.AttackImmediately(ShootingDirection.Forward);
        var missile = Live("Missile")[0].transform;
        for (int i = 0; i < 10; i++)
        {
            Vector3 before = missile.position;
            EngineHost.Step();
            Near((near.transform.position - before).normalized, missile.right);
        }
        EngineHost.Step(60);
        Assert.True(near.GetCurrentHealth() < 100);
        Assert.Equal(100, far.GetCurrentHealth());
    }

    // ---- 9. Black hole ----

    static GameObject BF(float impulse)
    {
        var hole = Prefab<BodyOfMassBehaviour>("Hole", b => { b.SuckRadius = 3; b.Include = ~0; b.Mass = 1; b.Lifetime = 0.5f; });
        return Prefab<BFProjectileBehaviour>("BF", p =>
        {
            p.BlackHolePrefab = hole;
            p.InitialImpulseForce = impulse;
            p.GetComponent<Rigidbody2D>().gravityScale = 0;
            p.GetComponent<BoxCollider2D>().isTrigger = true;
            p.GetComponent<BoxCollider2D>().size = Vector2.one / 5;
        }, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(BoxCollider2D));
    }

    [Fact]
    public void BFShotMeetingAnEnemyLeavesABlackHoleThatPullsAndHurtsItThenGoes()
    {
        SimpleWeaponBehaviour gun = null;
        SimpleHealthBehaviour enemy = null;
        Load(() => { gun = Weapon<SimpleWeaponBehaviour>(Owner(PlayerLayer, 0), BF(5)); enemy = Mover(EnemyLayer, 4, 0); });

        gun.AttackImmediately(ShootingDirection.Forward);
        EngineHost.Step(45);
        var hole = Live("Hole").Single();
        Assert.InRange(hole.transform.position.x, 3.3f, 3.5f);
        Assert.True(enemy.GetCurrentHealth() < 100);
        Assert.True(Velocity(enemy).x < 0);
        EngineHost.Step(30);
        Assert.False(hole.activeSelf);
    }

    [Fact]
    public void ReleasingFire1LeavesAHoleThatSparesTheOwnersLayerGrowsAndEndsWithABurst()
    {
        var prefab = BF(0);
        WeaponOwner owner = null;
        SimpleHealthBehaviour ally = null, enemy = null, far = null;
        Load(() => { owner = Owner(PlayerLayer, -5); ally = Mover(PlayerLayer, 2, 1.5f); enemy = Mover(EnemyLayer, 2, -1.5f); far = Mover(EnemyLayer, 2, 5); });
        Spawn(prefab, 2, 0, 0, owner.gameObject);

        EngineHost.Hold(0, 0, "Fire1");
        EngineHost.Step(3);
        Assert.Empty(Live("Hole"));
        EngineHost.Hold(0, 0);
        EngineHost.Step();
        var hole = Live("Hole").Single();
        Near(new Vector3(2, 0, 1), hole.transform.position);
        int hits = 0, steps = 0;
        enemy.TookDamage += (s, e) => hits++;
        for (; steps < 5; steps++) EngineHost.Step();
        Assert.True(hole.transform.localScale.x > 0.1f);
        Assert.True(Velocity(ally).y < 0 && Velocity(enemy).y > 0);
        Assert.Equal(Vector2.zero, Velocity(far));
        for (; hole.activeSelf; steps++) EngineHost.Step();
        Assert.Equal(steps + 1, hits);
        Assert.Equal(100, ally.GetCurrentHealth());
        Assert.Equal(100, far.GetCurrentHealth());
    }
}
