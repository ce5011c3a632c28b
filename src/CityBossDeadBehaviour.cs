/*
 * Relays this animator state's enter, per-frame update and exit to the Dead methods of the
 * CityBossController set in Interface, which must be assigned.
 */
using UnityEngine;

public class CityBossDeadBehaviour : CityBossStateMachineBehaviour {
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		Interface.DeadEnter();
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		Interface.DeadUpdate();
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		Interface.DeadExit();
	}
}
