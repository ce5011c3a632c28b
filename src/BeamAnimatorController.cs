/*
 * Fires the cached Shrink trigger hash on the sibling Animator, which Awake must have fetched
 * before Shrink is called.
 */
using UnityEngine;

public class BeamAnimatorController : MonoBehaviour
{
	private Animator mAnim;
	private ShrinkStateBehaviour mShrinkEvents;
	
	void Awake()
	{
		mAnim = GetComponent<Animator>();
	}
		
	public void Shrink()
	{
		mAnim.SetTrigger(mShrink);
	}
	
	static readonly int mShrink = Animator.StringToHash("Shrink");
}
