/*
 * Base for the final boss states, holding the controller they call.
 */
using UnityEngine;

public class FinalBossStateMachineBehaviour : StateMachineBehaviour {
	public FinalBossController Interface;
}
