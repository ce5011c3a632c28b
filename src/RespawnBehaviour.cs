using UnityEngine;
/// <summary>
/// Notifies anything that can take damage to respawn at this point.
/// </summary>
[RequireComponent(typeof(Collider2D))]
public class RespawnBehaviour : MonoBehaviour
{
    /// <summary>
    /// The previous respawn point in the scene.
    /// </summary>
    [Tooltip("The previous respawn point in the scene.")]
    public RespawnBehaviour Previous;

    /// <summary>
    /// Walks back through the chain from the resolver's current point; if this point is already in
    /// it, it is an earlier checkpoint and must not replace the newer one.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        // if an object that can be damaged hasn't its respawn point set...
        IDamageResolver resolver = other.GetComponent<IDamageResolver>();
        if (resolver != null)
        {
            // If the newly respawned respawn point has already covered an older respawn position...
            for (RespawnBehaviour respCursor = resolver.GetRespawn(); respCursor != null; respCursor = respCursor.Previous)
            {
                if (respCursor == this)
                    return;
            }
            // Only a point not yet in the chain becomes the current respawn.
            resolver.SetRespawn(this);
        }
    }
}
