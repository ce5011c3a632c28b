using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class LifetimeBehaviour : MonoBehaviour {
    /// <summary>
    /// The lifetime of the GameObject.
    /// </summary>
    [Tooltip("The lifetime of this GameObject after enabling it. After this many seconds have expired, it will be destroyed.")]
    public float Lifetime = 5.0f;

    /// <summary>
    /// Current local start time of this GameObject.
    /// </summary>
    private float mLocalStart;

    private Material mMaterial;
    private ParticleSystem mParticleSystem;

    private void Awake() {
        // Reading .material gives this renderer its own material, so the fade does not touch other
        // objects.
        mMaterial = GetComponent<SpriteRenderer>().material;
        mParticleSystem = GetComponent<ParticleSystem>();
    }

    private void OnEnable() {
        // Register the time when the GameObject gets enabled.
        mLocalStart = Time.time;

        // Specify the ultimate deletion of the GameObject.
        Destroy(gameObject, Lifetime);
    }

    private void Update() {

        // Calculate some stuff.
        float age = Time.time - mLocalStart;
        float lifeLeft = Mathf.Max(0, Lifetime - age);
        // Fades linearly from opaque to transparent; e.g. Lifetime 5 at age 2.5 gives alpha 0.5,
        // and it goes negative once past Lifetime.
        float alpha = Mathf.LerpUnclamped(1.0f, 0.0f, age / Lifetime);

        // Update mMaterial with the new alpha.
        var color = new Color(1, 1, 1, alpha);

        mMaterial.color = color;
        // With a ParticleSystem on the object, new particles live no longer than the object
        // itself.
        if (mParticleSystem)
            mParticleSystem.startLifetime = lifeLeft;
    }

    private void OnDestroy() {
        // The material that Awake instanced goes with this object.
        Destroy(mMaterial);
    }

}
