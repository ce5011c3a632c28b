/*
 * Waits two seconds of accumulated frame time after entering this state, then fires the Finish
 * trigger.
 */
using System;
using UnityEngine;

public class FinishedStateBehaviour : StateMachineBehaviour {
	public FinishedStateBehaviour()
	{
	}

	private float mWaitTime = 2.0f;
	private float mCurrentTime;
	private bool mSpawn;
	private GameObject mPreviousCopy;
	private TagListKillerBehaviour mBehaviour;
	private Transform mCamera;
	private HudAnimatorController mHudAnimator;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// Reads the first player, so GameManager must already hold at least one when this state is
		// entered.
		GameObject lPlayer = Manager<GameManager>.Instance.Players[0];
		mBehaviour = lPlayer.GetComponent<TagListKillerBehaviour>();
		mSpawn = true;
		mCurrentTime = 0;
		mCamera = UnityEngine.Object.FindObjectOfType<CameraFollower>().gameObject.transform;
		mHudAnimator = mCamera.GetComponentInChildren<HudAnimatorController>();
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// Time accumulates only until it reaches mWaitTime, after which Finish is set again on
		// every update until the animator leaves the state.
		if (mCurrentTime >= mWaitTime)
		{
			animator.SetTrigger("Finish");
		}
		else
		{
			mCurrentTime += Time.deltaTime;
		}
	}
}
