/*
 * Exercises poison, explosion and beam weapons by building small scenes with the shared
 * WeaponsTests helpers, advancing the engine with Step and reading results through Live, health
 * values and damage events. Ball, Barrel and BeamPrefab return inactive prefabs that the scene's
 * PoolsManager copies when a weapon fires or a body dies. Hit counts are compared with step
 * counts, where the first step of an overlap only registers the entry and does no damage.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static ShootingDirection;
using static UnityEngine.AnimatorCondition;
using static UnityEngine.EngineHost;

/// Jobs 11-13.
public partial class WeaponsTests
{
    // ---- 11. Poison ----

    /// A ball (its PrefabReference names its own prefab) whose sludge lasts 1 s and hurts 1 a hit.
    static GameObject Ball(int spawns)
    {
        // With AttackRate 0 the sludge may hurt on every step, and with Lifetime 1 it is gone
        // after a second; SludgesHurtATargetOnceAFrameUntilTheirEnd relies on both.
        var sludge = Prefab<PoisonSludgeBehaviour>("Sludge", s => { s.Lifetime = 1; s.AttackRate = 0; s.BaseDamage = 1; s.GetComponent<Collider2D>().isTrigger = true; }, typeof(BoxCollider2D));
        var ball = Prefab<PoisonBallBehaviour>("Ball", b => { b.PoisonSludgePrefab = sludge; b.Spawns = spawns; b.ImpulseForce = 3; }, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(PrefabReference));
        ball.GetComponent<PrefabReference>().Prefab = ball;
        return ball;
    }

    [Fact]
    public void PoisonBarrelDeathLeavesSludgeAndFiresFiveWays()
    {
        PoisonBarrelBehaviour barrel = null;
        // The barrel is an Enemy owner at x 0 whose gun holds balls, and the player's laser from x
        // -1 reaches it 1 unit away.
        Load(() => { gun = Gun(Owner(Player, -1), Laser(null)); barrel = Gun(Owner(Enemy, 0, typeof(PoisonBarrelBehaviour)), Ball(0)).GetComponent<PoisonBarrelBehaviour>(); });
        int deaths = 0;
        barrel.Died += (s, e) => deaths++;
        gun.AttackImmediately(Forward); // 10 damage at 1 unit
        Assert.Equal(1, deaths);
        // The sludge lands half a unit below the barrel's centre, at the bottom edge of its
        // default 1-unit box.
        Near(new Vector3(0, -0.5f, 1), Live("Sludge").Single().transform.position);
        // The balls leave along the five gun tips, turned 90, 45, 0, -45 and -90 degrees, so their
        // sorted headings run from -90 to 90 in 45-degree steps.
        Assert.Equal(new[] { -90f, -45f, 0f, 45f, 90f }, Angles("Ball"));
    }

    [Fact]
    public void PoisonBallSplitsLeavesSludgeOnGroundAndHurtsTheRest()
    {
        BoxCollider2D ground = null;
        Load(() => { owner = Owner(Player, -8); enemy = Target(Enemy, 5); ground = Make<BoxCollider2D>("Ground", new Vector3(0, -1, 1)); });
        // Centred at y -1 with size 20 x 1, the ground spans y -1.5 to -0.5 and x -10 to 10, under
        // both drop points.
        ground.size = new Vector2(20, 1);
        ground.gameObject.layer = Ground;
        var splitting = Ball(1);
        splitting.GetComponent<PrefabReference>().Prefab = Ball(0); // it splits into balls of another prefab
        Spawn(splitting, 0, 0, -90, owner.gameObject);
        Live("Ball").Single().GetComponent<PoisonBallBehaviour>().DerivedCount = 1; // a first split's child
        // A second ball is dropped straight down from above the enemy at x 5.
        Spawn(Ball(0), 5, 1.5f, -90, owner.gameObject);
        while (Live("Ball").Length < 3) Step();
        // The filter x < 3 leaves out the ball dropped over the enemy, so only the two split
        // children are counted.
        Assert.Equal(new[] { 2, 2 }, Live("Ball").Where(b => b.transform.position.x < 3).Select(b => b.GetComponent<PoisonBallBehaviour>().DerivedCount));
        Step(45);
        Assert.Empty(Live("Ball"));
        Assert.Equal(3, Live("Sludge").Length); // the first ball's and its two children's
        // Each sludge becomes a child of the ground collider it landed on.
        Assert.All(Live("Sludge"), s => Assert.Same(ground.transform, s.transform.parent));
        Assert.Equal(90, enemy.GetCurrentHealth());
    }

    [Fact]
    public void SludgesHurtATargetOnceAFrameUntilTheirEnd()
    {
        // Taking the sludge from a Ball gives it the same lifetime of 1 and damage of 1.
        var sludge = Ball(0).GetComponent<PoisonBallBehaviour>().PoisonSludgePrefab;
        // The moving target brings a Rigidbody2D, which 2D trigger contacts with the body-less
        // sludges need.
        Load(() => enemy = Target(Enemy, 0, 0, true));
        Spawn(sludge, 0, 0, 0, null);
        // The two sludges overlap the target together, yet 11 steps give only 10 hits, so a second
        // sludge adds no hit in the same step.
        Spawn(sludge, 0, 0.2f, 0, null);
        int hits = 0;
        enemy.TookDamage += (s, e) => hits++;
        Step(11);
        Assert.Equal(10, hits); // the first step only enters
        // After 66 steps in all, both sludges have outlived their lifetime and are inactive again.
        Step(55);
        Assert.Empty(Live("Sludge"));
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
        // The player at (0, 5) gives the camera someone to follow; a and b overlap the first
        // blast, and the enemy's box edge is 0.7 from both the origin and a.
        Load(() => { Cam(); Target(Player, 0, 5); a = Barrel(0, boom); b = Barrel(1.2f, boom); enemy = Target(Enemy, -1.2f); });
        int deaths = 0;
        a.Died += (s, e) => deaths++;
        b.Died += (s, e) => deaths++;
        // With no owner this blast spares players, but not barrels or enemies.
        SceneUtilities.Explode(boom, null, At, Quaternion.identity);
        // Each barrel dies exactly once, though a also lies inside b's blast and b inside a's.
        Assert.Equal(2, deaths);
        Assert.Equal(new[] { 0, 0, 1.2f }, Live("Boom").Select(x => x.transform.position.x).OrderBy(x => x)); // one where each barrel died
        Assert.Equal(100 - 2 * 10 * (1 - 0.7f / 1.5f), enemy.GetCurrentHealth(), 3); // the first blast's, then a's
    }

    [Fact]
    public void ExplosionFallsOffSparesOwnerOrPlayersPushesShakesAndCleansUp()
    {
        var prefab = Boom(10);
        CameraFollower cam = null;
        // The enemy at the origin owns the blast; the player's box edge is 0.75 away and the
        // ally's, below, 1.05 away.
        Load(() => { cam = Cam(); enemy = Target(Enemy, 0); player = Target(Player, 1.25f); ally = Target(Player, 0, -1.55f, true); });
        SceneUtilities.Explode(prefab, enemy.gameObject, At, Quaternion.identity);
        Assert.Equal(100, enemy.GetCurrentHealth());
        // 10 x (1 - 0.75 / 1.5) = 5 damage.
        Assert.Equal(95, player.GetCurrentHealth(), 3); // its box 0.75 away
        // 10 x (1 - 1.05 / 1.5) = 3 damage.
        Assert.Equal(97, ally.GetCurrentHealth(), 3); // 1.05 away
        // The gravity-free ally below the centre is pushed straight down.
        Near(new Vector3(0, -10), Velocity(ally));
        Assert.Equal(2 * 1.5f / 10, cam.ShakeIntensity, 3);
        var boom = Live("Boom").Single();
        // After 33 steps the 0.5 s animation is over and the sprite is hidden, while the copy
        // stays active as its one-second sound plays.
        Step(33);
        Assert.False(boom.GetComponent<SpriteRenderer>().enabled);
        Assert.True(boom.activeSelf);
        // After 63 steps in all the sound is over too and the copy is inactive.
        Step(30);
        Assert.False(boom.activeSelf);
        SceneUtilities.Explode(prefab, null, At, Quaternion.identity);
        Assert.Equal(95, player.GetCurrentHealth(), 3); // no owner: players are spared
        // The enemy, 0 away from the centre, takes the full 10.
        Assert.Equal(90, enemy.GetCurrentHealth(), 3);
        prefab.GetComponent<ExplosionBehaviour>().PlayerCanDamageHimself = true;
        // With PlayerCanDamageHimself set, the next blast also takes 5 from the player.
        SceneUtilities.Explode(prefab, null, At, Quaternion.identity);
        Assert.Equal(90, player.GetCurrentHealth(), 3);
    }

    // ---- 13. Beam ----

    /// A beam: a fixed base 0.5 long, then a variable part scaled to reach the first obstacle.
    static GameObject BeamPrefab()
    {
        return MakePrefab("Beam", go =>
        {
            var beam = go.AddComponent<ContinuousBeamBehaviour>();
            // BeamPart puts each part on the Projectile layer, so ignoring that layer keeps the
            // beam's own parts out of what can stop it.
            beam.MaxDistance = 6; beam.Ignore = 1 << Projectile;
            beam.FixedBase = BeamPart(go, 0, 0.5f);
            beam.Beam = BeamPart(go, 0.5f, 1);
            // VariableBeam is the transform whose x scale BeamLength reads.
            beam.VariableBeam = beam.Beam.transform;
            go.SetActive(false);
        });
    }

    static ContinuousDamageGiver BeamPart(GameObject beam, float x, float length)
    {
        var go = new GameObject("Part", typeof(Animator), typeof(BoxCollider2D), typeof(BeamAnimatorController));
        go.layer = Projectile;
        go.transform.SetParent(beam.transform, false);
        go.transform.localPosition = new Vector3(x, 0, 0);
        var box = go.GetComponent<BoxCollider2D>();
        // An offset of half the length makes the box run from the part's origin to length along x,
        // so scaling x stretches it away from the base.
        box.isTrigger = true; box.size = new Vector2(length, 0.2f); box.offset = new Vector2(length / 2, 0);
        // On goes to Shrink on the Shrink trigger, and Shrink goes to Off at exit time 1.
        go.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController("Beam").AddState("On")
            .AddState("Shrink", 0.2f, 1f, ScriptableObject.CreateInstance<ShrinkStateBehaviour>()).AddState("Off")
            .AddTransition("On", "Shrink", Trigger("Shrink")).AddTransition("Shrink", "Off", 1f);
        return go.AddComponent<ContinuousDamageGiver>();
    }

    void BeamGun()
    {
        beamGun = Owner(Enemy, 0).gameObject.AddComponent<ContinuousWeaponBehaviour>();
        beamGun.ProjectilePrefab = BeamPrefab();
    }

    static float BeamLength() { return Live("Beam").Single().GetComponent<ContinuousBeamBehaviour>().VariableBeam.localScale.x; }

    [Fact]
    public void BeamHurtsWhatStaysInItAndShrinksAwayOnExit()
    {
        Load(() => { BeamGun(); player = Target(Player, 2); });
        int hits = 0;
        player.TookDamage += (s, e) => hits++;
        beamGun.EnterAttackState(Forward);
        // GunTips[2] is the Forward tip, turned 0 degrees.
        Assert.Same(beamGun.GetOwner().GunTips[2].transform, Live("Beam").Single().transform.parent);
        // The fixed base covers 0 to 0.5, so the variable part spans 0.5 to 1.5.
        Assert.Equal(1, BeamLength(), 3); // up to the player's box at 1.5
        Step(6);
        Assert.Equal(5, hits); // the first step only enters
        // After ExitAttackState the beam shrinks and its copy is inactive within 20 steps.
        beamGun.ExitAttackState();
        Step(20);
        Assert.Empty(Live("Beam"));
        var lone = new GameObject("Lone"); // a part with no beam above it, touching nothing
        lone.transform.position = Vector3.up * 50;
        // The test only requires that shrinking a part with no beam parent runs 20 steps without
        // an exception.
        BeamPart(lone, 0, 1).GetComponent<BeamAnimatorController>().Shrink();
        Step(20);
    }

    [Fact]
    public void BeamSparesItsOwnersLayerAndClosesWhenItsOwnerDies()
    {
        // The ally stands on the Enemy layer, the same as the beam's owner.
        Load(() => { BeamGun(); ally = Target(Enemy, 2); });
        beamGun.EnterAttackState(Forward);
        Step(5);
        Assert.Equal(100, ally.GetCurrentHealth());
        // Killing the owner through its damage resolver ends the attack at once.
        beamGun.GetComponent<IDamageResolver>().Die();
        Assert.False(beamGun.IsAttacking());
        Step(20);
        Assert.Empty(Live("Beam"));
    }

    [Fact]
    public void RoboticContinuousAttackerBeamsWhileInItsAttackState()
    {
        RoboticContinuouslyAttackingAnimatorController robot = null;
        Load(() =>
        {
            // Given extra types, Owner adds no SimpleHealthBehaviour by itself, so it is listed
            // here.
            var owner = Owner(Enemy, 0, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(HumanoidMovementBehaviour), typeof(SimpleHealthBehaviour), typeof(ContinuousWeaponBehaviour));
            // Idle goes to Attack while PleaseAttack holds and back when it is cleared; the Attack
            // state carries ContinuousAttackStateBehaviour.
            owner.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController("Robot").AddState("Idle")
                .AddState("Move", 1f, 1f, ScriptableObject.CreateInstance<MoveStateBehaviour>())
                .AddState("Attack", 1f, 1f, ScriptableObject.CreateInstance<ContinuousAttackStateBehaviour>())
                .AddTransition("Idle", "Attack", If("PleaseAttack")).AddTransition("Attack", "Idle", IfNot("PleaseAttack"));
            owner.GetComponent<ContinuousWeaponBehaviour>().ProjectilePrefab = BeamPrefab();
            robot = owner.gameObject.AddComponent<RoboticContinuouslyAttackingAnimatorController>();
        });
        robot.PleaseAttack = true;
        // One step is enough for the animator to enter Attack and open the beam.
        Step();
        Assert.True(robot.IsAttacking);
        Assert.Equal(5.5f, BeamLength(), 3); // nothing in the way: MaxDistance
        robot.PleaseAttack = false;
        // Clearing PleaseAttack returns the animator to Idle, and the beam shrinks away within 20
        // steps.
        Step(20);
        Assert.Empty(Live("Beam"));
    }
}
