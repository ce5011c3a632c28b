/*
 * Builds one axis-aligned box around a set of 2D colliders by folding their bounds into a running
 * lowest corner and a running highest corner. It then turns those two corners into the center and
 * size that Bounds takes.
 */
using UnityEngine;

public static class ColliderUtils
{
    /// <summary>
    /// Return the smallest Bounds that contains all Collider2Ds in the colliders array.
    /// </summary>
    public static Bounds ContainingBox(Collider2D[] colliders)
    {
        var min = LeftBottom(colliders);
        var max = RightTop(colliders);
        // For example, corners (0,0) and (4,2) give center (2,1) and size (4,2).
        Vector2 center = 0.5f * (max + min);
        Vector2 size = max - min;

        return new Bounds(center, size);
    }

    private static Vector2 LeftBottom(Collider2D[] colliders)
    {
        // Starting at positive infinity lets the first collider's minimum win every comparison,
        // and an empty array returns the infinities unchanged.
        Vector2 min = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
        foreach (var c in colliders)
        {
            min.x = Mathf.Min(min.x, c.bounds.min.x);
            min.y = Mathf.Min(min.y, c.bounds.min.y);
        }

        return min;
    }

    private static Vector2 RightTop(Collider2D[] colliders)
    {
        Vector2 max = new Vector2(float.NegativeInfinity, float.NegativeInfinity);
        foreach (var c in colliders)
        {
            max.x = Mathf.Max(max.x, c.bounds.max.x);
            max.y = Mathf.Max(max.y, c.bounds.max.y);
        }

        return max;
    }
}
