/*
 * Loads the MainMenu scene while Fire1 is held, but only once WaitSeconds of frame time have built
 * up since updating began.
 */
using UnityEngine;

[RequireComponent(typeof(SimpleSceneLoader))]
public class Credits : MonoBehaviour {

	public float WaitSeconds = 3f;
	private float mCurrent;

	// Update is called once per frame
	private void Update () {
		mCurrent += Time.deltaTime;

		if (mCurrent >= WaitSeconds && Input.GetButton("Fire1"))
		{
			GetComponent<SimpleSceneLoader>().LoadSceneByName("MainMenu");
		}
	}
}
