/*
 * A per-level singleton that tracks the players, reacts to their deaths and respawns, and moves on
 * to the next scene. Awake finds the objects tagged Player and subscribes to each one's health
 * events. A death slows time, and on the last life it flags game over, shows it on the HUD and
 * turns the camera grayscale. A respawn restores normal time. Start shows the level title,
 * connects every finish trigger to FinishLevel, clears the pools and keeps the HUD lives counter
 * in step with the first player. GoToNextScene loads the next build index and wraps to the first
 * scene after the last one.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class GameManager : Manager<GameManager>
{
    public bool LevelIsFinishing
    {
        get; private set;
    }

    public bool GameIsOver
    {
        get; private set;
    }

    /// <summary>
    /// mPlayerCount counts only players that have a HealthBehaviour. mDeadPlayers goes up on each
    /// death and down on each respawn.
    /// </summary>
    int mPlayerCount = 0;
    int mDeadPlayers = 0;

    HudAnimatorController mHudAnimator = null;
    Text mLivesCount = null;
    CameraFollower mCameraFollower = null;

    public string LevelName;
    public string NextLevelName;

    // This is to be initialized at every level
    public Bounds WorldBounds;

    // Stores all the player references
    public GameObject[] Players;

    /// <summary>
    /// Time.timeScale used while a player is dead. A value of 0.5 runs the game at half speed until
    /// a respawn sets it back to 1.
    /// </summary>
    public float DeathTimeScale = 0.5f;

    void Awake()
    {
        GameIsOver = false;
        // These lines run before the singleton check, so even a duplicate that is about to be
        // destroyed resets the global time scale to 1.
        Time.timeScale = 1.0f;

        if (InstanceAlreadyExists())
        {
            return;
        }

        // The level name comes from this object's name and replaces any value set in the
        // inspector.
        LevelName = gameObject.name;

        // Get initial deep bounds
        WorldBounds.size = new Vector3(WorldBounds.size.x, WorldBounds.size.y, Mathf.Infinity);

        // Infinite depth makes containment in WorldBounds depend only on x and y.
        GameObject hudObject = GameObject.Find("HudCanvas");
        if (hudObject)
        {
            mHudAnimator = hudObject.GetComponent<HudAnimatorController>();
            GameObject livesCountObject = GameObject.Find("LivesCount");
            // A LivesCount object must exist whenever HudCanvas exists.
            mLivesCount = livesCountObject.GetComponent<Text>();
        }

        mCameraFollower = FindObjectOfType<CameraFollower>();
        Players = GameObject.FindGameObjectsWithTag("Player");
        mPlayerCount = 0;
        mDeadPlayers = 0;
        // Players without a HealthBehaviour stay in Players but get no death or respawn handling
        // and are not counted.
        foreach (var player in Players)
        {
            var health = player.GetComponent<HealthBehaviour>();
            if (health != null)
            {
                health.Died += (sender, e) =>
                {
                    // The sender is cast back to read its remaining lives, so the handler expects
                    // a HealthBehaviour.
                    var resolver = sender as HealthBehaviour;
                    Time.timeScale = DeathTimeScale;
                    Debug.LogFormat("Player {0} died at position {1}", e.gameObject, e.position);
                    ++mDeadPlayers;
                    // Only a death that leaves zero lives ends the game. Respawning is switched
                    // off so the player stays dead, and a CameraFollower must exist for the
                    // grayscale effect. Any other death only slows time until Respawned fires.
                    if (resolver.Lives == 0)
                    {
                        resolver.RespawnAfterDeath = false;
                        GameIsOver = true;
                        if (mHudAnimator)
                        {
                            mHudAnimator.GameOver = true;
                        }
                        mCameraFollower.EnableGrayscale();
                    }
                };

                health.Respawned += (sender, e) =>
                {
                    // This restores full speed even if another player is still dead.
                    Time.timeScale = 1.0f;
                    Debug.LogFormat("Player {0} respawned at position {1}", e.gameObject, e.position);
                    --mDeadPlayers;
                };

                ++mPlayerCount;
            }
        }

        // Finish objects are only logged here. Their triggers are connected in Start.
        var finishObjects = GameObject.FindGameObjectsWithTag("Finish");
        foreach (var finishObject in finishObjects)
        {
            var finish = finishObject.GetComponent<FinishBehaviour>();
            if (finish)
                Debug.LogFormat("Found finish: {0}", finish.gameObject);
        }
    }

    void Start()
    {
        GameObject nameObject = GameObject.Find("LevelTitleText");
        if (nameObject)
        {
            var nameText = nameObject.GetComponent<Text>();
            nameText.text = LevelName;
        }

        // Every finish trigger calls FinishLevel, and its LevelIsFinishing guard keeps a second
        // trigger from restarting the HUD animation.
        FinishBehaviour[] finishers = FindObjectsOfType<FinishBehaviour>();
        foreach (var finish in finishers)
        {
            finish.OnPlayerTrigger.AddListener(FinishLevel);
        }

        // Ensure lack of garbage at start
        Manager<PoolsManager>.Instance.Clear();

        // Skip life updater if no player exists somehow
        if (Players.Length == 0)
        {
            return;
        }

        // Retrieve the health component of a player
        GameObject playerObject = Players[0];
        // The counter exists only if HudCanvas and LivesCount were found in Awake. Without it, or
        // without a first player, no counter is set up.
        if (!playerObject || !mLivesCount)
        {
            return;
        }

        var playerHealth = playerObject.GetComponent<HealthBehaviour>();
        if (!playerHealth)
        {
            return;
        }

        // Only the first entry in Players drives the counter. LiveCountUpdater rewrites it from
        // the sender's Lives on every change.
        mLivesCount.text = playerHealth.Lives.ToString();

        // Add a listener to take care of the lives count
        playerHealth.LivesCountChanged += LiveCountUpdater;
    }

    /// <summary>
    /// Senders that are not a HealthBehaviour are ignored. The displayed count is read from the
    /// component itself, not from the event's previous value.
    /// </summary>
    void LiveCountUpdater(object sender, LivesCountChangedEventArg e)
    {
        var resolver = sender as HealthBehaviour;
        if (!resolver)
        {
            return;
        }
        mLivesCount.text = resolver.Lives.ToString();
    }

    /// <summary>
    /// A linear scan by squared 2D distance that ignores z, where ties keep the earlier player.
    /// Example: from (0,0), players at (3,4) and (1,1) give squared distances of 25 and 2, so the
    /// second player is picked. Returns null when Players is empty.
    /// </summary>
    public GameObject GetClosestPlayer(Vector2 position)
    {
        if (Players.Length == 0)
        {
            return null;
        }

        var closestPlayerSoFar = Players[0];
        Vector2 playerPos = closestPlayerSoFar.transform.position;
        for (int i = 1; i < Players.Length; ++i)
        {
            Vector2 otherPlayerPos = Players[i].transform.position;
            if (Vector2.SqrMagnitude(position - otherPlayerPos) < Vector2.SqrMagnitude(position - playerPos))
            {
                closestPlayerSoFar = Players[i];
                playerPos = otherPlayerPos;
            }
        }
        return closestPlayerSoFar;
    }

    public GameObject GetClosestPlayer(Transform trans)
    {
        // The cast drops z so that the Vector2 overload is chosen.
        return GetClosestPlayer((Vector2)trans.position);
    }

    public GameObject GetClosestPlayer(GameObject go)
    {
        return GetClosestPlayer(go.transform);
    }

    /// <summary>
    /// Once LevelIsFinishing is set it stays true for this manager, so later triggers do nothing.
    /// This method only starts the HUD finish animation and does not load a scene.
    /// </summary>
    public void FinishLevel()
    {
        if (LevelIsFinishing)
        {
            return;
        }

        LevelIsFinishing = true;
        mHudAnimator.Finish();
    }

    /// <summary>
    /// Serialization is prepared before the load. Example: in a build with 3 scenes, from index 2
    /// the next index 3 is out of range, so scene 0 is loaded.
    /// </summary>
    public void GoToNextScene()
    {
        Manager<SerializationManager>.Instance.PrepareForSceneTransition();

        int nextLevelIndex = SceneManager.GetActiveScene().buildIndex + 1;
        if (nextLevelIndex >= SceneManager.sceneCountInBuildSettings)
        {
            Debug.LogWarningFormat("{0}: No valid next level specified. Reverting to {1}.", GetType().ToString(), SceneManager.GetSceneAt(0).name);
            SceneManager.LoadScene(0);
            return;
        }
        SceneManager.LoadScene(nextLevelIndex);
    }
}
