/*
 * Objects that touch this one and implement INeedsExplicitCollisionExit are tracked as collisions
 * begin and end. When this object is disabled, each tracked object is told through
 * ExplicitCollisionExit that contact with this collider has ended, and the set is then emptied.
 * During application quit this notification is skipped.
 */
using System.Collections.Generic;
using UnityEngine;

public class GroundCheckFixer : MonoBehaviour
{
  private bool mDoThecall = true;
  /// <summary>
  /// A HashSet is used so that repeated enter events for the same component are stored once.
  /// </summary>
  private HashSet<INeedsExplicitCollisionExit> mActiveColliders = new HashSet<INeedsExplicitCollisionExit>();

  private void OnCollisionEnter2D(Collision2D info)
  {
    var component = info.gameObject.GetComponent<INeedsExplicitCollisionExit>();

    if (component != null)
    {
      Debug.LogFormat("{0}: Found INeedsExplicitCollisionEnter interface: {1}", gameObject, info.gameObject); 
      mActiveColliders.Add(component);
    }
  }

  private void OnCollisionExit2D(Collision2D info)
  {
    var component = info.gameObject.GetComponent<INeedsExplicitCollisionExit>();

    if (component != null)
    {
      mActiveColliders.Remove(component);
    }
  }

  // This will prevent wierd messages about the collider of other objects...
  private void OnApplicationQuit()
  {
    mDoThecall = false;
  }

  private void OnDisable()
  {
    if (mDoThecall)
    {
      foreach (var c in mActiveColliders)
      {
        Debug.LogFormat("{0}: Explicitly calling collision exit on {1}", gameObject, c.GetHashCode());
        
        if (c != null)
        {
          c.ExplicitCollisionExit(GetComponent<Collider2D>());
        }
      }

      mActiveColliders.Clear(); 
    }
  }
}
