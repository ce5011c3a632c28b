/*
 * A health component that ends in one of two deaths. Damage lowers the health and sets the
 * animator's die trigger once health reaches zero. Die then picks a regular death or a critical
 * one, depending on how far below zero the health fell. A critical death hides the body, launches
 * the Gibs children outward, and deactivates the object once the gib sound has played. Any hit on
 * a body whose animator already reports it dead also causes a critical death.
 */
using UnityEngine;
using System.Collections;

public class HealthWithGibs : SimpleHealthBehaviour {

    [Tooltip("The audio clip to play when gibs spawn.")]
    public AudioClip WhenGibs;
    public GameObject[] Gibs;
    protected SpriteRenderer mSpriteRenderer;
    protected Rigidbody2D mRigidBody;

    private AudioSource mGibsAudio;

    protected override void Awake() {
        base.Awake();
        mSpriteRenderer = GetComponent<SpriteRenderer>();
        mRigidBody = GetComponent<Rigidbody2D>();
        mGibsAudio = gameObject.WireUpAudio(MixerGroup, WhenGibs, recommended: true);
    }

    /// <summary>
    /// Always returns true. A hit on an object whose IsDead flag is set does no damage and goes
    /// straight to the gib explosion.
    /// </summary>
    public override bool TakeDamageFrom(IDamageGiver damageGiver) {
        if (mAnimator.GetBool(AnimatorParameterNames.IsDead)) {
            CriticalDie();
            return true;
        }

        float damage = damageGiver.GetDamageBasedOnPosition(mTransform.position);
        float oldHealth = mCurrentHealth;
        mCurrentHealth -= damage;
        mLastDamageGiver = damageGiver;

        OnTookDamage(oldHealth);

        if (mAudioHit != null) {
            mAudioHit.Play();
        }

        // This only sets the trigger; it does not call Die from here.
        if (mCurrentHealth <= 0.0f) {
            mAnimator.SetTrigger(AnimatorParameterNames.PleaseDie);
        }

        mBlinker.Blink(0.1f, Color.red);

        return true;
    }

    public override void Die() {
        OnPreDied();

        if (mAudioDie != null) {
            mAudioDie.Play();
        }

        if (mController != null) {
            mController.enabled = false;
        }

        // Make sure the player doesn't execute any momentum.
        mAnimator.SetInteger(AnimatorParameterNames.Horizontal, 0);
        mAnimator.SetFloat(AnimatorParameterNames.HorizontalAsFloat, 0.0f);
        mAnimator.SetBool(AnimatorParameterNames.PleaseAttack, false);
        gameObject.layer = LayerMask.NameToLayer("Dead Things");

        // Once so far that the health is negative, it will be a critical death.
        if (-mCurrentHealth >= MaxHealth / 2.0f) {
            CriticalDie();
        } else {
            RegularDie();
        }
        OnDied();
    }

    /// <summary>
    /// The body stays in place here. Objects within twice the sprite's height on the Default layer
    /// are still told explicitly that this collider has left them.
    /// </summary>
    private void RegularDie() {
        // Check for any items inside the players gibs hitbox.
        var mask = 1 << LayerMask.NameToLayer("Default");
        var colliders = Physics2D.OverlapCircleAll(mTransform.position, 2.0f * mSpriteRenderer.bounds.size.y, mask);
        foreach (var collider in colliders) {
            var collConsumer = collider.GetComponent<INeedsExplicitCollisionExit>();
            if (collConsumer != null) {
                collConsumer.ExplicitCollisionExit(mCollider);
            }
        }

        if (mAudioDie != null) {
            mAudioDie.Play();
        }

        if (mController != null) {
            mController.enabled = false;
        }

        // Make sure the player doesn't execute any momentum.
        mAnimator.SetInteger(AnimatorParameterNames.Horizontal, 0);
        mAnimator.SetFloat(AnimatorParameterNames.HorizontalAsFloat, 0.0f);
        mAnimator.SetBool(AnimatorParameterNames.PleaseAttack, false);
        gameObject.layer = LayerMask.NameToLayer("Dead Things");
    }

    protected virtual void OnCriticalDie() {
        // Waits as long as the gib clip lasts, or no time at all without a gib audio source, so
        // the sound can finish before the object goes inactive.
        StartCoroutine(SetInactiveAfterSeconds(mGibsAudio == null ? 0.0f : WhenGibs.length));
    }

    protected virtual void CriticalDie() {
        if (mSpriteRenderer) {
            mSpriteRenderer.enabled = false;
        }
        if (mGibsAudio) {
            mGibsAudio.Play();
        }
        mCollider.enabled = false;

        var mask = 1 << LayerMask.NameToLayer("Default");
        var colliders = Physics2D.OverlapCircleAll(mTransform.position, 2.0f * mSpriteRenderer.bounds.size.y, mask);
        foreach (var collider in colliders) {
            var collConsumer = collider.GetComponent<INeedsExplicitCollisionExit>();
            if (collConsumer != null) {
                collConsumer.ExplicitCollisionExit(mCollider);
            }
        }

        // Forward player (or whatever) momentum to gibs
        var extraVelocity = Vector2.zero;
        if (mRigidBody) {
            // Momentum divided by one physics step. Applied below as a Force for one step, it
            // gives each gib an impulse equal to mass times velocity; for example, mass 2,
            // velocity (3,0) and deltaTime 0.02 give (300,0) and an impulse of (6,0).
            extraVelocity = mRigidBody.mass * mRigidBody.velocity / Time.deltaTime;
        }

        foreach (var gib in Gibs) {
            // Null entries in Gibs are skipped.
            if (!gib) {
                continue;
            }

            // Detaches each gib at its current world position so it stays in the scene when this
            // object is deactivated.
            gib.transform.SetParent(null, true);
            gib.SetActive(true);
            var rb = gib.GetComponent<Rigidbody2D>();
            var coll = gib.GetComponent<Collider2D>();

            // Pushes each gib away from the body's centre toward its own centre, so gibs that
            // start farther out get a stronger push.
            rb.AddForceAtPosition(coll.bounds.center - mTransform.position, mTransform.position, ForceMode2D.Impulse);
            rb.AddForce(extraVelocity, ForceMode2D.Force);
        }

        OnCriticalDie();
    }

    private IEnumerator SetInactiveAfterSeconds(float seconds) {
        yield return new WaitForSeconds(seconds);
        gameObject.SetActive(false);
    }

}
