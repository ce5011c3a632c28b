using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// The ducking and jumping code swaps the box collider's shape and switches the circle collider on
/// and off.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(BoxCollider2D))]
[RequireComponent(typeof(CircleCollider2D))]
[RequireComponent(typeof(INeedsExplicitCollisionExit))]
public class HumanoidMovementBehaviour : MonoBehaviour, IMovement {

    [Tooltip("The movement acceleration of the character.")]
    public float MovementSpeed = 0.4f;
    [Tooltip("The maximum movement speed of the character.")]
    public float MaxMovementSpeed = 2.0f;
    [Tooltip("The maximal slope this character can walk up to.")]
    public float MaxSlopeAngleInDegrees = 45.0f;
    [Tooltip("The time in seconds for which this character may apply jump forces.")]
    public float JumpTime = 1.0f;
    [Tooltip("The force that you have while airborne. This is different from the movement speed parameters up above.")]
    public float AirborneMoveForce = 1000.0f;
    [Tooltip("The impulse force that is applied when the character wants to jump higher than normal.")]
    public float ExtraJumpForce = 0.4f;
    [Tooltip("The sound that plays when the character moves.")]
    public AudioClip MoveSound;
    [Tooltip("The delta time after which a move sound plays.")]
    public float MoveSoundDelta;
    [Tooltip("The pitch variation of the move sound.")]
    public float MoveSoundPitchDeviation;
    [Tooltip("The initial impulse force that is applied when jumping starts.")]
    public float InitialJumpImpulse;
    [Tooltip("The collider offset when jumping.")]
    public Vector2 JumpColliderOffset;
    [Tooltip("The collider size when jumping.")]
    public Vector2 JumpColliderSize;
    [Tooltip("The one-shot sound that plays when jumping.")]
    public AudioClip JumpSound;
    [Tooltip("The sound that plays when landing.")]
    public AudioClip LandingSound;
    [Tooltip("The velocity modifier when ducking.")]
    public float DuckSpeedModifier = 0.5f;
    [Tooltip("The collider offset when ducking.")]
    public Vector2 DuckColliderOffset;
    [Tooltip("The collider size when ducking.")]
    public Vector2 DuckColliderSize;
    [Tooltip("The one-shot sound that plays when ducking.")]
    public AudioClip DuckSound;
    [Tooltip("The mixer group that all audio clips get routed to.")]
    public AudioMixerGroup MixerGroup;

    private Rigidbody2D mRigidbody;
    private BoxCollider2D mCollider;
    private CircleCollider2D mCircleCollider;
    private GroundChecker mGroundChecker;
    private Vector2 mOriginalColliderOffset;
    private Vector2 mOriginalColliderSize;
    private AudioSource mMoveAudio;
    private AudioSource mJumpAudio;
    private AudioSource mDuckAudio;
    private AudioSource mLandAudio;

    private float mOrientationLastFrame = 1.0f;
    private float mCurrJumpTime;
    private float mCurrJumpForce;
    private float mCurrMovSpeed;
    private bool mMovedLastFrame;

    /// <summary>
    /// Called when the monobehavior is loaded.
    /// </summary>
    public void Awake() {
        mRigidbody = GetComponent<Rigidbody2D>();
        mCollider = GetComponent<BoxCollider2D>();
        mCircleCollider = GetComponent<CircleCollider2D>();
        mGroundChecker = GetComponent<GroundChecker>();
        mOriginalColliderOffset = mCollider.offset;
        mOriginalColliderSize = mCollider.size;
        mMoveAudio = gameObject.WireUpAudio(MixerGroup, MoveSound, recommended: true);
        mJumpAudio = gameObject.WireUpAudio(MixerGroup, JumpSound, recommended: true);
        mDuckAudio = gameObject.WireUpAudio(MixerGroup, DuckSound, recommended: true);
        mLandAudio = gameObject.WireUpAudio(MixerGroup, LandingSound, recommended: true);
        // Seeds the last orientation so the first FixedUpdate does not read a facing change and
        // zero the speed.
        mOrientationLastFrame = transform.right.x;
        Reset();
    }

