/*
 * Builds small scenes in code from damageable bodies, projectile prefabs and a gunner, then steps
 * physics and checks how damage and forces play out: a bullet hitting, returning to its pool and
 * being reused, flame that hurts and pushes, contact and sword hits that land once, a dropped
 * item, and a platform carrying what lands on it. Body, Shot and Gunner are the shared builders;
 * each test assembles its scene inside Scene(...) and drives it with EngineHost steps or direct
 * calls.
 */
using UnityEngine;
using Xunit;

public class PhysicsJobsTests : EngineTest
{
    static int L(string name) { return LayerMask.NameToLayer(name); }

    /// <summary>
    /// A damageable body with a renderer, an animator on the dying controller, a box collider and
    /// blinking; a Rigidbody2D is added only when gravity is zero or more, so the default −1 leaves
    /// the body without one.
    /// </summary>
    static SimpleHealthBehaviour Body(string name, Vector3 at, string layer, float health, float gravity = -1f)
    {
        var go = new GameObject(name, typeof(SpriteRenderer), typeof(Animator), typeof(BoxCollider2D), typeof(BlinkBehaviour));
        go.transform.position = at;
        go.layer = L(layer);
        go.GetComponent<Animator>().runtimeAnimatorController = DyingController();
        if (gravity >= 0f) go.AddComponent<Rigidbody2D>().gravityScale = gravity;
        var h = go.AddComponent<SimpleHealthBehaviour>();
        h.MaxHealth = health;
        return h;
    }

