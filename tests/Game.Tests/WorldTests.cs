/*
 * Builds level pieces in a scene, advances the engine host by fixed time steps and checks
 * positions, colours, sounds, object lifetimes and log output. The pieces are moving platforms
 * with their spawner and series, a push button pressed by a laser or bodies, fading gibs and
 * pooled effects, death handling, sprite lines, stats text and Tiled tile helpers. Each test
 * builds its objects inside Scene and keeps them in locals, then steps time, so each expected
 * number traces back to the step count times the step length.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class WorldTests : EngineTest
{
    /// <summary>
    /// Builds a platform of type T at (x, 0, 1) with a box collider. The period defaults to 4, and
    /// the platform tests' timing traces assume that value.
    /// </summary>
    static T Platform<T>(float x, float period = 4f) where T : MovingPlatformBehaviour
    {
        var p = Make<T>("Platform", new Vector3(x, 0, 1), typeof(BoxCollider2D));
        p.Period = period;
        return p;
    }

    static void Near(float x, float y, Transform t)
    {
        // The precision of 3 rounds both values to three decimals, so drift from summing steps
        // like 1/3 still matches. The z coordinate is not checked.
        Assert.Equal(x, t.position.x, 3);
        Assert.Equal(y, t.position.y, 3);
    }

    /// <summary>
    /// A one-second mono clip of 44100 samples at 44100 Hz, not streamed. Only its identity matters
    /// to Playing.
    /// </summary>
    static AudioClip Clip(string name) { return AudioClip.Create(name, 44100, 1, 44100, false); }

    static bool Playing(Component c, AudioClip clip)
    {
        // True when any AudioSource on the component's object holds this clip and is playing,
        // whichever source that is.
        return c.GetComponents<AudioSource>().Any(s => s.clip == clip && s.isPlaying);
    }

    static PushButton Button()
    {
        // Two states joined by opposite conditions on the press parameter, each with its own state
        // behaviour, so the animator follows press in both directions.
        var controller = new RuntimeAnimatorController("Button")
            .AddState("NotPressed", 1f, 1f, ScriptableObject.CreateInstance<NotPressedStateBehaviour>())
            .AddState("Pressed", 1f, 1f, ScriptableObject.CreateInstance<PressedStateBehaviour>())
            .AddTransition("NotPressed", "Pressed", AnimatorCondition.If("press"))
            .AddTransition("Pressed", "NotPressed", AnimatorCondition.IfNot("press"));
        var go = new GameObject("Button", typeof(Animator), typeof(BoxCollider2D));
        go.transform.position = new Vector3(5, 0, 1);
        // A trigger collider at x = 5 lets bodies overlap it and lets a ray fired from the origin
        // along x cross it.
        go.GetComponent<BoxCollider2D>().isTrigger = true;
        go.GetComponent<Animator>().runtimeAnimatorController = controller;
        var button = go.AddComponent<PushButton>();
        button.WhenDown = Clip("down");
        button.WhenUp = Clip("up");
        return button;
    }

    static SimpleHealthBehaviour Mortal(string name, Transform parent)
    {
        // SimpleHealthBehaviour is added last, after the dying controller is assigned to the
        // animator.
        var go = new GameObject(name, typeof(SpriteRenderer), typeof(Animator), typeof(BoxCollider2D), typeof(BlinkBehaviour));
        // With worldPositionStays false, the local position stays at zero under the parent.
        go.transform.SetParent(parent, false);
        go.GetComponent<Animator>().runtimeAnimatorController = DyingController();
        return go.AddComponent<SimpleHealthBehaviour>();
    }

    // Job 29: a level's linear platform.
    [Fact]
    public void LinearPlatformGoesBackAndForthBetweenItsEnds()
    {
        LinearMovingPlatformBehaviour p = null;
        Scene(() => { World(); p = Platform<LinearMovingPlatformBehaviour>(0); p.EndPosition = new Vector2(4, 0); });

        // With Period 4, start 0 and end 4, the platform covers 4 units per half period, which is
        // 2 units per second. After 0.5 s x is 1, at 2 s it reaches 4, and at 3 s it is halfway
        // back at 2.
        EngineHost.Step(2, 0.25f);
        Near(1, 0, p.transform);
        EngineHost.Step(6, 0.25f);
        Near(4, 0, p.transform);
        EngineHost.Step(4, 0.25f);
        Near(2, 0, p.transform);
        // Movement in x and y leaves the depth of 1 set by Platform unchanged.
        Assert.Equal(1f, p.transform.position.z);
    }

    [Fact]
    public void SinusoidalPlatformEasesBetweenItsEnds()
    {
        SinusoidalMovingPlatformBehaviour p = null, q = null;
        Scene(() =>
        {
            World();
            p = Platform<SinusoidalMovingPlatformBehaviour>(0);
            q = Platform<SinusoidalMovingPlatformBehaviour>(0);
            p.EndPosition = q.EndPosition = new Vector2(4, 0);
            q.TimeOffset = 0.5f;
        });

        // One sine turn per Period (4) from the midpoint: steps of a twelfth of it move it less and
        // less toward the end; TimeOffset 0.5 is half a turn out of step.
        EngineHost.Step(1, 1f / 3f);
        // At t = 1/3, p is 2 + 2·sin(2π·(1/3)/4) = 2 + 2·0.5 = 3, and q, half a turn on, is 2 − 1
        // = 1.
        Near(3, 0, p.transform);
        Near(1, 0, q.transform);
        EngineHost.Step(1, 1f / 3f);
        // At t = 2/3, sin 60° = √3/2 gives 2 + √3.
        Near(2 + Mathf.Sqrt(3), 0, p.transform);
        EngineHost.Step(1, 1f / 3f);
        Near(4, 0, p.transform);
        Near(0, 0, q.transform);
        // Twelve more steps add 4 s, one full Period, so both platforms return to where they were
        // at t = 1.
        EngineHost.Step(12, 1f / 3f);
        Near(4, 0, p.transform);
        Near(0, 0, q.transform);
    }

    [Fact]
    public void CircularPlatformTurnsOncePerPeriodAndReverseTurnsTheOtherWay()
    {
        CircularMovingPlatformBehaviour a = null, b = null;
        Scene(() =>
        {
            World();
            a = Platform<CircularMovingPlatformBehaviour>(0);
            b = Platform<CircularMovingPlatformBehaviour>(0);
            a.Center = b.Center = new Vector2(1, 1);
            b.Reverse = true;
        });

        // The expected points put each platform on a radius-2 circle about Center, starting at
        // Center + (2, 0). After 1 s, a quarter of Period 4, a has turned 90° counterclockwise to
        // (1, 3) and the reversed b 90° clockwise to (1, −1). At 4 s both are back at (3, 1).
        EngineHost.Step(1, 1f);
        Near(1, 3, a.transform);
        Near(1, -1, b.transform);
        EngineHost.Step(3, 1f);
        Near(3, 1, a.transform);
        Near(3, 1, b.transform);
    }

    [Fact]
    public void TimeOffsetShiftsThePhaseByThatPartOfThePeriod()
    {
        LinearMovingPlatformBehaviour line = null;
        CircularMovingPlatformBehaviour circle = null;
        Scene(() =>
        {
            World();
            line = Platform<LinearMovingPlatformBehaviour>(0);
            line.EndPosition = new Vector2(4, 0);
            circle = Platform<CircularMovingPlatformBehaviour>(0);
            line.TimeOffset = circle.TimeOffset = 0.25f;
        });

        // The 0.25 offset adds a quarter of Period 4, so at t = 1 both are half a period in. The
        // line is at its far end (4, 0), and the circle, whose expected point puts its centre at
        // the origin, is half a turn round at (−2, 0).
        EngineHost.Step(1, 1f);
        Near(4, 0, line.transform);
        Near(-2, 0, circle.transform);
    }

    [Fact]
    public void SpawnerSendsOneTimePlatformsThatAreGoneAfterHalfAPeriod()
    {
        var prefab = EngineHost.MakePrefab("OneTime", go => go.AddComponent<OneTimeLinearPlatform>(), typeof(BoxCollider2D));
        Scene(() =>
        {
            World();
            var s = Make<PlatformSpawner>("Spawner", Vector3.zero);
            s.End = new Vector2(0, 4);
            s.SpawnRate = 0.5f;
            s.Period = 2f;
            s.TimeOffset = 0.5f;
            s.PlatformPrefab = prefab;
        });

        // After 0.5 s exactly one spawned platform exists, three quarters of the way to End. By
        // 1.5 s it is destroyed and not yet replaced, and by 2.5 s exactly one new one is out.
        EngineHost.Step(2, 0.25f);
        var p = Object.FindObjectsOfType<OneTimeLinearPlatform>().Single();
        Near(0, 3, p.transform);
        EngineHost.Step(4, 0.25f);
        Assert.Empty(Object.FindObjectsOfType<OneTimeLinearPlatform>());
        EngineHost.Step(4, 0.25f);
        Assert.Single(Object.FindObjectsOfType<OneTimeLinearPlatform>());
    }

    [Fact]
    public void LinearSeriesSpacesItsChildrenAndSwingsEverySecondOneHalfAPeriodApart()
    {
        var c = new LinearMovingPlatformBehaviour[3];
        Scene(() =>
        {
            World();
            var series = Make<LinearMovingPlatformSeries>("Series", new Vector3(10, 0, 1));
            series.MovingVector = new Vector2(1, 0);
            series.MinimumDistance = 0.5f;
            for (int i = 0; i < 3; i++)
            {
                c[i] = Platform<LinearMovingPlatformBehaviour>(0);
                c[i].GetComponent<BoxCollider2D>().size = new Vector2(i < 2 ? 3 : 1, 1);
                c[i].transform.SetParent(series.transform, false);
            }
        });

        // Spacing 2 * 1 + 0.5 + the mean width: 5.5, then 4.5; where neighbours swing toward each
        // other they are 0.5 apart, edge to edge: the first two at half a period, the last two at one.
        EngineHost.Step(8, 0.25f);
        // At 2 s, half the default Period, the outer children sit one MovingVector past their
        // spacing points 10 and 20, and the middle one sits one short of 15.5. By 4 s the last two
        // have swapped sides.
        Near(11, 0, c[0].transform);
        Near(14.5f, 0, c[1].transform);
        Near(21, 0, c[2].transform);
        EngineHost.Step(8, 0.25f);
        Near(16.5f, 0, c[1].transform);
        Near(19, 0, c[2].transform);
    }

    [Fact]
    public void CircularSeriesSpawnsCountChildrenAndTurnsThemAsItsReverseFlagsSay()
    {
        var prefab = EngineHost.MakePrefab("Disc", go => go.GetComponent<Rigidbody2D>().isKinematic = true,
            typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(CircularMovingPlatformBehaviour));
        Scene(() =>
        {
            World();
            var s = Make<CircularMovingPlatformSeries>("Series", new Vector3(10, 0, 1));
            s.MasterRadius = 4f;
            s.MasterPeriod = 4f;
            s.MasterReverse = true;
            s.Reverses = new[] { false, true };
            s.Periods = new[] { 2f, 2f };
            s.Radii = new[] { 1f, 1f };
            s.TimeOffsets = new[] { 0f, 0f };
            s.ChildPrefabs = new[] { prefab, prefab };
        });

        // After 0.5 s the master circle of radius 4 has turned an eighth clockwise (reversed),
        // putting its two points at −45° and 135°, where d = 4·cos 45°. Each disc has then gone a
        // quarter of its own Period 2 round its radius-1 circle: up for the non-reversed disc,
        // down for the reversed one.
        EngineHost.Step(2, 0.25f);
        var discs = Object.FindObjectsOfType<CircularMovingPlatformBehaviour>();
        Assert.Equal(2, discs.Length);
        float d = 2 * Mathf.Sqrt(2);
        Near(10 + d, -d + 1, discs[0].transform);
        Near(10 - d, d - 1, discs[1].transform);
    }

    // Job 30: a laser hits a push button.
    [Fact]
    public void ARayHoldsAPushButtonDownForATenthOfASecondWithItsSounds()
    {
        PushButton button = null;
        Scene(() => { World(); button = Button(); });
        // One step runs before the laser exists, so a press seen later comes from the ray and not
        // from setup.
        EngineHost.Step();

        var laser = EngineHost.MakePrefab("Laser", go => go.AddComponent<LineProjectileBehaviour>().MaxDistance = 20f, typeof(LineRenderer));
        Object.Instantiate(laser, new Vector3(0, 0, 1), Quaternion.identity);
        // Three steps of 1/32 s reach about 0.094 s with the button held and its down sound
        // playing. The fourth step, at 0.125 s, finds it released, and the up sound is playing one
        // step after that.
        EngineHost.Step(3, 1f / 32);
        Assert.True(button.IsPressed);
        Assert.True(Playing(button, button.WhenDown));
        EngineHost.Step(1, 1f / 32);
        Assert.False(button.IsPressed);
        EngineHost.Step(1, 1f / 32);
        Assert.True(Playing(button, button.WhenUp));
    }

    [Fact]
    public void ObjectsDestroyedDeactivatedOrExplicitlyExitedReleaseAPushButton()
    {
        PushButton button = null;
        var bodies = new GameObject[3];
        Scene(() =>
        {
            World();
            button = Button();
            for (int i = 0; i < 3; i++)
            {
                bodies[i] = new GameObject("Crate", typeof(BoxCollider2D), typeof(Rigidbody2D));
                bodies[i].GetComponent<Rigidbody2D>().isKinematic = true;
                bodies[i].transform.position = new Vector3(5, 0, 1);
            }
        });
        // All three crates overlap the button's trigger from the start, which presses it.
        EngineHost.Step(2);
        Assert.True(button.IsPressed);

        // With one crate deactivated and one destroyed, the third still overlaps and the button
        // stays pressed. Only the explicit exit for that last collider releases it.
        bodies[0].SetActive(false);
        Object.Destroy(bodies[1]);
        EngineHost.Step(2);
        Assert.True(button.IsPressed);
        ((INeedsExplicitCollisionExit)button).ExplicitCollisionExit(bodies[2].GetComponent<Collider2D>());
        EngineHost.Step(2);
        Assert.False(button.IsPressed);
    }

    // Job 31: gibs and a fading effect left by a death.
    [Fact]
    public void GibsAndLifetimeObjectsFadeAndAreDestroyedAfterTheirLifetime()
    {
        GibBehaviour gib = null;
        LifetimeBehaviour effect = null, glow = null;
        Scene(() =>
        {
            World();
            gib = Make<GibBehaviour>("Gib", Vector3.zero, typeof(SpriteRenderer), typeof(ParticleSystem));
            effect = Make<LifetimeBehaviour>("Smoke", Vector3.zero, typeof(SpriteRenderer), typeof(ParticleSystem));
            glow = Make<LifetimeBehaviour>("Glow", Vector3.zero, typeof(SpriteRenderer)); // no particles
            gib.Lifetime = effect.Lifetime = glow.Lifetime = 2f;
        });

        // After 1 s of a 2 s lifetime, the sprite alpha has fallen to 0.5 and the particle start
        // lifetime equals the 1 s left. The glow, which has no particles, still fades.
        EngineHost.Step(4, 0.25f);
        foreach (Component c in new Component[] { gib, effect })
        {
            Assert.Equal(0.5f, c.GetComponent<SpriteRenderer>().material.color.a, 3);
            Assert.Equal(1f, c.GetComponent<ParticleSystem>().startLifetime, 3);
        }
        Assert.Equal(0.5f, glow.GetComponent<SpriteRenderer>().material.color.a, 3);
        EngineHost.Step(4, 0.25f);
        // Unity's overloaded == treats destroyed objects as null while the C# reference remains,
        // so Assert.Null would not detect the destruction.
        Assert.True(gib == null);
        Assert.True(effect == null);
        Assert.True(glow == null);
    }

    [Fact]
    public void FadingLifetimeEndsInItsPoolAndStartsOverFromOpaque()
    {
        var prefab = EngineHost.MakePrefab("Flash", go =>
        {
            go.AddComponent<FadingLifetimeBehaviour>().Lifetime = 1f;
            go.SetActive(false);
        }, typeof(SpriteRenderer));
        Scene(() => World());
        EngineHost.Step(1, 0.25f);
        var pools = Manager<PoolsManager>.Instance;

        // The flash is taken from the pool. When its lifetime ends it must be deactivated, not
        // destroyed, and the next pool request must return the same object.
        var flash = pools.Instantiate(prefab, Vector3.zero, Quaternion.identity);
        flash.SetActive(true);
        EngineHost.Step(2, 0.25f);
        Assert.Equal(0.5f, flash.GetComponent<Renderer>().material.color.a, 3);
        EngineHost.Step(2, 0.25f);
        Assert.False(flash.activeSelf);

        Assert.Same(flash, pools.Instantiate(prefab, Vector3.zero, Quaternion.identity));
        flash.SetActive(true);
        EngineHost.Step(1, 0.25f);
        // After 0.25 s of the 1 s lifetime the alpha is 0.75, so reuse restarts the fade from
        // opaque instead of continuing from where it stopped.
        Assert.Equal(0.75f, flash.GetComponent<Renderer>().material.color.a, 3);
    }

    [Fact]
    public void DeathFreesChildrenAndDropsATentacleAsAWhiteBody()
    {
        SimpleHealthBehaviour holder = null, tentacle = null;
        GameObject kept = null, emitter = null;
        Scene(() =>
        {
            World();
            holder = Mortal("Holder", null);
            holder.transform.position = new Vector3(10, 0, 0);
            holder.gameObject.AddComponent<DetachChildrenOnDeath>();
            kept = new GameObject("Kept");
            kept.transform.SetParent(holder.transform);
            tentacle = Mortal("Tentacle", new GameObject("Boss").transform);
            tentacle.gameObject.AddComponent<TentacleController>();
            emitter = new GameObject("ParticleEmitter");
            emitter.transform.SetParent(tentacle.transform);
            emitter.SetActive(false);
        });
        // Red is set after Scene returns, so the white checked later must come from the death
        // handling.
        tentacle.GetComponent<Renderer>().material.color = Color.red;
        EngineHost.Step();

        // Both deaths start through the PleaseDie animator trigger, and one step must be enough
        // for the unparenting, whitening, layer change and emitter activation.
        holder.GetComponent<Animator>().SetTrigger("PleaseDie");
        tentacle.GetComponent<Animator>().SetTrigger("PleaseDie");
        EngineHost.Step();
        Assert.Null(kept.transform.parent);
        Assert.Null(tentacle.transform.parent);
        Assert.Equal(Color.white, tentacle.GetComponent<Renderer>().material.color);
        Assert.Equal(LayerMask.NameToLayer("Dead Things"), tentacle.gameObject.layer);
        Assert.True(emitter.activeSelf);
        // Thirty more steps of the default length must leave the freed tentacle below y = −1.
        EngineHost.Step(30);
        Assert.True(tentacle.transform.position.y < -1f);
    }

    [Fact]
    public void SpriteLineRendererHandsTheSpritesAtlasAndOffsetToTheLine()
    {
        var atlas = new Texture2D(256, 256);
        SpriteLineRenderer line = null;
        Scene(() =>
        {
            line = Make<SpriteLineRenderer>("Beam", Vector3.zero, typeof(LineRenderer));
            line.Sprite = Sprite.Create(atlas, new Rect(64, 0, 32, 32), Vector2.zero);
        });

        EngineHost.Step();
        // The offset and size are the sprite rect divided by the atlas size: 64/256 = 0.25 and
        // 0/256 = 0 for the offset, and 32/256 = 0.125 for both width and height.
        var material = line.GetComponent<LineRenderer>().material;
        Assert.Same(atlas, material.GetTexture("_MainTex"));
        Assert.Equal(new Vector4(0.25f, 0, 0.125f, 0.125f), material.GetVector("_OffsetAndSize"));
    }

    [Fact]
    public void GameStatsShowsTheTimeAndTheFrameRate()
    {
        GameStats stats = null;
        Scene(() => stats = Make<GameStats>("Stats", Vector3.zero, typeof(UnityEngine.UI.Text)));

        // Three steps of 0.25 s give a time of 0.75 and a rate of 1/0.25 = 4. The text must match
        // the format exactly, newline included.
        EngineHost.Step(3, 0.25f);
        Assert.Equal(string.Format("Time : {0:0.00}\nFPS: {1:0.00}", 0.75f, 4f), stats.GetComponent<UnityEngine.UI.Text>().text);
    }

    // Job 32: a two-frame tile animation as Tiled2Unity imports it.
    [Fact]
    public void AnimatedTilesShowInTurnAndRepeat()
    {
        var tiles = new Tiled2Unity.TileAnimator[2];
        Scene(() =>
        {
            for (int i = 0; i < 2; i++)
            {
                tiles[i] = Make<Tiled2Unity.TileAnimator>("Tile", Vector3.zero, typeof(MeshRenderer));
                tiles[i].StartTime = 0.5f * i;
                tiles[i].Duration = 0.5f;
                tiles[i].TotalAnimationTime = 1f;
            }
        });

        // Steps of 0.3 s land at 0.3, 0.6, 0.9, 1.2 and 1.5. Taken modulo the total of 1, these
        // fall in the first tile's half, the second, the second, the first (0.2) and the second
        // (0.5).
        foreach (var shown in new[] { 0, 1, 1, 0, 1 })
        {
            EngineHost.Step(1, 0.3f);
            Assert.Equal(shown == 0, tiles[0].GetComponent<MeshRenderer>().enabled);
            Assert.Equal(shown == 1, tiles[1].GetComponent<MeshRenderer>().enabled);
        }
    }

    [Fact]
    public void TiledInitialOpacitySetsTheTilesAlpha()
    {
        Tiled2Unity.TiledInitialShaderProperties tile = null;
        Scene(() =>
        {
            tile = Make<Tiled2Unity.TiledInitialShaderProperties>("Tile", Vector3.zero, typeof(MeshRenderer));
            tile.InitialOpacity = 0.25f;
        });

        // No step runs before this check, so the colour must already be white with alpha 0.25 once
        // Scene has built the tile.
        Assert.Equal(new Color(1, 1, 1, 0.25f), tile.GetComponent<MeshRenderer>().material.color);
    }

    [Fact]
    public void ImportBehaviourLeftInASceneLogsAnErrorEachFrame()
    {
        Scene(() => Make<Tiled2Unity.ImportBehaviour>("Map", Vector3.zero).ImportName = "jungle");
        // Console.Error is swapped for a StringWriter during the steps and restored in finally, so
        // a failing step cannot leave later tests writing into this log.
        var log = new StringWriter();
        var stderr = System.Console.Error;
        System.Console.SetError(log);
        try { EngineHost.Step(3); }
        finally { System.Console.SetError(stderr); }

        // Matching lines by this prefix counts one error per step and ignores any other log
        // output.
        var errors = log.ToString().Split('\n').Where(l => l.StartsWith("Error: ImportBehaviour jungle")).ToList();
        Assert.Equal(3, errors.Count);
    }
}
