/*
 * Drives keyboard selection across the Button components found under this object. The chosen index
 * lives in mCurrentlySelected and is re-selected whenever the object is re-enabled. Awake creates
 * three audio sources and Start collects the buttons. Update then polls input each frame,
 * comparing the raw vertical axis with last frame's value so that a held key moves only one step.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Keyboard menu over the child buttons. The vertical axis moves the selection with wraparound,
/// Fire1 invokes the selected button, and Cancel plays a sound and invokes OnCancel.
/// </summary>
public class MenuBehaviour : MonoBehaviour
{
    public UnityEvent OnCancel;
    public AudioClip WhenSelectionChange;
    public AudioClip WhenSubmit;
    public AudioClip WhenCancel;
    public AudioMixerGroup MixerGroup;

    private Button[] mButtons;
    private int mCurrentlySelected;
    private float mPrevVertical;
    private AudioSource mSelectionChangeAudio;
    private AudioSource mSubmitAudio;
    private AudioSource mCancelAudio;

    void Awake()
    {
        mSelectionChangeAudio = gameObject.WireUpAudio(MixerGroup, WhenSelectionChange);
        mSubmitAudio = gameObject.WireUpAudio(MixerGroup, WhenSubmit);
        mCancelAudio = gameObject.WireUpAudio(MixerGroup, WhenCancel);
        // Doppler and spatial blend are zeroed so menu sounds play as flat 2D audio, wherever the
        // menu sits in the scene.
        if(mSelectionChangeAudio)
        {
            mSelectionChangeAudio.dopplerLevel = 0.0f;
            mSelectionChangeAudio.spatialBlend = 0.0f;
        }
        if(mSubmitAudio)
        {
            mSubmitAudio.dopplerLevel = 0.0f;
            mSubmitAudio.spatialBlend = 0.0f;
        }
        if(mCancelAudio)
        {
            mCancelAudio.dopplerLevel = 0.0f;
            mCancelAudio.spatialBlend = 0.0f;
        }
    }

    void Start()
    {
        mButtons = GetComponentsInChildren<Button>();
        // mCurrentlySelected is still 0 here, so the first button found gets the initial focus.
        mButtons[mCurrentlySelected].Select();
        Debug.LogFormat("List of all buttons, sorted by index: {0}", mButtons);
    }

    void OnEnable()
    {
        // OnEnable can run before Start has filled mButtons, so it waits until the array exists.
        if(mButtons == null)
        {
            return;
        }
        mButtons[mCurrentlySelected].Select();
    }

    void OnDisable()
    {
        if(mButtons == null)
        {
            return;
        }
    }

    void Update()
    {
        if(mButtons == null)
        {
            return;
        }
        float current = Input.GetAxisRaw("Vertical");
        // Only the change into a full up press counts. Holding the axis at 1 keeps mPrevVertical
        // at 1, so no further steps happen until it is released.
        if(current == 1.0f && mPrevVertical != 1.0f)
        {
            mCurrentlySelected--;
            // Up lowers the index and wraps. For example, with 3 buttons, index 0 goes to 2.
            if(mCurrentlySelected < 0)
            {
                mCurrentlySelected = mButtons.Length - 1;
            }
            mButtons[mCurrentlySelected].Select();
            if(mSelectionChangeAudio)
            {
                mSelectionChangeAudio.Play();
            }
            Debug.LogFormat("Up button pressed. Currently selected is {0} (index {1})", mButtons[mCurrentlySelected].name,
                mCurrentlySelected);
        }
        else if(current == -1.0f && mPrevVertical != -1.0f)
        {
            mCurrentlySelected++;
            // Down raises the index and wraps. For example, with 3 buttons, index 2 goes to 0.
            if(mCurrentlySelected >= mButtons.Length)
            {
                mCurrentlySelected = 0;
            }
            mButtons[mCurrentlySelected].Select();
            if(mSelectionChangeAudio)
            {
                mSelectionChangeAudio.Play();
            }
            Debug.LogFormat("Down button pressed. Currently selected is {0} (index {1})", mButtons[mCurrentlySelected].name,
                mCurrentlySelected);
        }
        if(Input.GetButtonDown("Fire1"))
        {
            Debug.LogFormat("Fire button pressed. Invoking onClick event of button {0} (index {1})", mButtons[mCurrentlySelected].name, mCurrentlySelected);
            if(mSubmitAudio)
            {
                mSubmitAudio.Play();
            }
            // The button's onClick is invoked directly instead of relying on the UI system's
            // submit handling.
            mButtons[mCurrentlySelected].onClick.Invoke();
        }
        if(Input.GetButtonDown("Cancel"))
        {
            if(mCancelAudio)
            {
                mCancelAudio.Play();
            }
            OnCancel.Invoke();
        }
        // This is stored last so the next frame compares against this frame's axis value.
        mPrevVertical = current;
    }
}
