/*
 * Builds small scenes in code and advances the engine frame by frame to test several game rules:
 * player health, lives and respawning; item pickups; weapon and spread items; item spawners; kill
 * scoring; arm and spawner damage; and the health HUD. Static factories build prefabs, bodies,
 * checkpoints and HUD objects inside a Scene callback. Each test then calls EngineHost.Step and
 * checks component state. A plain Step is one 1/60 s frame, while Step(n, dt) advances n frames of
 * dt seconds, so timing checks are frame counts multiplied out. The per-instance Bullet prefab is
 * the gun's default projectile, and respawn is expected to restore it.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Xunit;
using Object = UnityEngine.Object;

public class HealthItemsScoreTests : EngineTest
{
    const int ToRespawn = 62; // frames of 1/60 s: RespawnTimeout 1 s, waited at DeathTimeScale
    /// <summary>
    /// xUnit creates a new class instance for each test, so every test gets its own Bullet prefab.
    /// Player gives it to the gun, and the weapon test expects the gun to return to this exact
    /// object after respawn.
    /// </summary>
    readonly GameObject Bullet = Projectile("Bullet");

    /// <summary>
    /// Sample count is seconds × 1000 at 1000 Hz in one channel, so the clip lasts exactly the
    /// given time. For example, 0.5 gives 500 samples, which is 30 frames at 60 per second.
    /// </summary>
    static AudioClip Clip(float seconds) { return AudioClip.Create("Clip", (int)(seconds * 1000), 1, 1000, false); }

    /// <summary>
    /// Projectile templates have no gravity, so shots fly straight, and a trigger collider, so they
    /// pass through bodies. The spread test counts live shots through PhysicalProjectileBehaviour.
    /// </summary>
    static GameObject Projectile(string name)
    {
        return EngineHost.MakePrefab(name, go =>
        {
            go.GetComponent<Rigidbody2D>().gravityScale = 0;
            go.GetComponent<BoxCollider2D>().isTrigger = true;
            go.AddComponent<PhysicalProjectileBehaviour>();
            go.SetActive(false);
        }, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D));
    }

    /// <summary>
    /// Each item prefab takes its type name and gets a half-second consumed clip. The item tests
    /// use that length to time how long a taken item lingers before it is destroyed. The optional
    /// callback sets item-specific fields after these defaults.
    /// </summary>
    static GameObject Prefab<T>(Action<T> set = null) where T : ItemBehaviour
    {
        return EngineHost.MakePrefab(typeof(T).Name, go =>
        {
            go.GetComponent<BoxCollider2D>().isTrigger = true;
            var item = go.AddComponent<T>();
            item.WhenConsumed = Clip(0.5f);
            set?.Invoke(item);
        }, typeof(SpriteRenderer), typeof(BoxCollider2D));
    }

    /// <summary>
    /// The item appears at the component's position, so it already overlaps that body's collider
    /// and can be picked up on the next Step.
    /// </summary>
    static GameObject Drop(GameObject prefab, Component at)
    {
        return Object.Instantiate(prefab, at.transform.position, Quaternion.identity);
    }

    // A body standing on the ground at x (or hanging in the air above it), dying through its animator.
    static GameObject Body(string name, float x, float y, params Type[] parts)
    {
        var go = new GameObject(name, new[] { typeof(SpriteRenderer), typeof(Animator), typeof(Rigidbody2D), typeof(BoxCollider2D) }.Concat(parts).ToArray());
        // With y = 1 and a box 2 high, the body's bottom sits at y = 0, which is the top of the
        // ground built by Level. Larger y values leave the body in the air.
        go.transform.position = new Vector3(x, y, 1);
        go.GetComponent<BoxCollider2D>().size = new Vector2(1, 2);
        // The added Dead → Alive transition fires once IsDead is false. Without it, a respawned
        // player's animator would stay in the dead state, and the first test checks that IsDead is
        // cleared.
        go.GetComponent<Animator>().runtimeAnimatorController = DyingController()
            .AddTransition("Dead", "Alive", AnimatorCondition.IfNot("IsDead"));
        return go;
    }

    /// <summary>
    /// Builds a grounded player at height 1 with a gun, health, lives, item pickup and scoring.
    /// Passing null for respawnPoint gives a player with no checkpoint.
    /// </summary>
    HealthBehaviour Player(float x, RespawnBehaviour respawnPoint, int lives = 3)
    {
        var go = Body("Player", x, 1, typeof(CircleCollider2D), typeof(GroundChecker), typeof(HumanoidMovementBehaviour), typeof(BlinkBehaviour), typeof(WeaponOwner));
        go.tag = "Player";
        // The Player layer is checked after respawn. The game-over test expects it to become "Dead
        // Things" when the last life is gone.
        go.layer = LayerMask.NameToLayer("Player");
        go.GetComponent<CircleCollider2D>().offset = new Vector2(0, -0.5f);
        var gun = new GameObject("Gun");
        gun.transform.SetParent(go.transform, false);
        gun.AddComponent<WeaponBehaviour>().ProjectilePrefab = Bullet;
        // All five tip slots hold the same child gun, and the tests later reach that gun through
        // GetComponentInChildren.
        go.GetComponent<WeaponOwner>().GunTips = Enumerable.Repeat(gun, 5).ToArray();
        var health = go.AddComponent<HealthBehaviour>();
        health.MaxHealth = 100;
        health.RespawnAfterDeath = true;
        health.RespawnPoint = respawnPoint;
        // Both timeouts are one second. ToRespawn covers the respawn wait, and the blink test
        // times the invincible period against it.
        health.RespawnTimeout = health.InvincibileTimeout = 1;
        health.Lives = lives;
        health.WhenLiveAdded = Clip(1);
        go.AddComponent<ItemConsumer>();
        // Crossing 500 points adds a life. The air-kill test goes from 200 to 600 points and
        // expects lives to rise from 3 to 4.
        go.AddComponent<ScoreConsumer>().AddLifeAfter = 500;
        return health;
    }

    /// <summary>
    /// Enemies have 10 health, so Kill's 100 damage always finishes them. The y argument places
    /// them in the air for the air-kill scores.
    /// </summary>
    static SimpleHealthBehaviour Enemy(float x, float y, int score)
    {
        var go = Body("Enemy", x, y, typeof(BlinkBehaviour), typeof(GroundChecker), typeof(ScoreGiver));
        go.tag = "Enemy";
        go.layer = LayerMask.NameToLayer("Enemy");
        // mScore is non-public, so reflection writes the points this enemy awards.
        typeof(ScoreGiver).GetField("mScore", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(go.GetComponent<ScoreGiver>(), score);
        var health = go.AddComponent<SimpleHealthBehaviour>();
        health.MaxHealth = 10;
        return health;
    }

    /// <summary>
    /// The ground is 100 wide and 1 high, centred at y = -0.5. Its top surface is y = 0 from x =
    /// -50 to 50, so every body placed in these tests lies above it.
    /// </summary>
    static void Level()
    {
        World();
        var ground = new GameObject("Ground", typeof(BoxCollider2D));
        ground.layer = LayerMask.NameToLayer("Ground");
        ground.transform.position = new Vector3(0, -0.5f, 1);
        ground.GetComponent<BoxCollider2D>().size = new Vector2(100, 1);
    }

    /// <summary>
    /// Checkpoints are triggers chained through Previous. The checkpoint test uses this chain to
    /// show that walking back onto an earlier point leaves the respawn unchanged.
    /// </summary>
    static RespawnBehaviour Checkpoint(float x, RespawnBehaviour previous)
    {
        var point = Make<RespawnBehaviour>("Checkpoint", new Vector3(x, 1, 1), typeof(BoxCollider2D));
        point.GetComponent<BoxCollider2D>().isTrigger = true;
        point.Previous = previous;
        return point;
    }

    /// <summary>
    /// The HUD canvas carries the HudAnimatorController that the game-over test looks for. The
    /// returned text is what the lives test reads.
    /// </summary>
    static Text LivesHud()
    {
        new GameObject("HudCanvas", typeof(Animator), typeof(HudAnimatorController));
        return new GameObject("LivesCount", typeof(Text)).GetComponent<Text>();
    }

    static HealthManager HealthHud()
    {
        var hud = new GameObject("HealthHud").AddComponent<HealthManager>();
        hud.HealthSlider = new GameObject("Bar", typeof(Slider)).GetComponent<Slider>();
        hud.HealthImage = new GameObject("Blood", typeof(Image)).GetComponent<Image>();
        return hud;
    }

    /// <summary>
    /// One Step after building the scene lets the spawner place its first item at x = 5 before the
    /// test looks for it.
    /// </summary>
    HealthBehaviour SpawnerLevel(GameObject item)
    {
        HealthBehaviour player = null;
        Scene(() =>
        {
            Level();
            player = Player(0, Checkpoint(-5, null));
            Make<ItemSpawner>("ItemSpawner", new Vector3(5, 1, 1)).Prefab = item;
        });
        EngineHost.Step();
        return player;
    }

    /// <summary>
    /// Damage is applied directly through the target's IDamageResolver, with no collision involved.
    /// The shot sits at the target, and the optional owner is who gets credit for a kill. The
    /// return value is the resolver's answer, which the arm test expects to be false once the arm
    /// is dead.
    /// </summary>
    static bool Hit(Component target, float damage, GameObject owner = null)
    {
        var shot = Make<SimpleDamageGiverBehaviour>("Shot", target.transform.position);
        shot.BaseDamage = damage;
        shot.SetOwner(owner);
        return target.GetComponent<IDamageResolver>().TakeDamageFrom(shot);
    }

    /// <summary>
    /// 100 damage equals the player's MaxHealth, so this always kills. The Step lets death handling
    /// run before the caller checks anything.
    /// </summary>
    static void Kill(Component target, GameObject owner = null)
    {
        Hit(target, 100, owner);
        EngineHost.Step();
    }

    /// <summary>
    /// Teleports the body, then steps one frame so triggers such as checkpoints and items react to
    /// the new position.
    /// </summary>
    static void MoveTo(Component mover, Vector3 position)
    {
        mover.transform.position = position;
        EngineHost.Step();
    }

    // Job 18
    [Fact]
    public void DeathTakesALifeAndThePlayerComesBackAtItsRespawnPoint()
    {
        HealthBehaviour player = null;
        Text lives = null;
        Scene(() =>
        {
            Level();
            lives = LivesHud();
            player = Player(0, Checkpoint(-5, null));
        });
        EngineHost.Step();
        Assert.Equal("3", lives.text);

        Kill(player);
        Assert.Equal(2, player.Lives);
        Assert.Equal("2", lives.text);
        // After 62 − 8 = 54 frames the player still lies where it died at x = 0. The remaining 8
        // frames finish the respawn wait, and it then appears at the checkpoint at x = -5.
        EngineHost.Step(ToRespawn - 8);
        Assert.Equal(0, player.transform.position.x);
        EngineHost.Step(8);
        Assert.Equal(-5, player.transform.position.x);
        Assert.Equal(100, player.GetCurrentHealth());
        Assert.Equal(LayerMask.NameToLayer("Player"), player.gameObject.layer);
        Assert.False(player.GetComponent<Animator>().GetBool(AnimatorParameterNames.IsDead));
    }

    [Fact]
    public void ARespawnedPlayerBlinksAndShrugsOffHitsUntilTheInvincibleTimeout()
    {
        HealthBehaviour player = null;
        Scene(() => { Level(); player = Player(0, Checkpoint(-5, null)); });
        EngineHost.Step();
        Kill(player);
        EngineHost.Step(ToRespawn);
        var renderer = player.GetComponent<SpriteRenderer>();
        var seen = new System.Collections.Generic.HashSet<bool>();
        // Sampling the renderer over 10 frames and seeing both states means it blinks rather than
        // staying shown or hidden.
        for (int i = 0; i < 10; i++) { EngineHost.Step(); seen.Add(renderer.enabled); }
        Assert.Equal(2, seen.Count);
        // The hit lands inside the invincible second after respawn, so health stays at 100.
        Hit(player, 30);
        Assert.Equal(100, player.GetCurrentHealth());

        // Counting from the respawn, 10 + 52 = 62 frames have passed, which is more than the
        // 60-frame timeout. Blinking has stopped, and 30 damage now leaves 70.
        EngineHost.Step(52);
        Assert.True(renderer.enabled);
        Hit(player, 30);
        Assert.Equal(70, player.GetCurrentHealth());
    }

    [Fact]
    public void TheLastLifeLostEndsTheGameAndThePlayerStaysDead()
    {
        HealthBehaviour player = null;
        Scene(() =>
        {
            Level();
            LivesHud();
            var camera = new GameObject("Camera", typeof(Camera), typeof(Rigidbody2D), typeof(Grayscale), typeof(CameraFollower));
            camera.GetComponent<Rigidbody2D>().isKinematic = true;
            camera.GetComponent<Grayscale>().enabled = false;
            player = Player(0, Checkpoint(-5, null), 1);
        });
        EngineHost.Step();
        Kill(player);
        // Three respawn waits (186 frames) is ample time for a respawn to have happened. The
        // player still lies at x = 0 because no lives remain.
        EngineHost.Step(3 * ToRespawn);

        Assert.Equal(0, player.Lives);
        Assert.Equal(0, player.transform.position.x);
        Assert.Equal(LayerMask.NameToLayer("Dead Things"), player.gameObject.layer);
        Assert.True(Manager<GameManager>.Instance.GameIsOver);
        Assert.True(Object.FindObjectOfType<HudAnimatorController>().GameOver);
        Assert.True(Object.FindObjectOfType<Grayscale>().enabled);
    }

    [Fact]
    public void OnlyACheckpointNotBehindTheCurrentOneBecomesTheRespawnPoint()
    {
        HealthBehaviour player = null;
        RespawnBehaviour first = null, second = null;
        Scene(() =>
        {
            Level();
            first = Checkpoint(-5, null);
            second = Checkpoint(5, first);
            player = Player(0, first);
        });
        EngineHost.Step();
        // Reaching the checkpoint at x = 5 makes it the respawn point. Returning to x = -5 touches
        // the earlier one in the chain, which must not take over.
        MoveTo(player, new Vector3(5, 1, 1));
        Assert.Same(second, player.GetRespawn());
        MoveTo(player, new Vector3(-5, 1, 1));
        Assert.Same(second, player.GetRespawn());

        Kill(player);
        EngineHost.Step(ToRespawn);
        Assert.Equal(5, player.transform.position.x);
    }

    // Job 20
    [Fact]
    public void AHealthItemHealsOnceAndIsHiddenThenDestroyedAfterItsSound()
    {
        var potion = Prefab<HealthItem>(i => i.HP = 30);
        HealthBehaviour player = null;
        Scene(() => { Level(); player = Player(0, null); });
        EngineHost.Step();
        // 50 damage leaves 50 health, and the 30 HP potion should bring it to 80.
        Hit(player, 50);
        var item = Drop(potion, player);
        EngineHost.Step();

        Assert.Equal(80, player.GetCurrentHealth());
        Assert.False(item.GetComponent<SpriteRenderer>().enabled);
        Assert.False(item.GetComponent<Collider2D>().enabled);
        // The item has existed for 1 + 25 = 26 frames, fewer than the 30 its half-second clip
        // lasts, so it still exists. After 10 more frames (36) it is gone.
        EngineHost.Step(25);
        Assert.True(item);
        EngineHost.Step(10);
        Assert.False(item);
    }

    [Fact]
    public void ADeadPlayerCannotTakeItemsAndHealingStopsAtTheMaximum()
    {
        var potion = Prefab<HealthItem>(i => i.HP = 30);
        HealthBehaviour player = null;
        Scene(() => { Level(); player = Player(0, Checkpoint(-5, null)); });
        EngineHost.Step();
        Kill(player);
        var item = Drop(potion, player);
        EngineHost.Step();
        // The potion lies on the dead player, but its collider stays enabled because a dead player
        // cannot take it.
        Assert.True(item.GetComponent<Collider2D>().enabled);

        EngineHost.Step(ToRespawn);
        MoveTo(player, item.transform.position);
        Assert.False(item.GetComponent<Collider2D>().enabled);
        // The respawned player is back at full health, so the 30 HP potion is used up without
        // raising health past 100.
        Assert.Equal(100, player.GetCurrentHealth());
    }

    [Fact]
    public void WeaponItemsSwapOrBoostTheGunAndTheHudUntilRespawn()
    {
        var flames = Projectile("Flames");
        var hudSprite = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero);
        var fireItem = Prefab<FireItem>(i => { i.Prefab = flames; i.FireRate = 0.1f; i.HudSprite = hudSprite; });
        var booster = Prefab<FireRateMultiplier>();
        HealthBehaviour player = null;
        Image hud = null;
        Scene(() =>
        {
            Level();
            hud = new GameObject("WeaponHud", typeof(Image), typeof(WeaponManager)).GetComponent<Image>();
            player = Player(0, Checkpoint(-5, null));
        });
        EngineHost.Step();
        var gun = player.GetComponentInChildren<WeaponBehaviour>();
        Drop(booster, player);
        EngineHost.Step();
        Assert.Equal(1, gun.ModifierPickups);

        // The gun is put into its attack state before the pickup, so the test can check that
        // attacking carries on with the new projectile.
        gun.EnterAttackState();
        Drop(fireItem, player);
        EngineHost.Step();
        Assert.Same(flames, gun.ProjectilePrefab);
        Assert.Equal(0.1f, gun.FireRate);
        // The fire item replaces the earlier booster, so the pickup count goes back to zero.
        Assert.Equal(0, gun.ModifierPickups);
        Assert.True(gun.IsAttacking());
        Assert.Contains(Object.FindObjectsOfType<PhysicalProjectileBehaviour>(), p => p.name == "Flames(Clone)");
        Assert.Same(hudSprite, hud.sprite);
        // A second copy of the same fire item keeps the flames and counts as one modifier pickup
        // instead.
        Drop(fireItem, player);
        EngineHost.Step();
        Assert.Same(flames, gun.ProjectilePrefab);
        Assert.Equal(1, gun.ModifierPickups);

        gun.ExitAttackState();
        Kill(player);
        EngineHost.Step(ToRespawn);
        Assert.Same(Bullet, gun.ProjectilePrefab);
        Assert.Equal(1f, gun.FireRate);
        Assert.Equal(0, gun.ModifierPickups);
        Assert.Null(hud.sprite);
    }

    [Fact]
    public void SpreadItemsWidenTheFanForTheirLifetimeWithOneCountdownEach()
    {
        var spread = Prefab<SpreadItem>(i => { i.Count = 2; i.Lifetime = 1; });
        HealthBehaviour player = null;
        SpreadManager hud = null;
        Scene(() =>
        {
            Level();
            hud = Make<SpreadManager>("SpreadHud", Vector3.zero, typeof(RectTransform));
            hud.SpreadSliderPrefab = EngineHost.MakePrefab("Countdown", g => ((RectTransform)g.transform).sizeDelta = new Vector2(100, 20), typeof(RectTransform), typeof(Slider));
            player = Player(0, null);
        });
        EngineHost.Step();
        var gun = player.GetComponentInChildren<WeaponBehaviour>();
        // Counts how many projectiles a single immediate attack adds, which is the width of the
        // fan.
        Func<int> fan = () =>
        {
            int before = Object.FindObjectsOfType<PhysicalProjectileBehaviour>().Length;
            gun.AttackImmediately();
            return Object.FindObjectsOfType<PhysicalProjectileBehaviour>().Length - before;
        };
        Assert.Equal(1, fan());
        Drop(spread, player);
        // 10 frames of 0.05 s are 0.5 s into the first spread's one-second life. Count 2 widens
        // the fan from 1 to 3, and the second pickup takes it to 5.
        EngineHost.Step(10, 0.05f);
        Assert.Equal(3, fan());
        Drop(spread, player);
        EngineHost.Step(5, 0.05f);
        Assert.Equal(5, fan());
        Assert.Equal(2, hud.SpreadSliders.Count(s => s));
        Assert.Equal(-10, hud.SpreadSliders[1].transform.localPosition.y);

        // 7 more frames put the first spread at 1.1 s, past its lifetime, while the second is at
        // 0.6 s. The fan drops back to 3, and the first countdown slot is emptied.
        EngineHost.Step(7, 0.05f);
        Assert.Equal(3, fan());
        Assert.Null(hud.SpreadSliders[0]);
        Drop(spread, player);
        EngineHost.Step();
        // The list still has two entries after the new pickup, so the new countdown did not just
        // add a third slot after the emptied one.
        Assert.Equal(2, hud.SpreadSliders.Count);
        Assert.Equal(10, hud.SpreadSliders[0].transform.localPosition.y);
    }

    // Job 21 (item respawn)
    [Fact]
    public void AnItemSpawnerPutsItsItemBackWhenThePlayerRespawnsAfterTakingIt()
    {
        var potion = Prefab<HealthItem>(i => i.HP = 30);
        var player = SpawnerLevel(potion);
        var item = Object.FindObjectOfType<HealthItem>();
        Assert.Equal(5, item.transform.position.x);
        MoveTo(player, item.transform.position);
        // 40 frames are more than the 30 the consumed clip lasts, so the taken potion has been
        // destroyed.
        EngineHost.Step(40);
        Assert.Empty(Object.FindObjectsOfType<HealthItem>());

        Kill(player);
        EngineHost.Step(ToRespawn);
        Assert.Single(Object.FindObjectsOfType<HealthItem>());
    }

    [Fact]
    public void AnItemSpawnerNeverAddsASecondItemWhileOneLiesThere()
    {
        var potion = Prefab<HealthItem>(i => i.HP = 30);
        var player = SpawnerLevel(potion);
        // The potion dropped on the player is taken at once. The spawner's own potion at x = 5
        // stays untouched, so on respawn the spawner must not add another.
        Drop(potion, player);
        EngineHost.Step(40);
        Kill(player);
        EngineHost.Step(ToRespawn);
        Assert.Single(Object.FindObjectsOfType<HealthItem>());
    }

    // Job 22
    [Fact]
    public void AKillScoresForTheKillersOwnerAndTheScoreTextCountsUp()
    {
        HealthBehaviour player = null;
        SimpleHealthBehaviour enemy = null;
        Text score = null;
        Scene(() =>
        {
            Level();
            player = Player(0, null);
            enemy = Enemy(3, 1, 100);
            score = new GameObject("Score", typeof(Text), typeof(ScoreManager)).GetComponent<Text>();
        });
        // Three frames let the bodies settle on the ground before the kill, so it counts as a
        // ground kill worth the base 100.
        EngineHost.Step(3);
        Kill(enemy, player.gameObject);
        Assert.Equal(100, player.GetComponent<ScoreConsumer>().Score);
        // 5 frames of 0.02 s (0.1 s) show the displayed score halfway, at 50. By 0.3 s in total it
        // has reached the full 100.
        EngineHost.Step(5, 0.02f);
        Assert.Equal("50", score.text);
        EngineHost.Step(10, 0.02f);
        Assert.Equal("100", score.text);
    }

    [Fact]
    public void AirKillsScoreDoubleOrFourfoldAndCrossingTheThresholdAddsALife()
    {
        HealthBehaviour player = null;
        SimpleHealthBehaviour falling = null, flying = null;
        Scene(() =>
        {
            Level();
            player = Player(0, null);
            falling = Enemy(3, 20, 100);
            flying = Enemy(6, 40, 100);
        });
        EngineHost.Step(3);
        var consumer = player.GetComponent<ScoreConsumer>();
        Kill(falling, player.gameObject);
        // The enemy dies in the air, so its 100 points double to 200, which is still below the 500
        // needed for a life.
        Assert.Equal(200, consumer.Score);
        Assert.Equal(3, player.Lives);

        // The player is now airborne as well, so this kill scores fourfold: 100 × 4 = 400, for 600
        // in total. That passes 500, adds a life and plays the added-life clip.
        MoveTo(player, new Vector3(0, 30, 1));
        Kill(flying, player.gameObject);
        Assert.Equal(600, consumer.Score);
        Assert.Equal(4, player.Lives);
        Assert.True(player.GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void TheTagListHoldsOnlyTaggedEnemiesTheFirstPlayerKilled()
    {
        HealthBehaviour player = null;
        SimpleHealthBehaviour listed = null, byStranger = null, untagged = null;
        TagListKillerBehaviour tags = null;
        Scene(() =>
        {
            Level();
            player = Player(0, null);
            listed = Enemy(3, 1, 100);
            byStranger = Enemy(6, 1, 100);
            untagged = Enemy(9, 1, 100);
            untagged.tag = "Untagged";
            tags = new GameObject("Tags").AddComponent<TagListKillerBehaviour>();
        });
        EngineHost.Step(3);
        Kill(listed, player.gameObject);
        Kill(byStranger, new GameObject("Stranger"));
        Kill(untagged, player.gameObject);
        Assert.Equal(new[] { listed.gameObject }, tags.KilledTags);
        // 200 is 100 each for the listed and the untagged enemy, both killed by the player. The
        // stranger's kill credits the player nothing.
        Assert.Equal(200, player.GetComponent<ScoreConsumer>().Score);
    }

    // Job 19
    [Fact]
    public void AnArmLosesHealthAndDeactivatesAtZero()
    {
        Scene(() => World());
        var arm = Make<ArmDamageResolver>("Arm", Vector3.zero, typeof(SpriteRenderer), typeof(BlinkBehaviour));
        Hit(arm, 4);
        // The arm takes 4 damage from its starting 10, leaving 6, and stays active. Exactly 6 more
        // damage takes it to 0, which deactivates it.
        Assert.Equal(6, arm.GetCurrentHealth());
        Assert.True(arm.gameObject.activeSelf);
        Hit(arm, 6);
        Assert.False(arm.gameObject.activeSelf);
    }

    [Fact]
    public void AnArmBlinksOnHitsAndRefusesThemOnceDead()
    {
        Scene(() => World());
        var arm = Make<ArmDamageResolver>("Arm", Vector3.zero, typeof(SpriteRenderer), typeof(BlinkBehaviour));
        int died = 0;
        arm.Died += (s, e) => died++;
        Hit(arm, 4);
        var material = arm.GetComponent<SpriteRenderer>().material;
        // A hit tints the material red, and 10 frames later it is back to white.
        Assert.Equal(Color.red, material.color);
        EngineHost.Step(10);
        Assert.Equal(Color.white, material.color);

        Hit(arm, 20);
        // 20 damage takes 6 health to -14. Once dead, the arm refuses the next hit and returns
        // false, its health stays at -14, and Died has fired only once.
        Assert.False(Hit(arm, 1));
        Assert.Equal(-14, arm.GetCurrentHealth());
        Assert.Equal(1, died);
    }

    [Fact]
    public void ASpawnerTakesDamageAndDiesLettingGoOfItsSpawns()
    {
        var goon = EngineHost.MakePrefab("Goon", g => g.AddComponent<ArmDamageResolver>(), typeof(SpriteRenderer), typeof(BlinkBehaviour));
        HealthBehaviour player = null;
        EnemySpawnerBehaviour spawner = null;
        Scene(() =>
        {
            Level();
            player = Player(0, null);
            spawner = Make<EnemySpawnerBehaviour>("Spawner", new Vector3(5, 1, 1), typeof(SpriteRenderer), typeof(BlinkBehaviour));
            spawner.EnemyPrefab = goon;
            spawner.MaximalAliveSpawns = 2;
            spawner.InitialMaxHealth = 20;
        });
        // 70 frames let the spawner fill its limit of two live spawns.
        EngineHost.Step(70);
        var spawns = Object.FindObjectsOfType<ArmDamageResolver>();
        Assert.Equal(2, spawns.Length);
        // Each spawn starts at 10 health, so 10 damage kills it and the live count falls to 1.
        Hit(spawns[0], 10);
        Assert.Equal(1, spawner.CurrentlyAliveSpawns);

        DiedEventArgs died = null;
        spawner.Died += (s, e) => died = e;
        Hit(spawner, 10, player.gameObject);
        Assert.Equal(10, spawner.GetCurrentHealth());
        // The spawner's second 10-damage hit uses up its 20 health. The Died arguments name the
        // shot whose owner is the player.
        Hit(spawner, 10, player.gameObject);
        Assert.Same(player.gameObject, died.LastDamageGiver.GetOwner());
        // After the spawner's death, killing its other spawn no longer changes the count, because
        // the spawner has let go of its spawns. The next Step removes the spawner itself.
        Hit(spawns[1], 10);
        Assert.Equal(1, spawner.CurrentlyAliveSpawns);
        EngineHost.Step();
        Assert.False(spawner);
    }

    // Job 23
    [Fact]
    public void TheHealthBarFollowsThePlayerAndTheOverlayShowsTheMissingShare()
    {
        HealthBehaviour player = null;
        HealthManager hud = null;
        Scene(() => { Level(); player = Player(0, null); hud = HealthHud(); });
        EngineHost.Step(61);
        Assert.Equal(100, hud.HealthSlider.value);
        Hit(player, 25);
        // The overlay's alpha is the missing share of health: 25 of 100 gives 0.25.
        Assert.Equal(0.25f, hud.HealthImage.color.a);
        EngineHost.Step(30);
        Assert.Equal(75, hud.HealthSlider.value);
        // Within 30 frames the bar has moved down to 75, and the overlay has faded to almost
        // nothing.
        Assert.True(hud.HealthImage.color.a < 0.02f);
    }

    [Fact]
    public void TheHealthBarAndTheOverlayMoveAtTheirSpeeds()
    {
        HealthBehaviour player = null;
        HealthManager hud = null;
        Scene(() =>
        {
            Level();
            player = Player(0, null);
            hud = HealthHud();
            hud.SliderSpeed = 50;
            hud.ImageSpeed = 2;
        });
        EngineHost.Step(30);
        // At 50 per second, 30 frames (0.5 s) raise the bar from 0 to 25. Accuracy is checked to 3
        // decimals.
        Assert.Equal(25, hud.HealthSlider.value, 3);
        EngineHost.Step(100);
        Hit(player, 40);
        EngineHost.Step(6);
        // After losing 40 health, 6 frames (0.1 s) move the bar 5 down from 100 to 95. In the same
        // time the overlay fades from 0.4 by 2 × 0.1, giving 0.2.
        Assert.Equal(95, hud.HealthSlider.value, 3);
        Assert.Equal(0.2f, hud.HealthImage.color.a, 3);
    }
}
