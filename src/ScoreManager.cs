using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Update the score count based on the player's score.
/// </summary>
public class ScoreManager : Manager<ScoreManager>
{
    /// <summary>
    /// Online references.
    /// </summary>
    Text mScoreText;
    /// <summary>
    /// Only the first player's score is shown.
    /// </summary>
    ScoreConsumer mPlayer;

    /// <summary>
    /// The current score being displayed.
    /// </summary>
    float mScore;

    /// <summary>
    /// How fast is the score moving up when it's up?.
    /// </summary>
    public float MoveSpeed = 500f;

    /// <summary>
    /// Allows the game to change the current score abruptly, in the
    /// case of loading a saved game for example.
    /// </summary>
    public void OverrideCurrentScoreWithValue(float value)
    {
        // Snaps the display with no animation; the next Update moves on from this value toward the
        // player's score.
        mScore = value;
    }

    /// <summary>
    /// Called when created.
    /// </summary>
    void Awake()
    {
        // If the instance already exists, stop right there.
        if (InstanceAlreadyExists())
            return;

        mScoreText = GetComponent<Text>();

        // Requires GameManager to have its Players list filled before this Awake runs.
        mPlayer = Manager<GameManager>.Instance.Players[0].
            GetComponent<ScoreConsumer>();
        mScore = mPlayer.Score;
    }

    /// <summary>
    /// Called every frame.
    /// </summary>
    void Update()
    {
        // The display climbs at MoveSpeed points per second; at 500 and 60 fps it moves about 8.3
        // per frame, so a gain of 1000 takes 2 seconds.
        mScore = Mathf.MoveTowards(
            mScore,
            mPlayer.Score,
            MoveSpeed * Time.deltaTime);

        // Truncates toward zero, so 99.9 shows as 99.
        mScoreText.text = ((int) mScore).ToString();
    }
}
