using UnityEngine;

/// <summary>
/// Defines the line projectile.
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class LineProjectileBehaviour : RaycastProjectileBehaviour
{
    LineRenderer mLineRenderer;

    /// <summary>
    /// Raises the Awake event.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        mLineRenderer = GetComponent<LineRenderer>();
    }

    /// <summary>
    /// Sets the points.
    /// </summary>
    /// <param name="begin">Begin.</param>
    /// <param name="end">End.</param>
    protected override void SetPoints(Vector2 begin, Vector2 end)
    {
        // Both ends use DefaultZValue so the line draws on the same plane as the sprites.
        mLineRenderer.SetPosition(0, MathUtils.MakeVector3(begin, WorldUtilities.DefaultZValue));
        mLineRenderer.SetPosition(1, MathUtils.MakeVector3(end, WorldUtilities.DefaultZValue));
    }

    /// <summary>
    /// Takes care of ending the raycasting with a fade.
    /// </summary>
    /// <param name="localTime">Local time.</param>
    /// <param name="invFadeOut">Inv fade out.</param>
    protected override void FadeOut(float localTime, float invFadeOut)
    {
        // Alpha goes from 1 to 0 as localTime * invFadeOut goes from 0 to 1. For example, a 0.5 s
        // fade at localTime 0.25 gives alpha 0.5. Reading .material gives this renderer its own
        // material instance.
        mLineRenderer.material.color = new Color(1.0f, 1.0f, 1.0f, Mathf.Lerp(1.0f, 0.0f, localTime * invFadeOut));
    }
}
