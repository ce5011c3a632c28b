/*
 * Holds a prefab reference set in the inspector; the component has no runtime behaviour of its
 * own.
 */
using UnityEngine;

public class PrefabReference : MonoBehaviour
{
    public GameObject Prefab;

    void Awake()
    {
    }
}
