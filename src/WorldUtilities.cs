/*
 * Wraps Unity 2D raycasts and boxcasts so each query only sees colliders at depth DefaultZValue,
 * then builds bullet checks on top of them. BullitHitpoint sweeps a bullet's box toward a subject,
 * and BullitHits and BullitHasJumpableSpeed build on that sweep. BullitComingFromFront instead
 * compares the bullet's direction with the way the subject faces. Each of these three returns
 * false for a bullet without a Rigidbody2D before doing anything else.
 */
using UnityEngine;

public static class WorldUtilities
{
    public const int MaxPlayers = 4;

    /// <summary>
    /// Used as both the minimum and maximum depth in every query here and in
    /// SceneUtilities.GetAllInCircle, so colliders at any other z are skipped.
    /// </summary>
    public static readonly float DefaultZValue = 1f;

    /// <summary>
    /// Slack added to the length of the bullet sweep in BullitHitpoint.
    /// </summary>
    public static readonly float PhysicsErrorMargin = 0.015f;

    public static readonly float DefaultCameraZValue = -1.5f;

    public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = Physics2D.DefaultRaycastLayers)
    {
        return Physics2D.Raycast(origin, direction, distance, layerMask, DefaultZValue, DefaultZValue);
    }

    /// <summary>
    /// Casts from the transform's position along its local x axis, transform.right.
    /// </summary>
    public static RaycastHit2D Raycast(Transform transform, float distance = Mathf.Infinity, int layerMask = Physics2D.DefaultRaycastLayers)
    {
        return Raycast(transform.position, transform.right, distance, layerMask);
    }

    public static RaycastHit2D Boxcast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = Mathf.Infinity, int layerMask = Physics2D.DefaultRaycastLayers)
    {
        return Physics2D.BoxCast(origin, size, angle, direction, distance, layerMask, DefaultZValue, DefaultZValue);
    }

    public static RaycastHit2D Boxcast(Bounds bounds, float angle, Vector2 direction, float distance = Mathf.Infinity, int layerMask = Physics2D.DefaultRaycastLayers)
    {
        return Boxcast(bounds.center, bounds.size, angle, direction, distance, layerMask);
    }

    public static RaycastHit2D Boxcast(Collider2D box, float angle, Vector2 direction, float distance = Mathf.Infinity, int layerMask = Physics2D.DefaultRaycastLayers)
    {
        return Boxcast(box.bounds, angle, direction, distance, layerMask);
    }

    public static RaycastHit2D BullitHitpoint(GameObject subject, GameObject bullet)
    {
        Collider2D collider = bullet.GetComponent<Collider2D>();
        Rigidbody2D bulletRigidbody = bullet.GetComponent<Rigidbody2D>();

        int subjectLayerMask = 1 << subject.layer;

        // The sweep length is twice the value ComponentUtils.DistanceTo returns plus the margin,
        // so a distance of 1.5 gives 3.015. Only the subject's layer is tested, so another object
        // on that layer can still be hit first.
        return Boxcast(
            collider.bounds,                                                       // box
            0f,                                                                    // angle
            bulletRigidbody.velocity.normalized,                                   // direction
            2.0f * ComponentUtils.DistanceTo(subject, collider) + PhysicsErrorMargin, // distance
            subjectLayerMask                                                       // layerMask
        );
    }

    public static bool BullitHits(GameObject subject, GameObject bullet)
    {
        if ( !bullet.GetComponent<Rigidbody2D>() )
        {
            return false;
        }

        RaycastHit2D hit = BullitHitpoint( subject, bullet );
        // False when nothing is hit or when another object on the subject's layer is met first.
        return hit.collider != null && hit.collider.gameObject == subject;
    }

    public static bool BullitComingFromFront(GameObject subject, GameObject bullet)
    {
        Rigidbody2D bulletRigidbody = bullet.GetComponent<Rigidbody2D>();

        if ( !bulletRigidbody )
        {
            return false;
        }

        OrientableAnimatorController orientableAnimatorController = subject.GetComponent<OrientableAnimatorController>();
       
        // The dot of two unit vectors is the cosine between them, not an angle. An Orientation of
        // 0 normalizes to a zero vector and yields 0.
        float angle = Vector3.Dot(
            bulletRigidbody.velocity.normalized,
            new Vector2(orientableAnimatorController.Orientation, 0).normalized
        );

        // Below -0.5 means the two directions are more than 120 degrees apart. Example:
        // Orientation 1 with velocity (-3,0) gives -1, so true; velocity (0,-3) gives 0, so false.
        return angle < -0.5f;
    }

    public static bool BullitHasJumpableSpeed(GameObject subject, GameObject bullet)
    {
        Rigidbody2D bulletRigidbody = bullet.GetComponent<Rigidbody2D>();

        if ( !bulletRigidbody )
        {
            return false;
        }

        HumanoidMovementBehaviour humanoidMovementBehaviour = subject.GetComponent<HumanoidMovementBehaviour>();
        RaycastHit2D hitpoint = BullitHitpoint( subject, bullet );

        // Time to impact is swept distance over speed: 4 units at 8 units/s gives 0.5.
        float bulletTimeToReach = hitpoint.distance/bulletRigidbody.velocity.magnitude;
        float bulletHeight      = hitpoint.point.y - subject.transform.position.y;

        float tMin, tMax;
        humanoidMovementBehaviour.HeightReached( bulletHeight, out tMin, out tMax );

        // The bounds are strict, so arriving exactly at tMin or tMax returns false.
        return tMin < bulletTimeToReach && bulletTimeToReach < tMax;
    }
}
