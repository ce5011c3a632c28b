/// <summary>
/// Enum for the types of items present in the game.
/// </summary>
public enum ItemType { 
  /// <summary>
  /// Values are implicit, 0 to 7. Unity stores enum fields as integers, so inserting or reordering
  /// names changes saved items.
  /// </summary>
  SmallHealth, 
  MediumHealth, 
  BigHealth, 
  WeaponFireRateDoubler, 
  WeaponSpread, 
  WeaponChaingun, 
  WeaponFlameThrower, 
  WeaponLaser 
};
