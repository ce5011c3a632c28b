/*
 * Slides the camera along its local z axis from StartZDepth to TargetZDepth at MoveSpeed units per
 * second, then holds there with x and y kept at zero.
 */
using UnityEngine;

public class CreditsCamera : MonoBehaviour {

	private float mCurrent;

	public float StartZDepth = -20f;
	public float TargetZDepth = -7f;
	public float MoveSpeed = 1f;

	private void UpdatePosition()
	{
		transform.localPosition = new Vector3(0f, 0f, mCurrent);
	}

	private void Start()
	{
		mCurrent = StartZDepth;
		UpdatePosition();
	}

	// Update is called once per frame
	private void Update () {
		mCurrent = Mathf.MoveTowards(mCurrent, TargetZDepth, MoveSpeed*Time.deltaTime);
		UpdatePosition();
	}
}
