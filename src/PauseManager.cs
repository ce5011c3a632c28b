/*
 * The pause menu singleton. The Cancel button toggles pause unless the game is over, and while
 * paused the Vertical axis moves the menu selection and Fire1 presses the selected button. Pausing
 * disables every player's Controller, saves the time scale and sets it to zero, and selects the
 * current button. Resuming restores the controls and the saved time scale. ResumeGame only sets a
 * flag, and the toggle happens on the next Update. Awake needs a HudCanvas object with a
 * HudAnimatorController and the menu buttons as children.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Audio;

public class PauseManager : Manager<PauseManager>
{
    HudAnimatorController mHudAnimator = null;
    float mPrevVertical = 0.0f;
    int mCurrentlySelected = 0;
    Button[] mPauseButtons = null;
    /// <summary>
    /// Saved so that pausing during GameManager's slowed death time returns to that slowed speed
    /// instead of forcing 1.
    /// </summary>
    float mTimescaleBeforePausing = 0.0f;
    /// <summary>
    /// ResumeGame sets this flag. Update turns it into a toggle, and TogglePauseMenu clears it on
    /// the resume path.
    /// </summary>
    bool mDeferredResume = false;

    public AudioClip WhenPausing, WhenUnpausing, WhenSelectionChange;

    public bool GameIsPaused
    {
        get; private set;
    }

    // Editor assigned
    public AudioMixerGroup MixerGroup;
    AudioSource mPausingAudio, mUnpausingAudio, mSelectionChangeAudio;

    void Awake()
    {
        if (InstanceAlreadyExists())
        {
            return;
        }

        var hudCanvas = GameObject.Find("HudCanvas");
        mHudAnimator = hudCanvas.GetComponent<HudAnimatorController>();
        // Button order in the hierarchy sets the menu order, and index 0 is selected first.
        mPauseButtons = hudCanvas.GetComponentsInChildren<Button>();
        mCurrentlySelected = 0;
        GameIsPaused = false;

        // Each clip gets its own AudioSource, and the Play methods below play a source only if it
        // exists.
        mPausingAudio = gameObject.WireUpAudio(MixerGroup, WhenPausing);
        mUnpausingAudio = gameObject.WireUpAudio(MixerGroup, WhenUnpausing);
        mSelectionChangeAudio = gameObject.WireUpAudio(MixerGroup, WhenSelectionChange);
    }

    void Update()
    {
        if (!Manager<GameManager>.Instance.GameIsOver)
        {
            // Update still runs while timeScale is 0, so input is read while paused. Once the game
            // is over, neither Cancel nor a pending resume toggles anything.
            if (Input.GetButtonDown("Cancel") || mDeferredResume)
            {
                TogglePauseMenu();
            }
        }

        // If this frame just paused, menu input is polled in the same frame.
        if (GameIsPaused)
        {
            PollForInput();
        }
    }

    public void TogglePauseMenu()
    {
        // The HUD animator's Pause flag decides the new state, which is its inverse, so this
        // manager and the HUD stay in step.
        GameIsPaused = !mHudAnimator.Pause;
        mHudAnimator.Pause = GameIsPaused;

        if (GameIsPaused)
        {
            SetPlayerControlsInactive();
            // Stop time
            mTimescaleBeforePausing = Time.timeScale;
            Time.timeScale = 0;
            // Reset to avoid continuos upwards scrolling
            mPrevVertical = 0.0f;
            // This reselects the button that was highlighted when the menu was last closed.
            mPauseButtons[mCurrentlySelected].Select();

            Debug.Log("Game is paused.");
        }
        else
        {
            SetPlayerControlsActive();
            // Start time
            Time.timeScale = mTimescaleBeforePausing;
            mDeferredResume = false;

            Debug.Log("Game resumes.");
        }
    }

    /// <summary>
    /// Only Controller components are switched, and players without one are skipped.
    /// </summary>
    void SetPlayerControlsInactive()
    {
        foreach (var player in Manager<GameManager>.Instance.Players)
        {
            var controller = player.GetComponent<Controller>();
            if (controller && controller.enabled)
            {
                controller.enabled = false;
            }
        }
    }

    void SetPlayerControlsActive()
    {
        foreach (var player in Manager<GameManager>.Instance.Players)
        {
            var controller = player.GetComponent<Controller>();
            if (controller && !controller.enabled)
            {
                controller.enabled = true;
            }
        }
    }

    public void PlayPauseSound()
    {
        if (mPausingAudio)
        {
            mPausingAudio.Play();
        }
    }

    public void PlayUnpauseAudio()
    {
        if (mUnpausingAudio)
        {
            mUnpausingAudio.Play();
        }
    }

    public void ResumeGame()
    {
        mDeferredResume = true;
    }

    void PollForInput()
    {
        float vertical = Input.GetAxisRaw("Vertical");
        if (vertical != 0.0f)
        {
            Debug.LogFormat("Vertical pressed: {0}", vertical);
        }

        // The selection moves only on the frame the raw axis first reaches exactly 1 or -1, so
        // holding the input steps once and partial values never move it. Example: with 3 buttons,
        // up from index 0 wraps to 2 and down from 2 wraps to 0.
        if (vertical == 1.0f && mPrevVertical != 1.0f)
        {
            mCurrentlySelected--;
            if (mCurrentlySelected < 0)
            {
                mCurrentlySelected = mPauseButtons.Length - 1;
            }

            mPauseButtons[mCurrentlySelected].Select();

            if (mSelectionChangeAudio)
            {
                mSelectionChangeAudio.Play();
            }

            Debug.LogFormat("Up button pressed. Currently selected is {0}", mPauseButtons[mCurrentlySelected].name);
        }
        else if (vertical == -1.0f && mPrevVertical != -1.0f)
        {
            mCurrentlySelected++;
            if (mCurrentlySelected >= mPauseButtons.Length)
            {
                mCurrentlySelected = 0;
            }
            mPauseButtons[mCurrentlySelected].Select();

            if (mSelectionChangeAudio)
            {
                mSelectionChangeAudio.Play();
            }

            Debug.LogFormat("Down button pressed. Currently selected is {0}", mPauseButtons[mCurrentlySelected].name);
        }

        if (Input.GetButtonDown("Fire1"))
        {
            Debug.LogFormat("Fire button pressed. Invoking onClick event of button {0}", mPauseButtons[mCurrentlySelected].name);
            // Fire1 runs the selected button's onClick listeners directly.
            mPauseButtons[mCurrentlySelected].onClick.Invoke();
        }

        // The stored value is compared next frame for edge detection.
        mPrevVertical = vertical;
    }
}
