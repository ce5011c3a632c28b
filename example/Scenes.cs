/*
 * Builds every scene of the example as live GameObjects in code. Register hands the three scene
 * builders to EngineHost, and each builder creates its objects directly, with shared helpers for
 * the humanoid body, triggers, bullets, buttons and child transforms. Level1 builds its parts in
 * dependency order: the checkpoint exists before the player points at it, and the player and pause
 * manager exist before the camera and HUD use them. The two animator controllers are assembled
 * state by state through the RuntimeAnimatorController builder. There the first state added is the
 * default, and a state's transitions are tried in the order they were added.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// The build scenes, made in code from the project's own components, as the editor would hold them.
/// Art is a blank placeholder sprite and sounds are silent clips. Call the builders while a scene is
/// being built (inside a scene's build method), so that every Awake finds the whole scene.
/// Objects that the game's casts must see stand at z = WorldUtilities.DefaultZValue (1).
/// </summary>
public static class Scenes
{
    public static readonly float Z = WorldUtilities.DefaultZValue;

    /// Registers the build scenes in order: MainMenu (0), Level1 (1), Credits (2).
    public static void Register()
    {
        EngineHost.RegisterScene("MainMenu", MainMenu);
        EngineHost.RegisterScene("Level1", Level1);
        EngineHost.RegisterScene("Credits", Credits);
    }

    public static void MainMenu()
    {
        new GameObject("SerializationManager", typeof(SerializationManager));
        // MenuBehaviour sits on the canvas object, and MakeButton parents each button under it.
        // Its three sounds are silent clips named for their events.
        var canvas = new GameObject("MainMenuCanvas", typeof(MenuBehaviour));
        var menu = canvas.GetComponent<MenuBehaviour>();
        menu.WhenSelectionChange = Silence("Select");
        menu.WhenSubmit = Silence("Submit");
        menu.WhenCancel = Silence("Cancel");
        var newGame = MakeButton(canvas, "NewGameButton", typeof(SimpleSceneLoader));
        var loader = newGame.GetComponent<SimpleSceneLoader>();
        // The lambda captures this button's own loader, so a click loads Level1 by name, the scene
        // registered second.
        newGame.onClick.AddListener(() => loader.LoadSceneByName("Level1"));
        var loadGame = MakeButton(canvas, "LoadGameButton", typeof(FindSerializationManager));
        loadGame.onClick.AddPersistentListener(loadGame.GetComponent<FindSerializationManager>().LoadState);
        var quit = MakeButton(canvas, "QuitButton", typeof(QuitAppBehaviour));
        quit.onClick.AddPersistentListener(quit.GetComponent<QuitAppBehaviour>().DoIt);
    }

    /// Start at x = 0, a checkpoint at 2, the gunner at 12, a health item at 16, the finish at 22.
    public static void Level1()
    {
        var game = new GameObject("Level 1", typeof(GameManager)).GetComponent<GameManager>();
        // Center (12, 5) and size (44, 30) span x from -10 to 34 and y from -10 to 20. The ground
        // below spans the same x range.
        game.WorldBounds = new Bounds(new Vector3(12f, 5f, 0f), new Vector3(44f, 30f, 0f));
        new GameObject("PoolsManager", typeof(PoolsManager));
        var pause = new GameObject("PauseManager", typeof(PauseManager)).GetComponent<PauseManager>();
        // Kept across loads; a copy here lets the level be started on its own.
        new GameObject("SerializationManager", typeof(SerializationManager));
        // Center y -0.5 with height 1 puts the top surface at y 0. A humanoid placed at y 1 stands
        // on it, because its feet circle reaches 1 below its position.
        Ground(new Vector3(12f, -0.5f, Z), new Vector2(44f, 1f));
        // The checkpoint is built before the player so that its RespawnBehaviour can be handed to
        // the player's HealthBehaviour.RespawnPoint right after.
        var checkpoint = Checkpoint("Checkpoint1", new Vector3(2f, 1f, Z));
        var player = Player(new Vector3(0f, 1f, Z));
        player.GetComponent<HealthBehaviour>().RespawnPoint = checkpoint;
        Gunner(new Vector3(12f, 1f, Z));
        HealthPickup(new Vector3(16f, 0.5f, Z), 25);
        Finish(new Vector3(22f, 1.5f, Z));
        // The camera is built last because it needs the player to follow and the pause manager for
        // the Resume button.
        MainCamera(player, pause);
    }

    public static void Credits()
    {
        // global:: names the Credits component type, because inside Scenes the bare name Credits
        // would find this class's Credits builder method.
        new GameObject("Credits", typeof(SimpleSceneLoader), typeof(global::Credits));
        new GameObject("CreditsCamera", typeof(Camera), typeof(CreditsCamera));
    }

    /// The player: tag and layer Player, 0.8 wide, feet 1 below its position, facing right.
    public static GameObject Player(Vector3 position)
    {
        // Humanoid puts the object on the Player layer and gives its animator controller the name
        // Player. The tag is a separate setting made here.
        var player = Humanoid("Player", position, "Player");
        player.tag = "Player";
        var move = player.GetComponent<HumanoidMovementBehaviour>();
        move.MovementSpeed = 6f;
        move.MaxMovementSpeed = 3f;
        move.JumpTime = 0.5f;
        move.InitialJumpImpulse = 5f;
        move.ExtraJumpForce = 20f;
        move.JumpSound = Silence("Jump");
        move.LandingSound = Silence("Land");
        var weapon = player.AddComponent<WeaponBehaviour>();
        // Each Bullet call makes its own prefab, so the player's shots and the gunner's shots
        // never share one.
        weapon.ProjectilePrefab = Bullet("PlayerBullet");
        weapon.FireRate = 0.25f;
        weapon.HudSprite = BlankSprite();
        var health = player.AddComponent<HealthBehaviour>();
        health.MaxHealth = 100f;
        // With RespawnAfterDeath on, the respawn point is the checkpoint that Level1 assigns after
        // this method returns.
        health.RespawnAfterDeath = true;
        player.AddComponent<ItemConsumer>();
        player.AddComponent<ScoreConsumer>();
        player.AddComponent<TagListKillerBehaviour>();
        player.AddComponent<InputController>();
        return player;
    }

    /// An AlienGunnerAI on the Enemy layer, tagged Enemy: it stands, faces the player and fires
    /// within 8 units; 30 health, 100 points.
    public static GameObject Gunner(Vector3 position)
    {
        var gunner = Humanoid("AlienGunner", position, "Enemy");
        gunner.tag = "Enemy";
        var weapon = gunner.AddComponent<SimpleWeaponBehaviour>();
        weapon.ProjectilePrefab = Bullet("AlienBullet");
        weapon.FireRate = 1f;
        gunner.AddComponent<HealthWithGibs>().MaxHealth = 30f;
        // ScoreGiver keeps its points in a private field, so the value 100 goes in through
        // reflection as a boxed int.
        SetSerialized(gunner.AddComponent<ScoreGiver>(), "mScore", 100);
        var ai = gunner.AddComponent<AlienGunnerAI>();
        ai.DistanceThreshold = 8f;
        ai.IdleThreshold = 0f;
        // NameToLayer gives a layer index, and shifting 1 by it sets that layer's bit: with Player
        // at 8 and Projectile at 9, the mask would be 256 | 512 = 768. An unknown name gives -1,
        // and 1 << -1 in C# is int.MinValue, because the shift count is masked to its low five
        // bits.
        ai.Ignore = (1 << LayerMask.NameToLayer("Player")) | (1 << LayerMask.NameToLayer("Projectile"));
        return gunner;
    }

    /// A solid box on the Ground layer.
    public static GameObject Ground(Vector3 center, Vector2 size)
    {
        // This box is not a trigger and its SpriteRenderer gets no sprite, so the ground is a
        // solid collider only.
        var ground = new GameObject("Ground", typeof(SpriteRenderer), typeof(BoxCollider2D));
        ground.layer = LayerMask.NameToLayer("Ground");
        ground.transform.position = center;
        ground.GetComponent<BoxCollider2D>().size = size;
        return ground;
    }

    public static RespawnBehaviour Checkpoint(string name, Vector3 position)
    {
        // The player respawns at its position; the trigger lies at the feet (1 below), so shots
        // fly over it.
        var checkpoint = Trigger(name, position, new Vector2(1f, 0.5f));
        // The box then spans from 1 to 0.5 units below the position. For the checkpoint that
        // Level1 places at y 1, that is y 0 to 0.5, on the ground top.
        checkpoint.GetComponent<BoxCollider2D>().offset = new Vector2(0f, -0.75f);
        return checkpoint.AddComponent<RespawnBehaviour>();
    }

    public static GameObject HealthPickup(Vector3 position, int hp)
    {
        var item = Trigger("HealthItem", position, new Vector2(0.5f, 0.5f));
        var health = item.AddComponent<HealthItem>();
        health.HP = hp;
        health.WhenConsumed = Silence("Pickup");
        return item;
    }

    public static GameObject Finish(Vector3 position)
    {
        // Placed at y 1.5 in Level1, this 1 by 4 box spans y -0.5 to 3.5, reaching down through
        // the ground top.
        var finish = Trigger("Finish", position, new Vector2(1f, 4f));
        finish.tag = "Finish";
        finish.AddComponent<FinishBehaviour>();
        return finish;
    }

    /// A pooled bullet prefab on the Projectile layer: a trigger flying along its right at speed.
    public static GameObject Bullet(string name, float speed = 12f)
    {
        // The setup callback reads exactly the three component types passed after it, so any
        // further GetComponent there needs its type added to that list.
        return EngineHost.MakePrefab(name, go =>
        {
            go.layer = LayerMask.NameToLayer("Projectile");
            go.GetComponent<SpriteRenderer>().sprite = BlankSprite();
            var collider = go.GetComponent<CircleCollider2D>();
            collider.isTrigger = true;
            collider.radius = 0.1f;
            // A gravity scale of 0 keeps shots from dropping, so they travel along their right
            // axis.
            go.GetComponent<Rigidbody2D>().gravityScale = 0f;
            var bullet = go.AddComponent<PhysicalProjectileBehaviour>();
            bullet.InitialImpulseForce = speed;
            bullet.Lifetime = 2f;
            bullet.BaseDamage = 10f;
            go.SetActive(false);
        }, typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(Rigidbody2D));
    }

    /// Playing, paused, game over (any key goes on), finished -> to black -> the next scene.
    public static RuntimeAnimatorController HudController()
    {
        // Playing is the default state because it is added first. Playing tries Pause, then
        // GameOver, then Finish. Pause and GameOver are bools, read on every step. Finish is a
        // trigger that each transition consumes as it fires, so going from Playing to GoToBlack
        // takes two SetTrigger("Finish") calls: one into Finished and one out of it. GoToBlack has
        // only an exit time of 1, so at length 1 and speed 1 it moves to Black after about one
        // second of steps.
        return new RuntimeAnimatorController("Hud")
            .AddState("Playing")
            .AddState("Paused")
            .AddState("GameOver", 1f, 1f, ScriptableObject.CreateInstance<WaitForAnyKeyStateBehaviour>())
            .AddState("Finished", 1f, 1f, ScriptableObject.CreateInstance<FinishedStateBehaviour>())
            .AddState("GoToBlack", 1f, 1f, ScriptableObject.CreateInstance<GoToBlackStateBehaviour>())
            .AddState("Black")
            .AddTransition("Playing", "Paused", AnimatorCondition.If("Pause"))
            .AddTransition("Paused", "Playing", AnimatorCondition.IfNot("Pause"))
            .AddTransition("Playing", "GameOver", AnimatorCondition.If("GameOver"))
            .AddTransition("Playing", "Finished", AnimatorCondition.Trigger("Finish"))
            .AddTransition("Finished", "GoToBlack", AnimatorCondition.Trigger("Finish"))
            .AddTransition("GameOver", "GoToBlack", AnimatorCondition.Trigger("Finish"))
            .AddTransition("GoToBlack", "Black", 1f);
    }

    /// Idle, run, jump, duck and attack (each turning and moving through OrientationBehaviour),
    /// and die from any state; the facing starts right.
    public static RuntimeAnimatorController HumanoidController(string name)
    {
        // Idle is the default state. Orientation defaults to 1, so a fresh or reset animator reads
        // that value until it is set. The any-state Die transition is tried before every state's
        // own transitions, and with canTransitionToSelf false it does not fire while the state is
        // already Die.
        var c = new RuntimeAnimatorController(name)
            .AddState("Idle", 1f, 1f, Make<IdleStateBehaviour>(), Make<OrientationBehaviour>())
            .AddState("Run", 1f, 1f, Make<RunStateBehaviour>(), Make<OrientationBehaviour>())
            .AddState("Jump", 1f, 1f, Make<JumpStateBehaviour>(), Make<OrientationBehaviour>())
            .AddState("Duck", 1f, 1f, Make<DuckStateBehaviour>(), Make<OrientationBehaviour>())
            .AddState("Attack", 1f, 1f, Make<AttackStateBehaviour>(), Make<OrientationBehaviour>())
            .AddState("Die", 1f, 1f, Make<DieStateBehaviour>())
            .SetDefault("Orientation", 1f)
            .AddAnyStateTransition("Die", false, AnimatorCondition.Trigger("PleaseDie"))
            .AddTransition("Die", "Idle", AnimatorCondition.IfNot("IsDead"));
        // From Idle, transitions are tried as Jump, Duck, Attack, then Run. So a grounded Idle
        // with both PleaseJump and PleaseAttack set goes to Jump, and Jump wins over Duck when
        // both are requested.
        foreach (var from in new[] { "Idle", "Run", "Attack" })
        {
            c.AddTransition(from, "Jump", AnimatorCondition.If("Grounded"), AnimatorCondition.If("PleaseJump"))
             .AddTransition(from, "Duck", AnimatorCondition.If("Grounded"), AnimatorCondition.If("PleaseDuck"));
        }
        return c
            .AddTransition("Idle", "Attack", AnimatorCondition.If("PleaseAttack"))
            .AddTransition("Run", "Attack", AnimatorCondition.If("PleaseAttack"))
            .AddTransition("Attack", "Idle", AnimatorCondition.IfNot("PleaseAttack"))
            .AddTransition("Idle", "Run", AnimatorCondition.Greater("Horizontal", 0f))
            .AddTransition("Idle", "Run", AnimatorCondition.Less("Horizontal", 0f))
            .AddTransition("Run", "Idle", AnimatorCondition.Equal("Horizontal", 0f))
            .AddTransition("Jump", "Idle", AnimatorCondition.If("Grounded"))
            .AddTransition("Duck", "Idle", AnimatorCondition.IfNot("PleaseDuck"));
    }

    /// The gun tips in ShootingDirection order: up, diagonal up, forward, diagonal down, down.
    public static GameObject[] GunTips(GameObject owner)
    {
        // Positions are local to the owner, and angles are degrees about z, so each tip's right
        // axis is turned by its angle: 0 degrees for the forward tip at (0.5, 0.3) and 90 degrees
        // for the up tip.
        return new[]
        {
            Child(owner, "GunTipUp", new Vector3(0f, 0.9f, 0f), 90f),
            Child(owner, "GunTipDiagonalUp", new Vector3(0.45f, 0.65f, 0f), 45f),
            Child(owner, "GunTipForward", new Vector3(0.5f, 0.3f, 0f), 0f),
            Child(owner, "GunTipDiagonalDown", new Vector3(0.45f, -0.2f, 0f), -45f),
            Child(owner, "GunTipDown", new Vector3(0f, -0.7f, 0f), -90f),
        };
    }

    public static Sprite BlankSprite()
    {
        // A 16 by 16 texture at 16 pixels per unit with a centered pivot makes a sprite 1 unit
        // square. Each call builds a new texture.
        return Sprite.Create(new Texture2D(16, 16), new Rect(0f, 0f, 16f, 16f), new Vector2(0.5f, 0.5f), 16f);
    }

    public static AudioClip Silence(string name)
    {
        // 4410 samples at 44100 Hz on one channel last 0.1 s. The final false requests a clip that
        // is not streamed.
        return AudioClip.Create(name, 4410, 1, 44100, false);
    }

    // A humanoid body: box (0.8 x 1.4) over a circle (feet), body, animator, movement, ground check,
    // a weapon owner with its gun tips.
    static GameObject Humanoid(string name, Vector3 position, string layer)
    {
        // The box, at offset 0.1, spans from 0.6 below to 0.8 above the position. The feet circle,
        // radius 0.4 at -0.6, reaches 1.0 below it, so the circle's center meets the bottom edge
        // of the box.
        var go = new GameObject(name, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(CircleCollider2D),
            typeof(Rigidbody2D), typeof(Animator), typeof(BlinkBehaviour));
        go.layer = LayerMask.NameToLayer(layer);
        go.transform.position = position;
        go.GetComponent<SpriteRenderer>().sprite = BlankSprite();
        var box = go.GetComponent<BoxCollider2D>();
        box.size = new Vector2(0.8f, 1.4f);
        box.offset = new Vector2(0f, 0.1f);
        var feet = go.GetComponent<CircleCollider2D>();
        feet.radius = 0.4f;
        feet.offset = new Vector2(0f, -0.6f);
        // The controller is assigned before HumanoidAnimatorController is added. Every humanoid
        // gets its own controller instance, named after the object.
        go.GetComponent<Animator>().runtimeAnimatorController = HumanoidController(name);
        go.AddComponent<HumanoidAnimatorController>();
        go.AddComponent<GroundChecker>().FeetCollider = feet;
        var move = go.AddComponent<HumanoidMovementBehaviour>();
        // The jump box, 0.8 by 1 at offset 0.1, spans -0.4 to 0.6. The duck box, 0.8 by 0.8 at
        // -0.6, spans -1.0 to -0.2, down to the bottom of the feet circle.
        move.JumpColliderSize = new Vector2(0.8f, 1f);
        move.JumpColliderOffset = new Vector2(0f, 0.1f);
        move.DuckColliderSize = new Vector2(0.8f, 0.8f);
        move.DuckColliderOffset = new Vector2(0f, -0.6f);
        go.AddComponent<WeaponOwner>().GunTips = GunTips(go);
        return go;
    }

    static void MainCamera(GameObject player, PauseManager pause)
    {
        var camera = new GameObject("MainCamera", typeof(Camera), typeof(Rigidbody2D), typeof(Grayscale), typeof(CameraFollower));
        // The camera starts over the player's x and y at the camera z. Its Rigidbody2D is made
        // kinematic so that gravity and collisions do not move it.
        camera.transform.position = new Vector3(player.transform.position.x, player.transform.position.y, WorldUtilities.DefaultCameraZValue);
        camera.GetComponent<Rigidbody2D>().isKinematic = true;
        camera.GetComponent<Grayscale>().enabled = false;
        var follower = camera.GetComponent<CameraFollower>();
        follower.FollowSpeed = new Vector2(4f, 4f);
        // Leads the player by a quarter of the view's width, easing over at 0.25 a frame.
        follower.OrientationDeviation = 0.5f;
        follower.OrientationEaseIn = 0.25f;
        follower.Target = player;

        var hud = Child(camera, "HudCanvas", Vector3.zero, 0f);
        hud.AddComponent<Animator>().runtimeAnimatorController = HudController();
        hud.AddComponent<HudAnimatorController>();
        Child(hud, "LevelTitleText", Vector3.zero, 0f).AddComponent<Text>();
        Child(hud, "LivesCount", Vector3.zero, 0f).AddComponent<Text>();
        var score = Child(hud, "ScoreText", Vector3.zero, 0f);
        score.AddComponent<Text>();
        score.AddComponent<ScoreManager>();
        var menu = Child(hud, "PauseMenu", Vector3.zero, 0f);
        MakeButton(menu, "ResumeButton").onClick.AddPersistentListener(pause.ResumeGame);
        // The singleton is looked up when Save is clicked, not while the scene is built, so the
        // save goes through whichever instance Manager<SerializationManager>.Instance gives at
        // that moment.
        MakeButton(menu, "SaveButton").onClick.AddListener(() => Manager<SerializationManager>.Instance.SaveState());
        var mainMenu = MakeButton(menu, "MainMenuButton", typeof(SimpleSceneLoader));
        var loader = mainMenu.GetComponent<SimpleSceneLoader>();
        mainMenu.onClick.AddListener(() => loader.LoadSceneByName("MainMenu"));
    }

    static GameObject Trigger(string name, Vector3 position, Vector2 size)
    {
        var go = new GameObject(name, typeof(SpriteRenderer), typeof(BoxCollider2D));
        go.transform.position = position;
        go.GetComponent<SpriteRenderer>().sprite = BlankSprite();
        var box = go.GetComponent<BoxCollider2D>();
        box.size = size;
        box.isTrigger = true;
        return go;
    }

    static Button MakeButton(GameObject parent, string name, params Type[] components)
    {
        // Extra component types are attached when the object is created, before Image and Button,
        // so calling MakeButton without any gives a plain button.
        var go = new GameObject(name, components);
        go.transform.SetParent(parent.transform, false);
        go.AddComponent<Image>().sprite = BlankSprite();
        return go.AddComponent<Button>();
    }

    static GameObject Child(GameObject parent, string name, Vector3 localPosition, float angle)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPosition;
        // AngleAxis about Vector3.forward turns the object within the 2D plane by angle degrees.
        go.transform.localRotation = Quaternion.AngleAxis(angle, Vector3.forward);
        return go;
    }

    static T Make<T>() where T : StateMachineBehaviour
    {
        return ScriptableObject.CreateInstance<T>();
    }

    // What the inspector does for a private serialized field.
    static void SetSerialized(object target, string field, object value)
    {
        // GetField with NonPublic | Instance finds only private fields declared on the runtime
        // type itself, not those of its base classes. An unknown name makes GetField return null,
        // so the call throws NullReferenceException. A value of the wrong type makes SetValue
        // throw ArgumentException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
