/*
 * Lets a component be told directly that a 2D collider has exited.
 */
using UnityEngine;

public interface INeedsExplicitCollisionExit
{
    void ExplicitCollisionExit( Collider2D collider );
}
