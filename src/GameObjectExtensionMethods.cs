using UnityEngine;
using UnityEngine.Audio;

public static class GameObjectExtensionMethods
{
    public static AudioSource WireUpAudio(
        this GameObject gameObject,
        AudioMixerGroup mixerGroup,
        AudioClip clip,
        bool enabled = true,
        bool looping = false,
        bool playOnAwake = false,
        float dopplerLevel = 1f,
        float spatialBlend = 1f
    )
    {
        // With no clip no AudioSource is added, so callers must accept null.
        if (clip == null)
        {
            return null;
        }

        var source = gameObject.AddComponent<AudioSource>();
        source.clip = clip;
        source.outputAudioMixerGroup = mixerGroup;
        source.playOnAwake = playOnAwake;
        source.loop = looping;
        source.enabled = enabled;
        source.dopplerLevel = dopplerLevel;
        // Defaults of 1 give full 3D positional sound with normal doppler.
        source.spatialBlend = spatialBlend;
        return source;
    }

    /// <summary>
    /// With recommended true: the recommended settings, an enabled source that is played on demand.
    /// </summary>
    public static AudioSource WireUpAudio(this GameObject gameObject, AudioMixerGroup mixerGroup, AudioClip clip, bool recommended)
    {
        return gameObject.WireUpAudio(mixerGroup, clip, recommended, false, false);
    }

    /// <summary>
    /// Returns the smallest Bounds that contain all Collider2Ds attached to this gameObject
    /// or any children of this gameObject.
    /// </summary>
    public static Bounds ContainingBox(this GameObject go)
    {
        var colliders = go.GetComponentsInChildren<Collider2D>();
        if (colliders.Length == 0)
        {
            // With no colliders the result is a zero-sized box at the object's position.
            return new Bounds(go.transform.position, Vector3.zero);
        }

        return ColliderUtils.ContainingBox(colliders);
    }

    /// <summary>
    /// Computes the squared distance between the gameObject and the nearest point on the box
    /// around its children. 0 if point is inside the box.
    /// </summary>
    public static float SqrDistanceFromContainingBox(this GameObject go, Vector3 point)
    {
        return go.ContainingBox().SqrDistance(point);
    }

    /// <summary>
    /// Computes the distance between the gameObject and the nearest point on the box
    /// around its children. 0 if point is inside the box.
    /// </summary>
    public static float DistanceFromContainingBox(this GameObject go, Vector3 point)
    {
        return Mathf.Sqrt(go.SqrDistanceFromContainingBox(point));
    }
}