    /// <summary>
    /// A disabled prefab of the given projectile type on the Projectile layer, with a trigger box
    /// of the given size, no gravity and the given starting impulse; the weapon spawns its shots
    /// from it.
    /// </summary>
    static GameObject Shot<T>(float impulse, Vector2 size) where T : PhysicalProjectileBehaviour
    {
        return EngineHost.MakePrefab(typeof(T).Name, go =>
        {
            go.layer = L("Projectile");
            go.GetComponent<Rigidbody2D>().gravityScale = 0f;
            go.GetComponent<BoxCollider2D>().isTrigger = true;
            go.GetComponent<BoxCollider2D>().size = size;
            go.AddComponent<T>().InitialImpulseForce = impulse;
            go.SetActive(false);
        }, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D));
    }

    // A player whose gun tips (one per ShootingDirection, Up first) sit inside its own collider.
    static SimpleHealthBehaviour Gunner(GameObject prefab)
    {
        var gunner = Body("Gunner", Vector3.zero, "Player", 30);
        var tips = new GameObject[5];
        for (int i = 0; i < 5; i++)
        {
            tips[i] = new GameObject("Tip" + i);
            tips[i].transform.SetParent(gunner.transform, false);
            // Angles run 90 − 45i: i = 0 points up, 2 straight along +x, 4 down, and i = 3 at −45°
            // gives (0.71, −0.71).
            float a = Mathf.Deg2Rad * (90 - 45 * i);
            tips[i].transform.right = new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f);
        }
        gunner.gameObject.AddComponent<WeaponOwner>().GunTips = tips;
        gunner.gameObject.AddComponent<SimpleWeaponBehaviour>().ProjectilePrefab = prefab;
        return gunner;
    }

    [Fact]
    public void WeaponBulletHitsAnEnemyReturnsToItsPoolAndEndsOutsideTheWorld()
    {
        var prefab = Shot<PhysicalProjectileBehaviour>(10f, new Vector2(0.2f, 0.2f));
        SimpleHealthBehaviour gunner = null, enemy = null;
        Scene(() => { World(10); gunner = Gunner(prefab); enemy = Body("Enemy", new Vector3(4, 0, 0), "Enemy", 30); });
        EngineHost.Step();
        var weapon = gunner.GetComponent<SimpleWeaponBehaviour>();

        // AttackOnce fires along +x at the enemy at x 4; within 30 frames it loses 10, the gunner
        // loses nothing to its own shot, and the bullet is disabled.
        weapon.AttackOnce();
        var bullet = Object.FindObjectOfType<PhysicalProjectileBehaviour>().gameObject;
        EngineHost.Step(30);
        Assert.Equal(20, enemy.GetCurrentHealth());
        Assert.Equal(30, gunner.GetCurrentHealth());
        Assert.False(bullet.activeSelf);

        // Firing up brings the same bullet object back; 70 frames later it is past y 10, disabled
        // again, and the enemy untouched.
        weapon.AttackImmediately(ShootingDirection.Up);
        Assert.True(bullet.activeSelf);
        EngineHost.Step(70);
        Assert.False(bullet.activeSelf);
        Assert.True(bullet.transform.position.y > 10f);
        Assert.Equal(20, enemy.GetCurrentHealth());
    }

    [Fact]
    public void FlameDamagesAndPushesWhatStaysInIt()
    {
        var prefab = Shot<FireBehaviour>(0f, new Vector2(2f, 1f));
        prefab.GetComponent<FireBehaviour>().BaseDamage = 1f;
        prefab.GetComponent<FireBehaviour>().Force = 10f;
        SimpleHealthBehaviour gunner = null, enemy = null;
        // The enemy's rigidbody has no gravity, so any velocity it gains comes from the flame.
        Scene(() => { World(); gunner = Gunner(prefab); enemy = Body("Enemy", new Vector3(1, 0, 0), "Enemy", 100, 0f); });
        EngineHost.Step();

        gunner.GetComponent<SimpleWeaponBehaviour>().AttackOnce();
        // Ten frames in the flame cost between 6 and 10 health and push the enemy along +x.
        EngineHost.Step(10);
        Assert.InRange(enemy.GetCurrentHealth(), 90, 94);
        Assert.True(enemy.GetComponent<Rigidbody2D>().velocity.x > 0f);
        Assert.Equal(30, gunner.GetCurrentHealth());
    }

    [Fact]
    public void ContactDamageKnocksBackHurtsOnceAndTheSwordHitsOnce()
    {
        SimpleHealthBehaviour runner = null, lander = null, victim = null;
        GameObject sword = null;
        Scene(() =>
        {
            World();
            var spikes = Make<DamageOnCollide>("Spikes", new Vector3(3, 0, 0), typeof(BoxCollider2D));
            spikes.gameObject.layer = L("Enemy");
            spikes.KnockBackForce = 10f;
            // The runner heads right at 10 units per second into the spikes at x 3.
            runner = Body("Runner", Vector3.zero, "Player", 20, 0f);

            var ram = Make<CollidingDamageGiver>("Ram", new Vector3(0, -20, 0), typeof(BoxCollider2D));
            ram.gameObject.layer = L("Enemy");
            ram.BaseDamage = 4f;
            ram.SetOwner(ram.gameObject);
            // The lander falls 1.5 units onto the ram below it and stays in contact.
            lander = Body("Lander", new Vector3(0, -18.5f, 0), "Player", 20, 1f);

            var melee = new GameObject("Melee") { layer = L("Enemy") };
            melee.transform.position = new Vector3(0, 20, 0);
            sword = new GameObject("Sword", typeof(BoxCollider2D));
            sword.transform.SetParent(melee.transform, false);
            sword.GetComponent<BoxCollider2D>().size = new Vector2(3, 3);
            sword.GetComponent<BoxCollider2D>().isTrigger = true;
            // The sword starts disabled and inactive and is switched on only after the first step,
            // once the victim is in place.
            sword.GetComponent<BoxCollider2D>().enabled = false;
            var blade = sword.AddComponent<InvisibleSwordBehaviour>();
            blade.BaseDamage = 3f;
            blade.PushBackForce = 0.5f;
            sword.SetActive(false);
            victim = Body("Victim", new Vector3(0.5f, 20, 0), "Player", 20, 0f);
        });
        runner.GetComponent<Rigidbody2D>().velocity = new Vector2(10, 0);
        EngineHost.Step();
        sword.SetActive(true);
        EngineHost.Step(59);

        // After 60 frames the spikes have cost the runner 5 and thrown it up and left, the ram
        // cost 4 only once despite lasting contact, and the sword cost 3 once, pushed the victim
        // along +x and then deactivated itself.
        Assert.Equal(15, runner.GetCurrentHealth());
        Assert.True(runner.GetComponent<Rigidbody2D>().velocity.x < 0f && runner.GetComponent<Rigidbody2D>().velocity.y > 0f);
        Assert.Equal(16, lander.GetCurrentHealth(), 3);
        Assert.Equal(17, victim.GetCurrentHealth());
        Assert.True(victim.GetComponent<Rigidbody2D>().velocity.x > 0f);
        Assert.False(sword.activeSelf);
    }

    [Fact]
    public void DroppedItemIsLaunchedUpwardAndFallsOntoTheGround()
    {
        var gem = EngineHost.MakePrefab("Gem", go =>
        {
            go.GetComponent<Rigidbody2D>().mass = 20f;
            go.GetComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
        }, typeof(Rigidbody2D), typeof(BoxCollider2D));
        SimpleHealthBehaviour crate = null;
        Scene(() =>
        {
            World();
            Make<BoxCollider2D>("Ground", new Vector3(0, -0.5f, 0)).size = new Vector2(20, 1);
            crate = Body("Crate", new Vector3(0, 0.5f, 0), "Enemy", 1);
            crate.GetComponent<BoxCollider2D>().isTrigger = true;
            var drop = crate.gameObject.AddComponent<ItemDropBehaviour>();
            drop.ItemPrefabs = new[] { gem };
            // Probability 1 and no angle variance make the drop certain and straight up.
            drop.Probability = 1f;
            drop.AngleVariance = 0f;
        });
        var giver = Make<SimpleDamageGiverBehaviour>("Giver", crate.transform.position);

        // The crate has 1 health, so this single hit empties it and triggers the drop.
        crate.TakeDamageFrom(giver);
        EngineHost.Step(10);
        var item = GameObject.Find("Gem(Clone)");
        Assert.True(item.transform.position.y > 1f && item.GetComponent<Rigidbody2D>().velocity.y > 0f);
        EngineHost.Step(200);
        // Resting height 0.25 is the ground's top at 0 plus half the gem's 0.5 box, and with no
        // angle variance it stays at x 0.
        Assert.Equal(0.25f, item.transform.position.y, 2);
        Assert.Equal(0f, item.transform.position.x, 3);
    }

    [Fact]
    public void MovingPlatformCarriesABodyThatLandsOnItUntilItLeaves()
    {
        LinearMovingPlatformBehaviour platform = null;
        Rigidbody2D crate = null;
        Scene(() =>
        {
            World();
            platform = Make<LinearMovingPlatformBehaviour>("Platform", Vector3.zero, typeof(BoxCollider2D));
            platform.GetComponent<BoxCollider2D>().size = new Vector2(4, 0.5f);
            // The platform travels between x 1 and 3; the crate starts 2 units above it and falls
            // on.
            platform.StartPosition = new Vector2(1, 0);
            platform.EndPosition = new Vector2(3, 0);
            crate = Make<Rigidbody2D>("Crate", new Vector3(2, 2, 0), typeof(BoxCollider2D));
        });
        EngineHost.Step(40);
        Assert.Same(platform.transform, crate.transform.parent);
        float from = platform.transform.position.x, offset = crate.position.x - from;

        EngineHost.Step(30);
        Assert.True(platform.transform.position.x > from + 0.3f);
        Assert.Equal(offset, crate.position.x - platform.transform.position.x, 3);
        // 0.75 is the platform's top at 0.25 plus half the crate's default one-unit box; the
        // crate's offset from the platform also holds while it moves.
        Assert.Equal(0.75f, crate.position.y, 2);

        // Launched upward, the crate leaves the platform and is unparented within five frames.
        crate.velocity = new Vector2(0, 5);
        EngineHost.Step(5);
        Assert.Null(crate.transform.parent);
    }
}
