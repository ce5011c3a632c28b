/*
 * Base for the simpler enemy and boss controllers. Awake caches this object's 2D collider and sets
 * Target to the object tagged Player. Start then reads that target's Transform, so
 * DistanceFromTarget only works from Start onward. The projectile helpers write colliders on the
 * Projectile layer into an array the caller supplies, without allocating.
 */
using UnityEngine;

[RequireComponent(typeof (Collider2D))]
public class AIController : Controller {
    public float DistanceThreshold = 10f;

    [HideInInspector] public GameObject Target;

    protected Transform mTargetTransform;
    protected Collider2D mCollider;

    protected virtual void Awake() {
        mCollider = GetComponent<Collider2D>();
        Target = GameObject.FindWithTag("Player");
    }


    protected virtual void Start() {
        mTargetTransform = Target.GetComponent<Transform>();
    }

    protected float DistanceFromTarget() {
        return (transform.position - mTargetTransform.position).magnitude;
    }

    protected void GetProjectilesInRadius(float radius, Collider2D[] projectiles)
    {
        var layerMask = 1 << LayerMask.NameToLayer("Projectile");
        // The search is centred on the collider's bounds centre, not the transform pivot, and the
        // returned hit count is discarded.
        Physics2D.OverlapCircleNonAlloc(mCollider.bounds.center, radius, projectiles, layerMask, WorldUtilities.DefaultZValue, WorldUtilities.DefaultZValue);
    }

    protected void GetProjectilesInArea(Vector2 pointA, Vector2 pointB, Collider2D[] projectiles)
    {
        var layerMask = 1 << LayerMask.NameToLayer("Projectile");
        Physics2D.OverlapAreaNonAlloc(pointA, pointB, projectiles, layerMask, WorldUtilities.DefaultZValue, WorldUtilities.DefaultZValue);
    }


}
