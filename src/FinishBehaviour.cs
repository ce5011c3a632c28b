/*
 * OnPlayerTrigger is invoked once when a collider of one of GameManager's players enters this
 * trigger; other colliders are ignored.
 */
using UnityEngine;
using UnityEngine.Events;

public class FinishBehaviour : MonoBehaviour
{
  public UnityEvent OnPlayerTrigger;

	void OnTriggerEnter2D (Collider2D coll)
	{
    foreach (var p in Manager<GameManager>.Instance.Players)
    {
      if (p == coll.gameObject)
      {
        OnPlayerTrigger.Invoke();
        return;
      }
    }
	}
}
