/// <summary>
///     Player's level, for game-specific functionality. The sample only declares a field of it.
/// </summary>
public class PlayerLevel {
}
