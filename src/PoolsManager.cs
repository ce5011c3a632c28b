using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages instances.
/// 
/// This is where the magic comes from.
/// </summary>
public class PoolsManager : Manager<PoolsManager>
{
    /// <summary>
    /// The various poolable prefabs available.
    /// </summary>
    [Tooltip("The various poolable prefabs available.")]
    Dictionary<int, Queue<GameObject>> mPools = new Dictionary<int, Queue<GameObject>>();

    /// <summary>
    /// Called when created.
    /// </summary>
    public void Awake()
    {
        // If the instance already exists, stop right there.
        if (InstanceAlreadyExists())
            return;
    }
    
    /// <summary>
    /// Spawn the given prefab at given location and orientation.
    /// </summary>
    /// <param name="prefab"></param>
    /// <param name="position"></param>
    /// <param name="rotation"></param>
    /// <returns></returns>
    public void InstantiateAndForget(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        // Get an instance from the pools.
        var instance = Instantiate(prefab, position, rotation);

        // Enable it, we're done.
        instance.SetActive(true);
    }
    
    /// <summary>
    /// Spawn the given prefab at given transform's location and orientation.
    /// </summary>
    /// <param name="prefab"></param>
    /// <param name="trans"></param>
    /// <returns></returns>
    public void InstantiateAndForget(GameObject prefab, Transform trans)
    {
        InstantiateAndForget(prefab, trans.position, trans.rotation);
    }

    /// <summary>
    /// Instantiate and return the raw, unparented prefab instance.
    /// </summary>
    /// <param name="prefab"></param>
    /// <param name="trans"></param>
    /// <returns></returns>
    public GameObject Instantiate(GameObject prefab, Transform trans)
    {
        return Instantiate(prefab, trans.position, trans.rotation);
    }

    /// <summary>
    /// Spawn the given prefab at given location and orientation and return the 
    /// spawned instance.
    /// </summary>
    /// <param name="prefab"></param>
    /// <param name="position"></param>
    /// <param name="rotation"></param>
    /// <returns></returns>
    public GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        // Get the IPoolable behaviour.
        var poolableBehaviour = prefab.GetComponent<IPoolable>();
        // Prefabs without an IPoolable component bypass the pools entirely and are never recycled.
        if (poolableBehaviour == null)
        {
            return Object.Instantiate(prefab, position, rotation);
        }

        // Register this prefab if theere is no pool for it yet.
        Register(prefab);

        // Register above guarantees the key exists, so pool is never null here.
        Queue<GameObject> pool;
        mPools.TryGetValue(prefab.GetInstanceID(), out pool);

        // If pool is empty, instantiate a new one.
        GameObject instance;
        // Only freshly created instances get the EndOfLife handler; recycled ones keep the one
        // attached on creation, so it is subscribed once per instance.
        if (pool.Count == 0)
        {
            instance = Object.Instantiate(prefab, position, rotation);

            poolableBehaviour = instance.GetComponent<IPoolable>();

            // The handler captures the prefab, not the instance, so every copy returns to the
            // queue keyed by the prefab's instance id.
            poolableBehaviour.EndOfLife += (sender, gameEvents) =>
            {
                EndOfLifeHandler(gameEvents.gameObject, prefab.GetInstanceID());
            };
        }
        else
        {
            // DequeueNotNull can still return null when every queued entry was destroyed, which
            // the retry below covers.
            instance = pool.DequeueNotNull();
            // WORKAROUND:
            // Test if that's null, which shouldn't happen, but apparently it can happen randomly
            // when the scene gets unloaded at the same time as/or before a destroyOnEOL object recycles.
            if (instance == null) // Another annoying workaround.
            {
                // Discard this dequeue and restart the creation process
                return Instantiate(prefab, position, rotation);
            }
            poolableBehaviour = instance.GetComponent<IPoolable>();
            // Recycle runs before the transform is reset, so anything it does to position or
            // rotation is overwritten.
            poolableBehaviour.Recycle();
            // Unparenting with worldPositionStays false makes the local position and rotation
            // below equal world ones.
            instance.transform.SetParent(null, false);
            instance.transform.localPosition = position;
            instance.transform.localRotation = rotation;
        }

        return instance;
    }
    
    /// <summary>
    /// Enable auto pooling for the given prefab.
    /// </summary>
    public void Register(GameObject prefab)
    {
        // Pools are keyed by the prefab asset's instance id, never by a spawned copy's id.
        Register(prefab.GetInstanceID());
    }

    /// <summary>
    /// Enable auto pooling for the given instance id.
    /// </summary>
    public void Register(int instanceId)
    {
        if (!mPools.ContainsKey(instanceId))
        {
            mPools.Add(instanceId, new Queue<GameObject>());
        }
    }
    
    /// <summary>
    /// Destroys the pool for the given prefab.
    /// </summary>
    public void ClearPool(GameObject prefab)
    {
        ClearPool(prefab.GetInstanceID());
    }
    
    /// <summary>
    /// Destroys the pool for the given prefab instance id.
    /// </summary>
    public void ClearPool(int instanceId)
    {
        Queue<GameObject> pool;
        if (mPools.TryGetValue(instanceId, out pool))
        {
            while (pool.Count > 0)
            {
                // Only idle, queued objects are destroyed; instances still alive in the scene are
                // untouched and still hold their EndOfLife handler.
                Destroy(pool.Dequeue());
            }
        }
    }
    
    /// <summary>
    /// Destroys all pools.
    /// </summary>
    public void ClearPools()
    {
        foreach (var kvp in mPools)
        {
            var queue = kvp.Value;
            while (queue.Count > 0)
            {
                Destroy(queue.Dequeue());
            }
                
        }
    }
    
    /// <summary>
    /// Reset everything.
    /// </summary>
    public void Clear()
    {
        // Drops the dictionary without destroying queued objects; a later EndOfLifeHandler for a
        // cleared prefab registers its pool again.
        mPools.Clear();
    }

    /// <summary>
    /// Put back into its pool.
    /// </summary>
    void EndOfLifeHandler(
        GameObject instance,
        int prefabid
    ) {
        // Deactivate before enqueueing so a pooled object never runs while it waits for reuse.
        instance.SetActive(false);
        Register(prefabid);
        Queue<GameObject> pool;
        mPools.TryGetValue(prefabid, out pool);
        pool.Enqueue(instance);
    }
}

public static class QueueExtensions
{
    /// <summary>
    /// Skips destroyed entries; throws InvalidOperationException if the queue is empty on entry,
    /// and returns null if only nulls remain.
    /// </summary>
    public static T DequeueNotNull<T>(this Queue<T> queue)
    {
        var item = queue.Dequeue();
        // Unity objects compare equal to null once destroyed, so destroyed instances are skipped
        // too.
        while (item == null && queue.Count > 0)
            item = queue.Dequeue();

        return item;
    }
}
