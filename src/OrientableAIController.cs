/*
 * Gives AI controllers left and right facing, movement and terrain probes through an
 * OrientableAnimatorController. Orientation is +1 for right and -1 for left, as the wall cast's
 * direction shows, and Horizontal is the requested movement. Facing is decided by the target's x
 * compared with this object's x.
 */
using UnityEngine;

[RequireComponent(typeof(OrientableAnimatorController))]
public class OrientableAIController : AIController
{
	private OrientableAnimatorController mOrientableAnimator;

	/// <summary>
	/// Layers in this mask are excluded from the wall and ground casts.
	/// </summary>
	public LayerMask Ignore;

	protected override void Awake()
	{
		base.Awake();

		mOrientableAnimator = GetComponent<OrientableAnimatorController>();
	}

	protected virtual void FaceTarget()
	{
		// When the x values are equal, it faces left.
		mOrientableAnimator.Orientation = transform.position.x < mTargetTransform.position.x ? 1f : -1f;
	}

	protected bool FacingWrongDirection
	{
		get
		{
			// True when the target is to the right, which maps to facing +1.
			bool xDifferenceNegative = transform.position.x < mTargetTransform.position.x;
			float currentDirection = xDifferenceNegative ? 1 : -1;
			return !(currentDirection == mOrientableAnimator.Orientation);
		}
	}

	protected void Halt()
	{
		mOrientableAnimator.Horizontal = 0f;
	}

	protected void MoveForward()
	{
		// Walks at full input in the facing direction.
		mOrientableAnimator.Horizontal = mOrientableAnimator.Orientation;
	}

	protected void Move(float direction)
	{
		mOrientableAnimator.Horizontal = direction;
	}

	protected void TurnAround()
	{
		mOrientableAnimator.Orientation = -1f*mOrientableAnimator.Orientation;
	}

	protected bool WallAhead()
	{
		// Casts the collider's box forward by half its width plus twice the error margin; any hit
		// outside the Ignore layers counts as a wall.
		RaycastHit2D hit = WorldUtilities.Boxcast(
			mCollider,
			0f,
			mOrientableAnimator.Orientation*Vector2.right,
			mCollider.bounds.extents.x + 2 * WorldUtilities.PhysicsErrorMargin,
			~Ignore
			);

		return hit.collider != null;
	}

	protected bool GroundAhead()
	{
		Bounds newBounds = mCollider.bounds;

		Vector3 newBoundsCenter = newBounds.center;
		// Shifts the box one full width ahead. For example, a width of 2 while facing left moves
		// the centre 2 units left, and it then casts down about one unit to look for ground.
		newBoundsCenter.x += newBounds.size.x*mOrientableAnimator.Orientation;
		newBounds.center = newBoundsCenter;

		RaycastHit2D hit = WorldUtilities.Boxcast(
			newBounds,
			0f,
			Vector2.down,
			WorldUtilities.PhysicsErrorMargin + 1f,
			~Ignore
			);

		// RaycastHit2D converts to true only when something was hit.
		return hit;
	}
}
