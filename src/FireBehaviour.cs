/*
 * A projectile that damages and pushes colliders for as long as they stay inside its trigger,
 * rather than once on entry. Colliders on the owner's layer are ignored.
 */
using UnityEngine;
using System.Collections;

public class FireBehaviour : PhysicalProjectileBehaviour
{
    IEnumerator mRoutine;
    public float Force = 10000.0f;

    /// <summary>
    /// This empty override replaces the base class's entry handling, so contact effects come only
    /// from OnTriggerStay2D.
    /// </summary>
    protected override void OnTriggerEnter2D(Collider2D coll)
    {
    }

    void OnTriggerStay2D(Collider2D coll)
    {
        if(coll.gameObject.layer == GetOwner().layer)
        {
            return;
        }
        var damage = coll.gameObject.GetComponent<IDamageResolver>();
        if(damage != null)
        {
            damage.TakeDamageFrom(this);
        }
        var body = coll.gameObject.GetComponent<Rigidbody2D>();
        if(body != null)
        {
            // The force is added on every stay callback, so the push lasts as long as the overlap
            // does.
            body.AddForce(transform.right * Force, ForceMode2D.Force);
        }
    }
}
