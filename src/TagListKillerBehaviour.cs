using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// Keeps a list of the tagged objects killed by the first player, to help with testing enemies.
/// </summary>
public class TagListKillerBehaviour : MonoBehaviour
{
    public string Tag = "Enemy";
    // Holds a list of all the objects that the player has killed.
    public List<GameObject> KilledTags = new List<GameObject>();
    // Use this for initialization
    void Awake ()
    {
        // Only objects tagged by Awake are watched; ones spawned later are never listed.
        GameObject[] obj = GameObject.FindGameObjectsWithTag(Tag);

        foreach(GameObject go in obj)
        {
            IDamageResolver resolver = go.GetComponent<IDamageResolver>();

            if (resolver == null)
                continue;

            resolver.Died += (sender, e) =>
            {
                IDamageGiver killer = e.LastDamageGiver;

                if (killer == null)
                    return;

                GameObject owner = killer.GetOwner();

                if (owner == null)
                    return;

                // Counts only kills whose owner is the first player.
                if (owner == Manager<GameManager>.Instance.Players[0])
                    KilledTags.Add(e.gameObject);
            };
        }   
    }
}
