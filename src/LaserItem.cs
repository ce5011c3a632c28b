/// <summary>
/// A Laser Item.
/// </summary>
public class LaserItem : WeaponItem
{

}
