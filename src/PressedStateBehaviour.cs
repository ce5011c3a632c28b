/*
 * On exit, fires the ButtonBase's OnUp event and plays its up sound.
 */
using UnityEngine;

public class PressedStateBehaviour : StateMachineBehaviour
{
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		ButtonBase lButton = animator.GetComponent<ButtonBase>();
		lButton.OnUp.Invoke();
		lButton.PlayUpSound();
	}
}
