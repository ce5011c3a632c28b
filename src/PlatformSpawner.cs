/*
 * Spawns the platform prefab at Begin at SpawnRate per second. Each new OneTimeLinearPlatform gets
 * this spawner's path and timing, so it travels part of its cycle and then destroys itself.
 */
using UnityEngine;

public class PlatformSpawner : MonoBehaviour
{
    public Vector2 Begin;
    public Vector2 End;
    public float SpawnRate;
    public float Period;
    public float TimeOffset;
    public GameObject PlatformPrefab;

    float mLastSpawnTime = float.NegativeInfinity;

    void Awake()
    {
    }

    void Update()
    {
        // For example, SpawnRate 0.5 needs a gap of over 2 seconds between spawns. With SpawnRate
        // 0 the gap is infinite and nothing spawns. Because mLastSpawnTime starts at negative
        // infinity, the first frame spawns at once.
        if(Time.time - mLastSpawnTime > 1.0f / SpawnRate)
        {
            mLastSpawnTime = Time.time;

            // It's ok to use normal instantiation here, surely the prefab is not very expensive
            var go = Instantiate<GameObject>(PlatformPrefab, Begin.AsVector3(WorldUtilities.DefaultZValue), Quaternion.identity);
            var platform = go.GetComponent<OneTimeLinearPlatform>();
            // These fields are set right after Instantiate, before the platform's Start runs, so
            // its destroy timer uses this Period.
            platform.StartPosition = Begin;
            platform.EndPosition = End;
            platform.Period = Period;
            platform.TimeOffset = TimeOffset;
        }
    }
}
