/*
 * Exposes the HUD Animator's Pause and GameOver bools as read-write properties and Finish as a
 * trigger, using parameter hashes computed once per class.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class HudAnimatorController : MonoBehaviour
{
	private Animator mAnim;
	
	void Awake()
	{
		mAnim = GetComponent<Animator>();
	}

	public bool Pause
	{
		get
		{
			return mAnim.GetBool(mPause);
		}
		set
		{
			mAnim.SetBool(mPause, value);
		}
	}
	
	public bool GameOver
	{
		get
		{
			return mAnim.GetBool(mGameOver);
		}
		set
		{
			mAnim.SetBool(mGameOver, value);
		}
	}
	
	public void Finish()
	{
		mAnim.SetTrigger(mFinish);
	}
	
	/// <summary>
	/// Hashing once avoids a string lookup on every get or set.
	/// </summary>
	static readonly int mPause = Animator.StringToHash("Pause");
	static readonly int mGameOver = Animator.StringToHash("GameOver");
	static readonly int mFinish = Animator.StringToHash("Finish");
}
