/*
 * Each frame raises the update event, then calls Move on the assigned MovementInterface.
 */
using UnityEngine;

public class MoveStateBehaviour : EventedStateBehaviour
{
	public IMovement MovementInterface;
	
	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateUpdate(animator, stateInfo, layerIndex);
		MovementInterface.Move();
	}
}
