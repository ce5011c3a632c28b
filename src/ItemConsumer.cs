/*
 * Applies picked-up items to a character. Each item type has its own ConsumeItem overload that
 * changes the weapon found among the children or the health. The return value tells the item
 * whether it was taken. Listeners on OnConsumed learn of every accepted item. The component turns
 * itself off on death, and on respawn it restores the weapon to the state saved in Awake.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class ConsumedEvent : UnityEvent<ItemConsumer, ItemBehaviour> { }

[RequireComponent(typeof(IDamageResolver))]
public class ItemConsumer : MonoBehaviour {

    public ConsumedEvent OnConsumed;

    private WeaponBehaviour mWeaponBehaviour;
    private IDamageResolver mResolver;
    private GameObject mOriginalProjectilePrefab;
    private float mOriginalFireRate;

    /// <summary>
    /// Saves the weapon's starting projectile and fire rate here, before any pickup can change
    /// them, so that respawning can restore them.
    /// </summary>
    private void Awake() {
        mWeaponBehaviour = GetComponentInChildren<WeaponBehaviour>();
        mResolver = GetComponent<IDamageResolver>();
        mResolver.Died += OnDied;
        mResolver.Respawned += OnRespawned;
        if (mWeaponBehaviour) {
            mOriginalProjectilePrefab = mWeaponBehaviour.ProjectilePrefab;
            mOriginalFireRate = mWeaponBehaviour.FireRate;
        }
    }

    private void OnRespawned(object sender, PositionEventArgs e) {
        enabled = true;
        if (!mWeaponBehaviour) {
            return;
        }

        // revert weapon to default state
        mWeaponBehaviour.ProjectilePrefab = mOriginalProjectilePrefab;
        mWeaponBehaviour.FireRate = mOriginalFireRate;
        mWeaponBehaviour.ModifierPickups = 0;
        mWeaponBehaviour.ResetLastShootingTime();
    }

    private void OnDied(object sender, PositionEventArgs e) {
        // Items skip a disabled consumer, so nothing can be picked up until the character
        // respawns.
        enabled = false;
    }

    public bool ConsumeItem(FireRateMultiplier item) {
        // Returning false leaves the item in the world.
        if (!mWeaponBehaviour) {
            return false;
        }

        mWeaponBehaviour.ModifierPickups++;

        OnConsumed.Invoke(this, item);
        return true;
    }

    public bool ConsumeItem(HealthItem item) {
        mResolver.AddHealth(item.HP);
        OnConsumed.Invoke(this, item);
        return true;
    }

    public bool ConsumeItem(WeaponItem item) {
        if (!mWeaponBehaviour) {
            return false;
        }

        var wasAttacking = mWeaponBehaviour.IsAttacking();
        mWeaponBehaviour.ExitAttackState();
        // Picking up the weapon already equipped only stacks a modifier. A different weapon
        // replaces the projectile and fire rate and clears the stack. The attack state is left and
        // then re-entered around the swap.
        if (mWeaponBehaviour.ProjectilePrefab == item.Prefab) {
            mWeaponBehaviour.ModifierPickups++;
        } else {
            mWeaponBehaviour.ProjectilePrefab = item.Prefab;
            mWeaponBehaviour.FireRate = item.FireRate;
            mWeaponBehaviour.ModifierPickups = 0;
            mWeaponBehaviour.ResetLastShootingTime();
        }
        if (wasAttacking) {
            mWeaponBehaviour.EnterAttackState();
        }
        OnConsumed.Invoke(this, item);
        return true;
    }

    public bool ConsumeItem(SpreadItem item) {
        if (!mWeaponBehaviour) {
            return false;
        }

        mWeaponBehaviour.AddToCountTemporarily(item);
        OnConsumed.Invoke(this, item);
        return true;
    }


    /// <summary>
    /// Fallback for item types that have no overload of their own; such items are never taken. The
    /// overload is chosen by the static type passed in.
    /// </summary>
    public bool ConsumeItem(ItemBehaviour item) {
        return false;
    }

}
