/*
 * Relays this animator state's enter, per-frame update and exit to the CityBossController's
 * ShootBeam methods through the inherited Interface field, which must be assigned.
 */
using UnityEngine;

public class CityBossShootBeamBehaviour : CityBossStateMachineBehaviour {
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		Interface.ShootBeamEnter();
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		Interface.ShootBeamUpdate();
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		Interface.ShootBeamExit();
	}
}
