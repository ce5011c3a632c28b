/*
 * Relays this animator state's enter, per-frame update and exit to the JungleBossController's
 * MoveSideways methods through Interface, which must be assigned.
 */
using UnityEngine;

public class JungleBossMoveSidewaysBehaviour : JungleBossStateMachineBehaviour {
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		Interface.MoveSidewaysEnter();
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		Interface.MoveSidewaysUpdate();
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		Interface.MoveSidewaysExit();
	}
}
