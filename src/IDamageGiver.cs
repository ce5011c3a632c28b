using UnityEngine;

/// <summary>
/// A damage giver can attack a damage taker.
/// </summary>
public interface IDamageGiver : IHasOwner<GameObject>
{
    float GetBaseDamage();
    /// <summary>
    /// Unlike GetBaseDamage, the result may vary with where the taker stands.
    /// </summary>
    float GetDamageBasedOnPosition(Vector3 damageTakerPosition);
}
