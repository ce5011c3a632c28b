using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The sludge emerging from the Poisoned Barrels on defeat.
/// </summary>
[RequireComponent(typeof(Collider2D))]
public class PoisonSludgeBehaviour : SimpleDamageGiverBehaviour, IPoolable
{
    /// <summary>
    /// How long the sludge lasts.
    /// </summary>
    public float Lifetime = 5.0f;
    /// <summary>
    /// Represent the rate at which the sludge attacks.
    /// </summary>
    public float AttackRate = 0.1f;

    /// <summary>
    /// Shared by all sludge instances, so one target takes at most one sludge hit per frame however
    /// many sludges overlap it. Every instance's Update clears it.
    /// </summary>
    static List<int> sResolvers = new List<int>();
    float mLastAttack = float.NegativeInfinity;

    /// <summary>
    /// Occurs when end of life.
    /// </summary>
    public event System.EventHandler<GameEventArgs> EndOfLife;

    /// <summary>
    /// Tells the object to reset to release it to the pool.
    /// </summary>
    public void Recycle()
    {
    }

    /// <summary>
    /// Raises the Awake event.
    /// </summary>
    void Awake()
    {
    }

    /// <summary>
    /// Raises the OnEnable event.
    /// </summary>
    void OnEnable()
    {
        // The lifetime restarts on every enable, including reuse from a pool.
        StartCoroutine(EndOfLifeAfterLifetime());
    }

    /// <summary>
    /// Waits for a while and notifies event listeners that the end of life of this instance has ocurred.
    /// </summary>
    /// <returns>An ienumerator to be used while waiting.</returns>
    IEnumerator EndOfLifeAfterLifetime()
    {
        yield return new WaitForSeconds(Lifetime);

        // If we are pooling this, inform the listeners so that they let it go
        if(EndOfLife != null)
        {
            EndOfLife(this, new GameEventArgs(this.gameObject));
        }
        // Otherwise, destroy it
        else
        {
            Destroy(this.gameObject);
        }
    }
        
    /// <summary>
    /// Raises the OnTriggerStay2D event.
    /// </summary>
    /// <param name="coll">Collider that entered the trigger.</param>
    void OnTriggerStay2D(Collider2D coll)
    {
        // If it's a friend...
        if(gameObject.layer == coll.gameObject.layer)
        {
            return;
        }
        // With an AttackRate of 0.1, one sludge attacks at most 10 times per second. The timer is
        // per instance.
        if(Time.time - mLastAttack >= AttackRate)
        {
            mLastAttack = Time.time;
            var damageResolver = coll.gameObject.GetComponent<IDamageResolver>();
            if(damageResolver != null && !sResolvers.Contains(coll.gameObject.GetInstanceID()))
            {
                Debug.LogFormat("{0} will do damage to {1}", gameObject, coll.gameObject);
                damageResolver.TakeDamageFrom(this);
                sResolvers.Add(coll.gameObject.GetInstanceID());
            }
        }
    }

    void Update()
    {
        sResolvers.Clear();
    }
}
