/*
 * Base for the city boss states, holding the controller they call.
 */
using UnityEngine;

public class CityBossStateMachineBehaviour : StateMachineBehaviour {
	public CityBossController Interface;
}
