/*
 * When this object's IDamageResolver raises Died, detaches all of its children from its transform.
 */
using UnityEngine;

[RequireComponent(typeof(IDamageResolver))]
public class DetachChildrenOnDeath : MonoBehaviour
{
	private void Start()
	{
		IDamageResolver resolver = GetComponent<IDamageResolver>();
		resolver.Died += (sender, e) =>
		{
			transform.DetachChildren();
		};
	}
}
