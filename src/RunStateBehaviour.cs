/*
 * Keeps IsRunning true only while this state is active, setting it on entry and clearing it on
 * exit.
 */
using UnityEngine;

public class RunStateBehaviour : StateMachineBehaviour
{
	public RunStateBehaviour()
	{
		
	}
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		animator.SetBool(AnimatorParameterNames.IsRunning, true);
	}
	
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		animator.SetBool(AnimatorParameterNames.IsRunning, false);
	}
}
