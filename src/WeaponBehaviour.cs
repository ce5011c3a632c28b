/*
 * A projectile weapon that adds two things to the simple one: a fire-rate boost from pickups and a
 * temporary spread that fires a fan of projectiles per shot. The boost grows logarithmically with
 * the pickup count and resets when the owner respawns. Spread additions are coroutines that raise
 * the count and take it back down after their lifetime.
 */
using UnityEngine;
using System.Collections;

public class WeaponBehaviour : SimpleWeaponBehaviour
{
    public Sprite HudSprite;
    int mModifierPickups = 0;
    int mSpreadCount = 1;
    float mActualModifier = 1.0f;

    public int ModifierPickups
    {
        get
        {
            return mModifierPickups;
        }
        set
        {
            mModifierPickups = value;
            // Mathf.Log is the natural log. Example: 0 pickups give 1 + ln 1 = 1, 1 pickup gives
            // about 1.69, and 3 give about 2.39.
            mActualModifier = 1.0f + Mathf.Log(value + 1.0f);
        }
    }

    public float FireRateModifier
    {
        get
        {
            return mActualModifier;
        }
    }

    IEnumerator AddThenSubtract(int value, float lifetime)
    {
        // Overlapping additions stack, and each one later removes only its own amount.
        mSpreadCount += value;
        yield return new WaitForSeconds(lifetime);
        mSpreadCount -= value;
    }

    public void AddToCountTemporarily(int amount, float lifetime)
    {
        StartCoroutine(AddThenSubtract(amount, lifetime));
    }

    public void AddToCountTemporarily(SpreadItem spread)
    {
        AddToCountTemporarily(spread.Count, spread.Lifetime);
    }

    protected override IEnumerator AttackRoutine()
    {
        // With FireRate 0 the routine fires one volley and ends, but mAttackRoutine stays set, so
        // IsAttacking stays true until ExitAttackState.
        if (FireRate == 0)
        {
            AttackImmediately();
        }
        else
        {
            while (true)
            {
                // The boost divides the interval. Example: FireRate 1 with a modifier of about
                // 1.69 gives about 0.59 s between shots.
                if (Time.time - mLastShootTime >= FireRate / (FireRateModifier))
                {
                    AttackImmediately();
                }
                yield return null;
            }
        }
    }

    public override void AttackImmediately()
    {
        if (GetOwner() == null)
        {
            return;
        }

        mLastShootTime = Time.time;
        Transform gunTransform = GetOwner().GetGunTip(GetCurrentAttackDirection());
        // Every projectile in one volley shares the same gun tip and one rate-timer reset.
        for (int i = 0; i < mSpreadCount; ++i)
        {
            Attack(gunTransform, i);
        }
    }

    void Attack(Transform guntipTransform, int i)
    {
        // 60 degrees is split into spread+1 parts, and projectile i is turned by i times that
        // about z, so the first goes straight. Example: a spread of 3 gives 15 degrees, so shots
        // at 0, 15 and 30. Scaling by transform.right.x makes the sign follow the weapon's right
        // axis.
        float angle = 60.0f / (mSpreadCount + 1.0f);
        angle *= transform.right.x;

        var newRot = Quaternion.AngleAxis(angle * i, Vector3.forward) * guntipTransform.rotation;
        SpawnProjectile(guntipTransform.position, newRot);
    }

    void Start()
    {
        // An owner with an IDamageResolver must be set before Start.
        GetOwner().GetComponent<IDamageResolver>().Respawned += (sender, e) =>
        {
            ModifierPickups = 0;
        };
    }
}
