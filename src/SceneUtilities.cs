using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

/// <summary>
/// Utilities for building scenes.
/// </summary>
public static class SceneUtilities
{
    /// <summary>
    /// Find the first object with the given tag, and return it's position.
    /// </summary>
    public static Vector3 FindPositionOfTag(string tag)
    {
        // FindFirstWithTagOrThrow throws a UnityException when nothing carries the tag, so this
        // never returns a default position.
        GameObject gameObject = FindFirstWithTagOrThrow(tag);
        return gameObject.transform.position;
    }

    public static Vector3 FindRespawn()
    {
        return FindPositionOfTag("Respawn");
    }

    public static Vector3 FindFinish()
    {
        return FindPositionOfTag("Finish");
    }

    /// <summary>
	/// Find the first object with the given tag, or throw an exception if not found.
	/// </summary>
	public static GameObject FindFirstWithTagOrThrow(string tag)
    {
        // Unity's FindWithTag only finds active objects. An inactive tagged object counts as
        // missing.
        GameObject obj = GameObject.FindWithTag(tag);

        if (!obj)
        {
            throw new UnityException("Could not find GameObject with tag \"" + tag + "\".");
        }

        return obj;
    }

    [Obsolete("Use the GameManager.Instance.Players array.")]
    public static GameObject FindFirstPlayer()
    {
        return FindFirstWithTagOrThrow("Player");
    }

    /// <summary>
    /// Wire up a clip to a new AudioSource in the given AudioMixerGroup.
    /// If the clip is null, no audio source will be created, leaving the object unmodified.
    /// </summary>
    [Obsolete("Use the GameObject.WireUpAudio extension method.")]
    public static AudioSource WireUpAudio(GameObject gameObject, AudioMixerGroup mixerGroup, AudioClip clip, bool enabled, bool looping, bool playOnAwake)
    {
        // A null clip returns null and adds nothing, so callers must check the result before using
        // it.
        if (clip == null)
            return null;

        AudioSource aS = gameObject.AddComponent<AudioSource>();
        aS.clip = clip;
        aS.outputAudioMixerGroup = mixerGroup;

        aS.playOnAwake = playOnAwake;
        aS.loop = looping;
        aS.enabled = enabled;
        // A blend of 1 makes the source fully 3D, so loudness depends on distance to the listener.
        aS.spatialBlend = 1;

        return aS;
    }

    /// <summary>
    /// Creates an instantiation of an explosion at the position of a given transform.
    /// </summary>
    public static void Explode(GameObject explosionPrefab, GameObject owner, Transform transform)
    {
        // Local position and rotation are passed together with the same parent, so the explosion
        // lands at the transform's placement.
        Explode(explosionPrefab, owner, transform.localPosition, transform.localRotation, transform.parent);
    }

    /// <summary>
    /// Creates an instantiation of an explosion.
    /// </summary>
    public static void Explode(GameObject explosionPrefab, GameObject owner, Vector3 localPosition, Quaternion localRotation, Transform parent = null)
    {
        GameObject instance = Manager<PoolsManager>.Instance.Instantiate(explosionPrefab, localPosition, localRotation);
        // Passing false keeps the pooled position and rotation as local values relative to the
        // parent.
        instance.transform.SetParent(parent, false);

        // The prefab must carry a component implementing IHasOwner<GameObject>. Otherwise this is
        // null and SetOwner throws.
        IHasOwner<GameObject> hasOwner = instance.GetComponent<IHasOwner<GameObject>>();
        hasOwner.SetOwner(owner);

        // Activation comes after parenting and SetOwner, so an instance that arrives inactive sees
        // its owner when it enables.
        instance.SetActive(true);
    }

    public static void BlackHole(Transform transform, GameObject blackHolePrefab)
    {
        // The owner is the GameObject of the given transform.
        BlackHole(transform.localPosition, transform.localRotation, transform.parent, transform.gameObject, blackHolePrefab);
    }

    public static void BlackHole(Vector3 position, Quaternion rotation, Transform parent, GameObject owner, GameObject blackHolePrefab)
    {
        GameObject blackHole = Manager<PoolsManager>.Instance.Instantiate(blackHolePrefab, position, rotation);
        blackHole.transform.SetParent(parent, false);

        IHasOwner<GameObject> hasOwner = blackHole.GetComponent<IHasOwner<GameObject>>();
        hasOwner.SetOwner(owner);

        blackHole.SetActive(true);
    }

    public static Collider2D[] GetAllInCircle(Transform transform, float radius, int layerMask)
    {
        // Using DefaultZValue as both minimum and maximum depth limits the search to colliders at
        // z = 1.
        return Physics2D.OverlapCircleAll(
            transform.position, 
            radius, 
            layerMask, 
            WorldUtilities.DefaultZValue, 
            WorldUtilities.DefaultZValue);
    }

    public static Collider2D[] GetAllEnemiesInCircle(Transform transform, float radius)
    {
        // If no "Enemy" layer exists, NameToLayer gives -1, and 1 << -1 selects layer 31.
        int enemyLayerMask = 1 << LayerMask.NameToLayer( "Enemy" );
        return GetAllInCircle( transform, radius, enemyLayerMask );
    }
}
