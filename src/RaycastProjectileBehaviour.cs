using UnityEngine;

/// <summary>
/// Projectile subclass used to perform simple impact raycasting.
/// </summary>
public abstract class RaycastProjectileBehaviour : ProjectileBehaviour
{
	/// <summary>
	/// The time it takes for the line to fade out completely.
	/// </summary>
	public float FadeOutTime = 1f;

	/// <summary>
	/// Optionally set off an explosion at the impact position.
	/// </summary>
	[Tooltip("Optionally set off an explosion at the impact position.")]
	public GameObject ExplosionPrefab;

    public float MaxDistance;
    public LayerMask Ignore;

    private float mInverseFadeout; // 1/FadeOut

    private float mLifeTime; // max(FadeOut, length(Audioclip))
    private float mLocalTime; // 0 -> mLifeTime

    /// <summary>
    /// Fade out the raycast segment.
    /// </summary>
    /// <param name="localTime">The current elapsed time; goes from 0 to FadeOutTime + length((AudioClip)AtStart)</param>
    /// <param name="invFadeOut">The inverser of <see cref="FadeOutTime"/> passed as an optimization.</param>
    protected abstract void FadeOut(float localTime, float invFadeOut);

    /// <summary>
    /// Abstract method used to set the raycast <paramref name="begin"/> and <paramref name="end"/> points.
    /// </summary>
    /// <param name="begin">Begin point of the raycast segment.</param>
    /// <param name="end">End point of the raycast segment.</param>
    protected abstract void SetPoints(Vector2 begin, Vector2 end);

    /// <summary>
    /// When the game object is enabled, perform a raycast to find the impact area/object, draws a raycast segment and handles damage dealing and <see cref="EndOfLife"/> invocation.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        IDamageResolver resolver;

        Vector3 hit = CalculateHitPoint(out resolver);

        // The Game Object can cause damage; now TELL it!
        if (resolver != null)
            resolver.TakeDamageFrom(this);

        // Place a raycast across our points.
        SetPoints(transform.position, hit);

        // Optionally, if an explosion prefab has been specified...
        if (ExplosionPrefab != null) 
            SceneUtilities.Explode(ExplosionPrefab, GetOwner(), hit, transform.rotation);

        // Timers are reset on every enable so a pooled ray fades from the start again.
        mLocalTime = 0f;
        // A FadeOutTime of 0 gives an infinite inverse here.
        mInverseFadeout = 1 / FadeOutTime;
        // Play the atstart sound if it exists; maxed out with FadeOut be it the AudioClip is not specified
        float fSound = (AtStart != null) ? AtStart.length : 0;
        // The object lives for the longer of the fade and the start sound, so the sound is not cut
        // off: fade 1 s with a 2.5 s clip gives 2.5 s.
        mLifeTime = Mathf.Max(FadeOutTime, fSound);
        StartCoroutine(CallEndOfLife(mLifeTime));
    }

    /// <summary>
    /// Perform a raycast and calculate where exactly the will impact and what <see cref="IDamageResolver"/> object it will encounter.
    /// </summary>
    /// <param name="resolver">The resolver of the object the raycast impacts with, if it has an explicit <see cref="IDamageResolver"/> object.</param>
    /// <returns>The position where the raycast ends/impact happens.</returns>
    Vector3 CalculateHitPoint(out IDamageResolver resolver)
    {
        Vector3 hit;
        // Ignore is inverted, so its layers are the ones the ray skips.
        RaycastHit2D obj = WorldUtilities.Raycast(transform, MaxDistance,~Ignore);

        // hit something furthest than RaycastHit2D...
        if (obj)
        {
            // Check if it even can been damaged...
            resolver = obj.collider.GetComponent<IDamageResolver>();
            // save the valid raycast point for later.
            hit = obj.point.AsVector3(WorldUtilities.DefaultZValue);
            // Buttons hit by the ray are pressed just like by touch.
            ButtonBase button = obj.collider.GetComponent<ButtonBase>();
            if (button != null)
                button.PressDownOnceExplicit(gameObject);
        }
        // we keep drawing on empty space...
        else
        {
            resolver = null;
            // With nothing hit, the line is drawn to full MaxDistance along the facing direction.
            hit = transform.position + MaxDistance * transform.right;
        }
        return hit;
    }

    private void Update()
    {
        // FadeOut gets the time before this frame's step, so the first call sees 0.
        FadeOut(mLocalTime, mInverseFadeout);

        mLocalTime += Time.deltaTime;
    }
}
