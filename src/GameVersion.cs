/// <summary>
/// Holds the game's version string as a constant that can be read without an instance.
/// </summary>
public static class GameVersion {
	public const string VERSION = "0.2.4";
}
