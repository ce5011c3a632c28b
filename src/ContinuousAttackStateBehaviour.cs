/// <summary>
/// Adds a weapon to the IsAttacking flag handling: entry sets the flag and then starts a forward
/// attack on Weapon, while exit stops the weapon before the base clears the flag.
/// </summary>
public class ContinuousAttackStateBehaviour : IsAttackingStateBehaviour
{
	public ContinuousWeaponBehaviour Weapon;

	public override void OnStateEnter(UnityEngine.Animator animator, UnityEngine.AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateEnter(animator, stateInfo, layerIndex);
		Weapon.EnterAttackState(ShootingDirection.Forward);
	}

	public override void OnStateExit(UnityEngine.Animator animator, UnityEngine.AnimatorStateInfo stateInfo, int layerIndex)
	{
		Weapon.ExitAttackState();
		base.OnStateExit(animator, stateInfo, layerIndex);
	}
}
