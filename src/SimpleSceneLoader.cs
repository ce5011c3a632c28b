using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads a scene by its name; meant as a UI event target.
/// </summary>
public class SimpleSceneLoader : MonoBehaviour
{
    public void LoadSceneByName(string sceneName)
    {
        SceneManager.LoadScene(sceneName);
    }
}
