using System.Collections;
using UnityEngine;
/// <summary>
/// Blink behaviour.
/// </summary>
[RequireComponent(typeof(Renderer))]
public class BlinkBehaviour : MonoBehaviour
{
    #region Protected Data

    /// <summary>
    /// The renderer.
    /// </summary>
    private Renderer mRenderer;

    /// <summary>
    /// Coroutine for blinking color.
    /// </summary>
    private IEnumerator mBlinkColorCoroutine;

    /// <summary>
    /// Coroutine for blinking invisible/visible.
    /// </summary>
    private IEnumerator mInvisibleCoroutine;
    #endregion
    #region Protected Member Methods
    /// <summary>
    /// Sets up some stuff.
    /// </summary>
    private void Awake()
    {
        mRenderer = GetComponent<Renderer>();
    }
    #endregion
    #region Public Member Methods
    /// <summary>
    /// Lets the object blink for the specified amount of seconds with the specified color.
    /// </summary>
    public void Blink(float seconds, Color color)
    {
        if(mBlinkColorCoroutine != null)
        {
            // A new blink restarts the timer. Without stopping the old one, its earlier reset to
            // white would cut the new blink short.
            StopCoroutine(mBlinkColorCoroutine);
        }
        mBlinkColorCoroutine = Blinker(seconds, color);
        StartCoroutine(mBlinkColorCoroutine);
    }

    /// <summary>
    /// Lets the object blink in and out with the specified seconds between.
    /// </summary>
    public void BlinkInvisible(float seconds)
    {
        if(mInvisibleCoroutine != null)
        {
            StopCoroutine(mInvisibleCoroutine);
            // Makes the renderer visible again because the stopped coroutine may have left it
            // hidden.
            mRenderer.enabled = true;
        }

        mInvisibleCoroutine = InvisibleMaker(seconds);
        StartCoroutine(mInvisibleCoroutine);
    }
    #endregion
    #region Private Member Methods

    /// <summary>
    /// The actual blinker.
    /// </summary>
    private IEnumerator Blinker(float seconds, Color color)
    {
        mRenderer.material.color = color;
        yield return new WaitForSeconds(seconds);
        // Resets to white rather than to the colour that was there before, so a material with a
        // non-white tint loses that tint after any blink.
        mRenderer.material.color = Color.white;
    }
    private IEnumerator InvisibleMaker(float seconds)
    {
        while(seconds > 0)
        {
            seconds -= Time.deltaTime;
            // Toggles the renderer every frame, so how fast it flickers depends on the frame rate,
            // not on the seconds value.
            mRenderer.enabled = !mRenderer.enabled;
            yield return null;
        }

        // The object always ends visible, whatever state the last toggle left it in.
        mRenderer.enabled = true;
    }
    #endregion
}
