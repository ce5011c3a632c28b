/*
 * Relays this animator state's enter, per-frame update and exit to the CityBossController's
 * Following methods through the inherited Interface field, which must be assigned.
 */
using UnityEngine;

public class CityBossFollowingBehaviour : CityBossStateMachineBehaviour {
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		Interface.FollowingEnter();
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		Interface.FollowingUpdate();
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		Interface.FollowingExit();
	}
}
