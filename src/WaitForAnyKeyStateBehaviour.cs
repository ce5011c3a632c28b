/*
 * Fires the Finish trigger on any frame in this state while a key or mouse button is held.
 */
using UnityEngine;

public class WaitForAnyKeyStateBehaviour : StateMachineBehaviour
{
	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if(Input.anyKey)
		{
			animator.SetTrigger("Finish");
		}
	}
}
