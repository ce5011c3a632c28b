/*
 * A short-lived, invisible melee hitbox that hits only objects on the Player layer. After each
 * activation its collider switches on once WaitForCollider seconds have passed. It can strike one
 * time, pushing the player along its right vector. It deactivates itself after SecondsInExistence,
 * and OnDisable resets it for the next activation.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class InvisibleSwordBehaviour: MonoBehaviour, IDamageGiver, IHasOwner<GameObject> {
    public float BaseDamage;
    public float SecondsInExistence = 0.6666666f;
    public float PushBackForce;
    public float WaitForCollider = 0.2f;

    private GameObject mOwner;
    private Collider2D mCollider;
    private float mCounter;
    private bool mHitPlayerOnce;

    private void Awake() {
        // The owner is the parent at load time and is fixed from then on.
        mOwner = transform.parent.gameObject;
        mCollider = GetComponent<Collider2D>();
    }

    /// <summary>
    /// Leaves the collider off and clears the hit flag, so each new activation waits again before
    /// it can hit.
    /// </summary>
    private void OnDisable() {
        mCollider.enabled = false;
        mHitPlayerOnce = false;
    }

    private void Update() {

        // The first frame that meets this condition only enables the collider and does not advance
        // the counter. Once the hit flag is set, the collider stays off for the rest of the
        // activation.
        if (!mHitPlayerOnce && !mCollider.enabled && mCounter >= WaitForCollider) {
            mCollider.enabled = true;
        } else if (mCounter >= SecondsInExistence) {
            mCounter = 0;
            gameObject.SetActive(false);
        } else {
            mCounter += Time.deltaTime;
        }
    }

    void OnTriggerEnter2D(Collider2D coll) {
        if (coll.gameObject.layer == LayerMask.NameToLayer("Player")) {
            var dmgResolver = coll.gameObject.GetComponent<IDamageResolver>();
            var rgb = coll.gameObject.GetComponent<Rigidbody2D>();
            dmgResolver.TakeDamageFrom(this);
            rgb.AddForce(PushBackForce * transform.right, ForceMode2D.Impulse);
            GetComponent<Collider2D>().enabled = false;
            mHitPlayerOnce = true;
        }
    }

    public float GetBaseDamage() {
        return BaseDamage;
    }

    /// <summary>
    /// Position has no effect; the damage is always BaseDamage.
    /// </summary>
    public float GetDamageBasedOnPosition(Vector3 damageTakerPosition) {
        return GetBaseDamage();
    }

    public GameObject GetOwner() {
        return mOwner;
    }

    public void SetOwner(GameObject newOwner) {
        // The owner cannot be changed at this point.
    }

}
