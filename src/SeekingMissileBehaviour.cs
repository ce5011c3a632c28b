/*
 * Steers a missile at the nearest player: enabling picks the closest player as the target, and
 * each move turns the missile toward it and pushes it forward.
 */
using UnityEngine;

/// <summary>
/// Simple, physics-based missile system with elapsed movement and seeking.
/// </summary>
public class SeekingMissileBehaviour : MissileBehaviour
{
    [HideInInspector()]
    public GameObject Target;

	protected override void Awake ()
	{
		base.Awake ();
	}

	protected override void OnEnable ()
	{
		base.OnEnable ();
        Target = Manager<GameManager>.Instance.GetClosestPlayer(gameObject);
	}

	protected override void InitialMove ()
	{
        mRigidBody.AddForce(transform.right * InitialImpulseForce, ForceMode2D.Impulse);
	}

	protected override void Move ()
    {
        // Aiming transform.right at the target also sets the direction of the force applied on the
        // next line.
        transform.right = Target.transform.position - transform.position;
        mRigidBody.AddForce(ConstantForce * transform.right, ForceMode2D.Force);
	}
}
