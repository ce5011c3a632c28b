/*
 * Drives the example's scenes through EngineHost, which loads registered scenes, steps frames and
 * holds input, and checks level finishing, death and game over, pausing, menus, the scene select,
 * credits, saving and loading, and the camera follower. Each test either loads a registered scene
 * by name or builds one inside Scene(...). The static helpers wrap the moves the tests repeat:
 * loading a scene and finding its player, holding input for some frames, killing with one heavy
 * hit, and placing objects on the play plane. Each step advances a sixtieth of a second, as the
 * credits camera test shows, so the finish and credits waits checked here are about three seconds.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Xunit;
using Object = UnityEngine.Object;

/// Jobs 24-28 (level flow, pause, menus and scenes, save and load, camera) through the example's scenes.
public class LevelFlowTests : EngineTest
{
    /// <summary>
    /// Names come from the scenes as registered, so asserting on them tells which scene builder is
    /// active after a load or a menu choice.
    /// </summary>
    static string Active { get { return SceneManager.GetActiveScene().name; } }
    static string Selected { get { return EngineHost.Selected.name; } }
    /// <summary>
    /// Re-read on every access rather than cached, so tests can keep using it across scene loads.
    /// </summary>
    static GameManager Game { get { return Manager<GameManager>.Instance; } }
    /// <summary>
    /// The save and load tests read this file back as JSON text.
    /// </summary>
    string SaveFile { get { return Path.Combine(DataPath, "PlayerData.binary"); } }

    /// <summary>
    /// Registers the example scenes, loads one by name and steps five frames so its objects have
    /// started before the test looks; callers loading a menu scene ignore the player it returns.
    /// </summary>
    static GameObject Load(string scene)
    {
        Scenes.Register();
        EngineHost.LoadScene(scene);
        EngineHost.Step(5);
        return GameObject.FindWithTag("Player");
    }

    /// <summary>
    /// Sets the axes and buttons and keeps them held for the given number of frames; tests let go
    /// by holding again with zero axes and no buttons.
    /// </summary>
    static void Hold(int frames, float horizontal, float vertical, params string[] buttons)
    {
        EngineHost.Hold(horizontal, vertical, buttons);
        EngineHost.Step(frames);
    }

    /// <summary>
    /// A throwaway giver with 1000 base damage, far above any health these tests set, applied
    /// straight through the target's IDamageResolver; passing an owner credits the kill, which is
    /// how the save test earns its score of 100.
    /// </summary>
    static void Kill(GameObject target, GameObject owner = null)
    {
        var shot = new GameObject("Shot").AddComponent<SimpleDamageGiverBehaviour>();
        shot.BaseDamage = 1000f;
        shot.SetOwner(owner);
        target.GetComponent<IDamageResolver>().TakeDamageFrom(shot);
    }

    /// <summary>
    /// Places the object on the play plane, Scenes.Z; the default height of 1 matches where the
    /// loaded player stands and respawns.
    /// </summary>
    static void Put(GameObject go, float x, float y = 1f)
    {
        go.transform.position = new Vector3(x, y, Scenes.Z);
    }

    static T Child<T>(Component parent, string name) where T : Component
    {
        var go = new GameObject(name);
        // worldPositionStays false keeps the child at its parent's origin, so its size and offset
        // are measured from the camera or loader it is built under.
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    static CameraFollower Camera() { return Object.FindObjectOfType<CameraFollower>(); }

    // The view's half width and height at the player's depth, from the camera's field of view.
    static Vector2 HalfView(CameraFollower follower)
    {
        var camera = follower.GetComponent<Camera>();
        // Half height is the distance to the play plane times tan of half the vertical field of
        // view: 10 units at 60 degrees give 10 × tan 30° ≈ 5.77, and at aspect 16/9 the half width
        // is about 10.26.
        float half = Mathf.Abs(Scenes.Z - follower.transform.position.z) * Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
        return new Vector2(half * camera.aspect, half);
    }

    // Job 24
    [Fact]
    public void ReachingTheFinishWaitsBlacksTheHudAndLoadsTheNextScene()
    {
        var player = Load("Level1");
        var images = GameObject.Find("HudCanvas").GetComponentsInChildren<Image>();
        // x = 22 is where the test expects Level1's finish; the level starts finishing but waits
        // before changing scene.
        Put(player, 22f);
        // After 175 frames the wait is still running, so the scene is unchanged and at least one
        // HUD image is not yet black.
        EngineHost.Step(175);
        Assert.True(Game.LevelIsFinishing);
        Assert.Equal("Level1", Active);
        Assert.Contains(images, i => !i.color.Equals(Color.black));

        // Ten more frames, 185 in all, pass the end of the wait: Credits is active and each HUD
        // image captured before the load reads black.
        EngineHost.Step(10);
        Assert.Equal("Credits", Active);
        Assert.All(images, i => Assert.Equal(Color.black, i.color));
    }

    [Fact]
    public void ADeathSlowsTimeUntilThePlayerRespawns()
    {
        var player = Load("Level1");
        Kill(player);
        // The kill is applied directly rather than through physics, so one step is enough for the
        // slowed time scale to show.
        EngineHost.Step();
        Assert.Equal(Game.DeathTimeScale, Time.timeScale);
        // The count is in frames, not scaled time: the scale stays slowed 171 steps after the kill
        // and is back to 1, with the player active again, by 186.
        EngineHost.Step(170);
        Assert.Equal(Game.DeathTimeScale, Time.timeScale);
        EngineHost.Step(15);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(player.activeSelf);
    }

    [Fact]
    public void AfterTheLastDeathCancelDoesNotPauseAndAnyKeyLeavesTheGreyedLevel()
    {
        var player = Load("Level1");
        // With one life left the kill ends the game instead of respawning.
        player.GetComponent<HealthBehaviour>().Lives = 1;
        Kill(player);
        EngineHost.Step(300);
        Assert.True(Game.GameIsOver);
        Assert.True(Camera().GetComponent<Grayscale>().enabled);
        Assert.Equal("Level1", Active);

        // After game over, Cancel neither pauses nor stops time; this press also counts as the key
        // that leaves, and 130 frames later Credits is active.
        Hold(1, 0, 0, "Cancel");
        Assert.False(Manager<PauseManager>.Instance.GameIsPaused);
        Assert.NotEqual(0f, Time.timeScale);
        Hold(130, 0, 0);
        Assert.Equal("Credits", Active);
    }

    [Fact]
    public void OnlyAPlayerFinishesAndEnteringAgainDoesNotCutTheWaitShort()
    {
        var player = Load("Level1");
        var gunner = GameObject.Find("AlienGunner");
        // A non-player standing on the finish for three frames does not start finishing; it is
        // then moved out to x 12.
        Put(gunner, 22f);
        EngineHost.Step(3);
        Assert.False(Game.LevelIsFinishing);
        Put(gunner, 12f);

        // Traced from the first entry: the player leaves at frame 60, is back at 65 and the level
        // is still there at 165; Credits is active by 190, only 125 frames after the second entry,
        // so the wait runs from the first entry and re-entering neither ends nor restarts it.
        Put(player, 22f);
        EngineHost.Step(60);
        Put(player, 18f);
        EngineHost.Step(5);
        Put(player, 22f);
        EngineHost.Step(100);
        Assert.Equal("Level1", Active);
        EngineHost.Step(25);
        Assert.Equal("Credits", Active);
    }

    [Fact]
    public void TheNextSceneGetsTheLivesAndScoreAndThePastTheLastSceneWrapsToTheFirst()
    {
        // Without Scenes.Register the order here sets the scene indices, MainMenu first; Level2
        // reuses the Level1 builder so it has a player and HUD to receive the carried values.
        EngineHost.RegisterScene("MainMenu", Scenes.MainMenu);
        EngineHost.RegisterScene("Level1", Scenes.Level1);
        EngineHost.RegisterScene("Level2", Scenes.Level1);
        EngineHost.LoadScene("Level1");
        EngineHost.Step();
        var player = GameObject.FindWithTag("Player");
        player.GetComponent<HealthBehaviour>().Lives = 5;
        player.GetComponent<ScoreConsumer>().Score = 300;

        // The switch completes within the call, so the new scene and the carried lives and score
        // are checked before any step; one step later the HUD texts show them.
        Game.GoToNextScene();
        Assert.Equal("Level2", Active);
        player = GameObject.FindWithTag("Player");
        Assert.Equal(5, player.GetComponent<HealthBehaviour>().Lives);
        Assert.Equal(300, player.GetComponent<ScoreConsumer>().Score);
        EngineHost.Step();
        Assert.Equal("300", GameObject.Find("ScoreText").GetComponent<Text>().text);
        Assert.Equal("5", GameObject.Find("LivesCount").GetComponent<Text>().text);

        // Level2 is the last registered scene, so moving on from it wraps to the first, MainMenu.
        Game.GoToNextScene();
        Assert.Equal("MainMenu", Active);
    }

    [Fact]
    public void TheClosestPlayerAndTheBossTriggerGoByThePlayersOnly()
    {
        GameObject second = null;
        BossSequenceActivator boss = null;
        Scenes.Register();
        Scene(() =>
        {
            Scenes.Level1();
            // A second player at x 8 and a trigger 1 wide and 4 tall centred at (12, 1).
            second = Scenes.Player(new Vector3(8f, 1f, Scenes.Z));
            var box = new GameObject("BossTrigger", typeof(BoxCollider2D)).GetComponent<BoxCollider2D>();
            Put(box.gameObject, 12f);
            box.size = new Vector2(1f, 4f);
            box.isTrigger = true;
            boss = box.gameObject.AddComponent<BossSequenceActivator>();
        });
        int fired = 0;
        boss.OnTrigger.AddListener(() => fired++);
        EngineHost.Step(5);
        var first = Game.Players[0];
        Assert.Equal(2, Game.Players.Length);
        // Both probe points sit 40 units above or below the players, yet each resolves to the
        // player nearer it along x.
        Assert.Same(second, Game.GetClosestPlayer(new Vector2(7f, 40f)));
        Assert.Same(first, Game.GetClosestPlayer(new Vector2(1f, -40f)));

        // The gunner stands in the trigger: nothing happens until a player comes in.
        Assert.Equal(0, fired);
        // The second player entering fires the listener once and the activator's object is
        // destroyed, so the first player entering afterwards adds nothing and the Unity null check
        // on boss fails.
        Put(second, 12f);
        EngineHost.Step(2);
        Put(first, 12f);
        EngineHost.Step(2);
        Assert.Equal(1, fired);
        Assert.False(boss);
    }

    // Job 25
    [Fact]
    public void CancelPausesTheLevelAndCancelAgainResumesIt()
    {
        var player = Load("Level1");
        var pause = Manager<PauseManager>.Instance;
        var controls = player.GetComponent<InputController>();
        // One frame of Cancel pauses: time scale 0, the player's InputController off and the
        // resume button selected; thirty frames of full right tilt then leave the player where it
        // was.
        Hold(1, 0, 0, "Cancel");
        Assert.True(pause.GameIsPaused);
        Assert.Equal(0f, Time.timeScale);
        Assert.False(controls.enabled);
        Assert.Equal("ResumeButton", Selected);
        var at = player.transform.position;
        Hold(30, 1, 0);
        Assert.Equal(at, player.transform.position);

        // Cancel again restores scale 1 and input, and the same tilt now moves the player more
        // than half a unit.
        Hold(1, 0, 0, "Cancel");
        Assert.False(pause.GameIsPaused);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(controls.enabled);
        Hold(30, 1, 0);
        Assert.True(player.transform.position.x > at.x + 0.5f);
    }

    [Fact]
    public void ThePauseMenuWrapsTheSelectionAndFireOnResumeRestoresTheSlowedTime()
    {
        var player = Load("Level1");
        // The kill lowers the time scale first, so resuming must bring back the slowed scale
        // rather than 1.
        Kill(player);
        EngineHost.Step();
        var pause = Manager<PauseManager>.Instance;
        Hold(1, 0, 0, "Cancel");
        // Five frames of full up tilt move the selection once, wrapping from the resume button to
        // the main menu button.
        Hold(5, 0, 1);
        Assert.Equal("MainMenuButton", Selected);
        // Half tilt releases the axis without moving, so the next full down tilt counts as a new
        // move and wraps back to resume.
        Hold(1, 0, 0.5f);
        Hold(1, 0, -1);
        Assert.Equal("ResumeButton", Selected);

        // Pressing resume leaves the game paused during that frame; it is unpaused by the next
        // one, at DeathTimeScale.
        Hold(1, 0, 0, "Fire1");
        Assert.True(pause.GameIsPaused);
        Hold(1, 0, 0);
        Assert.False(pause.GameIsPaused);
        Assert.Equal(Game.DeathTimeScale, Time.timeScale);
    }

    // Job 26
    [Fact]
    public void TheMainMenuStartsANewGameAndTheCreditsGoBackToItAfterTheirWait()
    {
        Load("MainMenu");
        Assert.Equal("NewGameButton", Selected);
        // One frame of Fire1 on the preselected new game button loads Level1 within that frame.
        Hold(1, 0, 0, "Fire1");
        Assert.Equal("Level1", Active);

        EngineHost.LoadScene("Credits");
        // Fire1 is held from the start, yet the credits stay for 170 frames; by 185 they have
        // returned to the menu.
        Hold(170, 0, 0, "Fire1");
        Assert.Equal("Credits", Active);
        Hold(15, 0, 0, "Fire1");
        Assert.Equal("MainMenu", Active);
    }

    [Fact]
    public void TheMenuMovesOnceAtFullTiltWrapsCancelsWithItsSoundAndQuits()
    {
        Load("MainMenu");
        var menu = Object.FindObjectOfType<MenuBehaviour>();
        int cancelled = 0;
        menu.OnCancel.AddListener(() => cancelled++);
        // Half tilt is below the threshold and leaves the selection alone; five frames of full up
        // tilt then move once, wrapping from the first button to the last.
        Hold(1, 0, 0.5f);
        Assert.Equal("NewGameButton", Selected);
        Hold(5, 0, 1);
        Assert.Equal("QuitButton", Selected);
        // A released frame lets the down tilt register as a fresh move, which wraps back to the
        // first button.
        Hold(1, 0, 0);
        Hold(1, 0, -1);
        Assert.Equal("NewGameButton", Selected);

        // Cancel raises OnCancel once and plays the one AudioSource whose clip is WhenCancel; the
        // menu stays in its scene.
        Hold(1, 0, 0, "Cancel");
        Assert.Equal(1, cancelled);
        Assert.True(menu.GetComponents<AudioSource>().Single(a => a.clip == menu.WhenCancel).isPlaying);
        Assert.Equal("MainMenu", Active);

        // Within one frame the up tilt moves to the quit button and Fire1 presses it.
        Hold(1, 0, 1, "Fire1");
        Assert.True(EngineHost.QuitRequested);
    }

    [Fact]
    public void TheSceneSelectListsTheLevelsLabelsTheBuildPlaysTheChoiceAndCancelsToTheMenu()
    {
        Dropdown list = null;
        Button play = null;
        Text label = null;
        Scenes.Register();
        Scene(() =>
        {
            // The loader, its hash asset and children named PlayButton, SceneList and BuildText
            // are all built before the loader's first frame.
            var loader = new GameObject("SceneSelect").AddComponent<SceneLoader>();
            loader.HashPrefab = ScriptableObject.CreateInstance<CommitHash>();
            loader.HashPrefab.Text = "0a5708f";
            play = Child<Button>(loader, "PlayButton");
            list = Child<Dropdown>(loader, "SceneList");
            label = Child<Text>(loader, "BuildText");
        });
        EngineHost.Step();
        // After one step the dropdown holds these six names in this order, and the label is the
        // hash text after BUILD and a space.
        Assert.Equal(new[] { "Jungle Act 1", "dev-testing-scene", "Level1", "AlienMeleeTest", "WalkerLauncherTest", "WalkerRailTest" },
            list.options.Select(o => o.text));
        Assert.Equal("BUILD 0a5708f", label.text);
        Hold(1, 0, 0, "Cancel");
        Assert.Equal("MainMenu", Active);

        // Scene index 3 is loaded directly; after a frame, option 2, the third entry Level1, is
        // chosen and clicking play loads it at once.
        SceneManager.LoadScene(3);
        Hold(1, 0, 0);
        list.value = 2;
        play.onClick.Invoke();
        Assert.Equal("Level1", Active);
    }

    [Fact]
    public void TheCreditsCameraMovesFromItsStartDepthToItsTargetAtItsSpeed()
    {
        Load("Credits");
        var camera = Object.FindObjectOfType<CreditsCamera>();
        // Each step moves the camera MoveSpeed/60 along z, so after the five load frames it is
        // 5/60 of the speed past its start; with a speed of 6 that is 0.5.
        Assert.Equal(camera.StartZDepth + 5 * camera.MoveSpeed / 60f, camera.transform.position.z, 4);
        EngineHost.Step(55);
        // Sixty frames in all make one second, one full MoveSpeed from the start; thirteen more
        // seconds reach the target, where the camera stops exactly.
        Assert.Equal(camera.StartZDepth + camera.MoveSpeed, camera.transform.position.z, 3);
        EngineHost.Step(60 * 13);
        Assert.Equal(camera.TargetZDepth, camera.transform.position.z);
    }

    // Job 27
    [Fact]
    public void SavingFromThePauseMenuAndLoadingFromTheMainMenuRestoresTheLevel()
    {
        var player = Load("Level1");
        // The gunner dies with the player as owner, which gives the score of 100 seen in the save.
        Kill(GameObject.Find("AlienGunner"), player);
        player.GetComponent<HealthBehaviour>().Lives = 5;
        Put(player, 6f);
        // Pause, one step down from the resume button, then Fire1 writes the save file.
        Hold(1, 0, 0, "Cancel");
        Hold(1, 0, -1);
        Hold(1, 0, 0, "Fire1");
        // Exact text: scene, respawn point, killed enemy names, score and lives, in this field
        // order with no spaces.
        Assert.Equal("{\"Scene\":\"Level1\",\"RespawnPointName\":\"Checkpoint1\",\"EnemyKillList\":[\"AlienGunner\"],\"Score\":100,\"Lives\":5}",
            File.ReadAllText(SaveFile));

        EngineHost.LoadScene("MainMenu");
        // One step down from the new game button, then Fire1 loads the save and switches straight
        // to Level1.
        Hold(1, 0, -1);
        Hold(1, 0, 0, "Fire1");
        Assert.Equal("Level1", Active);
        player = GameObject.FindWithTag("Player");
        // The player is restored at the checkpoint (2, 1) and the camera sits over it at the
        // default camera depth; the killed gunner is not recreated, so no Enemy-tagged object
        // remains.
        Assert.Equal(new Vector3(2f, 1f, Scenes.Z), player.transform.position);
        Assert.Equal(new Vector3(2f, 1f, WorldUtilities.DefaultCameraZValue), Camera().transform.position);
        Assert.False(GameObject.FindWithTag("Enemy"));
        Assert.Equal(5, player.GetComponent<HealthBehaviour>().Lives);
        Assert.Equal(100, player.GetComponent<ScoreConsumer>().Score);
        // One frame lets the HUD show the restored score; the killer keeps exactly one killed tag.
        Hold(1, 0, 0);
        Assert.Equal("100", GameObject.Find("ScoreText").GetComponent<Text>().text);
        Assert.Single(player.GetComponent<TagListKillerBehaviour>().KilledTags);
    }

    [Fact]
    public void LoadingWithNoManagerDoesNothingWithNoFileStartsANewGameAndABrokenFileIsDeleted()
    {
        FindSerializationManager finder = null;
        Scenes.Register();
        Scene(() => finder = new GameObject("LoadButton").AddComponent<FindSerializationManager>());
        // With no serialization manager in the scene, LoadState leaves the test scene in place.
        finder.LoadState();
        Assert.Equal("Test", Active.Substring(0, 4));

        EngineHost.LoadScene("MainMenu");
        EngineHost.Step();
        // With no save file, loading from the menu starts a new game in Level1.
        Object.FindObjectOfType<FindSerializationManager>().LoadState();
        Assert.Equal("Level1", Active);

        // A truncated JSON file cannot be read: the menu stays and the file is removed.
        File.WriteAllText(SaveFile, "{\"Scene\":");
        EngineHost.LoadScene("MainMenu");
        EngineHost.Step();
        Object.FindObjectOfType<FindSerializationManager>().LoadState();
        EngineHost.Step();
        Assert.Equal("MainMenu", Active);
        Assert.False(File.Exists(SaveFile));
    }

    [Fact]
    public void TheProgressManagerSavesAndLoadsThroughTheSerializationManager()
    {
        Scenes.Register();
        Scene(() =>
        {
            Scenes.Level1();
            new GameObject("ProgressManager", typeof(ProgressManager));
        });
        EngineHost.Step();
        var progress = Manager<ProgressManager>.Instance;
        GameObject.FindWithTag("Player").GetComponent<ScoreConsumer>().Score = 700;
        // Save writes the current score, 700, to the same file the menus use; Load puts it back
        // into the player within the call, with no step.
        progress.Save();
        Assert.Contains("\"Score\":700", File.ReadAllText(SaveFile));

        GameObject.FindWithTag("Player").GetComponent<ScoreConsumer>().Score = 0;
        progress.Load();
        Assert.Equal(700, GameObject.FindWithTag("Player").GetComponent<ScoreConsumer>().Score);
    }

    // Job 28
    [Fact]
    public void TheCameraFollowsTheRunningPlayerAheadOfItsFacing()
    {
        var player = Load("Level1");
        var camera = Camera();
        // Two seconds of running right take the player past x 4 and the camera after it.
        Hold(120, 1, 0);
        Assert.True(player.transform.position.x > 4f);
        Assert.True(camera.transform.position.x > 3f);
        // Three idle seconds let the camera settle at the player's x plus OrientationDeviation
        // times the half view width, on the facing side; with 0.2 and 10.26 it leads by about
        // 2.05.
        Hold(180, 0, 0);
        float lead = camera.OrientationDeviation * HalfView(camera).x;
        Assert.True(lead > 0.5f);
        Assert.Equal(player.transform.position.x + lead, camera.transform.position.x, 2);
        Assert.Equal(player.transform.position.y, camera.transform.position.y, 2);
        Assert.Equal(WorldUtilities.DefaultCameraZValue, camera.transform.position.z);
    }

    [Fact]
    public void WithNoTargetTheCameraFollowsTheFirstPlayerAndLeadsTheOtherWayWhenItTurns()
    {
        Scenes.Register();
        EngineHost.LoadScene("Level1");
        var camera = Camera();
        camera.Target = null;
        var player = GameObject.FindWithTag("Player");
        // Two frames of left tilt turn the player, so the settled camera's lead is subtracted from
        // the player's x; the follower has also taken the scene's player as its Target.
        Hold(2, -1, 0);
        Hold(180, 0, 0);
        Assert.Same(player, camera.Target);
        Assert.Equal(player.transform.position.x - camera.OrientationDeviation * HalfView(camera).x, camera.transform.position.x, 2);
    }

    [Fact]
    public void TheViewFitsTheWorldsHeightThenWidthAndStaysInsideIt()
    {
        var player = Load("Level1");
        var follower = Camera();
        var camera = follower.GetComponent<Camera>();
        var world = Game.WorldBounds;
        // At aspect 1 and a 170 degree view the view would overflow the world, and the follower
        // narrows it until the half height at the play plane equals the world's half height.
        camera.aspect = 1f;
        camera.fieldOfView = 170f;
        EngineHost.Step();
        Assert.Equal(world.extents.y, HalfView(follower).y, 3);
        // At aspect 3 the width binds instead, and the half width matches the world's.
        camera.aspect = 3f;
        camera.fieldOfView = 170f;
        EngineHost.Step();
        Assert.Equal(world.extents.x, HalfView(follower).x, 3);

        camera.aspect = 16f / 9f;
        camera.fieldOfView = 60f;
        // Kinematic, so gravity and collisions cannot move the player out of the corner it is put
        // in.
        player.GetComponent<Rigidbody2D>().isKinematic = true;
        // Half a unit from the left edge and one above the bottom: the camera is clamped so its
        // view's left and bottom edges lie on the world's, putting its centre at min plus the half
        // view.
        Put(player, world.min.x + 0.5f, world.min.y + 1f);
        EngineHost.Step(120);
        var half = HalfView(follower);
        Assert.Equal(world.min.x + half.x, follower.transform.position.x, 3);
        Assert.Equal(world.min.y + half.y, follower.transform.position.y, 3);
    }

    [Fact]
    public void AShakeIsCappedAndSettlesBack()
    {
        Load("Level1");
        var camera = Camera();
        EngineHost.Step(180);
        var rest = camera.transform.position;
        // A shake of 10 is capped and decays: three frames later it lies between 0.1 and 3.9 and
        // the camera is more than 0.05 off rest.
        camera.ShakeIntensity = 10f;
        EngineHost.Step(3);
        Assert.InRange(camera.ShakeIntensity, 0.1f, 3.9f);
        Assert.True((camera.transform.position - rest).magnitude > 0.05f);
        // Ten seconds later the intensity is exactly 0 and the camera is back at rest in x and y.
        EngineHost.Step(600);
        Assert.Equal(0f, camera.ShakeIntensity);
        Assert.Equal(rest.x, camera.transform.position.x, 2);
        Assert.Equal(rest.y, camera.transform.position.y, 2);
    }

    [Fact]
    public void TheInvisibleWallsStayAtTheViewsEdgesAsTheViewChanges()
    {
        Scenes.Register();
        EngineHost.LoadScene("Level1");
        var follower = Camera();
        var left = follower.LeftInvisibleWall = Child<BoxCollider2D>(follower, "LeftWall");
        var right = follower.RightInvisibleWall = Child<BoxCollider2D>(follower, "RightWall");
        EngineHost.Step();
        // Each wall is 1 unit wide and twice the world's height.
        Assert.Equal(new Vector2(1f, 2f * Game.WorldBounds.size.y), left.size);
        // Switching the bounds on moves the walls at once, without a step: each centre sits half a
        // wall width past the view's edge so its inner face touches it; with a half width of 10.26
        // the left offset is −10.76.
        follower.InvisibleWallBounds = true;
        Assert.Equal(-(0.5f + HalfView(follower).x), left.offset.x, 4);
        Assert.Equal(0.5f + HalfView(follower).x, right.offset.x, 4);

        // After a wider field of view and one step, the walls follow the new edges.
        follower.GetComponent<Camera>().fieldOfView = 90f;
        EngineHost.Step();
        Assert.Equal(-(0.5f + HalfView(follower).x), left.offset.x, 4);
        Assert.Equal(0.5f + HalfView(follower).x, right.offset.x, 4);
    }
}
