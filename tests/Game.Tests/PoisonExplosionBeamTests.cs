using System.Linq;
using UnityEngine;
using Xunit;

/// Jobs 11-13: poison, explosions, beams.
public partial class WeaponsTests
{
    // ---- 11. Poison ----

    static GameObject Ball(int spawns)
    {
        var sludge = Prefab<PoisonSludgeBehaviour>("Sludge", s =>
        {
            s.Lifetime = 1;
            s.AttackRate = 0;
            s.BaseDamage = 1;
            s.GetComponent<BoxCollider2D>().isTrigger = true;
        }, typeof(BoxCollider2D));
        var ball = Prefab<PoisonBallBehaviour>("Ball", b =>
        {
            b.PoisonSludgePrefab = sludge;
            b.Spawns = spawns;
            b.ImpulseForce = 3;
            b.GetComponent<CircleCollider2D>().radius = 0.2f;
        }, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(PrefabReference));
        ball.GetComponent<PrefabReference>().Prefab = ball;
        return ball;
    }

    [Fact]
    public void PoisonBarrelShotDeadLeavesSludgeAndFiresOnceInEachOfFiveDirections()
    {
        SimpleWeaponBehaviour laser = null;
        PoisonBarrelBehaviour barrel = null;
        Load(() =>
        {
            laser = Weapon<SimpleWeaponBehaviour>(Owner(PlayerLayer, -2), Laser(null));
            var owner = Owner(EnemyLayer, 0, typeof(PoisonBarrelBehaviour));
            Weapon<SimpleWeaponBehaviour>(owner, Ball(0));
            barrel = owner.GetComponent<PoisonBarrelBehaviour>();
        });
        int deaths = 0;
        barrel.Died += (s, e) => deaths++;

        laser.EnterAttackState(ShootingDirection.Forward); // 5 damage a shot, a shot a second
        EngineHost.Step(65);
        Assert.Equal(1, deaths);
        Assert.False(barrel);
        Near(new Vector3(0, -0.5f, 1), Live("Sludge").Single().transform.position);
        Assert.Equal(new[] { -90f, -45f, 0f, 45f, 90f }, Live("Ball").Select(b => Angle(b.transform.right)).OrderBy(a => a));
    }

    [Fact]
    public void PoisonBallSplitsWhileSpawnsLastLeavesSludgeOnGroundAndHurtsAnythingElse()
    {
        WeaponOwner owner = null;
        BoxCollider2D ground = null;
        SimpleHealthBehaviour enemy = null;
        Load(() =>
        {
            owner = Owner(PlayerLayer, -8);
            ground = Make<BoxCollider2D>("Ground", new Vector3(0, -1, 1));
            ground.size = new Vector2(20, 1);
            ground.gameObject.layer = GroundLayer;
            enemy = Target(EnemyLayer, 5);
        });

        Spawn(Ball(1), 0, 0, -90, owner.gameObject);
        Spawn(Ball(0), 5, 1.5f, -90, owner.gameObject);
        EngineHost.Step(45);
        Assert.Empty(Live("Ball"));
        Assert.Equal(3, Live("Sludge").Length);
        Assert.All(Live("Sludge"), s => Assert.Same(ground.transform, s.transform.parent));
        Assert.Equal(90, enemy.GetCurrentHealth());
    }

    [Fact]
    public void OverlappingSludgesHurtATargetOnceAFrameUntilTheirLifetimeEnds()
    {
        var sludge = Ball(0).GetComponent<PoisonBallBehaviour>().PoisonSludgePrefab;
        SimpleHealthBehaviour enemy = null;
        Load(() => enemy = Mover(EnemyLayer, 0, 0));
        Spawn(sludge, 0, 0, 0, null);
        Spawn(sludge, 0, 0.2f, 0, null);
        int hits = 0;
        enemy.TookDamage += (s, e) => hits++;

        EngineHost.Step(11);
        Assert.Equal(10, hits); // the first step only enters
        EngineHost.Step(55);
        Assert.Empty(Live("Sludge"));
        int before = hits;
        EngineHost.Step(10);
        Assert.Equal(before, hits);
    }

    // ---- 12. Explosions ----

