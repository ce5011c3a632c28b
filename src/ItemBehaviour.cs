using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Manages a scene-independent item (pickup), which distributes a list of effects
/// that we've defined when we collide with it.
/// </summary>
public abstract class ItemBehaviour : MonoBehaviour {

    [Tooltip("When the item is consumed, what sound clip to play.")]
    public AudioClip WhenConsumed;

    [Tooltip("The audio mixer group that the sound gets routed to.")]
    public AudioMixerGroup MixerGroup;

    /// <summary>
    /// An audio source, which stores the sound clip.
    /// </summary>
    private AudioSource mAudioSource;

    /// <summary>
    /// The sprite renderer of this item.
    /// </summary>
    private SpriteRenderer mSpriteRenderer;

    /// <summary>
    /// The collider of this item.
    /// </summary>
    private Collider2D mCollider;

    /// <summary>
    /// The last GameObject that has been colliding with us.
    /// </summary>
    private GameObject mLastCollidingObject;

    /// <summary>
    /// Initialize a few things.
    /// </summary>
    protected virtual void Awake() {
        mAudioSource = gameObject.WireUpAudio(MixerGroup, WhenConsumed, recommended: true);
        mSpriteRenderer = GetComponent<SpriteRenderer>();
        mCollider = GetComponent<Collider2D>();
    }

    /// <summary>
    /// Determines what should happen if the item is within the realm
    /// of the active items.
    /// </summary>
    protected abstract bool Pass(ItemConsumer consumer);

    /// <summary>
    /// Checks if the item collides with something.
    /// </summary>
    /// <param name="coll"></param>
    private void OnTriggerEnter2D(Collider2D coll) {

        // Ignores objects with no consumer and consumers turned off, such as dead players.
        var consumer = coll.GetComponent<ItemConsumer>();
        if (consumer == null || !consumer.enabled) {
            return;
        }

        // Only the first trigger entry from a given object is acted on, even if the item is
        // refused.
        if (consumer.gameObject == mLastCollidingObject) {
            return;
        }

        mLastCollidingObject = consumer.gameObject;

        if (!Pass(consumer)) {
            return;
        }

        if (mAudioSource != null) {
            mAudioSource.Play();
            mSpriteRenderer.enabled = false;
            mCollider.enabled = false;
            // The item is hidden and inert at once but survives until the sound ends, its length
            // divided by the pitch.
            Destroy(gameObject, mAudioSource.clip.length / mAudioSource.pitch);
        } else {
            Destroy(gameObject);
        }
    }
}
