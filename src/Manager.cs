/*
 * Generic base that gives each manager type one static Instance. A derived Awake calls
 * InstanceAlreadyExists first and returns if it reports true.
 */
using UnityEngine;

public class Manager<Derived> : MonoBehaviour where Derived : Manager<Derived>
{
    // Gets a unique instance for each deriving class
    [HideInInspector]
    public static Derived Instance { get; private set; }

    /// <summary>
    /// The first caller becomes Instance. Any later caller destroys its own game object and returns
    /// true.
    /// </summary>
    protected bool InstanceAlreadyExists()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return true;
        }
        else
        {
            Instance = (Derived)this;
        }
        return false;
    }
}
