/*
 * Turns the player's input each frame into requests on the humanoid animator and commands to a
 * weapon found on this object or its children. Axes, duck and attack go straight to the animator.
 * The weapon enters attack on the Fire1 press, exits on release, and otherwise only updates its
 * aim.
 */
using UnityEngine;

[RequireComponent (typeof(HumanoidAnimatorController))]
public class InputController : Controller {
	private HumanoidAnimatorController mAnimator;
	private HumanoidMovementBehaviour mMovement;
	private IWeapon mWeapon;

	private void Awake() {
		mAnimator = GetComponent<HumanoidAnimatorController>();
		mMovement = GetComponent<HumanoidMovementBehaviour>();
		mWeapon = GetComponent<IWeapon>();
		if (mWeapon == null) {
			mWeapon = GetComponentInChildren<IWeapon>();
		}
	}

	private void Start() {
		// Awake has already fetched both components, so the animator can be given the movement
		// component to handle its jumps.
		mAnimator.JumpInterface = mMovement;
	}

	private void OnDisable() {
		// Leaves the attack state so that the weapon does not keep firing while input is disabled.
		mWeapon.ExitAttackState();
	}

	void Update () {
		float horizontal = Input.GetAxisRaw("Horizontal");
		float vertical = Input.GetAxisRaw("Vertical");
		bool duck = Input.GetButton("Duck");
		bool jumpDown = Input.GetButtonDown("Jump");
		bool jumpPressed = Input.GetButton("Jump");
		bool attackPressed = Input.GetButton("Fire1");
		bool attackDownEvent = Input.GetButtonDown("Fire1");
		bool attackUpEvent = Input.GetButtonUp("Fire1");

		mAnimator.Horizontal = horizontal;
		mAnimator.Vertical = vertical;
		mAnimator.PleaseDuck = duck;
		mAnimator.PleaseAttack = attackPressed;

		// On the ground only a fresh press requests a jump; in the air, holding the button keeps
		// the request on.
		if (mAnimator.Grounded) {
			mAnimator.PleaseJump = jumpDown;
		} else {
			mAnimator.PleaseJump = jumpPressed;
		}

		if (attackDownEvent) {
			mWeapon.EnterAttackState(ComputeDirection());
		} else if (attackUpEvent) {
			mWeapon.ExitAttackState();
		} else {
			mWeapon.SetAttackDirection(ComputeDirection());
		}
	}

	/// <summary>
	/// Ducking always aims forward. Otherwise vertical input picks up or down, and any horizontal
	/// input makes it diagonal: (1,1) gives DiagonalUp, (0,-1) gives Down, and (1,0) gives Forward.
	/// </summary>
	private ShootingDirection ComputeDirection() {
		if (mAnimator.IsDucking) {
			return ShootingDirection.Forward;
		}

		float horizontal = mAnimator.Horizontal;
		float vertical = mAnimator.Vertical;
		ShootingDirection direction = ShootingDirection.Forward;

		if (vertical > 0) {
			if (horizontal == 0) {
				direction = ShootingDirection.Up;
			}
			else {
				direction = ShootingDirection.DiagonalUp;
			}
		}
		else if (vertical < 0) {
			if (horizontal == 0) {
				direction = ShootingDirection.Down;
			}
			else {
				direction = ShootingDirection.DiagonalDown;
			}
		}

		return direction;
	}
}
