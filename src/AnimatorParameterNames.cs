/*
 * Precomputes Animator parameter ids once, as static readonly ints, so code that drives an
 * Animator can pass an int instead of hashing a string on every call. Each id is only the hash of
 * its string, so the animator controller must have a parameter with exactly that name for the id
 * to reach it.
 */
using UnityEngine;

public static class AnimatorParameterNames
{
    public static readonly int Horizontal = Animator.StringToHash("Horizontal");
    public static readonly int Vertical = Animator.StringToHash("Vertical");
    public static readonly int Grounded = Animator.StringToHash("Grounded");
    public static readonly int Orientation = Animator.StringToHash("Orientation");

    public static readonly int PleaseJump = Animator.StringToHash("PleaseJump");
    public static readonly int PleaseDuck = Animator.StringToHash("PleaseDuck");
    public static readonly int PleaseAttack = Animator.StringToHash("PleaseAttack");
    public static readonly int PleaseDie = Animator.StringToHash("PleaseDie");

    public static readonly int IsAttacking = Animator.StringToHash("IsAttacking");
    public static readonly int IsDucking = Animator.StringToHash("IsDucking");
    public static readonly int IsDead = Animator.StringToHash("IsDead");
    public static readonly int IsIdle = Animator.StringToHash("IsIdle");
    public static readonly int IsRunning = Animator.StringToHash("IsRunning");

    public static readonly int HorizontalSpeed = Animator.StringToHash("HorizontalSpeed");

    /// <summary>
    /// These hash different strings, so they address parameters separate from Horizontal and
    /// Vertical despite the shared stem.
    /// </summary>
    public static readonly int HorizontalAsFloat = Animator.StringToHash("HorizontalAsFloat");
    public static readonly int VerticalAsFloat = Animator.StringToHash("VerticalAsFloat");

    public static readonly int HELLO_I_AM_A_HACK = Animator.StringToHash("HELLO_I_AM_A_HACK");
    public static readonly int IsJumping = Animator.StringToHash("IsJumping");
}
