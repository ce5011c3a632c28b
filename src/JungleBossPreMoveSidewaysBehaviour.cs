/*
 * Relays this animator state's enter, per-frame update and exit to the JungleBossController's
 * PreMoveSideways methods through the inherited Interface field, which must be assigned.
 */
using UnityEngine;

public class JungleBossPreMoveSidewaysBehaviour : JungleBossStateMachineBehaviour {
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		Interface.PreMoveSidewaysEnter();
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		Interface.PreMoveSidewaysUpdate();
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		Interface.PreMoveSidewaysExit();
	}
}
