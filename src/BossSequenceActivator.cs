using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Boss sequence activator.
/// </summary>
public class BossSequenceActivator : MonoBehaviour
{
    #region Public Data

    /// <summary>
    /// The on boss cinematics start.
    /// </summary>
    public UnityEvent OnTrigger;
    #endregion
    #region Private Data
    // Destroy waits for the end of the frame, so another collider of the player entering in the
    // same step must not fire the event again.
    bool mTriggered;
    #endregion
    #region Protected Member Methods
    /// <summary>
    /// Raises the trigger enter 2 d event.
    /// </summary>
    /// <param name="coll">Coll.</param>
    private void OnTriggerEnter2D(Collider2D coll)
    {
        // Only objects listed in the game manager's Players array fire the event; other colliders
        // pass through.
        if(!mTriggered && System.Array.IndexOf(Manager<GameManager>.Instance.Players, coll.gameObject) != -1)
        {
            mTriggered = true;
            OnTrigger.Invoke();
            // The trigger is destroyed after the first player enters, so the boss sequence starts
            // only once.
            Destroy(gameObject);
        }
    }
    #endregion
}
