/*
 * Moves a platform on a circle of Radius around Center. Frame time accumulates in mPrevTheta and
 * becomes an angle of one full turn per Period. Reverse negates the sine term, so the platform
 * turns the other way.
 */
using UnityEngine;

public class CircularMovingPlatformBehaviour : MovingPlatformBehaviour
{
    [Tooltip("The radius of the circular motion.")]
    public float Radius = 2.0f;
    [Tooltip("Wether to reverse the direction of the circular motion.")]
    public bool Reverse;
    public Vector2 Center;

    float mPrevTheta;

    protected override Vector2 GetPosition()
    {
        var theta = GetDeltaTime() + mPrevTheta;
        mPrevTheta = theta;
        theta *= 2.0f * Mathf.PI / Period;
        // TimeOffset is a fraction of a turn. For example, 0.25 adds PI/2, which starts the
        // platform a quarter circle ahead.
        theta += TimeOffset * 2.0f * Mathf.PI;
        var polar = this.Radius * new Vector2(Mathf.Cos(theta), (Reverse ? -1.0f : 1.0f) * Mathf.Sin(theta));
        return Center + polar;
    }
}
