/*
 * A linear moving platform that destroys its GameObject half a Period after Start.
 */
using UnityEngine;

public class OneTimeLinearPlatform : LinearMovingPlatformBehaviour
{
    void Start()
    {
        Destroy(gameObject, 0.5f * Period);
    }
}
