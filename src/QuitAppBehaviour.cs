using UnityEngine;
/// <summary>
/// Very, very primitive Out of Context programming; to be used only for prototyping.
/// </summary>
public class QuitAppBehaviour : MonoBehaviour
{
    /// <summary>
    /// Meant as a UI event target.
    /// </summary>
    public void DoIt()
    {
        Application.Quit();
    }
}
