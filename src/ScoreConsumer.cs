using UnityEngine;

public class ScoreConsumer : MonoBehaviour
{
    public int AddLifeAfter = 2000;

    [SerializeField()]
    private int mScore;
    [SerializeField()]
    [HideInInspector()]
    // Keep track of the score gained without adding a life.
    private int mRemainder;
    private GroundChecker mGroundChecker;
    private HealthBehaviour mHealth;

    public int Score
    {
        get { return mScore; }
        set { mScore = value; }
    }

	private void Awake ()
	{
        // if we're not grounded and neither is the killee, consider this an air kill.
        mGroundChecker = GetComponent<GroundChecker>();
        mHealth = GetComponent<HealthBehaviour>();
	}

	public void Consume(ScoreGiver giver)
    {
        int value = giver.Score;

        GroundChecker killeeGroundChecker = giver.GetComponent<GroundChecker>();

        // Both airborne gives 4x: a 100-point kill becomes 400.
        if (mGroundChecker && !mGroundChecker.IsGrounded && killeeGroundChecker && !killeeGroundChecker.IsGrounded)
        {
            // Two people both jumping is is a lot of fun.
            value *= 4;
        }
        else if ((mGroundChecker && !mGroundChecker.IsGrounded) || (killeeGroundChecker && !killeeGroundChecker.IsGrounded))
        {
            // While one guy alone sure is a lot of skill!
            value *= 2;
        }

        mScore += value;

        // A value of 0 or less for AddLifeAfter, or no HealthBehaviour, turns extra lives off.
        if (mHealth && AddLifeAfter > 0)
        {
            mRemainder += value;
            // One life for each threshold crossed.
            while (mRemainder >= AddLifeAfter)
            {
                // Just in case we've added more than 'Value' points...
                mRemainder -= AddLifeAfter;
                ++mHealth.Lives;
            }
        }
    }
}
