/*
 * Tests for deaths, gibs and floor buttons that work through animator state behaviours. Each test
 * builds its objects inside Scene, advances the engine with EngineHost.Step and then checks what
 * the state behaviours did. Body, Gib, Button and Crate assemble the pieces. Hit deals damage
 * through a new SimpleDamageGiverBehaviour, and Visit moves a rigidbody and then steps frames so
 * the effects of the contact can show. Buttons log "down" and "up" from their OnDown and OnUp
 * events, so tests compare the order in the log.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class AnimatorJobsTests : EngineTest
{
    /// <summary>
    /// Resolved once by name; the death assertions compare layers against it, both in the Died log
    /// text and on the objects.
    /// </summary>
    static readonly int DeadThings = LayerMask.NameToLayer("Dead Things");

    /// <summary>
    /// Every body gets the parts the death path uses (sprite renderer, animator with
    /// DyingController(), collider, blink) before the health component of type T is added and given
    /// MaxHealth.
    /// </summary>
    static T Body<T>(string name, Vector3 at, float health) where T : SimpleHealthBehaviour
    {
        var go = new GameObject(name, typeof(SpriteRenderer), typeof(Animator), typeof(BoxCollider2D), typeof(BlinkBehaviour));
        go.transform.position = at;
        go.GetComponent<Animator>().runtimeAnimatorController = DyingController();
        var h = go.AddComponent<T>();
        h.MaxHealth = health;
        return h;
    }

    /// <summary>
    /// The cast to Component supplies the giver's position, so target must be a component or the
    /// cast throws InvalidCastException.
    /// </summary>
    static void Hit(IDamageResolver target, float damage)
    {
        var giver = Make<SimpleDamageGiverBehaviour>("Giver", ((Component)target).transform.position);
        giver.BaseDamage = damage;
        target.TakeDamageFrom(giver);
    }

    /// <summary>
    /// A gib starts as an inactive child of the body at local (x, 0.5, 0); false keeps local values
    /// on SetParent, so x is relative to the body, and the gib test expects it active only after an
    /// overkill.
    /// </summary>
    static GameObject Gib(HealthWithGibs body, float x)
    {
        var gib = new GameObject("Gib", typeof(Rigidbody2D), typeof(BoxCollider2D));
        gib.GetComponent<BoxCollider2D>().size = new Vector2(0.3f, 0.3f);
        gib.transform.SetParent(body.transform, false);
        gib.transform.localPosition = new Vector3(x, 0.5f, 0);
        gib.SetActive(false);
        return gib;
    }

    static T Button<T>(List<string> log) where T : ButtonBase
    {
        var go = new GameObject(typeof(T).Name, typeof(BoxCollider2D), typeof(Animator));
        go.GetComponent<BoxCollider2D>().isTrigger = true;
        // NotPressed goes to Pressed while the bool press is true and back while it is false, each
        // state carrying its state behaviour; the trigger collider senses bodies without blocking
        // them.
        go.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController("Button")
            .AddState("NotPressed", 1f, 1f, ScriptableObject.CreateInstance<NotPressedStateBehaviour>())
            .AddState("Pressed", 1f, 1f, ScriptableObject.CreateInstance<PressedStateBehaviour>())
            .AddTransition("NotPressed", "Pressed", AnimatorCondition.If("press"))
            .AddTransition("Pressed", "NotPressed", AnimatorCondition.IfNot("press"));
        var button = go.AddComponent<T>();
        // Runtime listeners that append to the shared log, so a test reads the order of down and
        // up from it.
        button.OnDown.AddListener(() => log.Add("down"));
        button.OnUp.AddListener(() => log.Add("up"));
        return button;
    }

    static Rigidbody2D Crate(string name)
    {
        // Starts at x 5, away from the button at the origin; zero gravity keeps it wherever Visit
        // puts it.
        var crate = Make<Rigidbody2D>(name, new Vector3(5, 0, 0), typeof(BoxCollider2D));
        crate.gravityScale = 0f;
        return crate;
    }

    static void Visit(Rigidbody2D body, float x, int frames = 3)
    {
        // Moving the body shows nothing until frames run; three frames by default.
        body.position = new Vector2(x, 0);
        EngineHost.Step(frames);
    }

    [Fact]
    public void AFatalHitAndAFallBelowTheWorldKillThroughTheDeathState()
    {
        SimpleHealthBehaviour target = null, faller = null;
        Scene(() =>
        {
            World(10);
            target = Body<SimpleHealthBehaviour>("Target", Vector3.zero, 10);
            // The faller gets a Rigidbody2D and drops from y -9 under gravity; it is never hit,
            // yet after 61 frames it must be on DeadThings with no health.
            faller = Body<SimpleHealthBehaviour>("Faller", new Vector3(5, -9, 0), 10);
            faller.gameObject.AddComponent<Rigidbody2D>();
        });
        var events = new List<string>();
        target.PreDied += (s, e) => events.Add("PreDied " + target.gameObject.layer);
        target.Died += (s, e) => events.Add("Died " + target.gameObject.layer);
        var material = target.GetComponent<SpriteRenderer>().material;

        // 10 damage against MaxHealth 10: the blink turns the material red at once, but no death
        // event fires until the next frame.
        Hit(target, 10);
        Assert.Equal(Color.red, material.color);
        Assert.Empty(events);
        EngineHost.Step();
        // PreDied sees layer 0 and Died sees DeadThings, so the layer change happens between the
        // two events.
        Assert.Equal(new[] { "PreDied 0", "Died " + DeadThings }, events);
        EngineHost.Step(60);
        // After 61 frames the blink is over and the colour is white again.
        Assert.Equal(Color.white, material.color);
        Assert.Equal(DeadThings, faller.gameObject.layer);
        Assert.Equal(0, faller.GetCurrentHealth());
    }

    [Fact]
    public void OverkillBurstsTheGibsAndARegularDeathKeepsThem()
    {
        HealthWithGibs burst = null, regular = null;
        GameObject left = null, right = null, kept = null;
        Scene(() =>
        {
            World();
            burst = Body<HealthWithGibs>("Burst", Vector3.zero, 10);
            burst.Gibs = new[] { left = Gib(burst, -0.5f), right = Gib(burst, 0.5f) };
            regular = Body<HealthWithGibs>("Regular", new Vector3(10, 0, 0), 10);
            regular.Gibs = new[] { kept = Gib(regular, 0.5f) };
        });
        EngineHost.Step();

        // 15 damage on 10 health overkills by 5, while 10 on 10 is an exact kill; only the
        // overkill should burst the gibs.
        Hit(burst, 15);
        Hit(regular, 10);
        EngineHost.Step(10);
        // Burst gibs are active, unparented and pushed outward past their starting x of -0.5 and
        // 0.5, and the burst body is deactivated.
        Assert.True(left.activeSelf && right.activeSelf);
        Assert.Null(left.transform.parent);
        Assert.True(left.transform.position.x < -0.5f && right.transform.position.x > 0.5f);
        Assert.False(burst.gameObject.activeSelf);

        // The exact kill leaves its gib inactive under the body, and the body stays active on
        // DeadThings.
        Assert.False(kept.activeSelf);
        Assert.Same(regular.transform, kept.transform.parent);
        Assert.True(regular.gameObject.activeSelf);
        Assert.Equal(DeadThings, regular.gameObject.layer);
    }

    [Fact]
    public void ABodyOnAPushButtonPressesItAndItsPillarMovesToEnd()
    {
        var log = new List<string>();
        PushButton button = null;
        PillarController pillar = null;
        Rigidbody2D crate = null, ball = null;
        Scene(() =>
        {
            World();
            button = Button<PushButton>(log);
            pillar = Make<PillarController>("Pillar", new Vector3(0, 5, 0));
            foreach (var part in new[] { "Begin", "End", "Block" })
                new GameObject(part).transform.SetParent(pillar.transform, false);
            // Found by name right after they are created, so these names must match the ones
            // above.
            pillar.Begin = pillar.transform.Find("Begin");
            pillar.End = pillar.transform.Find("End");
            pillar.End.localPosition = new Vector3(0, 3, 0);
            pillar.Block = pillar.transform.Find("Block");
            pillar.MoveSpeed = 10f;
            // A persistent listener must be an instance method of a UnityEngine.Object, or
            // AddPersistentCall throws ArgumentException; ToggleTransform on the PillarController
            // meets that.
            button.OnDown.AddPersistentListener(pillar.ToggleTransform);
            crate = Crate("Crate");
            // Set up like the crate but named PoisonBall(Clone); the test expects the button to
            // ignore it.
            ball = Crate("PoisonBall(Clone)");
        });
        EngineHost.Step();

        // The ball enters and leaves the button without causing any down or up.
        Visit(ball, 0);
        Visit(ball, -5);
        Assert.Empty(log);
        // 30 frames on the button give a down and time for Block to reach End's local (0, 3, 0) at
        // MoveSpeed 10.
        Visit(crate, 0, 30);
        Assert.Equal(new[] { "down" }, log);
        Assert.Equal(new Vector3(0, 3, 0), pillar.Block.localPosition);
        // Taking the crate off a push button releases it, so up follows.
        Visit(crate, 5);
        Assert.Equal(new[] { "down", "up" }, log);
    }

    [Fact]
    public void AToggleButtonFlipsOnEachEntryAndNotOnExit()
    {
        var log = new List<string>();
        ToggleButton button = null;
        Rigidbody2D crate = null;
        Scene(() => { World(); button = Button<ToggleButton>(log); crate = Crate("Crate"); });
        EngineHost.Step();

        // The first entry presses; leaving does nothing for a toggle, so IsPressed stays true; the
        // second entry releases it.
        Visit(crate, 0);
        Visit(crate, 5);
        Assert.Equal(new[] { "down" }, log);
        Assert.True(button.IsPressed);
        Visit(crate, 0);
        Assert.Equal(new[] { "down", "up" }, log);
    }

    [Fact]
    public void ABodyDyingOnAPushButtonReleasesIt()
    {
        var log = new List<string>();
        HealthWithGibs body = null;
        Scene(() =>
        {
            World();
            Button<PushButton>(log);
            body = Body<HealthWithGibs>("Body", Vector3.zero, 10);
            // Gravity off keeps the body resting on the button at the origin.
            body.gameObject.AddComponent<Rigidbody2D>().gravityScale = 0f;
        });
        EngineHost.Step(2);
        Assert.Equal(new[] { "down" }, log);

        // An exact kill; three frames later the dead body no longer holds the button down.
        Hit(body, 10);
        EngineHost.Step(3);
        Assert.Equal(new[] { "down", "up" }, log);
    }
}
