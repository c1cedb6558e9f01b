/// <summary>
/// PropType's five props, with BombBobo in place of Random.
/// </summary>
public enum TablePropType {SpeedUp, Magnet, Dynamite, Rocket, Bomb, BombBobo}
