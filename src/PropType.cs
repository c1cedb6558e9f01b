// 0..4 index the props and XGlobal.propImgs; Random is also the empty slot's image (5).
public enum PropType {SpeedUp, Magnet, Dynamite, Rocket, Bomb, Random}
