/*
 * Ground gunner that shoots within DistanceThreshold, turns back at walls and ledges, and can jump
 * over player projectiles. Evasion uses a hysteresis timer: after a jump it waits
 * EvasionHysteresis seconds before checking again, so the jump request is not cleared mid-evasion.
 */
using UnityEngine;

public class AlienGunnerAI : EnemyAIController {
    [Tooltip("Wether the AI should try to evade player bullets. This only works for physical projectiles, not raycasting.")]
    public bool EvadePlayerBullets = true;
    [Tooltip("The radius to scan player projectiles for, and consequently to duck or jump for.")]
    public float EvasionRadius = 3.0f;
    [Tooltip("How many seconds should this AI commit to its chosen evasion? A higher valuemakes the AI act less jerky, a lower value makes the AI act like it has ADD.")]
    public float EvasionHysteresis = 1.0f;
    private float mHysteresis;

    public override void Awake() {
        base.Awake();
        mHysteresis = 0.0f;
    }

    public override void Start() {
        base.Start();
        // Lets the animator controller perform jumps through the movement behaviour that the base
        // Awake cached.
        GetComponent<HumanoidAnimatorController>().JumpInterface = mMovementBehaviour;
    }

    protected override void Update() {
        base.Update();

        Shoot(DistanceFromTarget() <= DistanceThreshold);

        if (OnGround()) {
            if (WallAhead() || !GroundAhead()) {
                TurnAround();
                MoveForward();
            }
        }

        if (!EvadePlayerBullets)
            return;
        
        // While the timer runs, the jump flag keeps its last value; with 1.0 the countdown lasts
        // about a second of frames.
        if (mHysteresis > 0.0f) {
            mHysteresis -= Time.deltaTime;
            return;
        }
            
        if (!OnGround()) {
            return;
        }

        // A jump is only requested from the ground, and the flag is cleared whenever no
        // target-owned bullet is near.
        if (PlayerBulletInRange(EvasionRadius)) {
            Jump(true);
            mHysteresis = EvasionHysteresis;
        }
        else
            Jump(false);
            
    }
}