    /// <summary>
    /// Resests the movement so that it is in a state directly after the Awake() call.
    /// </summary>
    public void Reset() {
        mCollider.offset = mOriginalColliderOffset;
        mCollider.size = mOriginalColliderSize;
        mCollider.enabled = true;
        if (mCircleCollider) {
            mCircleCollider.enabled = true;
        }
        Idle();
    }

    /// <summary>
    /// Determines whether the character is currently falling, i.e. moving down.
    /// </summary>
    public bool IsFalling() {
        // Any downward velocity counts, including sliding down a slope while grounded.
        return mRigidbody.velocity.y < 0;
    }

    /// <summary>
    /// Begins ducking by modifying the collider(s) and velocity.
    /// </summary>
    public void BeginDuck() {
        // The circle collider is switched off so only the smaller duck box remains.
        mCircleCollider.enabled = false;
        if (mDuckAudio != null) {
            mDuckAudio.Play();
        }
        mCollider.offset = DuckColliderOffset;
        mCollider.size = DuckColliderSize;
        // Only the horizontal speed is scaled; e.g. 2.0 with modifier 0.5 becomes 1.0, and
        // vertical speed is kept.
        mRigidbody.velocity = new Vector2(
            x: mRigidbody.velocity.x * DuckSpeedModifier,
            y: mRigidbody.velocity.y
        );
    }

    /// <summary>
    /// Ends ducking by resetting the collider(s).
    /// </summary>
    public void EndDuck() {
        mCircleCollider.enabled = true;
        mCollider.offset = mOriginalColliderOffset;
        mCollider.size = mOriginalColliderSize;
    }

    /// <summary>
    /// Begins the jump motion.
    /// </summary>
    public void BeginJump() {
        if (mJumpAudio != null) {
            mJumpAudio.Play();
        }
        mCurrJumpTime = JumpTime;
        mRigidbody.velocity = new Vector2(
            x: mRigidbody.velocity.x,
            y: InitialJumpImpulse
        );
        // The ground checker is paused briefly so it cannot report grounded again on the frame of
        // take-off while still touching the floor.
        mGroundChecker.WaitForFrames(2);
        mGroundChecker.IsGrounded = false;
        mCollider.offset = JumpColliderOffset;
        mCollider.size = JumpColliderSize;
    }

    /// <summary>
    /// Applies another extra-jump force.
    /// </summary>
    public void KeepJumping() {
        // The extra force shrinks as the remaining jump time runs down and stops once it is spent
        // or the character starts falling.
        if (mCurrJumpTime >= 0) {
            if (mRigidbody.velocity.y >= 0) {
                mRigidbody.AddForce(new Vector2(
                    x: 0,
                    y: Time.deltaTime * ExtraJumpForce * mCurrJumpTime
                ), ForceMode2D.Impulse);
            }
        }
    }

    /// <summary>
    /// Called to update gameplay-related calculations.
    /// </summary>
    private void FixedUpdate() {

        // Update internal timers.
        mCurrJumpTime -= Time.deltaTime;

        float currOrientation = transform.right.x;
        // Turning around drops the accumulated speed, so the character accelerates again from zero
        // in the new direction.
        if (currOrientation != mOrientationLastFrame) {
            mCurrMovSpeed = 0f;
        }

        // Speeds up toward MaxMovementSpeed while Move() was called since the last Idle(),
        // otherwise slows toward zero, by MovementSpeed per second; e.g. 0.4 per second takes 5
        // seconds to reach 2.0.
        mCurrMovSpeed = Mathf.MoveTowards(
            mCurrMovSpeed,
            mMovedLastFrame ? MaxMovementSpeed : 0.0f,
            MovementSpeed * Time.deltaTime);

        mOrientationLastFrame = currOrientation;
    }

    /// <summary>
    /// Resets the colliders and relevant timers.
    /// </summary>
    public void EndJump() {
        mCollider.offset = mOriginalColliderOffset;
        mCollider.size = mOriginalColliderSize;
        mCurrJumpTime = 0;
        if (mLandAudio) {
            mLandAudio.Play();
        }
    }

