/*
 * Gives an item a chance to drop when this character dies. The item is chosen uniformly, spawned
 * at the death position and thrown upward at a random angle.
 */
using UnityEngine;

[RequireComponent(typeof(IDamageResolver))]
public class ItemDropBehaviour : MonoBehaviour {

    [Tooltip("The item prefabs. Note that this follows a uniform distribution, while the probability" +
        "of spawning follows a Bernoulli distribution.")]
    public GameObject[] ItemPrefabs;

    [Tooltip("The probability that an item will drop.")]
    [Range(0.0f, 1.0f)]
    public float Probability = 0.5f;

    [Tooltip("A bigger angle variance will make items spawn with a more random direction.")]
    [Range(0.0f, 180.0f)]
    public float AngleVariance = 22.5f;

    private void Awake() {
        var resolver = GetComponent<IDamageResolver>();
        resolver.Died += DropItem;
    }

    private void DropItem(object sender, PositionEventArgs args) {
        // The Probability > 0 test stops a drop at probability zero even when Random.value returns
        // exactly 0.
        if (Probability > 0 && Random.value <= Probability) {
            var prefab = ItemPrefabs[Random.Range(0, ItemPrefabs.Length)];
            var newItem = Instantiate(prefab, args.position, Quaternion.identity);
            var rb = newItem.GetComponent<Rigidbody2D>();
            // Up, plus or minus AngleVariance degrees. With a variance of 22.5 and a random value
            // of 0.75, the angle is 90 + 22.5 × 0.5 = 101.25°, slightly to the left.
            var angle = Mathf.Deg2Rad * (90 + AngleVariance * ((Random.value * 2) - 1));
            var direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));

            rb.AddForce(200.0f * direction, ForceMode2D.Impulse);
        }
    }
}
