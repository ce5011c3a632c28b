/*
 * Forwards this state's enter, per-frame update and exit to the FinalBossController's Following
 * methods, skipping each call whenever Interface tests false.
 */
using UnityEngine;

public class FinalBossFollowingBehaviour : FinalBossStateMachineBehaviour {
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (Interface)
		{
			Interface.FollowingEnter();
		}
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (Interface)
		{
			Interface.FollowingUpdate();
		}
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (Interface)
		{
			Interface.FollowingExit();
		}
	}
}
