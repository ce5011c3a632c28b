/*
 * Builds small levels of ground blocks, a player and one enemy kind at a time, then steps the
 * engine and checks each enemy through its transform, animator parameters, weapon and the player's
 * health. The helpers compose these objects: Obj places everything on a layer at z = 1, and Walker
 * adds the shared body and movement. Enemy and Robot attach an animator controller graph plus the
 * AI, and Gun adds a weapon with tips. Tests set thresholds inside the Scene callback and move the
 * player with Move between steps. They read facing from transform.right.x, where a negative value
 * means facing left.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static UnityEngine.AnimatorCondition;
using P = AnimatorParameterNames;

public class EnemiesTests : EngineTest
{
    /// <summary>
    /// These layer numbers are used for every object here. NotWalls sets bits 8, 9 and 10 (256 +
    /// 512 + 1024 = 1792) and becomes each AI's Ignore mask, leaving the ground layer 11 and the
    /// dead layer 12 out of it.
    /// </summary>
    const int PlayerLayer = 8, EnemyLayer = 9, ProjectileLayer = 10, GroundLayer = 11, DeadLayer = 12;
    static readonly LayerMask NotWalls = (1 << PlayerLayer) | (1 << EnemyLayer) | (1 << ProjectileLayer);

    /// <summary>
    /// Creates fresh state machine behaviour instances for the AddState calls, so each state gets
    /// its own.
    /// </summary>
    static T B<T>() where T : StateMachineBehaviour { return ScriptableObject.CreateInstance<T>(); }

    // Every cast of the scripts looks at z = 1 only, so the level's objects stand there.
    static GameObject Obj(string name, float x, float y, int layer, params Type[] types)
    {
        var go = new GameObject(name, types);
        go.layer = layer;
        go.transform.position = new Vector3(x, y, 1f);
        return go;
    }

    static void Block(float x, float y, float w, float h)
    {
        // The block is centred at (x, y) with size w by h, so Block(0, -0.5, 40, 1) has its top
        // face at y = 0 from x = -20 to 20.
        Obj("Ground", x, y, GroundLayer, typeof(BoxCollider2D)).GetComponent<BoxCollider2D>().size = new Vector2(w, h);
    }

    static SimpleHealthBehaviour Health(GameObject go, float max)
    {
        // A controller that is already set, such as the one from Walker, is kept; only bare
        // objects get the dying controller.
        if (go.GetComponent<Animator>().runtimeAnimatorController == null)
            go.GetComponent<Animator>().runtimeAnimatorController = DyingController();
        // An existing SimpleHealthBehaviour is reused instead of adding a second one, and its
        // MaxHealth is overwritten.
        var health = go.GetComponent<SimpleHealthBehaviour>() ?? go.AddComponent<SimpleHealthBehaviour>();
        health.MaxHealth = max;
        return health;
    }

    // The player as the enemies need it: tag, layer, collider, a body that stays put, health.
    static SimpleHealthBehaviour Player(float x, float y)
    {
        var go = Obj("Player", x, y, PlayerLayer, typeof(SpriteRenderer), typeof(Animator), typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(BlinkBehaviour));
        go.tag = "Player";
        // The body is kinematic so that physics leaves the player where the test put it. The 1000
        // maximum health is what Hurt compares against.
        go.GetComponent<Rigidbody2D>().isKinematic = true;
        return Health(go, 1000);
    }

    static PhysicalProjectileBehaviour Shot(GameObject go, float speed)
    {
        // Makes a 0.2 by 0.2 trigger without gravity. The speed goes into InitialImpulseForce, and
        // tests pass 0 for a shot that stays where it was placed.
        go.GetComponent<BoxCollider2D>().isTrigger = true;
        go.GetComponent<BoxCollider2D>().size = new Vector2(0.2f, 0.2f);
        go.GetComponent<Rigidbody2D>().gravityScale = 0f;
        var shot = go.AddComponent<PhysicalProjectileBehaviour>();
        shot.InitialImpulseForce = speed;
        return shot;
    }

    static GameObject BulletPrefab()
    {
        // The prefab is inactive, sits on the projectile layer and has a shot speed of 10.
        return EngineHost.MakePrefab("Bullet", go => { go.layer = ProjectileLayer; Shot(go, 10f); go.SetActive(false); },
            typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D));
    }

    // A weapon and, when it has bullets, its owner with gun tips in ShootingDirection order.
    static IWeapon Gun(GameObject go, GameObject bullet)
    {
        var weapon = go.AddComponent<SimpleWeaponBehaviour>();
        weapon.ProjectilePrefab = bullet;
        weapon.FireRate = 0.2f;
        // Without a bullet the weapon gets no tips and no WeaponOwner, which is enough for enemies
        // whose tests only read IsAttacking.
        if (bullet == null) return weapon;
        var tips = new GameObject[5];
        for (int i = 0; i < 5; i++)
        {
            tips[i] = new GameObject("Tip" + i);
            tips[i].transform.SetParent(go.transform, false);
            // Tip i is turned 90 - 45i degrees and set 0.8 out along that direction. So i = 0 sits
            // at (0, 0.8) facing up, i = 2 at (0.8, 0) facing forward, and i = 4 at (0, -0.8)
            // facing down.
            tips[i].transform.localRotation = Quaternion.AngleAxis(90 - 45 * i, Vector3.forward);
            tips[i].transform.localPosition = tips[i].transform.localRotation * new Vector3(0.8f, 0f, 0f);
        }
        go.AddComponent<WeaponOwner>().GunTips = tips;
        return weapon;
    }

    // A walking body: box, feet circle, ground checker, movement; facing right by default.
    static GameObject Walker(string name, float x, float y, RuntimeAnimatorController controller)
    {
        var go = Obj(name, x, y, EnemyLayer, typeof(SpriteRenderer), typeof(Animator), typeof(BoxCollider2D), typeof(CircleCollider2D), typeof(Rigidbody2D), typeof(GroundChecker), typeof(BlinkBehaviour));
        // Placed at y = 1, the 1 by 2 box spans y 0 to 2 and stands on a floor whose top is at y =
        // 0. The feet circle sits 0.5 below the centre.
        go.GetComponent<BoxCollider2D>().size = new Vector2(1f, 2f);
        var feet = go.GetComponent<CircleCollider2D>();
        feet.offset = new Vector2(0f, -0.5f);
        go.GetComponent<GroundChecker>().FeetCollider = feet;
        // Orientation defaults to 1, so every walker starts facing right.
        go.GetComponent<Animator>().runtimeAnimatorController = controller.SetDefault("Orientation", 1f);
        var move = go.AddComponent<HumanoidMovementBehaviour>();
        move.MovementSpeed = 20f;
        move.InitialJumpImpulse = 5f;
        move.JumpColliderSize = new Vector2(1f, 2f);
        return go;
    }

    static T Enemy<T>(float x, GameObject bullet = null) where T : EnemyAIController
    {
        // Any state goes to Dead on the PleaseDie trigger. Move and Attack enter Jump only when
        // PleaseJump and Grounded both hold, Attack falls back to Move once PleaseAttack clears,
        // and Jump returns to Move on Grounded.
        var go = Walker(typeof(T).Name, x, 1f, new RuntimeAnimatorController("Humanoid")
            .AddState("Move", 1f, 1f, B<OrientationBehaviour>())
            .AddState("Jump", 0.5f, 1f, B<JumpStateBehaviour>(), B<OrientationBehaviour>())
            .AddState("Attack", 1f, 1f, B<AttackStateBehaviour>(), B<OrientationBehaviour>())
            .AddState("Dead", 1f, 1f, B<DieStateBehaviour>())
            .AddAnyStateTransition("Dead", false, Trigger("PleaseDie"))
            .AddTransition("Move", "Jump", If("PleaseJump"), If("Grounded"))
            .AddTransition("Move", "Attack", If("PleaseAttack"))
            .AddTransition("Attack", "Jump", If("PleaseJump"), If("Grounded"))
            .AddTransition("Attack", "Move", IfNot("PleaseAttack"))
            .AddTransition("Jump", "Move", 1f, If("Grounded")));
        go.AddComponent<HumanoidAnimatorController>();
        // The melee enemy carries a HealthBehaviour, which the respawn test reads for RespawnPoint
        // and Respawn.
        if (typeof(T) == typeof(AlienMeleeAI)) go.AddComponent<HealthBehaviour>();
        Health(go, 30);
        Gun(go, bullet);
        // The AI is added last, after the animator, health and weapon are on the object.
        var ai = go.AddComponent<T>();
        ai.Ignore = NotWalls;
        return ai;
    }

    static T Robot<T>(float x, float range) where T : WalkerLauncherAI
    {
        // Idle leaves for Move when Horizontal is non-zero in either direction and comes back when
        // it is zero. Attack is entered only from Idle on PleaseAttack and returns there when it
        // clears.
        var go = Walker(typeof(T).Name, x, 1f, new RuntimeAnimatorController("Walker")
            .AddState("Idle", 1f, 1f, B<IdleStateBehaviour>())
            .AddState("Move", 1f, 1f, B<MoveStateBehaviour>())
            .AddState("Attack", 0.5f, 1f, B<IsAttackingStateBehaviour>())
            .AddState("Dead", 1f, 1f, B<DieStateBehaviour>())
            .AddAnyStateTransition("Dead", false, Trigger("PleaseDie"))
            .AddTransition("Idle", "Attack", If("PleaseAttack"))
            .AddTransition("Idle", "Move", Greater("Horizontal", 0f))
            .AddTransition("Idle", "Move", Less("Horizontal", 0f))
            .AddTransition("Move", "Idle", Equal("Horizontal", 0f))
            .AddTransition("Attack", "Idle", IfNot("PleaseAttack")));
        go.AddComponent<RoboticAnimatorController>();
        Health(go, 30);
        var ai = go.AddComponent<T>();
        ai.Ignore = NotWalls;
        ai.DistanceThreshold = range;
        return ai;
    }

    static SimpleDamageGiverBehaviour Blow(Component at, float damage)
    {
        // Makes a standalone damage giver with the given BaseDamage, placed on the target and
        // handed to TakeDamageFrom.
        var blow = new GameObject("Blow", typeof(SimpleDamageGiverBehaviour)).GetComponent<SimpleDamageGiverBehaviour>();
        blow.transform.position = at.transform.position;
        blow.BaseDamage = damage;
        return blow;
    }

    static bool Get(Component c, int parameter) { return c.GetComponent<Animator>().GetBool(parameter); }
    static bool Attacking(Component c) { return c.GetComponent<IWeapon>().IsAttacking(); }
    /// <summary>
    /// Gives the facing angle in degrees from the right vector: (0.707, 0.707) gives 45 and (-1, 0)
    /// gives 180.
    /// </summary>
    static float Angle(Component c) { return Mathf.Atan2(c.transform.right.y, c.transform.right.x) * Mathf.Rad2Deg; }

    static void Move(Component c, float x, float y) { c.transform.position = new Vector3(x, y, 1f); }
    static void Step(int frames = 1) { EngineHost.Step(frames); }
    /// <summary>
    /// The floor's top is at y = 0 and it spans -width/2 to width/2.
    /// </summary>
    static void Floor(float width) { World(); Block(0, -0.5f, width, 1); }
    /// <summary>
    /// True once the player has lost any of its 1000 health.
    /// </summary>
    static bool Hurt(SimpleHealthBehaviour player) { return player.GetCurrentHealth() < 1000; }

    // ---- 33 Gunner ----

    [Fact]
    public void GunnerFacesAndShootsThePlayer()
    {
        AlienGunnerAI gunner = null;
        SimpleHealthBehaviour player = null;
        var bullet = BulletPrefab();
        // The player at x = -4 is left of the gunner and inside its DistanceThreshold of 6.
        Scene(() => { Floor(40); player = Player(-4, 1); gunner = Enemy<AlienGunnerAI>(0, bullet); gunner.DistanceThreshold = 6; gunner.IdleThreshold = 3; });

        Step(60);
        Assert.True(gunner.transform.right.x < 0);
        Assert.True(Hurt(player));
    }

    [Fact]
    public void GunnerIdlesFarWalksNearerAndShootsWithinRange()
    {
        AlienGunnerAI gunner = null;
        SimpleHealthBehaviour player = null;
        // At 10 the player is beyond IdleThreshold 6, so the gunner must stay at x = 0. At 5 the
        // player lies between 3 and 6, so the gunner walks toward it and attacks once within 3.
        Scene(() => { Floor(40); player = Player(10, 1); gunner = Enemy<AlienGunnerAI>(0); gunner.DistanceThreshold = 3; gunner.IdleThreshold = 6; });

        Step(30);
        Assert.Equal(0f, gunner.transform.position.x, 2);
        Move(player, 5, 1);
        Step(30);
        Assert.True(gunner.transform.position.x > 0.3f);
        Assert.False(Attacking(gunner));
        Step(90);
        Assert.True(Attacking(gunner) && Get(gunner, P.PleaseAttack));
    }

    [Fact]
    public void GunnerTurnsAtWallsAndLedgesOnlyOnTheGround()
    {
        AlienGunnerAI atWall = null, atLedge = null, falling = null;
        Scene(() =>
        {
            World(300);
            Player(200, 1);
            // The wall block spans x 0.52 to 1.52, just 0.02 past the right edge of the gunner at
            // 0. The second block spans 20 to 30.4, leaving 0.4 of ground ahead of the gunner at
            // 30, and the third spans 40 to 50.4 under the falling gunner.
            Block(0, -0.5f, 20, 1); Block(1.02f, 2, 1, 4);
            Block(25.2f, -0.5f, 10.4f, 1); Block(45.2f, -0.5f, 10.4f, 1);
            atWall = Enemy<AlienGunnerAI>(0); atLedge = Enemy<AlienGunnerAI>(30); falling = Enemy<AlienGunnerAI>(50);
            // The falling gunner starts at y = 30, in the air above its block.
            Move(falling, 50, 30);
        });

        // While airborne the falling gunner must keep facing right despite the edge 0.4 ahead of
        // it, and by then both grounded gunners must face left.
        for (int i = 0; i < 10; i++, Step()) Assert.True(falling.transform.right.x > 0);
        Assert.True(atWall.transform.right.x < 0 && atLedge.transform.right.x < 0);
    }

    [Fact]
    public void AWallCheckerSeesOnlyAWallAtItsFrontEvenWhereCastsStartInColliders()
    {
        WallChecker checker = null;
        // The checker's default 1 by 1 box puts its front edge at x = 0.5.
        Scene(() => { World(); checker = Obj("Checker", 0, 0, EnemyLayer, typeof(BoxCollider2D)).AddComponent<WallChecker>(); });
        Physics2D.queriesStartInColliders = true; // Unity's default setting
        Step();
        Assert.False(checker.WallInFront);
        // This wall spans x 0.46 to 0.56 and overlaps the front edge. It must now be seen, while
        // the checker's own collider was not.
        Block(0.51f, 0, 0.1f, 1);
        Step();
        Assert.True(checker.WallInFront);
    }

    [Fact]
    public void GunnerJumpsForPlayerBulletsAndHoldsTheChoice()
    {
        AlienGunnerAI gunner = null;
        SimpleHealthBehaviour player = null;
        PhysicalProjectileBehaviour shot = null;
        Scene(() =>
        {
            Floor(40); player = Player(15, 1);
            gunner = Enemy<AlienGunnerAI>(0);
            shot = Shot(Obj("Shot", 2, 1, ProjectileLayer, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D)), 0);
        });
        // top records the highest y the gunner reaches across all calls of jumps.
        float top = 0f;
        Func<int, int> jumps = frames =>
        {
            int count = 0;
            // Counts rising edges of IsJumping by comparing the value before and after each step,
            // so a jump held over many frames counts once.
            for (bool was = Get(gunner, P.IsJumping); frames-- > 0; was = Get(gunner, P.IsJumping))
            {
                Step();
                top = Mathf.Max(top, gunner.transform.position.y);
                if (!was && Get(gunner, P.IsJumping)) count++;
            }
            return count;
        };

        // The stationary shot has no owner yet, so the gunner must neither jump nor rise.
        Assert.Equal(0, jumps(30));
        Assert.True(top < 1.1f);
        shot.SetOwner(player.gameObject);
        // Once the player owns the same shot, it must cause exactly two jumps in 150 frames; after
        // it is moved to x = 10 it must cause none.
        Assert.Equal(2, jumps(150));
        Assert.True(top > 1.5f);
        Move(shot, 10, 1);
        Assert.Equal(0, jumps(90));
    }

    // ---- 34 Heavy ----

    [Fact]
    public void HeavyShootsOnAndOffAtThePlayerInRange()
    {
        AlienHeavyAI heavy = null;
        SimpleHealthBehaviour player = null;
        var bullet = BulletPrefab();
        // The player at -3 is within DistanceThreshold 5.
        Scene(() => { Floor(40); player = Player(-3, 1); heavy = Enemy<AlienHeavyAI>(0, bullet); heavy.DistanceThreshold = 5; heavy.ShootInterval = 0.5f; });

        // The asserts expect shooting at frame 15, a pause by frame 45 and shooting again by frame
        // 75, with the heavy facing left and the player hit.
        Step(15);
        Assert.True(Attacking(heavy));
        Step(30);
        Assert.False(Attacking(heavy));
        Step(30);
        Assert.True(Attacking(heavy));
        Assert.True(heavy.transform.right.x < 0);
        Assert.True(Hurt(player));
    }

    [Fact]
    public void HeavyIdlesFarPatrolsBetweenAndStopsWhenDead()
    {
        AlienHeavyAI heavy = null;
        SimpleHealthBehaviour player = null;
        Scene(() => { Floor(60); player = Player(20, 1); heavy = Enemy<AlienHeavyAI>(0); heavy.DistanceThreshold = 5; heavy.IdleThreshold = 10; heavy.ShootInterval = 0.5f; });

        Step(30);
        // With the player beyond IdleThreshold 10, the heavy must not move.
        Assert.Equal(0f, heavy.transform.position.x, 2);
        Move(player, 3, 1);
        Step(10);
        Assert.True(Attacking(heavy));
        Move(player, 20, 1); // straight from range to idle
        Step();
        // Going straight from range to idle, attacking must stop on the next frame and stay off
        // for 40 frames.
        for (int i = 0; i < 40; i++, Step()) Assert.False(Attacking(heavy));
        Move(player, 3, 1);
        Step(10);
        Assert.True(Attacking(heavy));
        // At 8 the player is between 5 and 10, so attacking stops at once and the heavy patrols,
        // moving right.
        Move(player, 8, 1);
        Step();
        Assert.False(Attacking(heavy));
        Step(30);
        Assert.True(heavy.transform.position.x > 0.1f);
        Assert.False(Attacking(heavy));

        Move(player, heavy.transform.position.x + 3, 1);
        Step(10);
        // 100 damage against 30 health kills it, and from then on it must never attack.
        heavy.GetComponent<IDamageResolver>().TakeDamageFrom(Blow(heavy, 100));
        Step(2);
        for (int i = 0; i < 80; i++, Step()) Assert.False(Attacking(heavy));
    }

    // ---- 35 Melee ----

    static AlienMeleeAI Melee(float x)
    {
        var melee = Enemy<AlienMeleeAI>(x);
        // AttackDistanceThreshold 1.5 puts a player at 1.3 within reach.
        melee.AttackDistanceThreshold = 1.5f;
        melee.Sword = Obj("Sword", 0, 0, EnemyLayer, typeof(BoxCollider2D));
        melee.Sword.transform.SetParent(melee.transform, false);
        // The sword starts inactive with its trigger disabled, 0.9 in front of the melee, and
        // deals 5 over a lifetime of 0.6 seconds.
        melee.Sword.transform.localPosition = new Vector3(0.9f, 0f, 0f);
        melee.Sword.GetComponent<BoxCollider2D>().isTrigger = true;
        melee.Sword.GetComponent<BoxCollider2D>().enabled = false;
        var sword = melee.Sword.AddComponent<InvisibleSwordBehaviour>();
        sword.BaseDamage = 5;
        sword.SecondsInExistence = 0.6f;
        melee.Sword.SetActive(false);
        return melee;
    }

    [Fact]
    public void MeleeSwingsItsSwordOnceAtThePlayer()
    {
        AlienMeleeAI melee = null;
        SimpleHealthBehaviour player = null;
        Scene(() => { Floor(40); player = Player(1.3f, 1); melee = Melee(0); });

        // The sword is active after 6 frames while the player is still unhurt; 24 frames later
        // exactly one hit of 5 has landed.
        Step(6);
        Assert.True(melee.Sword.activeSelf);
        Assert.Equal(1000, player.GetCurrentHealth());
        Step(24);
        Assert.Equal(995, player.GetCurrentHealth());
        // Out of reach at x = 6, the sword must be inactive within 12 frames and no second hit may
        // land.
        Move(player, 6, 1);
        Step(12);
        Assert.False(melee.Sword.activeSelf);
        Assert.Equal(995, player.GetCurrentHealth());
    }

    [Fact]
    public void MeleeJumpsOnlyForABulletThatHitsFromTheFrontAndCanBeJumped()
    {
        AlienMeleeAI melee = null;
        SimpleHealthBehaviour player = null;
        Scene(() => { Floor(60); player = Player(10, 1); melee = Melee(0); });
        // Five steps let the melee settle before any shot is fired.
        Step(5);
        Func<float, float, float, bool> jumpsFor = (dx, y, vx) =>
        {
            // Each shot starts dx from the melee at height y, is owned by the player and moves at
            // vx. PleaseJump is sampled over 8 frames, then the shot is destroyed and one more
            // frame is stepped.
            var go = Obj("Shot", melee.transform.position.x + dx, y, ProjectileLayer, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D));
            var shot = Shot(go, 0);
            shot.SetOwner(player.gameObject);
            go.GetComponent<Rigidbody2D>().velocity = new Vector2(vx, 0);
            bool jumped = false;
            for (int i = 0; i < 8; i++, Step()) jumped |= Get(melee, P.PleaseJump);
            UnityEngine.Object.Destroy(go);
            Step();
            return jumped;
        };

        Assert.False(jumpsFor(-2.5f, 1, 10));  // from behind
        Assert.False(jumpsFor(2.5f, 3, -10));  // passes over its head
        Assert.False(jumpsFor(2.5f, 1, -1));   // too slow: lands before it comes
        Assert.True(jumpsFor(2.5f, 1.9f, -5)); // 0.9 up, below the 1.27 that a jump of 5 reaches
        Assert.True(jumpsFor(2.5f, 1, -10));
        // The last shot must have started an actual jump, seen as upward velocity.
        Assert.True(melee.GetComponent<Rigidbody2D>().velocity.y > 0);
    }

    [Fact]
    public void MeleeSwordTakesItsOwnersLayerOnDeathAndRespawn()
    {
        AlienMeleeAI melee = null;
        Scene(() =>
        {
            Floor(40); Player(20, 1); melee = Melee(0);
            melee.GetComponent<HealthBehaviour>().RespawnPoint = Obj("Checkpoint", -10, 1, 0, typeof(BoxCollider2D)).AddComponent<RespawnBehaviour>();
        });
        var health = melee.GetComponent<HealthBehaviour>();

        // 30 damage equals the 30 health set by Enemy, so the melee dies, and two steps later its
        // sword is on the dead layer 12.
        health.TakeDamageFrom(Blow(melee, 30));
        Step(2);
        Assert.Equal(DeadLayer, melee.Sword.layer);
        // Respawn moves the sword back to the enemy layer 9 without any further step.
        health.Respawn();
        Assert.Equal(EnemyLayer, melee.Sword.layer);
    }

    // ---- 36 Drone ----

    static AlienDroneAI Drone(GameObject bullet)
    {
        var go = Obj("Drone", 0, 4, EnemyLayer, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D));
        // With gravity off, the drone keeps its height of 4 unless it moves itself.
        go.GetComponent<Rigidbody2D>().gravityScale = 0;
        Gun(go, bullet);
        var drone = go.AddComponent<AlienDroneAI>();
        drone.MoveSpeed = 5;
        drone.DistanceThreshold = 5;
        return drone;
    }

    [Fact]
    public void DroneChasesAndShootsDownAtThePlayer()
    {
        AlienDroneAI drone = null;
        SimpleHealthBehaviour player = null;
        var bullet = BulletPrefab();
        Scene(() => { World(); player = Player(0.3f, 0); drone = Drone(bullet); });

        // The player at x = 0.3 is below the drone, which must move right toward it and aim Down.
        Step(20);
        Assert.True(drone.transform.position.x > 0);
        Assert.Equal(ShootingDirection.Down, drone.GetComponent<IWeapon>().GetCurrentAttackDirection());
        Step(40);
        Assert.True(Hurt(player));
    }

    [Fact]
    public void DroneTurnsAndPushesOnlyWithinIdleThresholdAndShootsOnlyWithinRange()
    {
        AlienDroneAI drone = null;
        SimpleHealthBehaviour player = null;
        Scene(() => { World(); player = Player(-30, 0); drone = Drone(BulletPrefab()); });

        // With the player at -30, the drone keeps facing right and stands still. At -6, still
        // outside DistanceThreshold 5, it must turn left and move left without attacking.
        Step(10);
        Assert.True(drone.transform.right.x > 0);
        Assert.Equal(Vector2.zero, drone.GetComponent<Rigidbody2D>().velocity);
        Move(player, -6, 0);
        Step(30);
        Assert.True(drone.transform.right.x < 0);
        Assert.True(drone.GetComponent<Rigidbody2D>().velocity.x < 0);
        Assert.False(Attacking(drone));
    }

    // ---- 37 Brain piece and turret ----

    [Fact]
    public void BrainPieceTurnsTowardThePlayersColliderAndFiresForward()
    {
        BrainPieceController brain = null;
        SimpleHealthBehaviour player = null;
        var bullet = BulletPrefab();
        Scene(() =>
        {
            World(); player = Player(5, 0);
            // The collider centre moves to (5, 5), so aiming at it from the origin means 45
            // degrees rather than 0 toward the transform at (5, 0).
            player.GetComponent<BoxCollider2D>().offset = new Vector2(0, 5);
            var go = Obj("Brain", 0, 0, EnemyLayer, typeof(SpriteRenderer), typeof(BoxCollider2D));
            Gun(go, bullet);
            brain = go.AddComponent<BrainPieceController>();
            brain.RotationSpeed = 30;
        });

        Step(30);
        // The brain is at 15 degrees after 30 frames and already firing while it turns; 150 frames
        // later it holds 45.
        Assert.Equal(15f, Angle(brain), 0);
        Assert.True(Attacking(brain));
        Step(150);
        Assert.Equal(45f, Angle(brain), 0);
        Assert.True(Hurt(player));
    }

    [Fact]
    public void TurretAimsAndFiresInRangeAndFallsWhenItsBaseDies()
    {
        TurretController turret = null;
        SimpleHealthBehaviour player = null, tank = null;
        var bullet = BulletPrefab();
        var destroyed = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
        Scene(() =>
        {
            World(); player = Player(3, 5);
            tank = Health(Obj("Tank", 0, 0, EnemyLayer, typeof(SpriteRenderer), typeof(Animator), typeof(BoxCollider2D), typeof(BlinkBehaviour), typeof(HealthWithGibs)), 10);
            var go = Obj("Turret", 3, 0, EnemyLayer, typeof(SpriteRenderer), typeof(BoxCollider2D));
            // The turret is parented to the tank with its world position kept, and killing the
            // tank must unparent it.
            go.transform.SetParent(tank.transform, true);
            Gun(go, bullet);
            turret = go.AddComponent<TurretController>();
            turret.DistanceThreshold = 6;
            turret.RotationSpeed = 90;
            turret.DestroyedState = destroyed;
        });

        // The player at (3, 5) is 5 above the turret, inside DistanceThreshold 6. Moving it to y =
        // 20 must stop firing on the next frame, and moving it back to 5 must restart it.
        Step(30);
        Assert.Equal(45f, Angle(turret), 0);
        Step(60);
        Assert.True(Attacking(turret) && Hurt(player));
        Move(player, 3, 20);
        Step();
        Assert.False(Attacking(turret));
        Move(player, 3, 5);
        Step();
        Assert.True(Attacking(turret));

        // 100 damage on 10 health kills the tank. The turret then shows DestroyedState, is
        // disabled, stops attacking and, with no floor in this scene, falls below -0.5.
        tank.TakeDamageFrom(Blow(tank, 100));
        Step(2);
        Assert.Null(turret.transform.parent);
        Assert.Same(destroyed, turret.GetComponent<SpriteRenderer>().sprite);
        Assert.False(turret.enabled || Attacking(turret));
        Step(30);
        Assert.True(turret.transform.position.y < -0.5f);
    }

    // ---- 38 Walkers ----

    [Fact]
    public void WalkerHaltsAndAttacksOnlyThePlayerItFaces()
    {
        WalkerLauncherAI walker = null;
        SimpleHealthBehaviour player = null;
        // The player at 2.5 is in front of the walker and within its range of 3.
        Scene(() => { Floor(40); player = Player(2.5f, 1); walker = Robot<WalkerLauncherAI>(0, 3); });

        Step(20);
        Assert.True(Get(walker, P.IsAttacking));
        // While attacking the walker must not walk, so Horizontal reads 0.
        Assert.Equal(0, walker.GetComponent<Animator>().GetInteger(P.Horizontal));
        // With the player behind, the attack must end within 2 frames; within 10 more the walker
        // must face left and attack again.
        Move(player, -2.5f, 1);
        Step(2);
        Assert.False(Get(walker, P.IsAttacking));
        Step(10);
        Assert.True(walker.transform.right.x < 0 && Get(walker, P.IsAttacking));
    }

    [Fact]
    public void WalkerOutOfRangeWalksAndTurnsAtWallsAndLedges()
    {
        WalkerLauncherAI nearLedge = null, nearWall = null;
        Scene(() =>
        {
            World(300); Player(-150, 1);
            // The first block spans x -3.5 to 10, putting a ledge 3.5 left of the walker at 0. The
            // wall block spans 26 to 27, 3 left of the walker at 30, whose floor spans 20 to 40.
            // The player far to the left is out of range 3.
            Block(3.25f, -0.5f, 13.5f, 1);
            Block(30, -0.5f, 20, 1); Block(26.5f, 2, 1, 4);
            nearLedge = Robot<WalkerLauncherAI>(0, 3); nearWall = Robot<WalkerLauncherAI>(30, 3);
        });

        int moves = 0;
        nearLedge.GetComponent<RoboticAnimatorController>().AddHandlerUpdate<MoveStateBehaviour>((s, e) => moves++);
        bool ledgeTurn = false, wallTurn = false;
        for (int i = 0; i < 240; i++, Step())
        {
            // A frame spent facing right counts as a turn away from the obstacle on the left.
            ledgeTurn |= nearLedge.transform.right.x > 0;
            wallTurn |= nearWall.transform.right.x > 0;
        }
        Assert.True(ledgeTurn && wallTurn);
        // y above 0.9 shows the ledge walker stayed on its block, and the Move state's update
        // handler must have run at least once.
        Assert.True(nearLedge.transform.position.y > 0.9f && moves > 0);
    }

    [Fact]
    public void RailWalkerBreaksItsAttackEveryAttackTimeThroughTheStateEvents()
    {
        WalkerRailAI rail = null;
        Scene(() => { Floor(40); Player(2.5f, 1); rail = Robot<WalkerRailAI>(0, 3); rail.AttackTime = 0.5f; });
        var animator = rail.GetComponent<RoboticAnimatorController>();
        // Counts, in order, Idle enters, Idle exits, Attack enters and Attack exits.
        int[] counts = new int[4];
        animator.AddHandlerEnter<IdleStateBehaviour>((s, e) => counts[0]++);
        animator.AddHandlerExit<IdleStateBehaviour>((s, e) => counts[1]++);
        animator.AddHandlerEnter<IsAttackingStateBehaviour>((s, e) => counts[2]++);
        animator.AddHandlerExit<IsAttackingStateBehaviour>((s, e) => counts[3]++);

        Step(75);
        // After 75 frames the attack has begun three times and been broken twice, so it is running
        // again.
        Assert.Equal(new[] { 3, 3, 3, 2 }, counts);
    }

    [Fact]
    public void RoboticTurnAskedForDuringAnAttackWaitsForTheAttackAnimation()
    {
        WalkerLauncherAI walker = null;
        Scene(() => { Floor(40); Player(2.5f, 1); walker = Robot<WalkerLauncherAI>(0, 3); });
        while (!Get(walker, P.IsAttacking)) Step();
        // Six frames into the attack the orientation is flipped. Facing must follow between 22 and
        // 27 frames later, with the wait capped at 100 frames.
        Step(6);

        walker.GetComponent<RoboticAnimatorController>().Orientation = -1;
        int frames = 0;
        while (walker.transform.right.x > 0 && frames < 100) { Step(); frames++; }
        Assert.InRange(frames, 22, 27);
    }

    // ---- 39 Spawner ----

    static EnemySpawnerBehaviour Spawner()
    {
        // Spawned enemies have 10 health. The spawner makes them at Rate 2, keeps at most 2 alive
        // and spawns only with the player within 5.
        var prefab = EngineHost.MakePrefab("Spawn", go => Health(go, 10), typeof(SpriteRenderer), typeof(Animator), typeof(BoxCollider2D), typeof(BlinkBehaviour));
        var spawner = Obj("Spawner", 0, 0, EnemyLayer, typeof(SpriteRenderer), typeof(BoxCollider2D)).AddComponent<EnemySpawnerBehaviour>();
        spawner.EnemyPrefab = prefab;
        spawner.Rate = 2;
        spawner.MaximalAliveSpawns = 2;
        spawner.DistanceThreshold = 5;
        return spawner;
    }

    /// <summary>
    /// Instantiated copies are named after the prefab with (Clone) appended, so this prefix finds
    /// the spawns, dead ones included.
    /// </summary>
    static SimpleHealthBehaviour[] Spawns() { return UnityEngine.Object.FindObjectsOfType<SimpleHealthBehaviour>().Where(h => h.name.StartsWith("Spawn(")).ToArray(); }

    [Fact]
    public void SpawnerKeepsAtMostMaximalAliveSpawnsNearThePlayer()
    {
        EnemySpawnerBehaviour spawner = null;
        Scene(() => { World(); Player(3, 0); spawner = Spawner(); });

        Step();
        // One spawn appears on the first step and a second within 30 frames, and the cap then
        // holds the count at two.
        Assert.Single(Spawns());
        Step(30);
        Assert.Equal(2, Spawns().Length);
        Step(60);
        Assert.Equal(2, Spawns().Length);
        // The killed spawn's object is still found, so three objects exist while
        // CurrentlyAliveSpawns reads 2.
        Spawns()[0].TakeDamageFrom(Blow(spawner, 100));
        Step(31);
        Assert.Equal(3, Spawns().Length);
        Assert.Equal(2, spawner.CurrentlyAliveSpawns);
    }

    [Fact]
    public void SpawnerIdlesFarFromThePlayerAndDiesWhenItsHealthRunsOut()
    {
        EnemySpawnerBehaviour spawner = null;
        bool died = false;
        Scene(() => { World(); Player(20, 0); spawner = Spawner(); });
        spawner.Died += (s, e) => died = true;

        // With the player at 20, beyond 5, nothing spawns.
        Step(60);
        Assert.Empty(Spawns());
        // Each blow deals 30. The first leaves the spawner alive; the second destroys it and
        // raises Died, after which the destroyed object compares as false.
        spawner.TakeDamageFrom(Blow(spawner, 30));
        Step();
        Assert.True(spawner && !died);
        spawner.TakeDamageFrom(Blow(spawner, 30));
        Step();
        Assert.True(!spawner && died);
    }
}
