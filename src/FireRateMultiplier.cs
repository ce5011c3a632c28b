using UnityEngine;

/// <summary>
/// The behaviour for the Fire Rate Multiplier Item.
/// </summary>
public class FireRateMultiplier : ItemBehaviour {

    /// <summary>
    /// The Multiplier by wich the Fire Rate will be multiplied.
    /// </summary>
    [Tooltip("Fire rate multipication factor")]
    public float Multiplier;

    /// <summary>
    /// Overload resolution picks the ConsumeItem overload for this item type.
    /// </summary>
    protected override bool Pass(ItemConsumer consumer) {
        return consumer.ConsumeItem(this);
    }

}
