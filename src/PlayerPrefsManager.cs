/*
 * Wraps Unity PlayerPrefs in static getters and setters for login ids, audio settings, play counts
 * and the chosen lobby game, so every caller uses the same key names. Booleans are stored as the
 * ints 1 and 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerPrefsManager : MonoBehaviour
{
    /// <summary>
    /// These strings are the storage keys, and their text can differ from the constant names
    /// (FB_ACCESS_TOKEN uses "fb_login_id"). Changing a string leaves values saved under the old
    /// key unread.
    /// </summary>
    const string GUEST_LOGIN_ID = "guest_login_id";
    const string FB_ACCESS_TOKEN = "fb_login_id";
    const string IS_MUSIC_ON = "is_music_on";
    const string IS_SFX_ON = "is_sfx_on";
    const string LEVELS_PLAYED_COUNT = "levels_played_count";
    const string CARDS_PURCHASED_COUNT = "cards_purchased_count";
    const string GAME_NAME = "game_name";
    const string WIN_PATTERN_INT = "win_pattern";

    public static void SetGuestUserId(string userId)
    {
        PlayerPrefs.SetString(GUEST_LOGIN_ID, userId);
    }
    public static string GetGuestUserId()
    {
        return PlayerPrefs.GetString(GUEST_LOGIN_ID);
    }
    public static void ClearGuestUserId()
    {
        PlayerPrefs.DeleteKey(GUEST_LOGIN_ID);
    }

    public static void SetFBAccessToken(string accessToken)
    {
        PlayerPrefs.SetString(FB_ACCESS_TOKEN, accessToken);
    }
    public static string GetFBAccessToken()
    {
        return PlayerPrefs.GetString(FB_ACCESS_TOKEN, "");
    }
    public static void ClearFBAccessToken()
    {
        PlayerPrefs.DeleteKey(FB_ACCESS_TOKEN);
    }

    public static void SetMusicSetting(bool isMusicOn)
    {
        int musicAsInt = (isMusicOn) ? 1 : 0;
        PlayerPrefs.SetInt(IS_MUSIC_ON, musicAsInt);
    }
    public static bool GetMusicSetting()
    {
        // -1 marks a missing key, so music counts as on until a 0 is saved. Any stored value other
        // than 1 or -1 reads as off.
        int musicAsInt = PlayerPrefs.GetInt(IS_MUSIC_ON, -1);
        return musicAsInt == 1 || musicAsInt == -1;
    }

    public static void SetSFXSetting(bool isSFXOn)
    {
        int sfxAsInt = (isSFXOn) ? 1 : 0;
        PlayerPrefs.SetInt(IS_SFX_ON, sfxAsInt);
    }
    public static bool GetSFXSetting()
    {
        // Same rule as music: sound effects are on until a 0 is saved.
        int sfxAsInt = PlayerPrefs.GetInt(IS_SFX_ON, -1);
        return sfxAsInt == 1 || sfxAsInt == -1;
    }

    public static void SetGamesPlayed(int gamesPlayed)
    {
        PlayerPrefs.SetInt(LEVELS_PLAYED_COUNT, gamesPlayed);
    }
    public static int GetGamesPlayed()
    {
        // A count that was never saved reads as 0, the PlayerPrefs default for GetInt.
        return PlayerPrefs.GetInt(LEVELS_PLAYED_COUNT);
    }

    public static void SetCardsPurchased(int cardsPurchased)
    {
        PlayerPrefs.SetInt(CARDS_PURCHASED_COUNT, cardsPurchased);
    }
    public static int GetCardsPurchased()
    {
        return PlayerPrefs.GetInt(CARDS_PURCHASED_COUNT);
    }

    public static void SetGameName(string gameName)
    {
        PlayerPrefs.SetString(GAME_NAME, gameName);
    }
    public static string GetGameName()
    {
        return PlayerPrefs.GetString(GAME_NAME);
    }

    public static void SetWinPattern(int winPatternInt)
    {
        PlayerPrefs.SetInt(WIN_PATTERN_INT, winPatternInt);
    }
    public static int GetWinPattern()
    {
        // Returns the stored WinPattern enum as an int, or 0 if nothing was saved.
        return PlayerPrefs.GetInt(WIN_PATTERN_INT);
    }
}
