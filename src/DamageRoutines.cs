/*
 * Coroutines that damage an IDamageResolver over time. Each hit is a new SimpleDamageGiver owned
 * by the passed GameObject. They yield null or WaitForSeconds, so they advance only when Unity
 * runs them as coroutines.
 */
using UnityEngine;
using System.Collections;

public static class DamageRoutines
{
    public static IEnumerator ContinuousDamage(
        IDamageResolver resolver,
        GameObject owner,
        float damagePerSecond,
        float duration
    )
    {
        float damageAccumulator = 0f;
        while (duration > 0f)
        {
            float timePassed = Time.deltaTime;
            damageAccumulator += timePassed * damagePerSecond;
            // Fractional damage builds up across frames and is paid out in whole points. At 2.5
            // per second and 0.5-second frames, the first frame reaches 1.25, deals 1 and carries
            // 0.25.
            if (damageAccumulator > 1f)
            {
                SimpleDamageGiver damageGiver = new SimpleDamageGiver();
                damageGiver.BaseDamage = Mathf.FloorToInt(damageAccumulator);
                damageGiver.SetOwner(owner);

                resolver.TakeDamageFrom(damageGiver);

                damageAccumulator -= Mathf.FloorToInt(damageAccumulator);
            }

            yield return null;
            // The time measured before the yield is subtracted, so duration shrinks by the frame
            // that was just counted.
            duration -= timePassed;
        }

        yield break;
    }

    public static IEnumerator DelayedInstantDeath(
        IDamageResolver resolver,
        GameObject owner,
        float delay)
    {
        yield return new WaitForSeconds(delay);

        SimpleDamageGiver damageGiver = new SimpleDamageGiver();
        damageGiver.BaseDamage = int.MaxValue;
        damageGiver.SetOwner(owner);

        resolver.TakeDamageFrom(damageGiver);

        yield break;
    }

    public static IEnumerator DamageInTicks(
        IDamageResolver resolver,
        GameObject owner,
        int damagePerTick,
        float tickLength,
        float duration)
    {
        while (duration > 0f)
        {
            yield return new WaitForSeconds(tickLength);

            SimpleDamageGiver damageGiver = new SimpleDamageGiver();
            damageGiver.BaseDamage = damagePerTick;
            damageGiver.SetOwner(owner);
            resolver.TakeDamageFrom(damageGiver);

            // Each pass waits a full tick before it hits. With duration 3 and tickLength 1, this
            // deals three hits, the first one after one second.
            duration -= tickLength;
        }

        yield break;
    }

    public delegate IEnumerator DamageRoutine(IDamageResolver resolver);
}
