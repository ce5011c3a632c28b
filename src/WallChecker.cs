using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class WallChecker : MonoBehaviour
{
    public bool WallInFront = false;
    private Collider2D mCollider;

    // Checks for Walls. Will run in FixedUpdate.
    public static implicit operator bool(WallChecker self)
    {
        // Lets a checker stand in for a bool in conditions.
        return self.WallInFront;
    }

    public void Awake()
    {
        mCollider = GetComponent<Collider2D>();
    }

    public void FixedUpdate()
    {

        // The ray starts inside this object's own collider, so for this cast queries may not hit
        // the colliders they start in.
        bool startInColliders = Physics2D.queriesStartInColliders;
        Physics2D.queriesStartInColliders = false;
        // Ray length is the half width plus a margin, so only walls touching the front edge count.
        WallInFront = WorldUtilities.Raycast(
            mCollider.bounds.center,
          transform.right,
          mCollider.bounds.extents.x + 2 * WorldUtilities.PhysicsErrorMargin,
          Physics2D.DefaultRaycastLayers
        ).collider != null;
        Physics2D.queriesStartInColliders = startInColliders;
    }
}
