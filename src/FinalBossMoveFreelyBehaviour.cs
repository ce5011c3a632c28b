/*
 * Relays this animator state's enter, per-frame update and exit to the FinalBossController's
 * MoveFreely methods through Interface, which must be assigned.
 */
using UnityEngine;

public class FinalBossMoveFreelyBehaviour : FinalBossStateMachineBehaviour {
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		Interface.MoveFreelyEnter();
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		Interface.MoveFreelyUpdate();
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		Interface.MoveFreelyExit();
	}
}
