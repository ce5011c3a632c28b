/*
 * Relays this animator state's enter, per-frame update and exit to the JungleBossController's
 * PreShootDown methods through Interface, which must be assigned.
 */
using UnityEngine;

public class JungleBossPreShootDownBehaviour : JungleBossStateMachineBehaviour {
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		Interface.PreShootDownEnter();
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		Interface.PreShootDownUpdate();
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		Interface.PreShootDownExit();
	}
}
