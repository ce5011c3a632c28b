/*
 * Moves a platform back and forth between StartPosition and EndPosition. It accumulates frame time
 * in mPrevTheta and feeds it through a triangle wave, which gives a 0 to 1 mix factor.
 */
using UnityEngine;

public class LinearMovingPlatformBehaviour : MovingPlatformBehaviour
{
    [Tooltip("The begin offset of the platform.")]
    public Vector2 StartPosition;
    [Tooltip("The end offset of the platform.")]
    public Vector2 EndPosition;

    float mPrevTheta;

    protected override Vector2 GetPosition()
    {
        var theta = GetDeltaTime() + mPrevTheta;
        mPrevTheta = theta;
        // TimeOffset is a fraction of Period. After the next line scales by 2/Period, one Period
        // spans two units of theta.
        theta += Period * TimeOffset;
        theta *= 2.0f / Period;
        var wave = 0.5f + 0.5f * MathUtils.TriangleWave(theta - 0.5f);
        return MathUtils.Mix(StartPosition, EndPosition, wave);
    }
}
