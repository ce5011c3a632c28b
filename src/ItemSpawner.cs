using UnityEngine;

public class ItemSpawner : MonoBehaviour {

    /// <summary>
    /// The object which should be respawned.
    /// </summary>
    public GameObject Prefab;

    /// <summary>
    /// The object stemming from the prefab; basically
    /// a clone of it.
    /// </summary>
    private GameObject mActiveObject;

    /// <summary>
    /// The player. We need to check if we pick up the
    /// item; e.g. we need to check if we pick it up
    /// (and respawn) or if the player is respawning. 
    /// </summary>
    private GameObject mPlayer;


    void Awake() {
    }

    private void Start()
    {
        mActiveObject = Instantiate<GameObject>(Prefab, transform.position, transform.rotation);
        // Only the first player is tracked for pickups and respawns.
        mPlayer = Manager<GameManager>.Instance.Players[0];

        IDamageResolver resolver = mPlayer.GetComponent<IDamageResolver>();
        ItemConsumer consumer = mPlayer.GetComponent<ItemConsumer>();

        if (resolver != null)
        {
            resolver.Respawned += RespawnItem;
        }

        if (consumer)
        {
            consumer.OnConsumed.AddListener(ConsumedHandler);
        }
    }

    private void ConsumedHandler(ItemConsumer consumer, ItemBehaviour item)
    {
        // Only the clone from this spawner, picked up by the tracked player, clears the reference,
        // so a new one can appear on respawn.
        if (mPlayer == consumer.gameObject && item.gameObject == mActiveObject)
        {
            // we only set the reference to null, but we don't delete the thing.
            mActiveObject = null;
        }
    }

    private void RespawnItem(object sender, PositionEventArgs e)
    {
        // A new clone appears only if none is tracked or the tracked one is destroyed, so an
        // untaken item is never duplicated.
        if (!mActiveObject)
        {
            mActiveObject = Instantiate<GameObject>(Prefab, transform.position, transform.rotation);
        }
    }
}