    static ExplosiveBarrelDamageResolver Barrel(float x, GameObject boom)
    {
        var go = new GameObject("Barrel", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(BlinkBehaviour), typeof(ExplosiveBarrelDamageResolver), typeof(ExplodeOnDeath));
        go.transform.position = new Vector3(x, 0, 1);
        go.GetComponent<ExplodeOnDeath>().ExplosionPrefab = boom;
        return go.GetComponent<ExplosiveBarrelDamageResolver>();
    }

    [Fact]
    public void BarrelsInABlastTakeItsDamageDieOnceAndExplodeInTurn()
    {
        var boom = Boom(10);
        ExplosiveBarrelDamageResolver a = null, b = null;
        SimpleHealthBehaviour enemy = null;
        Load(() => { Cam(); Target(PlayerLayer, 0, 5); a = Barrel(0, boom); b = Barrel(1.2f, boom); enemy = Target(EnemyLayer, -1.2f); });
        int deaths = 0;
        a.Died += (s, e) => deaths++;
        b.Died += (s, e) => deaths++;

        SceneUtilities.Explode(boom, null, At, Quaternion.identity);
        Assert.Equal(2, deaths);
        var booms = Live("Boom");
        Assert.Equal(3, booms.Length);
        Assert.Equal(new[] { null, a.gameObject, b.gameObject }, booms.Select(x => x.GetComponent<ExplosionBehaviour>().GetOwner()).OrderBy(o => o ? o.transform.position.x : -1));
        Assert.Equal(100 - 2 * 10 * (1 - 0.7f / 1.5f), enemy.GetCurrentHealth(), 3);
    }

    [Fact]
    public void ExplosionFallsOffToItsRadiusSparesItsOwnerPushesBodiesShakesAndCleansUp()
    {
        CameraFollower cam = null;
        SimpleHealthBehaviour owner = null, near = null, body = null;
        Load(() => { cam = Cam(); owner = Target(EnemyLayer, 0); near = Target(PlayerLayer, 1.25f); body = Mover(PlayerLayer, 0, -1.55f); });

        SceneUtilities.Explode(Boom(10), owner.gameObject, At, Quaternion.identity);
        Assert.Equal(100, owner.GetCurrentHealth());
        Assert.Equal(95, near.GetCurrentHealth(), 3);
        Assert.Equal(97, body.GetCurrentHealth(), 3);
        Near(new Vector3(0, -10), Velocity(body));
        Assert.Equal(2 * 1.5f / 10, cam.ShakeIntensity, 3);
        var boom = Live("Boom").Single();
        EngineHost.Step(33);
        Assert.False(boom.GetComponent<SpriteRenderer>().enabled);
        Assert.True(boom.activeSelf);
        EngineHost.Step(30);
        Assert.False(boom.activeSelf);
    }

    [Fact]
    public void OwnerlessExplosionsSparePlayersUnlessPlayersMayHurtThemselves()
    {
        var boom = Boom(10);
        SimpleHealthBehaviour player = null, enemy = null;
        Load(() => { Cam(); player = Target(PlayerLayer, 0); enemy = Target(EnemyLayer, 0, 1); });

        SceneUtilities.Explode(boom, null, At, Quaternion.identity);
        Assert.Equal(100, player.GetCurrentHealth());
        Assert.True(enemy.GetCurrentHealth() < 100);
        boom.GetComponent<ExplosionBehaviour>().PlayerCanDamageHimself = true;
        SceneUtilities.Explode(boom, null, At, Quaternion.identity);
        Assert.True(player.GetCurrentHealth() < 100);
    }

    // ---- 13. Beam ----

    static GameObject BeamPrefab()
    {
        return EngineHost.MakePrefab("Beam", go =>
        {
            var beam = go.AddComponent<ContinuousBeamBehaviour>();
            beam.MaxDistance = 6;
            beam.Ignore = 1 << ProjectileLayer;
            beam.FixedBase = BeamPart(go, 0, 0.5f);
            beam.Beam = BeamPart(go, 0.5f, 1);
            beam.VariableBeam = beam.Beam.transform;
            go.SetActive(false);
        });
    }

