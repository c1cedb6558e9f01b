/// <summary>
/// Three states with Empty first, so a default-initialised XcarAniState is Empty.
/// </summary>
public enum XcarAniState {Empty, XcarTurnOVer, XcarRotate}
