/*
 * Carries player progress across scene loads in two ways: a JSON save file under the persistent
 * data path, and an in-memory copy of score and lives. LoadState reads the file into mLoadedState
 * and loads the saved scene. PrepareForSceneTransition fills mInterSceneData. Each sceneLoaded
 * handler applies its own field to the newly loaded scene and then nulls it, and does nothing
 * while that field is null.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SerializationManager : Manager<SerializationManager>
{
    public string Filename = "PlayerData.binary";

    /// <summary>
    /// Set by LoadState and consumed by OnLevelFinishedLoading; when it is non-null, a loaded save
    /// is still waiting to be applied.
    /// </summary>
    PlayerState mLoadedState;

    InterSceneData mInterSceneData;

    string GetCanonicalFilePath()
    {
        return Path.Combine(Application.persistentDataPath, Filename);
    }

    /// <summary>
    /// Called when created.
    /// </summary>
    void Awake()
    {
        // If the instance already exists, stop right there.
        if (InstanceAlreadyExists())
            return;

        // Keeping this object across loads is what lets the pending states survive until the next
        // scene's sceneLoaded handlers run.
        DontDestroyOnLoad(gameObject);

        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
    }

    void OnEnable()
    {
        // Both handlers run on every sceneLoaded in the order they were subscribed. If both states
        // are pending, the inter-scene score and lives are applied last and win.
        SceneManager.sceneLoaded += OnLevelFinishedLoading;

        SceneManager.sceneLoaded += CheckForInterSceneData;
    }

    void OnDisable()
    {
        SceneManager.sceneLoaded -= CheckForInterSceneData;

        SceneManager.sceneLoaded -= OnLevelFinishedLoading;
    }

    public void PrepareForSceneTransition()
    {
        mInterSceneData = new InterSceneData();
        var playerObject = Manager<GameManager>.Instance.Players[0];
        // Only lives and score are captured for the carry-over.
        mInterSceneData.Lives = playerObject.GetComponent<HealthBehaviour>().Lives;
        mInterSceneData.Score = playerObject.GetComponent<ScoreConsumer>().Score;
    }

    public void SaveState()
    {
        Debug.LogFormat(
            "{0}: Saving state to file {1}",
            GetType().ToString(),
            GetCanonicalFilePath());

        var state = BuildNewPlayerState();
        // JsonUtility writes the public fields of PlayerState, so the file holds JSON text
        // whatever extension Filename has.
        File.WriteAllText(GetCanonicalFilePath(), JsonUtility.ToJson(state));
    }

    PlayerState BuildNewPlayerState()
    {
        var playerState = new PlayerState();

        var playerObject = Manager<GameManager>.Instance.Players[0];

        var damageResolver = playerObject.GetComponent<IDamageResolver>();
        var respawn = damageResolver.GetRespawn();
        playerState.Scene = UnityEngine.SceneManagement.SceneManager.
            GetActiveScene().name;
        // Only the respawn object's name is stored. Loading looks it up again with
        // GameObject.Find, so the name must exist, once, in the saved scene.
        playerState.RespawnPointName = respawn.name;

        var tagListKiller = playerObject.GetComponent<TagListKillerBehaviour>();
        playerState.EnemyKillList = new List<string>();
        // Killed enemies are stored by GameObject name, and loading matches by name, so every
        // enemy sharing a saved name gets disabled.
        foreach (var enemyObject in tagListKiller.KilledTags)
        {
            playerState.EnemyKillList.Add(enemyObject.name);
        }

        playerState.Score = playerObject.GetComponent<ScoreConsumer>().Score;

        playerState.Lives = playerObject.GetComponent<HealthBehaviour>().Lives;

        return playerState;
    }

    public void LoadState()
    {
        Debug.LogFormat(
            "{0}: LoadState method called.",
            GetType().ToString());

        // An ArgumentException, which JsonUtility raises for text it cannot parse, deletes the
        // file; a missing file triggers the scene's NewGameButton instead. Any other exception
        // propagates to the caller.
        try
        {
            var json = File.ReadAllText(GetCanonicalFilePath());
            mLoadedState = JsonUtility.FromJson<PlayerState>(json);
        }
        catch (System.ArgumentException)
        {
            Debug.LogErrorFormat(
                "{0}: The saved data on disk has an older class definition, deleting it now.",
                GetType().ToString());
            try
            {
                // If deletion fails, the error is only logged, and the method still returns
                // without loading anything.
                File.Delete(GetCanonicalFilePath());
            }
            catch (System.Exception)
            {
                Debug.LogErrorFormat(
                    "{0}: Could not delete {1}, please make sure to delete it!",
                    GetType().ToString(),
                    GetCanonicalFilePath());
            }

            return;
        }
        catch (FileNotFoundException)
        {
            Debug.LogFormat(
                "{0}: No save data present, attempting to press the \"New Game\" button in the scene.",
                GetType().ToString());

            var newGameButtonObject = GameObject.Find("NewGameButton");
            if (newGameButtonObject == null)
            {
                Debug.LogErrorFormat(
                    "{0}: No {1} found and no GameObject with name {2} found, so I can't do anything.",
                    GetType().ToString(),
                    Filename,
                    "NewGameButton");
                return;
            }

            var newGameButton = newGameButtonObject.GetComponent<Button>();
            if (newGameButton == null)
            {
                Debug.LogErrorFormat(
                    "{0}: Expected {1} to have a UI.Button component, but it doesn't. So I can't do anything.",
                    GetType().ToString(),
                    "NewGameButton");
                return;
            }

            // This runs the button's listeners just as a click would, so a fresh game can start
            // without any save file.
            newGameButton.onClick.Invoke();

            return;
        }

        Debug.LogFormat(
            "{0}: Loading scene {1}",
            GetType().ToString(),
            mLoadedState.Scene);
        // The loaded state is applied later, by OnLevelFinishedLoading, when sceneLoaded fires for
        // this scene.
        UnityEngine.SceneManagement.SceneManager.LoadScene(mLoadedState.Scene);
    }

    void CheckForInterSceneData(Scene scene, LoadSceneMode mode)
    {
        // Don't load state unless it was set between scenes!
        if (mInterSceneData == null)
            return;

        var playerObject = Manager<GameManager>.Instance.Players[0];

        // Unity's bool test on the object also treats a destroyed object as missing.
        if (playerObject)
        {
            playerObject.GetComponent<HealthBehaviour>().Lives = mInterSceneData.Lives;
            playerObject.GetComponent<ScoreConsumer>().Score = mInterSceneData.Score;
        }

        var scoreManager = FindObjectOfType<ScoreManager>();

        if (scoreManager)
        {
            // Without this, ScoreManager's Update would count the displayed score up from its old
            // value; the override makes the display jump to the new value.
            scoreManager.OverrideCurrentScoreWithValue(mInterSceneData.Score);
        }

        // Clearing this makes the carry-over one-shot, so later loads leave score and lives alone
        // until PrepareForSceneTransition runs again.
        mInterSceneData = null;
    }

    void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
    {
        // Don't load state unless it was loaded from file!
        if (mLoadedState == null)
            return;

        var playerObject = Manager<GameManager>.Instance.Players[0];

        var camera = FindObjectOfType<CameraFollower>();

        // The saved scene needs a GameObject with this name that carries a RespawnBehaviour.
        var respawn = GameObject.Find(mLoadedState.RespawnPointName);

        var healthBehaviour = playerObject.GetComponent<HealthBehaviour>();
        healthBehaviour.SetRespawn(respawn.GetComponent<RespawnBehaviour>());

        // If the player lives in the loaded scene, load their position.
        playerObject.transform.position = respawn.transform.position;

        // Only the player's XY is kept, and Z becomes the default camera depth.
        camera.transform.position = ((Vector2)playerObject.transform.position).
            AsVector3(WorldUtilities.DefaultCameraZValue);

        var tagListKiller = playerObject.GetComponent<TagListKillerBehaviour>();
        // Matching enemies are disabled, not destroyed, and added back to KilledTags, so a later
        // SaveState writes them out again.
        var victims = GameObject.FindGameObjectsWithTag(tagListKiller.Tag);
        foreach (var victim in victims)
        {
            if (mLoadedState.EnemyKillList.Contains(victim.name))
            {
                victim.SetActive(false);
                tagListKiller.KilledTags.Add(victim);
            }
        }

        var scoreConsumer = playerObject.GetComponent<ScoreConsumer>();
        scoreConsumer.Score = mLoadedState.Score;

        var scoreManager = FindObjectOfType<ScoreManager>();

        if (scoreManager)
        {
            scoreManager.OverrideCurrentScoreWithValue(mLoadedState.Score);
        }

        healthBehaviour.Lives = mLoadedState.Lives;

        // Cleared so that later scene loads don't apply this save again.
        mLoadedState = null;
    }

    /// <summary>
    /// Helper class to serialize.
    /// </summary>
    [System.Serializable]
    class SerializableVector3
    {
        public float x;
        public float y;
        public float z;

        public SerializableVector3(Vector3 v)
        {
            x = v.x;
            y = v.y;
            z = v.z;
        }

        public Vector3 AsVector3()
        {
            return new Vector3(x, y, z);
        }
    };

    /// <summary>
    /// The field names are the JSON keys in the file. After a rename, an older file's value for
    /// that field loads as the default.
    /// </summary>
    [System.Serializable]
    class PlayerState
    {
        public string Scene;
        public string RespawnPointName;
        public List<string> EnemyKillList;
        public int Score;
        public int Lives;
    }

    /// <summary>
    /// This only lives in memory and is never written to the file.
    /// </summary>
    class InterSceneData
    {
        public int Score;
        public int Lives;
    }
}
