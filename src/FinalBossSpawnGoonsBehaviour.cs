/*
 * Relays this animator state's enter, per-frame update and exit to the FinalBossController's
 * SpawnGoons methods through Interface, which must be assigned.
 */
using UnityEngine;

public class FinalBossSpawnGoonsBehaviour : FinalBossStateMachineBehaviour {
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		Interface.SpawnGoonsEnter();
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		Interface.SpawnGoonsUpdate();
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		Interface.SpawnGoonsExit();
	}
}
