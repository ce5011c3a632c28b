/*
 * Relays this animator state's enter, per-frame update and exit to the JungleBossController's
 * ShootDown methods through Interface, which must be assigned.
 */
using UnityEngine;

public class JungleBossShootDownBehaviour : JungleBossStateMachineBehaviour {
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		Interface.ShootDownEnter();
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		Interface.ShootDownUpdate();
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		Interface.ShootDownExit();
	}
}
