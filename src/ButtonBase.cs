using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Audio;
/// <summary>
/// A button that fires some event when it's stepped on.
/// </summary>
[RequireComponent(typeof(Animator))]
public abstract class ButtonBase : MonoBehaviour, INeedsExplicitCollisionExit
{
    #region Public Data

    /// <summary>
    /// The event when the button goes down.
    /// </summary>
    public UnityEvent OnDown;

    /// <summary>
    /// The event when the button raises.
    /// </summary>
    public UnityEvent OnUp;

    /// <summary>
    /// The pressed audio.
    /// </summary>
    public AudioClip WhenDown;

    /// <summary>
    /// The up audio.
    /// </summary>
    public AudioClip WhenUp;

    /// <summary>
    /// The mixer group for audio.
    /// </summary>
    public AudioMixerGroup MixerGroup;
    #endregion
    #region Protected Data

    /// <summary>
    /// The audio for when the button is pressed.
    /// </summary>
    private AudioSource mAudioWhenDown;

    /// <summary>
    /// The audio for when the button releases.
    /// </summary>
    private AudioSource mAudioWhenUp;

    /// <summary>
    /// The visual animator representing the move down or movie up of the button.
    /// </summary>
    private Animator mAnimator;
    #endregion
    #region Protected Methods

    /// <summary>
    /// Defines the logic that determines if the button is down or not.
    /// </summary>
    /// <returns>True if down.</returns>
    protected abstract bool GetIsPressed();
    #endregion
    #region Public Member Methods

    /// <summary>
    /// Called when the button is explicitly down. Much of the logic that exits this method is
    /// the same as that of HandleEnter, but because we can't simple call OnTriggerEnter2D, we
    /// separated these methods. Design for specific use-cases.
    /// 
    /// This method is callable when we trigger this button via a bubble animation event, etc.
    /// Makes for more control over visuals.
    /// </summary>
    public abstract void PressDownOnceExplicit(GameObject cause);

    /// <summary>
    /// Defines the logic of how to handle an object entering this button. Generally this will be
    /// when running the game. When in the editor, we have to use a separate method due to the
    /// lack of OnEnter event in OnTriggerEnter2D when in editor mode.
    /// </summary>
    /// <param name="go"></param>
    protected abstract void HandleEnter(GameObject go);

    /// <summary>
    /// Defines the logic of how to handle an object exiting this button. Generally this will be
    /// when running the game. When in the editor, we have to use a separate method due to the
    /// lack of OnEnter event in OnTriggerEnter2D when in editor mode.
    /// </summary>
    protected abstract void HandleExit(GameObject go);

    /// <summary>
    /// Determines if the button is pressed or not. Externalizes some internal work to be done in
    /// GetIsPressed.
    /// </summary>
    public bool IsPressed
    {
        get
        {
            return GetIsPressed();
        }
    }

    /// <summary>
    /// Plays the up sound.
    /// </summary>
    public void PlayUpSound()
    {
        if(mAudioWhenUp)
        {
            mAudioWhenUp.Play();
        }
    }

    /// <summary>
    /// Plays the down sound.
    /// </summary>
    public void PlayDownSound()
    {
        if(mAudioWhenDown)
        {
            mAudioWhenDown.Play();
        }
    }
    #endregion
    #region Protected Member Methods

    /// <summary>
    /// Use this for initialization.
    /// </summary>
    private void Awake()
    {
        mAnimator = GetComponent<Animator>();

        mAudioWhenDown = gameObject.WireUpAudio(MixerGroup, WhenDown, true, false, false, 1.0f, 1.0f);
        mAudioWhenUp = gameObject.WireUpAudio(MixerGroup, WhenUp, true, false, false, 1.0f, 1.0f);
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    protected virtual void Update()
    {
        // The press state is read every frame from the subclass, so the animation follows
        // GetIsPressed rather than the trigger events.
        mAnimator.SetBool(mPress, IsPressed);
    }

    /// <summary>
    /// When someone enters this trigger.
    /// </summary>
    /// <param name="collider">Collider.</param>
    private void OnTriggerEnter2D(Collider2D collider)
    {
        // In terms of this project, ignore the poison ball entering and exiting the button.
        if (collider.gameObject.name.Contains("PoisonBall"))
        {
            // Matched on the object's name, so renaming the poison ball object would let it press
            // the button.
            return;
        }

        HandleEnter(collider.gameObject);
    }

    /// <summary>
    /// When someone leaves this trigger.
    /// </summary>
    /// <param name="collider">Collider.</param>
    private void OnTriggerExit2D(Collider2D collider)
    {
        HandleExit(collider.gameObject);
    }

    /// <summary>
    /// Called whenever someone 'exits' the trigger.
    /// </summary>
    /// <param name="collider"></param>
    public void ExplicitCollisionExit(Collider2D collider)
    {
        // Lets other code report an exit that Unity did not send, such as when an object is
        // disabled while still on the button.
        HandleExit(collider.gameObject);
    }

    /// <summary>
    /// Hashed version of "press" for optimization when calling mAnimator.SetBool.
    /// </summary>
    private static readonly int mPress = Animator.StringToHash("press");
    #endregion
}
