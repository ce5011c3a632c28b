using UnityEngine;

/// <summary>
/// The behaviour for the Health Item.
/// </summary>
public class HealthItem : ItemBehaviour {

    /// <summary>
    /// The amount of HP the player will receive after
    /// colliding with this.
    /// </summary>
    [Tooltip("Amount of HP added")]
    public int HP;

    /// <summary>
    /// Picks the HealthItem overload, which always accepts the item.
    /// </summary>
    protected override bool Pass(ItemConsumer consumer) {
        return consumer.ConsumeItem(this);
    }

}
