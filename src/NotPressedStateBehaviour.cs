/*
 * Leaving this state fires the sibling ButtonBase's OnDown event and plays its down sound.
 */
using UnityEngine;

public class NotPressedStateBehaviour : StateMachineBehaviour
{
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		ButtonBase lButton = animator.GetComponent<ButtonBase>();
		lButton.OnDown.Invoke();
		lButton.PlayDownSound();
	}
}
