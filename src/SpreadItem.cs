using UnityEngine;

/// <summary>
/// Handles the bullet spread item.
/// </summary>
public class SpreadItem : ItemBehaviour {
    /// <summary>
    /// Amount of extra bullets created per shot.
    /// </summary>
    public int Count = 2;

    /// <summary>
    /// The amount of time until the effect expires.
    /// </summary>
    public float Lifetime = 5;

    /// <summary>
    /// Determines what should happen if the item is within the realm
    /// of the active items.
    /// </summary>
    protected override bool Pass(ItemConsumer consumer) {
        // SpreadManager is notified only when the consumer accepted the item.
        if (consumer.ConsumeItem(this)) {
            Manager<SpreadManager>.Instance.Notify(this);
            return true;
        }
        return false;
    }
}
