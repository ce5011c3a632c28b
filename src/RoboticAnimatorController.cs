using System.Collections;
using UnityEngine;

/// <summary>
/// A animator controller for all robotic enemies due to similar animations and logic.
/// </summary>
[RequireComponent(typeof(HumanoidMovementBehaviour))]
public class RoboticAnimatorController : OrientableGroundedAnimatorController
{
    #region Protected Data

    /// <summary>
    /// Have we already set the timeout for the new orientation? If so, don't re-set it. Otherwise
    /// we will orient this every frame.
    /// </summary>
    private bool mAlreadyTurning;
    #endregion
    #region Protected Member Methods
    protected override void Awake()
    {
        base.Awake();

        // The move state behaviour drives movement through this component, so it is wired here
        // once the base Awake has cached the animator.
        mAnim.GetBehaviour<MoveStateBehaviour>().MovementInterface = GetComponent<HumanoidMovementBehaviour>();
    }
    #endregion
    #region Public Member Properties
    /// <summary>
    /// Gets or sets whether this state should be left, i.e. when [PleaseAttack].
    /// </summary>
    /// <value><c>true</c> if [please attack]; otherwise, <c>false</c>.</value>
    public bool PleaseAttack
    {
        get { return mAnim.GetBool(AnimatorParameterNames.PleaseAttack); }
        set { mAnim.SetBool(AnimatorParameterNames.PleaseAttack, value); }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is attacking.
    /// </summary>
    /// <value><c>true</c> if this instance is attacking; otherwise, <c>false</c>.</value>
    public bool IsAttacking
    {
        get { return mAnim.GetBool(AnimatorParameterNames.IsAttacking); }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is idle.
    /// </summary>
    /// <value><c>true</c> if this instance is idle; otherwise, <c>false</c>.</value>
    public bool IsIdle
    {
        get { return mAnim.GetBool(AnimatorParameterNames.IsIdle); }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is running.
    /// </summary>
    /// <value><c>true</c> if this instance is running; otherwise, <c>false</c>.</value>
    public bool IsRunning
    {
        get { return mAnim.GetBool(AnimatorParameterNames.IsRunning); }
    }
    #endregion
    #region Public Member Methods
    /// <summary>
    /// Pleases to die. Or you just make the whole world become stone. Your choice.
    /// </summary>
    public void PleaseDie()
    {
        mAnim.SetTrigger(AnimatorParameterNames.PleaseDie);
    }

    /// <summary>
    /// Sets the orientation. Override to handle cases where we're turning on a case by case basis.
    /// For example, when we're attacking, we probably shouldn't be turning right away because that
    /// would look strange. We should let the attacking animation play first and then turn.
    /// </summary>
    /// <param name="value"></param>
    protected override void SetOrientation(float value)
    {
        // Let the attack play
        if (IsAttacking)
        {
            // If we've already set the timeout for the attack, don't do it again.
            if(mAlreadyTurning)
            {
                // The first requested orientation wins; later requests made during the same attack
                // are dropped rather than queued.
                return;
            }

            // Otherwise set a time out on a coroutine. Wait for the rest of the current animation.
            AnimatorStateInfo info = mAnim.GetCurrentAnimatorStateInfo(0);
            // Time left in the current loop of the state: normalizedTime keeps counting past 1 on
            // looping states, so only its fractional part matters. With a 2 s clip at 1.25, this
            // waits 2 * 0.75 = 1.5 s.
            float seconds = info.length * (1.0f - MathUtils.FractionalPart(info.normalizedTime));

            // Will automatically die when the animation state ends.
            StartCoroutine(WaitForAttackAnimationThenChangeOrientation(value, seconds));
        }
        else
        {
            // Outside of attacks the orientation is applied immediately.
            base.SetOrientation(value);
        }
    }

    /// <summary>
    /// Attack animations should not change the direction until the attack is over.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="seconds"></param>
    /// <returns></returns>
    private IEnumerator WaitForAttackAnimationThenChangeOrientation(float value, float seconds)
    {
        // Set before the first yield so that calls to SetOrientation during the wait return early
        // instead of starting more coroutines.
        mAlreadyTurning = true;
        while(seconds >= 0)
        {
            // Yields the remaining time each frame. The loop runs until the count drops below
            // zero, so the turn can land one frame after the attack ends.
            yield return seconds -= Time.deltaTime;
        }

        // No longer
        base.SetOrientation(value);
        // Cleared after the turn is applied, or in OnDisable when the object is disabled mid-wait.
        mAlreadyTurning = false;
    }

    void OnDisable()
    {
        // A disable stops the waiting coroutine, so its turn will not come.
        mAlreadyTurning = false;
    }

    /// <summary>
    /// Allows you to add a handler to an animation event dispatcher that hooks into the state enter event.
    /// This makes a pretty bad assumption that there is one dispatcher of that type hooked to the
    /// current state. If it can't find a behaviour, it fails with false.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="func"></param>
    public bool AddHandlerEnter<T>(System.EventHandler<StateEventArgs> func) where T : EventedStateBehaviour
    {
        // GetBehaviour returns only the first matching state behaviour on the animator, so with
        // several of type T only that one gets the handler.
        T t = mAnim.GetBehaviour<T>();
        if (t != null)
        {
            t.StateEnter += func;
            return true;
        }

        // A false result means the animator has no behaviour of type T; the handler was not
        // attached.
        return false;
    }

    /// <summary>
    /// Allows you to add a handler to an animation event dispatcher that hooks into the state exit event.
    /// This makes a pretty bad assumption that there is one dispatcher of that type hooked to the
    /// current state. If it can't find a behaviour, it fails with false.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="func"></param>
    public bool AddHandlerExit<T>(System.EventHandler<StateEventArgs> func) where T : EventedStateBehaviour
    {
        T t = mAnim.GetBehaviour<T>();
        if (t != null)
        {
            t.StateExit += func;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Allows you to add a handler to an animation event dispatcher that hooks into the state update event.
    /// This makes a pretty bad assumption that there is one dispatcher of that type hooked to the
    /// current state. If it can't find a behaviour, it fails with false.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="func"></param>
    public bool AddHandlerUpdate<T>(System.EventHandler<StateEventArgs> func) where T : EventedStateBehaviour
    {
        T t = mAnim.GetBehaviour<T>();
        if (t != null)
        {
            t.StateUpdate += func;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Allows you to remove a handler from an animation event dispatcher that hooks into the state enter event.
    /// This makes a pretty bad assumption that there is one dispatcher of that type hooked to the
    /// current state.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="func"></param>
    public void RemoveHandlerEnter<T>(System.EventHandler<StateEventArgs> func) where T: EventedStateBehaviour
    {
        // Removing a handler is silent when the behaviour is absent, so calls can be paired with
        // the Add calls without checking their result.
        T t = mAnim.GetBehaviour<T>();
        if (t != null)
        {
            t.StateEnter -= func;
        }
    }

    /// <summary>
    /// Allows you to remove a handler from an animation event dispatcher that hooks into the state exit event.
    /// This makes a pretty bad assumption that there is one dispatcher of that type hooked to the
    /// current state.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="func"></param>
    public void RemoveHandlerExit<T>(System.EventHandler<StateEventArgs> func) where T : EventedStateBehaviour
    {
        T t = mAnim.GetBehaviour<T>();
        if (t != null)
        {
            t.StateExit -= func;
        }
    }

    /// <summary>
    /// Allows you to remove a handler from an animation event dispatcher that hooks into the state update event.
    /// This makes a pretty bad assumption that there is one dispatcher of that type hooked to the
    /// current state.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="func"></param>
    public void RemoveHandlerUpdate<T>(System.EventHandler<StateEventArgs> func) where T : EventedStateBehaviour
    {
        T t = mAnim.GetBehaviour<T>();
        if (t != null)
        {
            t.StateUpdate -= func;
        }
    }
    #endregion
}
