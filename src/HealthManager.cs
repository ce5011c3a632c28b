/*
 * Drives the player's health HUD. A slider eases toward the first player's current health every
 * frame, and a blood overlay flashes on each hit and then fades. Awake subscribes to the first
 * player's TookDamage event, so GameManager.Instance must exist with at least one entry in Players
 * by then. Each hit restarts the fade coroutine at an alpha equal to the share of health lost.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class HealthManager : Manager<HealthManager>
{
    [Tooltip("Reference to a \"blood overlay\".")]
    public Image HealthImage;
    [Tooltip("Reference to a health slider.")]
    public Slider HealthSlider;
    [Tooltip("Movement delta speed of the health bar slider.")]
    [Range(1.0f, 300.0f)]
    public float SliderSpeed = 100.0f;
    [Tooltip("Movement delta speed of the \"blood overlay\".")]
    [Range(0.1f, 2.0f)]
    public float ImageSpeed = 1.0f;

    IEnumerator mHealthRoutine;
    IDamageResolver mPlayerResolver;
    Color mOriginalColor;

    void Awake()
    {
        if (InstanceAlreadyExists())
        {
            return;
        }

        mPlayerResolver = Manager<GameManager>.Instance.Players[0].GetComponent<IDamageResolver>();
        if (mPlayerResolver == null)
        {
            return;
        }

        mPlayerResolver.TookDamage += (sender, e) =>
        {
            var resolver = sender as IDamageResolver;
            // Stopping the previous fade lets a new hit replace it, so two coroutines never write
            // the overlay color at once.
            if (mHealthRoutine != null)
            {
                StopCoroutine(mHealthRoutine);
            }

            // Intensity is the share of max health lost, so lower health starts a stronger
            // overlay.
            float intensity = 1.0f - (resolver.GetCurrentHealth() / resolver.GetMaxHealth());
            mHealthRoutine = HealthUpdateRoutine(intensity);
            StartCoroutine(mHealthRoutine);
        };

        if (HealthImage)
        {
            // The overlay keeps its own RGB, and the coroutine changes only alpha.
            mOriginalColor = HealthImage.color;
        }

        if (HealthSlider)
        {
            HealthSlider.minValue = 0.0f;
        }
    }

    /// <summary>
    /// LateUpdate runs after every Update, so it reads health after this frame's damage.
    /// mPlayerResolver must be set whenever HealthSlider is assigned.
    /// </summary>
    void LateUpdate()
    {
        if (!HealthSlider)
        {
            return;
        }

        HealthSlider.maxValue = mPlayerResolver.GetMaxHealth();
        // MoveTowards limits movement to SliderSpeed per second. Example: at 100 and 60 fps the
        // bar moves about 1.67 per frame.
        HealthSlider.value = Mathf.MoveTowards(HealthSlider.value, mPlayerResolver.GetCurrentHealth(), SliderSpeed * Time.deltaTime);
    }

    IEnumerator HealthUpdateRoutine(float intensity)
    {
        if (!HealthImage)
        {
            yield break;
        }

        // Alpha drops by ImageSpeed per second, so at 1.0 a full-strength flash fades in about one
        // second. The last alpha written is the final non-negative value. The fade uses
        // Time.deltaTime, so it halts while timeScale is 0.
        while (intensity >= 0.0f)
        {
            HealthImage.color = new Color(mOriginalColor.r, mOriginalColor.g, mOriginalColor.b, intensity);
            intensity -= ImageSpeed * Time.deltaTime;
            yield return null;
        }
    }
}
