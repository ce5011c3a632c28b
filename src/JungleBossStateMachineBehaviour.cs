/*
 * Base for the jungle boss states, holding the controller they call.
 */
using UnityEngine;

public class JungleBossStateMachineBehaviour : StateMachineBehaviour {
	public JungleBossController Interface;
}
