/*
 * Loads Level1 through EngineHost and drives its player with held axes and buttons to check
 * running and turning, jumping and landing, ducking, aiming along each gun tip and the weapon's
 * firing interval, plus a built scene where the ground is removed under the player. Level1 and
 * Hold repeat the level-flow helpers, and Bullets counts projectiles by owner, so shots fired
 * earlier and still alive are counted too.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// Jobs 1-4 (run and turn, jump and land, duck, aim and shoot) through the example's Level1.
public class PlayerControlsTests : EngineTest
{
    static GameObject Level1()
    {
        Scenes.Register();
        EngineHost.LoadScene("Level1");
        EngineHost.Step(5);
        return GameObject.FindWithTag("Player");
    }

    static void Hold(int frames, float horizontal, float vertical, params string[] buttons)
    {
        EngineHost.Hold(horizontal, vertical, buttons);
        EngineHost.Step(frames);
    }

    static PhysicalProjectileBehaviour[] Bullets(GameObject owner)
    {
        return Object.FindObjectsOfType<PhysicalProjectileBehaviour>().Where(b => b.GetOwner() == owner).ToArray();
    }

    [Fact]
    public void RunningRightSpeedsUpToTheMaximumAndTurningLeftFlipsTheFacing()
    {
        var player = Level1();
        var body = player.GetComponent<Rigidbody2D>();
        float max = player.GetComponent<HumanoidMovementBehaviour>().MaxMovementSpeed;

        // Ten frames of full right tilt leave the player running but short of top speed; by 60 it
        // is at MaxMovementSpeed.
        Hold(10, 1, 0);
        Assert.True(player.GetComponent<HumanoidAnimatorController>().IsRunning);
        Assert.InRange(body.velocity.x, 0.1f, max - 0.5f);
        Hold(50, 1, 0);
        Assert.Equal(max, body.velocity.x, 4);

        // Two frames of left tilt turn the player by rotation, so transform.right points to −x,
        // and speed drops near zero before building leftward.
        Hold(2, -1, 0);
        Assert.Equal(-1f, player.transform.right.x, 4);
        Assert.InRange(body.velocity.x, -0.5f, 0f);
        Hold(60, -1, 0);
        Assert.Equal(-max, body.velocity.x, 4);
    }

    [Fact]
    public void AJumpLeavesTheGroundRisesWhileHeldAndLands()
    {
        var player = Level1();
        var body = player.GetComponent<Rigidbody2D>();
        var checker = player.GetComponent<GroundChecker>();
        var animator = player.GetComponent<HumanoidAnimatorController>();
        var move = player.GetComponent<HumanoidMovementBehaviour>();
        var box = player.GetComponent<BoxCollider2D>();
        var standing = box.size;
        Assert.True(checker.IsGrounded);

        Hold(1, 0, 0, "Jump");
        Assert.True(animator.IsJumping);
        Assert.False(checker.IsGrounded);
        Assert.Equal(move.JumpColliderSize, box.size);
        float y = player.transform.position.y;
        Hold(20, 0, 0, "Jump");
        Assert.True(player.transform.position.y > y + 1f);
        // Held, it keeps pushing: faster than the first impulse under gravity alone.
        Assert.True(body.velocity.y > move.InitialJumpImpulse + Physics2D.gravity.y * 20f / 60f + 1f);

        // Ninety free frames bring the player back to y 1, grounded, with the standing box
        // restored.
        Hold(90, 0, 0);
        Assert.True(checker.IsGrounded);
        Assert.True(animator.Grounded);
        Assert.False(animator.IsJumping);
        Assert.Equal(standing, box.size);
        Assert.Equal(1f, player.transform.position.y, 2);
    }

    [Fact]
    public void DuckingShrinksTheColliderAndSlows()
    {
        var player = Level1();
        var body = player.GetComponent<Rigidbody2D>();
        var move = player.GetComponent<HumanoidMovementBehaviour>();
        var box = player.GetComponent<BoxCollider2D>();
        var feet = player.GetComponent<CircleCollider2D>();
        var standing = box.size;
        // A second of running first, so the ducking speed can be compared with the maximum.
        Hold(60, 1, 0);

        Hold(1, 1, 0, "Duck");
        Assert.True(player.GetComponent<HumanoidAnimatorController>().IsDucking);
        Assert.Equal(move.DuckColliderSize, box.size);
        Assert.False(feet.enabled);
        // Half the speed (less this step's friction).
        Assert.InRange(body.velocity.x, 0.45f * move.MaxMovementSpeed, 0.5f * move.MaxMovementSpeed);

        // Letting go of Duck restores the standing box and the feet circle in one frame.
        Hold(1, 0, 0);
        Assert.False(player.GetComponent<HumanoidAnimatorController>().IsDucking);
        Assert.Equal(standing, box.size);
        Assert.True(feet.enabled);
    }

    [Fact]
    public void HoldingFireAimsAtTheGunTipOfEachDirectionAndReleasingStops()
    {
        var player = Level1();
        var owner = player.GetComponent<WeaponOwner>();
        var weapon = player.GetComponent<WeaponBehaviour>();
        var aims = new[]
        {
            (0f, 1f, ShootingDirection.Up), (1f, 1f, ShootingDirection.DiagonalUp),
            (1f, -1f, ShootingDirection.DiagonalDown), (0f, -1f, ShootingDirection.Down)
        };
        foreach (var (horizontal, vertical, direction) in aims)
        {
            // One frame of Fire1 with each tilt spawns a bullet on that direction's gun tip,
            // within 0.001 units, moving along the tip's right vector to within about 2.6 degrees.
            Hold(1, horizontal, vertical, "Fire1");
            var tip = owner.GetGunTip(direction);
            var shot = Bullets(player).Single(b => (b.transform.position - tip.position).sqrMagnitude < 1e-6f);
            Assert.True(Vector2.Dot(shot.GetComponent<Rigidbody2D>().velocity.normalized, tip.right) > 0.999f);
            Assert.True(weapon.IsAttacking());
            Assert.True(player.GetComponent<HumanoidAnimatorController>().IsAttacking);

            // Twenty released frames end the attack before the next direction is tried.
            Hold(20, 0, 0);
            Assert.False(weapon.IsAttacking());
            Assert.False(player.GetComponent<HumanoidAnimatorController>().IsAttacking);
        }
    }

    [Fact]
    public void HeldFireShootsOncePerFireRateAndNoMoreAfterRelease()
    {
        var player = Level1();
        Hold(58, 0, 1, "Fire1");
        // Four shots in 58 held frames fits the gap bounded in the next test, more than 10 and at
        // most 16 frames; after release no more are added, while those still alive keep counting.
        Assert.Equal(4, Bullets(player).Length);
        Hold(20, 0, 1);
        Assert.Equal(4, Bullets(player).Length);
    }

    [Fact]
    public void AttackOnceFiresOnlyWhenTheIntervalHasPassed()
    {
        var weapon = Level1().GetComponent<WeaponBehaviour>();
        weapon.AttackOnce();
        // A second call in the same frame adds nothing, and AttackOnce does not leave the weapon
        // attacking.
        weapon.AttackOnce();
        Assert.Single(Bullets(weapon.gameObject));
        Assert.False(weapon.IsAttacking());

        // Ten frames later the gap has not passed; after 16 in all it has.
        EngineHost.Step(10);
        weapon.AttackOnce();
        Assert.Single(Bullets(weapon.gameObject));
        EngineHost.Step(6);
        weapon.AttackOnce();
        Assert.Equal(2, Bullets(weapon.gameObject).Length);
    }

    [Fact]
    public void AGroundThatGoesAwayTellsThePlayerItIsNoLongerGrounded()
    {
        GameObject player = null, platform = null;
        Scene(() =>
        {
            World();
            platform = Scenes.Ground(new Vector3(0f, -0.5f, Scenes.Z), new Vector2(2f, 1f));
            platform.AddComponent<GroundCheckFixer>();
            player = Scenes.Player(new Vector3(0f, 1f, Scenes.Z));
        });
        EngineHost.Step(5);
        var checker = player.GetComponent<GroundChecker>();
        Assert.True(checker.IsGrounded);

        // Deactivating the ground clears IsGrounded at once, before any step; within five frames
        // the animator follows and the player starts to fall.
        platform.SetActive(false);
        Assert.False(checker.IsGrounded);
        EngineHost.Step(5);
        Assert.False(player.GetComponent<HumanoidAnimatorController>().Grounded);
        Assert.True(player.transform.position.y < 1f);
    }
}
