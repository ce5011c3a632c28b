using UnityEngine;
/// <summary>
/// Defines a simple trigonometric function to calculate moving platform's next position.
/// </summary>
public class SinusoidalMovingPlatformBehaviour : MovingPlatformBehaviour
{
    /// <summary>
    /// The begin offset of the platform.
    /// </summary>
    [Tooltip("The begin offset of the platform.")]
    public Vector2 StartPosition;
    /// <summary>
    /// The end offset of the platform.
    /// </summary>
    [Tooltip("The end offset of the platform.")]
    public Vector2 EndPosition;

    /// <summary>
    /// The angle value of the previous frame to create a continuous, smooth motion.
    /// </summary>
    private float mPrevTheta;

    /// <summary>
    /// Calculate the sinusoidal function to obtain the position of the platform.
    /// </summary>
    /// <returns>A new position inbetween the bounds of <see cref="StartPosition"/> and <see cref="EndPosition"/></returns>
    protected override Vector2 GetPosition()
    {
        // Accumulates frame time so the phase stays continuous.
        float theta = GetDeltaTime() + mPrevTheta;
        mPrevTheta = theta;

        // The theta is 2PI-periodic: one full turn per Period, shifted by TimeOffset of a turn.
        theta *= 2 * Mathf.PI / Period;

        theta += 2 * Mathf.PI * TimeOffset;
        
        // sinusoidal function, scaled/translated to be from [0, 1]
        float t =  0.5f + 0.5f * Mathf.Sin(theta);

        // t maps sine into 0..1, so the platform stays between the two offsets.
        return MathUtils.Mix(StartPosition, EndPosition, t);
    }
}
