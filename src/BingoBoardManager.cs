/// <summary>
/// Holds the win patterns a game can be played with. The int values are saved by
/// PlayerPrefsManager.SetWinPattern and read by WinManager.CheckForWinsAndUnos.
/// </summary>
public class BingoBoardManager
{
    public enum WinPattern
    {
        Diag5X5UpperRight = 0, // Pick A Pattern
        Letter_C = 1,
        Letter_L = 2,
        Letter_T = 3,
        Plus = 4,
        Blackout = 5
    }
}