    static ContinuousDamageGiver BeamPart(GameObject beam, float x, float length)
    {
        var go = new GameObject("Part", typeof(Animator), typeof(BoxCollider2D), typeof(BeamAnimatorController));
        go.layer = ProjectileLayer;
        go.transform.SetParent(beam.transform, false);
        go.transform.localPosition = new Vector3(x, 0, 0);
        var box = go.GetComponent<BoxCollider2D>();
        box.isTrigger = true;
        box.size = new Vector2(length, 0.2f);
        box.offset = new Vector2(length / 2, 0);
        go.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController("Beam").AddState("On")
            .AddState("Shrink", 0.2f, 1f, ScriptableObject.CreateInstance<ShrinkStateBehaviour>()).AddState("Off")
            .AddTransition("On", "Shrink", AnimatorCondition.Trigger("Shrink")).AddTransition("Shrink", "Off", 1f);
        var giver = go.AddComponent<ContinuousDamageGiver>();
        giver.BaseDamage = 1;
        return giver;
    }

    static ContinuousWeaponBehaviour BeamGun()
    {
        var gun = Owner(EnemyLayer, 0).gameObject.AddComponent<ContinuousWeaponBehaviour>();
        gun.ProjectilePrefab = BeamPrefab();
        return gun;
    }

    static float BeamLength() { return Live("Beam").Single().GetComponent<ContinuousBeamBehaviour>().VariableBeam.localScale.x; }

    [Fact]
    public void BeamReachesTheFirstObstacleHurtsWhatStaysInItAndShrinksAwayOnExit()
    {
        ContinuousWeaponBehaviour gun = null;
        SimpleHealthBehaviour player = null;
        Load(() => { gun = BeamGun(); player = Target(PlayerLayer, 2); });
        int hits = 0;
        player.TookDamage += (s, e) => hits++;

        gun.EnterAttackState(ShootingDirection.Forward);
        Assert.Same(gun.GetOwner().GunTips[2].transform, Live("Beam").Single().transform.parent);
        Assert.Equal(1, BeamLength(), 3); // up to the player's face at 1.5
        EngineHost.Step(6);
        Assert.Equal(5, hits); // the first step only enters
        gun.ExitAttackState();
        EngineHost.Step(20);
        Assert.Empty(Live("Beam"));
    }

    [Fact]
    public void BeamSparesItsOwnersLayerAndClosesWhenItsOwnerDies()
    {
        ContinuousWeaponBehaviour gun = null;
        SimpleHealthBehaviour ally = null;
        Load(() => { gun = BeamGun(); ally = Target(EnemyLayer, 2); });

        gun.EnterAttackState(ShootingDirection.Forward);
        EngineHost.Step(5);
        Assert.Equal(100, ally.GetCurrentHealth());
        gun.GetComponent<IDamageResolver>().Die();
        Assert.False(gun.IsAttacking());
        EngineHost.Step(20);
        Assert.Empty(Live("Beam"));
    }

    [Fact]
    public void RoboticContinuousAttackerBeamsWhileInItsAttackState()
    {
        RoboticContinuouslyAttackingAnimatorController robot = null;
        Load(() =>
        {
            var owner = Owner(EnemyLayer, 0, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(HumanoidMovementBehaviour), typeof(SimpleHealthBehaviour), typeof(ContinuousWeaponBehaviour));
            owner.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController("Robot").AddState("Idle")
                .AddState("Move", 1f, 1f, ScriptableObject.CreateInstance<MoveStateBehaviour>())
                .AddState("Attack", 1f, 1f, ScriptableObject.CreateInstance<ContinuousAttackStateBehaviour>())
                .AddTransition("Idle", "Attack", AnimatorCondition.If("PleaseAttack")).AddTransition("Attack", "Idle", AnimatorCondition.IfNot("PleaseAttack"));
            owner.GetComponent<ContinuousWeaponBehaviour>().ProjectilePrefab = BeamPrefab();
            robot = owner.gameObject.AddComponent<RoboticContinuouslyAttackingAnimatorController>();
        });

        robot.PleaseAttack = true;
        EngineHost.Step();
        Assert.True(robot.IsAttacking);
        Assert.Equal(5.5f, BeamLength(), 3); // nothing in the way: MaxDistance
        robot.PleaseAttack = false;
        EngineHost.Step(20);
        Assert.Empty(Live("Beam"));
    }
}
