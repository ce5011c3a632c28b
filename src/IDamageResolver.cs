using System;
using UnityEngine;

/// <summary>
/// Health, death and respawn contract for damageable objects. The events let other components react
/// without polling.
/// </summary>
public interface IDamageResolver
{
    // Levels of health
    float GetMaxHealth();
    float GetCurrentHealth();
    void AddHealth(float amount);

    // Get hurt from bullets, spiked walls, and static environmental hazards
    bool TakeDamageFrom( IDamageGiver damageGiver );

    // Get hurt from lava and environmental traps
    void TakeDamageOverTime( DamageRoutines.DamageRoutine coroutine );

    // Died
    void Die();

    // Respawn where the last checkpoint was.
    void Respawn();

    // Special effects, etc
    event EventHandler<TookDamageEventArgs> TookDamage;

    // Raised before dying
    event EventHandler<DiedEventArgs> PreDied;

    // Game over!
    event EventHandler<DiedEventArgs> Died;

    // Raised after respawning
    event EventHandler<PositionEventArgs> Respawned;

    // Raised when the number of lives changes
    event EventHandler<LivesCountChangedEventArg> LivesCountChanged;

    [Obsolete("Use SetRespawn and GetRespawn.")]
    bool addRespawnPosition( Vector3 position );

    /// <summary>
    /// Replaces addRespawnPosition. The respawn point is a RespawnBehaviour instead of a raw
    /// position.
    /// </summary>
    void SetRespawn( RespawnBehaviour respawn );
    RespawnBehaviour GetRespawn();
}
