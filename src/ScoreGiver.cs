using UnityEngine;

/// <summary>
/// Non-modifiable entity that can give points to whom <see cref="ScoreConsumer.Consume(ScoreGiver)">consumes</see> itself.
/// </summary>
public class ScoreGiver : MonoBehaviour
{
    [SerializeField()]
    private int mScore;

    public int Score
    {
        get { return mScore; }
        private set { mScore = value; }
    }

    private void Awake()
    {
        // IDamageResolver is already handling... damage giving!
        IDamageResolver resolver = GetComponent<IDamageResolver>();
        if (resolver == null)
            return;

        // Points go to the owner of the last damage giver, so a projectile's shooter gets the
        // score.
        resolver.Died += (sender, e) =>
        {
            // The killer IDamageGiver...
            IDamageGiver killer = e.LastDamageGiver;
            if (killer == null)
            {
                // Deaths without a known killer, owner or consumer give no points.
                print("damagegiver is null");
                return;
            }

            // The killer behaviour...
            GameObject owner = killer.GetOwner();
            if (owner == null)
            {
                print("owner is null");
                return;
            }

            // ... and the consumer.
            ScoreConsumer consumer = owner.GetComponent<ScoreConsumer>();
            if (consumer == null)
            {
                print("consumer is null (owner is " + owner + ")");
                return;
            }

            consumer.Consume(this);
        };
    }
}
