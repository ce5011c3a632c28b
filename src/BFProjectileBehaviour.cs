using UnityEngine;

/// <summary>
/// Big friggin projectile.
/// </summary>
/// <seealso cref="PhysicalProjectileBehaviour" />
public class BFProjectileBehaviour : PhysicalProjectileBehaviour
{
    #region Public Data
    /// <summary>
    /// The black hole prefab to make.
    /// </summary>
    public GameObject BlackHolePrefab;
    #endregion
    #region Protected Data

    /// <summary>
    /// Sprite renderer. If it's off, it's dead.
    /// </summary>
    private SpriteRenderer mRenderer;
    #endregion
    #region Protected Member Methods
    protected override void Awake()
    {
        base.Awake();

        // Maximum damage, so any direct hit by the projectile is meant to kill.
        BaseDamage = int.MaxValue;
        mRenderer = GetComponent<SpriteRenderer>();
    }

    protected override void Update()
    {
        base.Update();
        // Releasing Fire1 detonates the shot early. The renderer check keeps an already spent
        // projectile from spawning a second black hole while its impact audio plays.
        if(mRenderer.enabled && Input.GetButtonUp("Fire1"))
        {
            SpawnBlackHole();
        }
    }

    protected override void OnTriggerEnter2D(Collider2D coll)
    {
        // Ignores anything on the owner's layer so the shot does not burst on its shooter or on
        // friendly objects.
        if(GetOwner().layer == coll.gameObject.layer)
        {
            return;
        }

        SpawnBlackHole();
    }

    /// <summary>
    /// Spawns the black hole.
    /// </summary>
    private void SpawnBlackHole()
    {
        // Uses the local position and rotation with the same parent, so the black hole appears
        // where the projectile is in the same space.
        SceneUtilities.BlackHole(transform.localPosition, transform.localRotation, transform.parent, GetOwner(), BlackHolePrefab);
        WaitForImpactAudioThenDestroy();
    }
    #endregion
}
