/*
 * Heavy enemy with three distance bands. At or beyond IdleThreshold it stops and ceases fire.
 * Within DistanceThreshold it halts, faces the target and runs a burst coroutine. In between it
 * patrols, turning at walls and ledges. mShootRoutine holds the running coroutine so it starts
 * only once and can be stopped when the enemy leaves the firing band.
 */
using UnityEngine;
using System;
using System.Collections;

public class AlienHeavyAI : EnemyAIController {
    [Tooltip("The shoot interval.")]
    [Range(0.0f, 5.0f)]
    public float ShootInterval = 2.0f;

    IEnumerator mShootRoutine;

    public override void Start() {
        base.Start();
        FaceTarget();

        var d = GetComponent<IDamageResolver>();
        // On death every coroutine stops and fire ceases, so the burst cycle cannot turn the
        // weapon back on.
        d.Died += (sender, e) => {
            //stop everything if the owner is killed.
            StopAllCoroutines();
            Shoot(false);
        };
    }

    protected override void Update() {
        base.Update();

        float d = DistanceFromTarget();

        if (d >= IdleThreshold) {
            Halt();
            // Idling ends the burst cycle too, as leaving range does.
            if (mShootRoutine != null) {
                StopCoroutine(mShootRoutine);
                mShootRoutine = null;
            }
            Shoot(false);
        }
        else if (d <= DistanceThreshold) {
            Halt();
            FaceTarget();
         
            if (mShootRoutine == null) {
                mShootRoutine = ShootRoutine();
                StartCoroutine(mShootRoutine);
            }
        }
        else {
            if (mShootRoutine != null) {
                StopCoroutine(mShootRoutine);
                mShootRoutine = null;
            }
                
            Shoot(false);

            if (OnGround()) {
                if (WallAhead() || !GroundAhead()) {
                    TurnAround();
                }
            }

            MoveForward();
        }
    }

    /// <summary>
    /// Alternates firing on and off every ShootInterval seconds, starting with firing; with 2 it
    /// fires 2 s, pauses 2 s, and repeats. Subtracting the interval instead of zeroing keeps the
    /// leftover time, so per-frame overshoot does not make the cycle drift. With an interval of 0,
    /// the state flips every frame.
    /// </summary>
    private IEnumerator ShootRoutine() {
        var currTime = 0.0f;
        var currShoot = true;
        Shoot(currShoot);
        while(true) {
            currTime += Time.deltaTime;

            if (currTime >= ShootInterval) {
                currShoot = !currShoot;
                Shoot(currShoot);
                currTime -= ShootInterval;
            }

            yield return null;
        }
    }
}
