using UnityEngine;

/// <summary>
/// Base for state hooks that work on the animated object's transform, body and movement.
/// </summary>
public class BaseStateBehaviour : StateMachineBehaviour
{
	protected Transform mTransform;
	protected Rigidbody2D mRigidBody;
	protected IMovement mMovement;

	// Called when a transition starts and the state machine starts to evaluate this state
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// Fetched again on every state entry, so the cached references always belong to the
		// animator that entered last.
		mTransform = animator.gameObject.GetComponent<Transform>();
		mRigidBody = animator.gameObject.GetComponent<Rigidbody2D>();
		mMovement = animator.gameObject.GetComponent<IMovement>();
	}
}
