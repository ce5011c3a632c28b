using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Control the state of progress in the games.
/// 
/// Saving and loading are done by the SerializationManager.
/// </summary>
public class ProgressManager : Manager<ProgressManager>
{
    /// <summary>
    /// Called when created.
    /// </summary>
    void Awake()
    {
        // If the instance already exists, stop right there.
        if (InstanceAlreadyExists())
            return;
    }

    /// <summary>
    /// Save the game state to a file.
    /// </summary>
    public void Save()
    {
        Manager<SerializationManager>.Instance.SaveState();
    }

    /// <summary>
    /// Load the game state from a file.
    /// </summary>
    public void Load()
    {
        Manager<SerializationManager>.Instance.LoadState();
    }
}
