using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class PoolableLifetimeBehaviour : MonoBehaviour, IPoolable
{
    /// <summary>
    /// Seconds from enable until EndOfLife is raised.
    /// </summary>
    public float Lifetime = 5.0f;
    protected float mLocalStart;

    /// <summary>
    /// Occurs when end of life.
    /// </summary>
    public event System.EventHandler<GameEventArgs> EndOfLife;

    /// <summary>
    /// Tells the object to reset to release it to the pool.
    /// </summary>
    public virtual void Recycle()
    {
    }

    protected virtual void OnEnable()
    {
        // Restarts the lifetime on each reuse from the pool.
        mLocalStart = Time.time;
    }

    protected void OnEndOfLife()
    {
        // Expects a pool to have subscribed before the lifetime runs out.
        EndOfLife(this, new GameEventArgs(this.gameObject));
    }

    protected virtual void Update()
    {
        // Keeps raising EndOfLife every frame until the object is disabled.
        if(Time.time - mLocalStart >= Lifetime)
        {
            OnEndOfLife();
        }
    }
}
