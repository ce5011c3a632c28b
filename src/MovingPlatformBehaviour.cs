/*
 * Base for platforms whose position a subclass computes each frame in GetPosition; Update writes
 * it to the transform at the default Z. Objects that collide with the platform are parented to it
 * so they ride along, and are unparented on exit.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public abstract class MovingPlatformBehaviour: MonoBehaviour
{
    [Tooltip("The period of the periodic movement of the platform.")]
    [Range(0.0f, 20.0f)]
    public float Period = 4.0f;
    [Tooltip("The RELATIVE time offset, relative to the Period")]
    [Range(0.0f, 1.0f)]
    public float TimeOffset;

    protected abstract Vector2 GetPosition();
    protected float GetDeltaTime()
    {
        return Time.deltaTime;
    }

    protected virtual void OnMoveInEditModeToggle()
    {
    }

    protected virtual void Awake()
    {
    }

    void Update()
    {
        transform.position = MathUtils.MakeVector3(GetPosition(), WorldUtilities.DefaultZValue);
    }

    void OnCollisionEnter2D(Collision2D info)
    {
        var body = info.gameObject.GetComponent<Rigidbody2D>();
        if(body)
        {
            body.AddForce(Vector2.down, ForceMode2D.Impulse);
        }
        // Passing true keeps the rider's world position when it is reparented; from then on it
        // moves with the platform.
        info.gameObject.transform.SetParent(transform, true);
    }

    void OnCollisionExit2D(Collision2D info)
    {
        info.gameObject.transform.SetParent(null, true);
    }
}
