/*
 * Melee enemy that walks toward the target, then halts within AttackDistanceThreshold and swings
 * its Sword object once. mAttackedOnce blocks another swing until the Sword deactivates, and only
 * then does the enemy walk again. Outside IdleThreshold it does nothing, and its Update does not
 * call the base Update. Bullet evasion works like the gunner's, but it jumps only when the closest
 * cached projectile passes every chained test.
 */
using UnityEngine;

[RequireComponent(typeof(HumanoidAnimatorController))]
[RequireComponent(typeof(HumanoidMovementBehaviour))]
public class AlienMeleeAI : EnemyAIController {
    [Tooltip("Wether the AI should try to evade player bullets. This only works for physical projectiles, not raycasting.")]
    public bool EvadePlayerBullets = true;
    [Tooltip("The radius to scan player projectiles for, and consequently to duck or jump for.")]
    public float EvasionRadius = 3.0f;
    public GameObject Sword;
    [Tooltip("How many seconds should this AI commit to its chosen evasion? A higher valuemakes the AI act less jerky, a lower value makes the AI act like it has ADD.")]
    public float EvasionHysteresis = 1.0f;
    public float AttackDistanceThreshold;
    float mHysteresis;
    bool mAttackedOnce;
    IDamageResolver mHealth;

    public override void Awake() {
        base.Awake();
        mHysteresis = 0.0f;

        mHealth = GetComponent<IDamageResolver>();
        // On both death and respawn, the owner's current layer is copied onto the Sword, so its
        // collisions follow the body's layer.
        mHealth.Died += (sender, e) => {
            Sword.layer = gameObject.layer;
        };
        mHealth.Respawned += (sender, e) => {
            Sword.layer = gameObject.layer;
        };
    }

    public override void Start() {
        base.Start();
        GetComponent<HumanoidAnimatorController>().JumpInterface = GetComponent<HumanoidMovementBehaviour>();
    }

    protected override void Update() {

        if (DistanceFromTarget() >= IdleThreshold) {
            return;
        }

        // If there's a wall or it's 'next to the end of the world', start walking backwards.
        if (!Sword.activeInHierarchy) {
          if (OnGround()) {
            if (WallAhead() || !GroundAhead()) {
                TurnAround();
                MoveForward();
            }
          }
        }

        // Attack.
        if (!mAttackedOnce && DistanceFromTarget() <= AttackDistanceThreshold) {
            Halt();
            Shoot(true);
            Sword.SetActive(true);
            mAttackedOnce = true;
            mAnimator.SetBool(AnimatorParameterNames.PleaseAttack, true);
        } else if (!Sword.activeInHierarchy) {
            mAttackedOnce = false;
            MoveForward();
            mAnimator.SetBool(AnimatorParameterNames.PleaseAttack, false);
        }

        // Evade a player bullet using the same logic as the gunner ai.
        if (mHysteresis > 0.0f) {
            mHysteresis -= Time.deltaTime;
            return;
        }
            
        if (!EvadePlayerBullets) {
            return;
        }

        if (!OnGround()) {
            return;
        }

        if (PlayerBulletInRange(EvasionRadius)) {
            // Reads mProjectileColls, which PlayerBulletInRange has just filled. The tests run in
            // the order they were added, and evaluation stops at the first one that returns false.
            var tests = new BulletTests(WorldUtilities.BullitHits);
            tests += WorldUtilities.BullitComingFromFront;
            tests += WorldUtilities.BullitHasJumpableSpeed;

            if (ClosestBulletEvadable(tests)) {
                Jump(true);
                mHysteresis = EvasionHysteresis;
            }
        }
        else
            Jump(false);

    }
}
