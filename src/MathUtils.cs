using UnityEngine;

public static class MathUtils
{
    /// <summary>
    /// Returns the fractional part of x
    /// Examples: 
    /// 1.5 => 0.5
    /// 25 => 0
    /// -38.3 => 0.7
    /// </summary>
    /// <param name="x"></param>
    /// <returns></returns>
    public static float FractionalPart(float x)
    {
        // Subtracts the floor, so negative inputs give values from 0 up to 1; e.g. -38.3 gives
        // 0.7.
        return x - Mathf.Floor(x);
    }

    /// <summary>
    /// 
    /// Returns f(x) where f is periodic triangle function with
    /// f(x) = 1 for x % 2 == 0 and -1 for x % 2 == 1
    /// 
    /// </summary>
    /// <param name="x"></param>
    /// <returns></returns>
    public static float TriangleWave(float x)
    {
        // Period 2; x=0 gives 1, x=0.5 gives 0, x=1 gives -1.
        return 1f - 4f * Mathf.Abs(0.5f - FractionalPart(0.5f * x + 0.25f));
    }

    public static Vector3 MakeVector3(Vector2 xy, float z)
    {
        return new Vector3(xy.x, xy.y, z);
    }

    public static Vector3 MakeVector3(this Vector2 xy)
    {
        return new Vector3(xy.x, xy.y, WorldUtilities.DefaultZValue);
    }

    public static Vector3 AsVector3(this Vector2 xy, float z = 0f)
    {
        return new Vector3(xy.x, xy.y, z);
    }

    /* Used for mixing colors and vectors (apparently, Lerp does exactly this, so use
     * Lerp instead)
     * 
     */
    public static Vector2 Mix(Vector2 begin, Vector2 end, float lambda)
    {
        // Unclamped: a lambda outside 0 to 1 extrapolates past either end.
        return Vector2.LerpUnclamped(begin, end, lambda);
    }

    public static Vector3 Mix(Vector3 begin, Vector3 end, float lambda)
    {
        return Vector3.LerpUnclamped(begin, end, lambda);
    }

    /// <summary>
    /// If the transform is to face in the direction passed, rotate it so that it does.
    /// 
    /// This is a re-implementation--convenience method, really--of the Animator flipping.
    /// 
    /// dir should be -1 for left and 1 for right and positive values will be interpreted as 1 and negative values as -1
    /// </summary>
    /// <param name="transform"></param>
    /// <param name="dir"></param>
    public static void TurnToDirection(this Transform transform, float dir)
    {
        // Facing is read from transform.right in world space, while the rotation written below is
        // local.
        bool facingRight = Vector3.Dot(Vector3.right, transform.right) > 0;

        // A dir of 0 changes nothing.
        if (facingRight && dir < 0)
        {
            transform.localRotation = Quaternion.AngleAxis(180, Vector3.up);
        }
        else
        if (!facingRight && dir > 0)
        {
            transform.localRotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// Projects toProject onto the direction of projectTo.
    /// </summary>
    /// <param name="toProject"></param>
    /// <param name="projectTo"></param>
    /// <returns></returns>
    public static Vector2 Project(Vector2 toProject, Vector2 projectTo)
    {
        // projectTo must be non-zero; a zero vector divides by zero and gives NaN.
        float factor = Vector2.Dot(toProject, projectTo) / projectTo.sqrMagnitude;
        return factor * projectTo;
    }

    /// <summary>
    /// Do not use this for addition
    /// 
    /// See http://mathworld.wolfram.com/EquationSolving.html
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <param name="c"></param>
    /// <returns></returns>
    public static float[] SolveQuadratic(float a, float b, float c)
    {
        // A negative discriminant makes Sqrt return NaN, so both roots are NaN; a = 0 divides by
        // zero.
        float diskriminante = b * b - 4 * a * c;

        // For a=1, b=-3, c=2 the roots are 2 and 1, with the larger-sqrt one first.
        float x1 = (-1 * b + Mathf.Sqrt(diskriminante)) / (2 * a);
        float x2 = (-1 * b - Mathf.Sqrt(diskriminante)) / (2 * a);

        float[] arrayRes = new float[2];
        arrayRes[0] = x1;
        arrayRes[1] = x2;
        return arrayRes;
    }

    public static void SolveQuadratic(
        float a,
        float b,
        float c,
        out float x1,
        out float x2
    )
    {
        float diskriminante = b * b - 4 * a * c;

        // Same formula as the array form, so it has the same NaN and divide-by-zero cases.
        x1 = (-1 * b + Mathf.Sqrt(diskriminante)) / (2 * a);
        x2 = (-1 * b - Mathf.Sqrt(diskriminante)) / (2 * a);
    }

    public static float ComputeQuadratic(
        float a,
        float b,
        float c,
        float x
    )
    {
        return a * x * x + b * x + c;
    }

    /// <summary>
    /// Check if the direction is in the closed upper half plane,
    /// assuming the up direction of the plane is in the positive y direction, which
    /// is an assumption we (currently) make every time we use up, down, or forward.
    /// </summary>
    /// <param name="direction"></param>
    /// <returns></returns>
    public static bool InUpperClosedHalfPlane(this Vector2 direction)
    {
        // I hand concrete values as often as possible to give the compiler a chance to compile them away.
        // This might not actually do anything, but what it risks is just wasting few nanoseconds.
        return Vector2.Dot(direction, Vector2.up) >= 0f;

    }
    /// <summary>
    /// Check if the direction is in the open upper half plane,
    /// assuming the up direction is in the positive y direction, which
    /// is an assumption we (currently) make every time we use up, down, or forward.
    /// </summary>
    /// <param name="direction"></param>
    /// <returns></returns>
    public static bool InUpperOpenHalfPlane(this Vector2 direction)
    {
        // Horizontal directions, where y = 0, count as upper only in the closed version.
        return Vector2.Dot(direction, Vector2.up) > 0f;
    }

    public static Vector2 GetOrthogonal(this Vector2 normalizedDirection)
    {
        // Crossing with forward turns the vector a quarter turn clockwise, e.g. (1,0) becomes
        // (0,-1).
        return Vector3.Cross(MakeVector3(normalizedDirection, 0f), Vector3.forward);
    }

    public static Quaternion LookAt(
        Transform myself,
        Vector2 target,
        float speed
    )
    {
        // Draw a circle on paper and a cathetus from its center to the edge and the hypotenuse,
        // then you'll see why it's this formula.
        Vector2 delta = target - (Vector2)myself.position;
        // Atan2 gives the angle from +x toward the target, which becomes a rotation about the z
        // axis.
        float angle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;
        Quaternion newRotation = Quaternion.AngleAxis(angle, Vector3.forward);
        // The result is turned at most speed degrees per second toward the target from the current
        // local rotation; the caller must assign it.
        Quaternion nextRotation = Quaternion.RotateTowards(
            myself.localRotation,
            newRotation,
            speed * Time.deltaTime
        );
        return nextRotation;
    }
}
