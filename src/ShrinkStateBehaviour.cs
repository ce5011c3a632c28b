using System;
using UnityEngine;

/// <summary>
/// On exit, destroys the first active ContinuousBeamBehaviour found under the root.
/// </summary>
public class ShrinkStateBehaviour : StateMachineBehaviour
{
	public ShrinkStateBehaviour()
	{
		
	}
	
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// GetComponentInChildren skips inactive objects, so a missing beam gives null and nothing
		// is destroyed.
		ContinuousBeamBehaviour lBeam = animator.gameObject.transform.root.GetComponentInChildren<ContinuousBeamBehaviour>();
		if(lBeam != null && lBeam.gameObject.activeInHierarchy)
		{
			// Destroy is deferred to the end of the frame, not immediate.
			UnityEngine.Object.Destroy(lBeam.gameObject);
		}
	}
}
