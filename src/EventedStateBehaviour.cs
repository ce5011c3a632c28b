/*
 * Republishes each animator state callback as a C# event, passing the Animator as sender and the
 * state info wrapped in StateEventArgs, so other code can subscribe to state enter, update and
 * exit without deriving from this class.
 */
using System;
using UnityEngine;

public class EventedStateBehaviour : StateMachineBehaviour
{
	public event EventHandler<StateEventArgs> StateExit;

	public event EventHandler<StateEventArgs> StateEnter;

	public event EventHandler<StateEventArgs> StateUpdate;

	protected void TriggerStateExit(object sender, StateEventArgs args)
	{
		// Copies the delegate to a local first, so a handler unsubscribing between the null check
		// and the call cannot make the call hit null.
		EventHandler<StateEventArgs> handler = StateExit;
		if (handler != null)
		{
			handler(sender, args);
		}
	}
	
	protected void TriggerStateEnter(object sender, StateEventArgs args)
	{
		EventHandler<StateEventArgs> handler = StateEnter;
		if (handler != null)
		{
			handler(sender, args);
		}
	}
	
	protected void TriggerStateUpdate(object sender, StateEventArgs args)
	{
		EventHandler<StateEventArgs> handler = StateUpdate;
		if (handler != null)
		{
			handler(sender, args);
		}
	}

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		TriggerStateEnter(animator, new StateEventArgs(stateInfo));
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		TriggerStateUpdate(animator, new StateEventArgs(stateInfo));
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		TriggerStateExit(animator, new StateEventArgs(stateInfo));
	}

}
