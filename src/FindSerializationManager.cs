/*
 * A LoadState call is forwarded to the first SerializationManager in the scene, if one exists.
 */
using UnityEngine;

public class FindSerializationManager : MonoBehaviour
{
  public void LoadState()
  {
    var manager = FindObjectOfType<SerializationManager>();
    if (manager)
    {
      manager.LoadState();
    }
  }
}
