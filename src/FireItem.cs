/// <summary>
/// A Fire Item ;-).
/// </summary>
public class FireItem : WeaponItem
{

}
