/*
 * Extension methods that give the straight-line distance between the world positions of two
 * transforms; the GameObject form goes through its own transform.
 */
using UnityEngine;

public static class ComponentUtils
{
    public static float DistanceTo(this Component firstComponent, Component secondComponent)
    {
        return (firstComponent.transform.position - secondComponent.transform.position).magnitude;
    }

    public static float DistanceTo(this GameObject gameObject, Component secondComponent)
    {
        return DistanceTo(gameObject.transform, secondComponent);
    }
}
