using UnityEngine;

/// <summary>
/// Lays out child platforms along the series and gives alternate children half a period of offset,
/// so neighbours swing in opposite phase.
/// </summary>
public class LinearMovingPlatformSeries : MonoBehaviour
{
    [Tooltip("The distance a platform will move to one side.")]
    public Vector2 MovingVector;
    public float MinimumDistance;

    void Start()
    {
        Vector2 lastDistance = Vector2.zero;
        for(int i = 0; i < transform.childCount; i++)
        {
            GameObject go = transform.GetChild(i).gameObject;
            if(i > 0)
            {
                // Every child needs a BoxCollider2D and a LinearMovingPlatformBehaviour.
                var prevSize = transform.GetChild(i-1).GetComponent<BoxCollider2D>().size;
                var thisSize = go.GetComponent<BoxCollider2D>().size;
                lastDistance += 0.5f * Distance(MinimumDistance, prevSize, MovingVector) + 0.5f * Distance(MinimumDistance, thisSize,
                    MovingVector);
            }
            // Each child stands at the previous child's place plus the spacing of its pair.
            go.transform.localPosition = lastDistance;
            var behaviour = go.GetComponent<LinearMovingPlatformBehaviour>();
            if(i % 2 == 1)
            {
                behaviour.TimeOffset = 0.5f;
            }
            // Each child swings plus and minus MovingVector around its own placed world position.
            behaviour.StartPosition = (Vector2)go.transform.position - MovingVector;
            behaviour.EndPosition = (Vector2)go.transform.position + MovingVector;
        }
    }

    /// <summary>
    /// The distance along 'offset' from the center of the colliders we are measuring the distance between, so that
    /// they do not collide.
    /// </summary>
    static Vector2 Distance(float jumpDistance, Vector2 size, Vector2 offset)
    {
        var comp = MathUtils.Project(size, offset);
        // 2 * offset covers the combined swing of two neighbours that each move offset to one
        // side. The jump gap and the projected size are then added on top.
        return 2.0f * offset + offset.normalized * jumpDistance + comp;
    }
}
