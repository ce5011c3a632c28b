/// <summary>
/// Drives a mover's actions, with jumps and ducks split into begin and end calls, and reports
/// horizontal speed.
/// </summary>
public interface IMovement
{
    void Reset();
    bool IsFalling();

    void Idle();
    void Move();

    void BeginJump();
    void KeepJumping();
    void EndJump();

    void BeginDuck();
    void EndDuck();

    // Speed.
	float GetCurrentHorizontalSpeed();
    float GetMaximumHorizontalSpeed();
    float GetRelativeHorizontalSpeed();
}
