/*
 * Whether the character stands on something is tracked by keeping a set of the objects it rests
 * on. OnCollisionStay2D adds objects that are found below it, while exits, pruning in FixedUpdate
 * and a respawn remove them. IsGrounded and the animator's Grounded flag turn true on a ground
 * contact and false when the set empties. WaitForFrames freezes both flags for a number of frames
 * without stopping the set from updating. FixedUpdate also casts two downward rays from the feet
 * for LeftHit and RightHit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
[RequireComponent(typeof(Animator))]
public class GroundChecker : MonoBehaviour, INeedsExplicitCollisionExit
{
  public CircleCollider2D FeetCollider;

  public RaycastHit2D LeftHit { get; private set; }
  public RaycastHit2D RightHit { get; private set; }

  private Animator mAnimator;
  private Collider2D mCollider;
  private HashSet<GameObject> mActiveColliders = new HashSet<GameObject>();
  private IEnumerator mWaitCoroutine;
  private bool mDoCheck = true;

  public bool IsGrounded { get; set; }

  /// <summary>
  /// Calling this again restarts the count, so only the latest request decides when checks resume.
  /// </summary>
  public void WaitForFrames(int frames)
  {
    if (mWaitCoroutine != null)
    {
      StopCoroutine(mWaitCoroutine);
    }

    mWaitCoroutine = FrameWaiter(frames);
    StartCoroutine(mWaitCoroutine);
  }

  private IEnumerator FrameWaiter(int frames)
  {
    mDoCheck = false;
    while (frames != 0)
    {
      frames--;
      yield return null;
    }
    mDoCheck = true;
  }

  private void Awake()
  {
    mAnimator = GetComponent<Animator>();
    mCollider = GetComponent<Collider2D>();
  }

  private void Start()
  {
    var ownRespawnable = GetComponent<IDamageResolver>();
    if (ownRespawnable == null)
    {
      return;
    }

    // After a respawn, contacts from before death no longer count.
    ownRespawnable.Respawned += (sender, e) =>
    {
      mActiveColliders.Clear();
    };
  }

  private void FixedUpdate()
  {
    if (!FeetCollider)
    {
      return;
    }

    // The rays start one feet radius to either side of the feet centre and have no length limit.
    var position = (Vector2) transform.position + FeetCollider.offset;
    var leftRayPosition = position + new Vector2(FeetCollider.radius, 0);
    var rightRayPosition = position - new Vector2(FeetCollider.radius, 0);

    LeftHit = WorldUtilities.Raycast(leftRayPosition, Vector2.down, Mathf.Infinity, Physics2D.DefaultRaycastLayers);
    RightHit = WorldUtilities.Raycast(rightRayPosition, Vector2.down, Mathf.Infinity, Physics2D.DefaultRaycastLayers);

    // Destroyed objects and objects whose collider is disabled are dropped; objects without a
    // collider stay.
    mActiveColliders.RemoveWhere((go) =>
    {
      if (go == null)
      {
        return true;
      }
      
      var collider = go.GetComponent<Collider2D>();
      
      if (collider)
      {
        return !collider.enabled;
      }

      return false;
    });

    if (mActiveColliders.Count == 0 && mDoCheck)
    {
      IsGrounded = false;
      mAnimator.SetBool(AnimatorParameterNames.Grounded, false);
    }
  }

  /// <summary>
  ///   Checks wether this GameObject is on top of the ground.
  /// </summary>
  private void OnCollisionStay2D(Collision2D info)
  {
    // A short ray just below the bottom of this collider, PhysicsErrorMargin long, counts any hit
    // as standing on the colliding object.
    var hit = WorldUtilities.Raycast((Vector2) mCollider.bounds.center -
                                     new Vector2(0, mCollider.bounds.extents.y),
      Vector2.down, WorldUtilities.PhysicsErrorMargin, Physics2D.DefaultRaycastLayers);
    
    if (hit.collider != null)
    {
      mActiveColliders.Add(info.gameObject);

      if (mDoCheck)
      {
        IsGrounded = true;
        mAnimator.SetBool(AnimatorParameterNames.Grounded, true);
      }
      return;
    }

    // Without a ray hit, the contact counts as ground only if some contact normal passes
    // MathUtils.InUpperOpenHalfPlane.
    foreach (var contactPoint2D in info.contacts)
    {
      if (MathUtils.InUpperOpenHalfPlane(contactPoint2D.normal))
      {
        mActiveColliders.Add(info.gameObject);
        if (mDoCheck)
        {
          IsGrounded = true;
          mAnimator.SetBool(AnimatorParameterNames.Grounded, true);
        }
      }
    }
  }

  private void OnCollisionExit2D(Collision2D info)
  {
    ExplicitCollisionExit(info.collider);
  }

  /// <summary>
  /// GroundCheckFixer also calls this when the other object is disabled. The character becomes
  /// ungrounded only when no tracked objects remain.
  /// </summary>
  public void ExplicitCollisionExit(Collider2D collider)
  {
    mActiveColliders.Remove(collider.gameObject);

    if (mActiveColliders.Count == 0 && mDoCheck)
    {
      IsGrounded = false;

      if (mAnimator)
      {
        mAnimator.SetBool(AnimatorParameterNames.Grounded, false);
      }
    }
  }

  // ReSharper disable once UnusedMember.Local
  private struct DotComparer : IComparer<Vector2>
  {
    /// <summary>
    /// This orders vectors by their y component, since the dot product with Vector2.up equals y.
    /// </summary>
    public int Compare(Vector2 lhs, Vector2 rhs)
    {
      return (Vector2.Dot(Vector2.up, lhs)).CompareTo(Vector2.Dot(Vector2.up, rhs));
    }
  }
}
