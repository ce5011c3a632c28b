using UnityEngine;

public enum ShootingDirection
{
    Up,
    DiagonalUp,
    Forward,
    DiagonalDown,
    Down,

    /// <summary>
    /// Count is not a direction. It equals the number of real directions, 5, and can bound loops or
    /// size arrays.
    /// </summary>
    Count,

    // Directions that do not turn with the owner, for owners with gun tips at these indices.
    Left,
    Right
}

public interface IWeapon : IHasOwner<WeaponOwner>
{
    GameObject GetWeapon();
    void ResetLastShootingTime();
    void EnterAttackState(ShootingDirection direction);
    void EnterAttackState();
    void ExitAttackState();
    bool IsAttacking();

    ShootingDirection GetCurrentAttackDirection();
    void SetAttackDirection(ShootingDirection direction);
}
