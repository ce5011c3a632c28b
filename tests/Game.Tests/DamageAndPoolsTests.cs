/*
 * Drives health and pooling components through simulated frames and checks the results. Each
 * damage test builds a scene with a target from Target, hands one DamageRoutines coroutine to
 * TakeDamageOverTime, steps the engine with a fixed 0.02-second frame and reads health, events or
 * layer. The pooling tests make a prefab, get the PoolsManager singleton after one step, and
 * compare the instances that Instantiate returns.
 */
using UnityEngine;
using Xunit;

public class DamageAndPoolsTests : EngineTest
{
    static SimpleHealthBehaviour Target(float maxHealth)
    {
        // The target has an Animator with the dying controller besides the renderer, collider and
        // blink components, and its health is configured after all of them exist.
        var go = new GameObject("Target", typeof(SpriteRenderer), typeof(Animator), typeof(BoxCollider2D), typeof(BlinkBehaviour));
        go.GetComponent<Animator>().runtimeAnimatorController = DyingController();
        var health = go.AddComponent<SimpleHealthBehaviour>();
        health.MaxHealth = maxHealth;
        return health;
    }

    [Fact]
    public void DamageInTicksHitsOncePerTickThroughTheResolver()
    {
        SimpleHealthBehaviour target = null;
        var owner = new GameObject("Owner");
        Scene(() => { World(); target = Target(10); });

        target.TakeDamageOverTime(r => DamageRoutines.DamageInTicks(r, owner, 2, 1f, 3f));
        // 50 frames of 0.02 s make one second, and by then one tick has taken health from 10 to 8.
        // After 3.2 s in total it is 4, and the last 100 frames must show no further tick.
        EngineHost.Step(50, 0.02f);
        Assert.Equal(8, target.GetCurrentHealth());
        EngineHost.Step(110, 0.02f);
        Assert.Equal(4, target.GetCurrentHealth());
        EngineHost.Step(100, 0.02f);
        Assert.Equal(4, target.GetCurrentHealth());
    }

    [Fact]
    public void ContinuousDamageDealsWholePointsAndKeepsTheFraction()
    {
        SimpleHealthBehaviour target = null;
        GameObject lastOwner = null;
        Scene(() => { World(); target = Target(10); });
        // The handler records the owner of each damage giver, which must turn out to be the
        // gameObject passed to ContinuousDamage.
        target.TookDamage += (s, e) => lastOwner = e.DamageGiver.GetOwner();

        target.TakeDamageOverTime(r => DamageRoutines.ContinuousDamage(r, target.gameObject, 2.5f, 1f));
        // After 1.2 seconds health must read exactly 8, a whole number.
        EngineHost.Step(60, 0.02f);
        Assert.Equal(8, target.GetCurrentHealth());
        Assert.Same(target.gameObject, lastOwner);
    }

    [Fact]
    public void DelayedInstantDeathKillsAfterTheDelay()
    {
        SimpleHealthBehaviour target = null;
        bool died = false;
        Scene(() => { World(); target = Target(10); });
        target.Died += (s, e) => died = true;

        target.TakeDamageOverTime(r => DamageRoutines.DelayedInstantDeath(r, null, 0.5f));
        // 20 frames are 0.4 s, short of the 0.5 s delay, and 10 more reach 0.6 s.
        EngineHost.Step(20, 0.02f);
        Assert.False(died);
        EngineHost.Step(10, 0.02f);
        Assert.True(died);
        Assert.Equal(LayerMask.NameToLayer("Dead Things"), target.gameObject.layer);
    }

    [Fact]
    public void PoolableInstancesAreReusedAfterTheirEndOfLife()
    {
        var prefab = EngineHost.MakePrefab("Spark", go =>
        {
            // The prefab is inactive, so an instance stays inactive until the test activates it.
            go.AddComponent<PoolableLifetimeBehaviour>().Lifetime = 0.5f;
            go.SetActive(false);
        }, typeof(SpriteRenderer));
        Scene(() => World());
        EngineHost.Step();
        var pools = Manager<PoolsManager>.Instance;

        var first = pools.Instantiate(prefab, new Vector3(1, 2, 0), Quaternion.identity);
        first.SetActive(true);
        pools.Clear(); // while the first is out
        // 40 frames are 0.8 s, past the 0.5 s lifetime, so the instance must be deactivated and,
        // despite the Clear, kept for reuse.
        EngineHost.Step(40, 0.02f);
        Assert.False(first.activeSelf);

        // The reused instance gets the new position. While it is handed out, the third request
        // must create a new object.
        var second = pools.Instantiate(prefab, new Vector3(3, 4, 0), Quaternion.identity);
        Assert.Same(first, second);
        Assert.Equal(new Vector3(3, 4, 0), second.transform.position);
        var third = pools.Instantiate(prefab, Vector3.zero, Quaternion.identity);
        Assert.NotSame(first, third);
    }

    [Fact]
    public void PlainPrefabsAreNotPooled()
    {
        var prefab = EngineHost.MakePrefab("Rock", null);
        Scene(() => World());
        EngineHost.Step();
        var pools = Manager<PoolsManager>.Instance;

        var first = pools.Instantiate(prefab, Vector3.zero, Quaternion.identity);
        // Destroy takes effect at the end of the frame, hence the step before the next request,
        // which must produce a new, active object.
        Object.Destroy(first);
        EngineHost.Step();
        var second = pools.Instantiate(prefab, Vector3.zero, Quaternion.identity);
        Assert.NotSame(first, second);
        Assert.True(second.activeInHierarchy);
    }
}
