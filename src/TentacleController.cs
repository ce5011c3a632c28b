/*
 * When this tentacle dies, it turns white and is reactivated. It then moves to the Dead Things
 * layer and is unparented in place. It is given a heavy Rigidbody2D affected by gravity so it
 * falls, and its ParticleEmitter child is switched on.
 */
using UnityEngine;

[RequireComponent(typeof(IDamageResolver))]
public class TentacleController : MonoBehaviour
{
	void Awake ()
	{
		IDamageResolver resolver = GetComponent<IDamageResolver>();
		resolver.Died += (sender, e) =>
		{
			gameObject.GetComponent<Renderer>().material.color = Color.white;
			gameObject.SetActive(true);
			gameObject.layer = LayerMask.NameToLayer("Dead Things");
			transform.SetParent(null, true);
			Rigidbody2D rb2D = gameObject.AddComponent<Rigidbody2D>();
			rb2D.mass = 100f;
			rb2D.gravityScale = 1f;
			transform.FindChild("ParticleEmitter").gameObject.SetActive(true);
		};
	}
}