    /// <summary>
    /// If the referenced item isn't null and this object is grounded, it plays the
    /// move sound with some random pitch deviation.
    /// </summary>
    public void PlayMoveSound() {
        // The grounded flag comes from the animator controller, not from mGroundChecker.
        if (mMoveAudio != null && GetComponent<OrientableGroundedAnimatorController>().Grounded) {
            // Random.value + 0.5 lies in 0.5 to 1.5, so the pitch is always raised above 1; e.g.
            // deviation 0.2 gives 1.1 to 1.3.
            mMoveAudio.pitch = 1.0f + MoveSoundPitchDeviation * (Random.value + 0.5f);
            mMoveAudio.Play();
        }
    }

    public void Idle()
    {
        mMovedLastFrame = false;
    }

    /// <summary>
    /// Attempts to move based on the accordingly set values (e.g. max velocity) and
    /// the ground situation (does it hit something?).
    /// </summary>
    public void Move() {
        var currVel = mRigidbody.velocity;
        if (mGroundChecker.IsGrounded) {
            Vector2 rightNormal = mGroundChecker.RightHit.normal;
            Vector2 leftNormal = mGroundChecker.LeftHit.normal;
            Vector2 walkingVec = transform.right;
            // The higher, the stepper ( = steeper)
            float rightDot = Vector2.Dot(rightNormal, walkingVec);
            float leftDot = Vector2.Dot(leftNormal, walkingVec);

            Vector2 governingSurface;
            // If either ground normal does not point upward, movement follows flat ground instead
            // of that surface.
            if (!MathUtils.InUpperOpenHalfPlane(leftNormal) || !MathUtils.InUpperOpenHalfPlane(rightNormal)) {
                governingSurface = Vector2.up;
            } else if (leftDot < rightDot) {
                governingSurface = leftNormal;
            } else {
                governingSurface = rightNormal;
            }

            // On the ground the whole velocity is replaced by the speed along the surface, so
            // vertical speed is overwritten too.
            currVel = transform.right.x * mCurrMovSpeed * governingSurface.GetOrthogonal();
        } else {
            // In the air only the horizontal part is set; gravity and jump forces keep the
            // vertical part.
            currVel.x = mCurrMovSpeed * transform.right.x;
        }
        mRigidbody.velocity = currVel;
        mMovedLastFrame = true;
    }

    /// <summary>
    /// Gets the current horizontal speed.
    /// </summary>
    public float GetCurrentHorizontalSpeed() {
        // Only the horizontal part of the velocity counts.
        return Mathf.Abs(mRigidbody.velocity.x);
    }

    /// <summary>
    /// Gets the maximal horizontal speed.
    /// </summary>
    public float GetMaximumHorizontalSpeed() {
        return MaxMovementSpeed;
    }

    /// <summary>
    /// Gets the relative horizontal speed by dividing GetCurrentHorizontalSpeed()
    /// by GetMaximumHorizontalSpeed().
    /// </summary>
    public float GetRelativeHorizontalSpeed() {
        // Divides by zero when MaxMovementSpeed is zero.
        return GetCurrentHorizontalSpeed() / GetMaximumHorizontalSpeed();
    }

    /// <summary>
    /// Gets the times at which the character reaches the given height.
    /// If the character is falling, this means that these times will be
    /// negative. If the height exceeds the maximal height that can be
    /// jumped, the discriminant will be negated.
    /// </summary>
    public float[] HeightReached(float height) {
        float b = InitialJumpImpulse;
        float a = 0.5f * Physics2D.gravity.y;
        // Solves g/2*t^2 + v0*t - height = 0, the jump height over time with no extra jump force.
        return MathUtils.SolveQuadratic(a, b, -1 * height);
    }

    /// <summary>
    /// Gets the times at which the character reaches the given height.
    /// If the character is falling, this means that these times will be
    /// negative. If the height exceeds the maximal height that can be
    /// jumped, the discriminant will be negated.
    /// </summary>
    public void HeightReached(float height, out float x1, out float x2) {
        float b = InitialJumpImpulse;
        float a = 0.5f * Physics2D.gravity.y;
        MathUtils.SolveQuadratic(a, b, -1 * height, out x1, out x2);
    }

    /// <summary>
    /// Gets the height at the provided time t
    /// </summary>
    public float JumpHeightAtTime(float t) {
        float b = InitialJumpImpulse;
        float a = 0.5f * Physics2D.gravity.y;
        // Height as v0*t + g/2*t^2.
        return MathUtils.ComputeQuadratic(a, b, 0, t);
    }
}
