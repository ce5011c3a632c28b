using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Base class for all the projectiles, making it easy to initialize members and adding the EndOfLife event handler.
/// </summary>
public class ProjectileBehaviour : SimpleDamageGiverBehaviour, IPoolable
{
    /// <summary>
    /// The audio clips to play when instantiating the projectile.
    /// </summary>
    public AudioClip AtStart;

    /// <summary>
    /// For the audio, specify the mixer group.
    /// </summary>
    public AudioMixerGroup MixerGroup;
    
    protected AudioSource mAudioAtStart;

    /// <summary>
    /// Invoked when the lifetime of this game object comes to an end.
    /// </summary>
    public event EventHandler<GameEventArgs> EndOfLife;
    
    protected virtual void Awake()
    {
        // The start sound source is made once here and replayed on every enable, which suits
        // pooled reuse.
        mAudioAtStart = gameObject.WireUpAudio(MixerGroup, AtStart, true, false, false, 1f, 1f);
    }

    protected virtual void OnEnable()
    {
        if (mAudioAtStart != null)
        {
            mAudioAtStart.enabled = true;
            mAudioAtStart.Play();
        }
    }

    /// <summary>
    /// Hit the <see cref="EndOfLife"/> event handler with the seconds specified.
    /// </summary>
    /// <param name="seconds">The seconds to wait for before hitting the event.</param>
    /// <remarks>We need to explicitly call the function from subclasses.</remarks>
    protected IEnumerator CallEndOfLife(float seconds = 0f)
    {
        // Counts down with frame time, so a wait of 0 fires on the first step without yielding.
        while (seconds > 0f)
        {
            seconds -= Time.deltaTime;
            yield return null;
        }

        // With no EndOfLife listener the projectile destroys itself; a listener takes over its
        // disposal.
        if (EndOfLife != null)
            EndOfLife(this, new GameEventArgs(gameObject));
        else
            Destroy(gameObject);
    }

    /// <summary>
    /// Hook for pooled reuse; subclasses reset per-shot state here.
    /// </summary>
    public virtual void Recycle ()
	{
	}
}
