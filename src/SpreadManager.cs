using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the player the remaining time for each active spread item.
/// </summary>
public class SpreadManager : Manager<SpreadManager>
{
    /// <summary>
    /// Each active spread item gets its own countdown slider from this prefab, stacked downward.
    /// </summary>
    public GameObject SpreadSliderPrefab;

    /// <summary>
    /// Entries are set to null instead of being removed, so slots keep their index and position,
    /// and freed slots are reused.
    /// </summary>
    [HideInInspector]
    public List<Slider> SpreadSliders;

    public float Margin = 10f;

    /// <summary>
    /// Called when created.
    /// </summary>
    void Awake()
    {
        // If the instance already exists, stop right there.
        if (InstanceAlreadyExists())
            return;
    }

    void Start()
    {
        Manager<GameManager>.Instance.Players[0].
            GetComponent<IDamageResolver>().Respawned += (sender, e) =>
            {
                // On respawn every countdown is removed at once, but the slots remain as nulls to
                // reuse.
                for (int i=0;i<SpreadSliders.Count;++i)
                {
                    if (SpreadSliders[i]!=null)
                    {
                        Destroy(SpreadSliders[i].gameObject);
                        SpreadSliders[i] = null;
                    }
                }
            };
    }

    /// <summary>
    /// Fired when the player picks up a spread item.
    /// </summary>
    /// <param name="item"></param>
    public void Notify(SpreadItem item)
    {
        Debug.Log("Spread item picked up.");

        var sliderObject = InstantiateAndInsertSliderPrefab();

        var slider = sliderObject.GetComponent<Slider>();
        slider.minValue = 0;
        // The slider counts down in seconds from the item's Lifetime to zero.
        slider.maxValue = item.Lifetime;
        slider.value = item.Lifetime;
    }

    /// <summary>
    /// Put the slider prefab instance in position.
    /// 
    /// Returns the instance.
    /// </summary>
    GameObject InstantiateAndInsertSliderPrefab()
    {
        // Build a new slider.
        var sliderObject = Instantiate(SpreadSliderPrefab);

        // Set the parent manually.
        var rectTransform = sliderObject.GetComponent<RectTransform>();
        // worldPositionStays false keeps the prefab's layout values relative to this panel.
        rectTransform.SetParent((transform as RectTransform), false);

        // Find a free spot, or create a new spot at the end.
        bool foundEmptySpot = false;
        for (int i=0;i<SpreadSliders.Count;++i)
        {
            if (SpreadSliders[i] == null)
            {
                SpreadSliders[i] = sliderObject.GetComponent<Slider>();
                sliderObject.transform.localPosition = new Vector3(
                        sliderObject.transform.localPosition.x,
                        -rectTransform.sizeDelta.y * i + Margin,
                        0);
                foundEmptySpot = true;
                break;
            }
        }

        // Create a new spot at the end.
        if (!foundEmptySpot)
        {
            SpreadSliders.Add(sliderObject.GetComponent<Slider>());
            sliderObject.transform.localPosition = new Vector3(
                    sliderObject.transform.localPosition.x,
                    -rectTransform.sizeDelta.y * (SpreadSliders.Count - 1) + Margin,
                    0);
        }

        return sliderObject;
    }

    /// <summary>
    /// Update the remaining time for each slider.
    /// </summary>
    void Update()
    {
        // For every slider, if it has an active counter, reduce that counter and update the slider.
        for (int i=0;i<SpreadSliders.Count;++i)
        {
            var slider = SpreadSliders[i];

            // Skip slider we know are non-existant.
            if (!slider)
                continue;

            slider.value -= Time.deltaTime;

            if (slider.value <= 0)
            {
                // Freeing the slot lets the next pickup take this position instead of adding one
                // below.
                Destroy(SpreadSliders[i].gameObject);
                SpreadSliders[i] = null;
            }
        }
    }
}
