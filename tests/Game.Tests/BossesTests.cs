/*
 * Tests for four boss fights. Each fight is put together by a builder (City, Final, Jungle, Sewer)
 * on top of Level, which adds the world, the HUD objects and a tagged player. Bosses get an
 * animator controller whose states carry the boss's StateMachineBehaviour types, a death path from
 * Mortal, guns with one tip per shooting direction, and prefabs made by EngineHost.MakePrefab.
 * Tests step whole frames of F = 1/60 s, so a frame count divided by 60 gives seconds. They then
 * check positions with Near, weapons with IsAttacking, spawns with Alive and Bullets, and the end
 * of the level with Finishing.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using C = UnityEngine.AnimatorCondition;

public class BossesTests : EngineTest
{
    /// <summary>
    /// Fixed frame time passed to EngineHost.Step, so N frames are N/60 s: Step(61) is just over 1
    /// s and Step(300) is 5 s.
    /// </summary>
    const float F = 1f / 60f;
    /// <summary>
    /// Eight angles about z, one for each tip Gun creates; the tip at index i is turned by
    /// TipAngles[i] degrees.
    /// </summary>
    static readonly float[] TipAngles = { 90, 45, 0, -45, -90, 0, 180, 0 };

    /// <summary>
    /// State machine behaviours are ScriptableObjects, so they are created with CreateInstance and
    /// not with new.
    /// </summary>
    static T New<T>() where T : StateMachineBehaviour { return ScriptableObject.CreateInstance<T>(); }
    static GameObject Player() { return GameObject.FindWithTag("Player"); }
    static void Step(int frames) { EngineHost.Step(frames, F); }
    /// <summary>
    /// Passes when the two points are closer than 0.01; the message shows both.
    /// </summary>
    static void Near(Vector2 expected, Vector2 actual) { Assert.True((expected - actual).magnitude < 0.01f, expected + " != " + actual); }
    /// <summary>
    /// Teleports the player's transform and resets y to 0.
    /// </summary>
    static void MovePlayer(float x) { Player().transform.position = new Vector3(x, 0, 0); }

    static GameObject Thing(string name, float x, float y, Transform parent = null)
    {
        // Layer 9 and tag Enemy apply to everything built here, arena markers included; with a
        // null parent the object stays at the root, so x and y are world coordinates.
        var go = new GameObject(name) { layer = 9, tag = "Enemy" };
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    /// A level: GameManager, pools, the HUD that FinishLevel needs, and the player at (px, 0).
    static void Level(float px)
    {
        World();
        new GameObject("HudCanvas", typeof(Animator), typeof(HudAnimatorController));
        new GameObject("LivesCount", typeof(Text));
        // Tag Player is how Player() finds it; it stands at (px, 0).
        var player = new GameObject("Player", typeof(BoxCollider2D)) { tag = "Player", layer = 8 };
        player.transform.position = new Vector3(px, 0, 0);
    }

    /// <summary>
    /// Read from the GameManager singleton of the level.
    /// </summary>
    static bool Finishing() { return Manager<GameManager>.Instance.LevelIsFinishing; }

    /// Health dying through the animator: any state goes to a dead state on PleaseDie.
    static RuntimeAnimatorController Mortal(GameObject go, float hp, RuntimeAnimatorController c, params StateMachineBehaviour[] dead)
    {
        // With no controller given, a one-state Alive controller is made. Dead always carries
        // DieStateBehaviour first, then any extra behaviours, and any state reaches it on the
        // PleaseDie trigger. The controller is returned so a caller can chain more states after
        // Dead, as City does with Gone.
        c = c ?? new RuntimeAnimatorController(go.name).AddState("Alive");
        c.AddState("Dead", 1f, 1f, new[] { New<DieStateBehaviour>() }.Concat(dead).ToArray())
            .AddAnyStateTransition("Dead", false, C.Trigger("PleaseDie"));
        go.AddComponent<SpriteRenderer>();
        go.AddComponent<BoxCollider2D>();
        go.AddComponent<BlinkBehaviour>();
        go.AddComponent<Animator>().runtimeAnimatorController = c;
        go.AddComponent<SimpleHealthBehaviour>().MaxHealth = hp;
        return c;
    }

    /// A shot from the player, dealing exactly damage.
    static void Hit(Component target, float damage)
    {
        var shot = Make<SimpleDamageGiverBehaviour>("Shot", target.transform.position);
        shot.BaseDamage = damage;
        // The player owns every shot; the final boss test expects this owner on the goons' deaths
        // after the boss dies.
        shot.SetOwner(Player());
        // Damage goes through whatever IDamageResolver the target has: SimpleHealthBehaviour on
        // bosses and turrets, ArmDamageResolver on arms and tentacles.
        target.GetComponent<IDamageResolver>().TakeDamageFrom(shot);
    }

    static GameObject Bullet()
    {
        // Each call makes a separate prefab: inactive, a trigger, no gravity, layer 10,
        // InitialImpulseForce 10.
        return EngineHost.MakePrefab("Bullet", go =>
        {
            go.layer = 10;
            go.GetComponent<BoxCollider2D>().isTrigger = true;
            go.GetComponent<Rigidbody2D>().gravityScale = 0;
            go.AddComponent<PhysicalProjectileBehaviour>().InitialImpulseForce = 10;
            go.SetActive(false);
        }, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D));
    }

    /// <summary>
    /// Counts whatever the engine's lookup returns; the tests only check lower bounds on it.
    /// </summary>
    static int Bullets() { return Object.FindObjectsOfType<PhysicalProjectileBehaviour>().Length; }

    /// A weapon with a gun tip per ShootingDirection index, turned that way.
    static SimpleWeaponBehaviour Gun(GameObject go, float fireRate = 0.25f)
    {
        // FireRate 0.25 by default; every gun gets its own bullet prefab.
        var gun = go.AddComponent<SimpleWeaponBehaviour>();
        gun.ProjectilePrefab = Bullet();
        gun.FireRate = fireRate;
        // One tip per angle, eight in all, parented with local values kept and turned about z;
        // WeaponOwner gets them in TipAngles order.
        var tips = TipAngles.Select(a => new GameObject("Tip")).ToArray();
        for (int i = 0; i < tips.Length; i++)
        {
            tips[i].transform.SetParent(go.transform, false);
            tips[i].transform.localRotation = Quaternion.AngleAxis(TipAngles[i], Vector3.forward);
        }
        go.AddComponent<WeaponOwner>().GunTips = tips;
        return gun;
    }

    static GameObject Arm(Transform parent, float x)
    {
        // Arms hang 1 below the parent at the given x, take damage through ArmDamageResolver
        // rather than health, and carry their own gun.
        var arm = Thing("Arm", x, -1, parent);
        arm.AddComponent<SpriteRenderer>();
        arm.AddComponent<BoxCollider2D>();
        arm.AddComponent<ArmDamageResolver>();
        Gun(arm);
        return arm;
    }

    /// <summary>
    /// Goon prefabs are enemies with 10 health and the default Alive and Dead controller.
    /// </summary>
    static GameObject Goon(string name) { return EngineHost.MakePrefab(name, go => { go.tag = "Enemy"; go.layer = 9; Mortal(go, 10, null); }); }

    static SimpleHealthBehaviour[] Alive(string prefix)
    {
        // Matches on the name prefix alone, so spawned copies with a (Clone) suffix count; health
        // and layer are not checked.
        return Object.FindObjectsOfType<SimpleHealthBehaviour>().Where(h => h.name.StartsWith(prefix)).ToArray();
    }

    static ContinuousDamageGiver BeamPart(GameObject beam, string name)
    {
        var part = new GameObject(name, typeof(BoxCollider2D), typeof(Animator), typeof(BeamAnimatorController));
        part.transform.SetParent(beam.transform, false);
        part.GetComponent<BoxCollider2D>().isTrigger = true;
        // Grow goes to Shrink on the Shrink trigger, and Shrink goes on to Closed with no
        // condition.
        part.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController("Beam")
            .AddState("Grow").AddState("Shrink", 0.2f, 1f, New<ShrinkStateBehaviour>()).AddState("Closed")
            .AddTransition("Grow", "Shrink", C.Trigger("Shrink")).AddTransition("Shrink", "Closed", 1f);
        return part.AddComponent<ContinuousDamageGiver>();
    }

    // ---- City boss (job 40) ----

    static CityBossController City(float px)
    {
        Level(px);
        var go = Thing("CityBoss", 0, 4);
        // Kinematic, so gravity does not pull the boss down from y 4.
        go.AddComponent<Rigidbody2D>().isKinematic = true;
        // SwingAndStomp returns to Following without a condition, and ShootBeam returns on a
        // second shoot beam trigger. Dead gets CityBossDeadBehaviour after DieStateBehaviour, and
        // the returned controller then gains Gone, reached from Dead by another PleaseDie.
        Mortal(go, 100, new RuntimeAnimatorController("CityBoss")
            .AddState("Following", 1f, 1f, New<CityBossFollowingBehaviour>())
            .AddState("SwingAndStomp", 3f, 1f, New<CityBossCommitDownMoveBehaviour>())
            .AddState("ShootBeam", 1f, 1f, New<CityBossShootBeamBehaviour>())
            .AddTransition("Following", "SwingAndStomp", C.Trigger("swing once"))
            .AddTransition("SwingAndStomp", "Following", 1f)
            .AddTransition("Following", "ShootBeam", C.Trigger("shoot beam"))
            .AddTransition("ShootBeam", "Following", C.Trigger("shoot beam")), New<CityBossDeadBehaviour>())
            .AddState("Gone").AddTransition("Dead", "Gone", C.Trigger("PleaseDie"));
        Gun(go);
        go.AddComponent<ContinuousWeaponBehaviour>().ProjectilePrefab = EngineHost.MakePrefab("Beam", b =>
        {
            // ContinuousBeamBehaviour reaching MaxDistance 10, with a fixed base part and a ray
            // part whose transform is VariableBeam.
            var beam = b.AddComponent<ContinuousBeamBehaviour>();
            beam.MaxDistance = 10;
            beam.FixedBase = BeamPart(b, "Base");
            beam.Beam = BeamPart(b, "Ray");
            beam.VariableBeam = beam.Beam.transform;
            b.SetActive(false);
        });
        var boss = go.AddComponent<CityBossController>();
        boss.LeftArm = Arm(go.transform, -2);
        boss.RightArm = Arm(go.transform, 2);
        // No setup, so its copies are named Boom(Clone), which Booms() counts.
        boss.ScenicDeadExplosion = EngineHost.MakePrefab("Boom", null);
        boss.DownModifier = 1;
        return boss;
    }

    static int Booms() { return Object.FindObjectsOfType<Transform>().Count(t => t.name == "Boom(Clone)"); }

    [Fact]
    public void CityBossFollowsFiringAndItsDeathFinishesTheLevel()
    {
        CityBossController boss = null;
        Scene(() => boss = City(6));
        // After 61 frames, about 1 s, the boss has moved from x 0 to 2 toward the player at 6 and
        // aims right; the head and the left arm are both firing.
        Step(61);
        Near(new Vector3(2, 4, 0), boss.transform.position);
        var head = boss.GetComponent<SimpleWeaponBehaviour>();
        Assert.Equal(ShootingDirection.Right, head.GetCurrentAttackDirection());
        Assert.True(head.IsAttacking() && boss.LeftArm.GetComponent<SimpleWeaponBehaviour>().IsAttacking());
        Assert.True(Bullets() >= 6);

        // 1000 against 100 health; within 300 frames (5 s) the boss is gone and the level is
        // finishing.
        Hit(boss, 1000);
        Step(300);
        Assert.False(boss.gameObject.activeSelf);
        Assert.True(Finishing());
    }

    [Fact]
    public void CityBossDeathShakesAndExplodesForDeathTimeFromDying()
    {
        CityBossController boss = null;
        // The player at x 40 keeps the boss moving; its position is taken after 300 frames, just
        // before the fatal hit.
        Scene(() => boss = City(40));
        Step(300);
        var at = boss.transform.position;
        Hit(boss, 1000);
        // From the hit, the position is sampled at frame 2 and checked again at frame 222. By then
        // the boss is still active, has moved but stays within 1.05 of where it died, and 11 or 12
        // explosions exist.
        Step(2);
        var shaken = boss.transform.position;
        Step(220);
        Assert.True(boss.gameObject.activeSelf);
        Assert.False(Finishing());
        Assert.NotEqual(shaken, boss.transform.position);
        Assert.InRange((boss.transform.position - at).magnitude, 0f, 1.05f);
        Assert.InRange(Booms(), 11, 12);
        // Gone by frame 252, so the death lasts between 222/60 = 3.7 s and 252/60 = 4.2 s.
        Step(30);
        Assert.False(boss.gameObject.activeSelf);
        Assert.True(Finishing());
    }

    [Fact]
    public void CityBossWithAnArmLeftStompsToThePlayersHeightOnceLinedUpAndBack()
    {
        CityBossController boss = null;
        Scene(() => boss = City(-2));
        Step(1);
        // Killing one arm leaves the other. 133 frames (about 2.2 s) later the head aims left and
        // the boss has stomped down to y 0, the player's height, at x -2.
        Hit(boss.RightArm.transform, 100);
        Step(133);
        Assert.Equal(ShootingDirection.Left, boss.GetComponent<SimpleWeaponBehaviour>().GetCurrentAttackDirection());
        Near(new Vector3(-2, 0, 0), boss.transform.position);
        // 96 frames (1.6 s) later it is back up at y 4.
        Step(96);
        Near(new Vector3(-2, 4, 0), boss.transform.position);
    }

    [Fact]
    public void CityBossWithoutArmsFiresItsBeamAfterThreeSecondsMovingAlong()
    {
        CityBossController boss = null;
        Scene(() => boss = City(4));
        Step(1);
        // Both arms die on frame 1.
        Hit(boss.LeftArm.transform, 100);
        Hit(boss.RightArm.transform, 100);
        var laser = boss.GetComponent<ContinuousWeaponBehaviour>();
        // At frame 171 (2.85 s) the laser is still off, with the boss over the player at (4, 4).
        // At frame 186 (3.1 s) it is on and a beam exists, which brackets three seconds.
        Step(170);
        Assert.False(laser.IsAttacking());
        Near(new Vector3(4, 4, 0), boss.transform.position);
        Step(15);
        Assert.True(laser.IsAttacking());
        Assert.NotNull(Object.FindObjectOfType<ContinuousBeamBehaviour>());
        MovePlayer(6);
        Step(60);
        // With the beam on, the boss follows the player to x 6 within a second; the last argument
        // is precision, one decimal place.
        Assert.Equal(6f, boss.transform.position.x, 1);
        // 135 frames later the laser is off and its beam object is gone.
        Step(135);
        Assert.False(laser.IsAttacking());
        Assert.Null(Object.FindObjectOfType<ContinuousBeamBehaviour>());
    }

    // ---- Final boss (job 41) ----

    static FinalBossController Final(float px, int maxAlive)
    {
        Level(px);
        var go = Thing("FinalBoss", 0, 5);
        // Gravity off, so only the boss's own movement changes its height.
        go.AddComponent<Rigidbody2D>().gravityScale = 0;
        // The three phases cycle Following, MoveFreely, SpawnGoons and back to Following, each
        // step on the same next state trigger.
        Mortal(go, 100, new RuntimeAnimatorController("FinalBoss")
            .AddState("Following", 1f, 1f, New<FinalBossFollowingBehaviour>())
            .AddState("MoveFreely", 1f, 1f, New<FinalBossMoveFreelyBehaviour>())
            .AddState("SpawnGoons", 1f, 1f, New<FinalBossSpawnGoonsBehaviour>())
            .AddTransition("Following", "MoveFreely", C.Trigger("next state"))
            .AddTransition("MoveFreely", "SpawnGoons", C.Trigger("next state"))
            .AddTransition("SpawnGoons", "Following", C.Trigger("next state")));
        Gun(go);
        var spawner = go.AddComponent<EnemySpawnerBehaviour>();
        spawner.Rate = 2;
        spawner.MaximalAliveSpawns = maxAlive;
        // Disabled at first; Rate 2 and the MaximalAliveSpawns cap apply once it is enabled.
        spawner.enabled = false;
        var boss = go.AddComponent<FinalBossController>();
        boss.FollowForce = 10;
        boss.FollowDuration = 1;
        boss.MoveFreelySpeed = 10;
        boss.GoonSpawningDuration = 2;
        // The centre marker lies where the boss starts, at (0, 5).
        boss.ArenaCenter = Thing("ArenaCenter", 0, 5).transform;
        boss.SpawnPrefabs = new[] { Goon("GoonA"), Goon("GoonB") };
        return boss;
    }

    [Fact]
    public void FinalBossFightsInPhasesAndItsDeathKillsEveryEnemyForItsKiller()
    {
        FinalBossController boss = null;
        Scene(() => boss = Final(6, 10));
        // 270 frames (4.5 s) leave 4 or 5 goons alive.
        Step(270);
        var goons = Alive("Goon");
        Assert.InRange(goons.Length, 4, 5);
        var killers = new List<GameObject>();
        // Each goon records who owned the last damage giver when it died.
        foreach (var g in goons) g.Died += (s, e) => killers.Add(e.LastDamageGiver.GetOwner());

        Hit(boss, 1000);
        Step(3);
        // Repeat with goons.Length means each goon died once, every time credited to the player
        // who killed the boss, and all of them ended on layer 12.
        Assert.Equal(Enumerable.Repeat(Player(), goons.Length), killers);
        Assert.All(goons, g => Assert.Equal(12, g.gameObject.layer));
        Assert.True(Finishing());
    }

    [Fact]
    public void FinalBossChasesWithForceShootingDownForFollowDurationThenGoesToTheCentre()
    {
        FinalBossController boss = null;
        Scene(() => boss = Final(-6, 10));
        // At frame 30 the boss is pushed left toward the player at -6, faces left
        // (transform.right.x < 0) and fires down.
        Step(30);
        var gun = boss.GetComponent<SimpleWeaponBehaviour>();
        Assert.True(boss.GetComponent<Rigidbody2D>().velocity.x < 0 && boss.transform.right.x < 0);
        Assert.True(gun.IsAttacking() && gun.GetCurrentAttackDirection() == ShootingDirection.Down);
        // At frame 75 (1.25 s), past FollowDuration 1, it has stopped firing and is still left of
        // x -3.
        Step(45);
        Assert.False(gun.IsAttacking());
        Assert.True(boss.transform.position.x < -3);
        // By frame 120 (2 s) it has moved back to the arena centre at (0, 5).
        Step(45);
        Near(new Vector3(0, 5, 0), boss.transform.position);
    }

    [Fact]
    public void FinalBossSpawnsRandomGoonsKinematicUntilMaximalAliveSpawns()
    {
        FinalBossController boss = null;
        Scene(() => boss = Final(6, 6));
        // Lengthened to 5 s after the build; the checks at frame 258 still expect the phase to be
        // over, with exactly the cap of six goons.
        boss.GoonSpawningDuration = 5;
        var body = boss.GetComponent<Rigidbody2D>();
        Step(120);
        // At frame 120 (2 s) the boss is kinematic.
        Assert.True(body.isKinematic);
        Step(138);
        var goons = Alive("Goon");
        // Six goons are alive, both prefabs are used, and all stand at the centre where the boss
        // spawned them; the boss is dynamic again and firing.
        Assert.Equal(6, goons.Length);
        Assert.Equal(2, goons.Select(g => g.name).Distinct().Count());
        Assert.All(goons, g => Near(new Vector3(0, 5, 0), g.transform.position));
        Assert.False(body.isKinematic);
        Assert.True(boss.GetComponent<SimpleWeaponBehaviour>().IsAttacking());
    }

    // ---- Jungle boss (job 42) ----

    static JungleBossController Jungle(float x)
    {
        // The player always stands at x 2; x sets only where the boss starts.
        Level(2);
        var go = Thing("JungleBoss", x, 5);
        go.AddComponent<Rigidbody2D>().isKinematic = true;
        // From MoveFreely the goto triggers choose the sideways pass or the shoot-down, each with
        // its Pre state first; next advances every other step, ending back in MoveFreely.
        Mortal(go, 100, new RuntimeAnimatorController("JungleBoss")
            .AddState("Waiting")
            .AddState("MoveFreely", 1f, 1f, New<JungleBossMoveFreelyBehaviour>())
            .AddState("PreMoveSideways", 1f, 1f, New<JungleBossPreMoveSidewaysBehaviour>())
            .AddState("MoveSideways", 1f, 1f, New<JungleBossMoveSidewaysBehaviour>())
            .AddState("PreShootDown", 1f, 1f, New<JungleBossPreShootDownBehaviour>())
            .AddState("ShootDown", 1f, 1f, New<JungleBossShootDownBehaviour>())
            .AddTransition("Waiting", "MoveFreely", C.Trigger("next"))
            .AddTransition("MoveFreely", "PreMoveSideways", C.Trigger("goto move sideways"))
            .AddTransition("PreMoveSideways", "MoveSideways", C.Trigger("next"))
            .AddTransition("MoveSideways", "MoveFreely", C.Trigger("next"))
            .AddTransition("MoveFreely", "PreShootDown", C.Trigger("goto shoot down"))
            .AddTransition("PreShootDown", "ShootDown", C.Trigger("next"))
            .AddTransition("ShootDown", "MoveFreely", C.Trigger("next")));
        var boss = go.AddComponent<JungleBossController>();
        boss.TentacleWheel = Thing("Wheel", 0, 0, go.transform);
        // Two tentacles at x -1 and 1 on the wheel, each an Arm with gun and ArmDamageResolver
        // plus TentacleController, and each with an inactive ParticleEmitter child that the death
        // test expects to turn on.
        boss.Tentacles = new[] { -1f, 1f }.Select(tx =>
        {
            var t = Arm(boss.TentacleWheel.transform, tx);
            t.AddComponent<TentacleController>();
            Thing("ParticleEmitter", 0, 0, t.transform).SetActive(false);
            return t;
        }).ToArray();
        // Arena markers: centre at (0, 5), left and right at x -6 and 6, top at y 8.
        boss.ArenaCenter = Thing("Center", 0, 5).transform;
        boss.ArenaLeft = Thing("Left", -6, 5).transform;
        boss.ArenaRight = Thing("Right", 6, 5).transform;
        boss.ArenaTop = Thing("Top", 0, 8).transform;
        boss.MoveSpeed = 4;
        boss.ShootDownTime = 1;
        return boss;
    }

    [Fact]
    public void JungleBossFightsOnceEnteredAndItsDeathDropsTheTentacles()
    {
        JungleBossController boss = null;
        Scene(() => boss = Jungle(-4));
        // Before EnterFight the boss stays where it started for 30 frames.
        Step(30);
        Near(new Vector3(-4, 5, 0), boss.transform.position);
        boss.EnterFight();
        // 150 frames after entering the fight, both tentacles are firing.
        Step(150);
        Assert.True(boss.Tentacles.All(t => t.GetComponent<SimpleWeaponBehaviour>().IsAttacking()));
        Assert.True(Bullets() > 0);

        Hit(boss, 1000);
        // Heights are taken 2 frames after the fatal hit. 30 frames later each tentacle has left
        // the boss's hierarchy, fallen more than 1, and is on layer 12 with its emitter on and its
        // gun off.
        Step(2);
        var heights = boss.Tentacles.Select(t => t.transform.position.y).ToArray();
        Step(30);
        Assert.All(boss.Tentacles, t =>
        {
            Assert.NotSame(boss.transform, t.transform.root);
            Assert.Equal(12, t.layer);
            Assert.True(t.transform.Find("ParticleEmitter").gameObject.activeSelf);
            Assert.False(t.GetComponent<SimpleWeaponBehaviour>().IsAttacking());
        });
        Assert.True(boss.Tentacles.Select(t => t.transform.position.y).Zip(heights, (y, h) => y < h - 1).All(b => b));
        Assert.True(Finishing());
    }

    [Fact]
    public void JungleBossPassesSidewaysOrShootsDownFollowingThePlayerAtRandom()
    {
        JungleBossController boss = null;
        Scene(() => boss = Jungle(-4));
        Step(1);
        boss.EnterFight();
        var gun = boss.Tentacles[0].GetComponent<SimpleWeaponBehaviour>();
        bool was = false;
        float start = 0;
        Vector3 from = default;
        int sideways = 0, down = 0;
        // Runs up to 6000 frames (100 s) until both attack patterns have been seen at least once,
        // as the choice is random.
        for (int i = 0; i < 6000 && (sideways == 0 || down == 0); i++)
        {
            Step(1);
            var p = boss.transform.position;
            // The rising edge of IsAttacking records when and where a pattern's firing began; the
            // falling edge checks it.
            if (gun.IsAttacking() && !was) { start = Time.time; from = p; }
            if (!gun.IsAttacking() && was)
            {
                // Forward fire is the sideways pass, which starts at ArenaLeft (-6, 5) and ends at
                // ArenaRight (6, 5).
                if (gun.GetCurrentAttackDirection() == ShootingDirection.Forward)
                {
                    sideways++;
                    Near(new Vector3(-6, 5, 0), from);
                    Near(new Vector3(6, 5, 0), p);
                }
                else
                {
                    // Otherwise it is downward fire, which lasts ShootDownTime (1 s to one decimal
                    // place) and ends at (2, 8), the player's x at ArenaTop's height.
                    down++;
                    Assert.Equal(ShootingDirection.Down, gun.GetCurrentAttackDirection());
                    Assert.Equal(1f, Time.time - start, 1);
                    Near(new Vector3(2, 8, 0), p);
                }
            }
            was = gun.IsAttacking();
        }
        Assert.True(sideways > 0 && down > 0);
    }

    [Fact]
    public void JungleBossSpeedsUpAsItsHealthDropsUpToThreeTimesMoveSpeed()
    {
        JungleBossController boss = null;
        // Starting at x -40 keeps the boss moving toward +x through all three windows, as the
        // positive expected speeds require.
        Scene(() => boss = Jungle(-40));
        Step(1);
        boss.EnterFight();
        Step(3);
        var speeds = new List<float>();
        // Damage 0, 50 and 40 leaves health at 100, 50 and 10 out of 100.
        foreach (var damage in new[] { 0f, 50f, 40f })
        {
            if (damage > 0) Hit(boss, damage);
            float x = boss.transform.position.x;
            // 30 frames are 0.5 s, so the change in x times 2 is units per second.
            Step(30);
            speeds.Add((boss.transform.position.x - x) * 2);
        }
        // MoveSpeed 4 times 1, 2 and 3 after rounding: 4 at full health, 8 at half and 12 at a
        // tenth.
        Assert.Equal(new float[] { 4, 8, 12 }, speeds.Select(s => (float)System.Math.Round(s)));
    }

    // ---- Sewer boss (job 43) ----

    static SewerBossController Sewer()
    {
        // The player is at x -5, 2 left of the left turret.
        Level(-5);
        var go = Thing("SewerBoss", 0, 0);
        Mortal(go, 100, null);
        Gun(go);
        var boss = go.AddComponent<SewerBossController>();
        boss.SpawnRate = 1;
        // Two turret heads at (-3, 2) and (3, 2) are children of the boss, each with its own death
        // path and 10 health.
        boss.TurretHeads = new[] { -3f, 3f }.Select(x =>
        {
            var t = Thing("Turret", x, 2, go.transform);
            Mortal(t, 10, null);
            return t;
        }).ToArray();
        boss.EnemySpawns = new[] { Goon("RatA"), Goon("RatB") };
        return boss;
    }

    [Fact]
    public void SewerBossSpawnsFromDeadTurretsFiresAndItsDeathKillsItsSpawns()
    {
        SewerBossController boss = null;
        Scene(() => boss = Sewer());
        Step(1);
        // Both turrets die. 30 frames later a rat has come from each dead turret's place and the
        // boss fires.
        foreach (var t in boss.TurretHeads) Hit(t.transform, 100);
        Step(30);
        var rats = Alive("Rat");
        Assert.Equal(2, rats.Length);
        Assert.True(boss.GetComponent<SimpleWeaponBehaviour>().IsAttacking());

        // Killing the boss puts each rat on layer 12 within 2 frames.
        Hit(boss, 1000);
        Step(2);
        Assert.All(rats, r => Assert.Equal(12, r.gameObject.layer));
    }

    [Fact]
    public void SewerTurretPlaceSpawnsAnAllyEverySpawnRateWhileThePlayerIsInRange()
    {
        SewerBossController boss = null;
        Scene(() => boss = Sewer());
        Step(1);
        // Only the left turret dies, so the boss stays silent while rats appear at (-3, 2).
        Hit(boss.TurretHeads[0].transform, 100);
        // 150 frames (2.5 s) give three rats at the turret's place.
        Step(150);
        Assert.Equal(3, Alive("Rat").Length);
        // At the turret's place and depth: the boss's own plane, z 0.
        Assert.All(Alive("Rat"), r => { Near(new Vector3(-3, 2, 0), r.transform.position); Assert.Equal(0f, r.transform.position.z); });
        Assert.False(boss.GetComponent<SimpleWeaponBehaviour>().IsAttacking());
        // At x -20 the player is out of range, and 120 frames (2 s) add no rat.
        MovePlayer(-20);
        Step(120);
        Assert.Equal(3, Alive("Rat").Length);
        // Back at x -5, a rat follows within one frame, since more than SpawnRate has passed.
        MovePlayer(-5);
        Step(1);
        Assert.Equal(4, Alive("Rat").Length);
    }

    [Fact]
    public void SewerBossFiresOneSecondOnOneOffOnceAllTurretsAreDeadUntilItDies()
    {
        SewerBossController boss = null;
        Scene(() => boss = Sewer());
        Step(1);
        var gun = boss.GetComponent<SimpleWeaponBehaviour>();
        foreach (var t in boss.TurretHeads) Hit(t.transform, 100);
        Step(2);
        var on = new List<bool>();
        for (int s = 0; s < 4; s++)
        {
            // Each sample is taken 30 frames into a 60-frame second, so on, off, on, off shows one
            // second on and one off.
            Step(30);
            on.Add(gun.IsAttacking());
            Step(30);
        }
        Assert.Equal(new[] { true, false, true, false }, on);
        Assert.True(Bullets() >= 3);

        Hit(boss, 1000);
        // Checked every frame for 150 frames (2.5 s) after the fatal hit: the gun never fires
        // again.
        for (int i = 0; i < 150; i++)
        {
            Step(1);
            Assert.False(gun.IsAttacking());
        }
    }
}
