/*
 * Drives the login scene through the fixture's tap and type helpers, then checks the stored
 * database records, player prefs and on-screen text. CreateAccount fills and submits the email
 * sign-up form, and FacebookAccount writes the fake profile file that a Facebook sign-in reads.
 * Tests that need a signed-in player reach the menu with GuestToMenu. Restart reopens the game
 * over the same stored data, so one test can check what a later launch shows. The cases cover
 * guest, email and Facebook sign-in, the daily bonus screen and its streak multiplier, buttons
 * locked during a sign-in, and the music that follows the scene.
 */
using System.IO;
using System.Text.Json.Nodes;
using Facebook.Unity;
using UnityEngine;
using Xunit;

public class LoginTests : GameTest
{
    /// <summary>
    /// Fills all four sign-up fields and submits them. Callers provoke the form's errors by passing
    /// a confirm value that differs from the password, or a blank name. Frames(5) is called before
    /// the caller asserts on the result.
    /// </summary>
    void CreateAccount(string email, string password, string confirm, string name)
    {
        Tap("Email Login");
        Type("New Email", email);
        Type("New Password", password);
        Type("Confirm Password", confirm);
        Type("Display Name", name);
        Tap("Create Account");
        Frames(5);
    }

    /// <summary>
    /// Without this file in the folder, the Facebook Login tap fails, as the error test shows. With
    /// it, the first and last names become the display name and the email is copied into the user
    /// record.
    /// </summary>
    void FacebookAccount(string folder) =>
        File.WriteAllText(Path.Combine(folder, "facebook-account.json"), "{\"id\":\"1001\",\"first_name\":\"Ada\",\"last_name\":\"Lovelace\",\"email\":\"ada@example.com\"}");

    [Fact]
    public void GuestSignInMakesANewPlayer()
    {
        Tap("Guest Login");
        Frames(5);
        JsonNode user = Db("users/" + Uid);
        // Each pair is a field of the new user record and its expected start: 200 coins, level 1,
        // 100 experience to the next level, and zero for every counter and the ad flag.
        foreach ((string key, int value) in new[] { ("coinBalance", 200), ("level", 1), ("expRequired", 100), ("experienceBalance", 0), ("gamesPlayed", 0),
                     ("gamesWon", 0), ("gamesLost", 0), ("streakBalance", 0), ("removedAds", 0) })
            Assert.Equal(value, (int)user[key]);
        Assert.Equal("Guest " + Uid, (string)user["displayName"]);
        // The bonus time is stamped at creation, in seconds, within the five seconds before Now.
        Assert.InRange((long)user["lastDailyBonusTime"], Now - 5, Now);
        Assert.Equal("Guest " + Uid, (string)Db("leaderboard/" + Uid + "/playerName"));
        // The new uid is also kept in player prefs as the guest id.
        Assert.Equal(Uid, PlayerPrefsManager.GetGuestUserId());
        Assert.True(Shown("Daily Bonus Screen"));
    }

    [Fact]
    public void ReturningPlayerGoesToTheMenu()
    {
        GuestToMenu();
        // The uid and coin count are kept before Restart so the reloaded player can be compared
        // against them.
        string uid = Uid;
        int coins = (int)User("coinBalance");
        Restart();
        Assert.Equal("01 Main Menu", Scene);
        Assert.Equal(uid, Uid);
        Assert.Equal(coins.ToString(), TextOf("Coins"));
        Edit("users/" + uid + "/streakBalance", null);  // an older record without a value keeps the others
        Restart();
        Assert.Equal("01 Main Menu", Scene);
        Assert.Equal(coins, (int)User("coinBalance"));
        // The missing streak is read back as 0.
        Assert.Equal(0, (int)User("streakBalance"));
    }

    [Theory]
    [InlineData(25, 2, "2", 2f)]   // a day on: the streak's own multiplier
    [InlineData(25, 6, "6", 3f)]   // past the table's end: the last multiplier
    [InlineData(49, 3, "0", 1f)]   // two days on: the streak is reset first
    public void DailyBonusAfterADayPaysTheStreakMultiplier(int hoursAgo, int streak, string shownStreak, float multiplier)
    {
        GuestToMenu();
        // Backdates the last bonus by hoursAgo hours, at 3600 seconds an hour, and sets the streak
        // before the restart, so the bonus screen is offered on launch.
        Edit("users/" + Uid + "/lastDailyBonusTime", Now - hoursAgo * 3600);
        Edit("users/" + Uid + "/streakBalance", streak);
        int coins = (int)User("coinBalance");
        Restart();
        Assert.True(Shown("Daily Bonus Screen"));
        Tap("Prize 2");
        Assert.Equal(shownStreak, TextOf("Streak Value"));
        Assert.Equal(multiplier.ToString(), TextOf("Multiplier Value"));
        // The credit is the tapped ball value times the multiplier, truncated to int. For example,
        // a ball of 75 with multiplier 2 adds 150.
        Assert.Equal(coins + (int)(int.Parse(TextOf("Ball Value")) * multiplier), (int)User("coinBalance"));
        // Claiming leaves the streak one past the value shown, so a reset streak ends at 1.
        Assert.Equal(int.Parse(shownStreak) + 1, (int)User("streakBalance"));
    }

    [Fact]
    public void DailyBonusCreditsTheChosenPrize()
    {
        Tap("Guest Login");
        Frames(5);
        // Until a prize is tapped, the screen dump holds no text for the third prize.
        Assert.DoesNotContain("Prize Value 3: ", Program.Screen());
        Tap("Prize 3");
        // After the pick, every prize shows at least 50, including the ones not chosen.
        Assert.All(new[] { "Prize Value 1", "Prize Value 2", "Prize Value 3" }, prize => Assert.True(int.Parse(TextOf(prize)) >= 50));
        Assert.Contains("Prize Value 3: \"" + TextOf("Prize Value 3") + "\"", Program.Screen());
        Assert.Equal(TextOf("Prize Value 3"), TextOf("Total Win Value"));
        // A new guest starts at 200 coins, and the first claim has multiplier 1, so the balance is
        // 200 plus the shown win.
        Assert.Equal(200 + int.Parse(TextOf("Total Win Value")), (int)User("coinBalance"));
        Assert.Equal(1, (int)User("streakBalance"));
        Assert.Equal("1", TextOf("Multiplier Value"));
        // A second pick is refused: Program.Tap returns false, and three frames later the coins
        // and streak are unchanged.
        Assert.False(Program.Tap("Prize 1"));
        Frames(3);
        Assert.Equal(200 + int.Parse(TextOf("Total Win Value")), (int)User("coinBalance"));
        Assert.Equal(1, (int)User("streakBalance"));
        Tap("Bonus Done");
        Assert.Equal("01 Main Menu", Scene);
    }

    [Fact]
    public void EmailAccountIsCreated()
    {
        CreateAccount("ada@example.com", "secret", "secret", "Ada");
        // The taken name is stored under displayNames with the name itself as the value.
        Assert.Equal("Ada", (string)Db("displayNames/Ada"));
        Assert.Equal("Ada", (string)User("displayName"));
        Assert.Equal(200, (int)User("coinBalance"));
        Assert.True(Shown("Daily Bonus Screen"));
    }

    [Fact]
    public void EmailFormMistakesAreShown()
    {
        CreateAccount("ada@example.com", "secret", "other", "Ada");
        Assert.Equal("Passwords do not match. Please try again", TextOf("Error Text"));
        CreateAccount("ada@example.com", "secret", "secret", "  ");
        Assert.Equal("You must enter a display name for the leaderboards", TextOf("Error Text"));
        // Reserving the name by hand makes the third attempt collide with it.
        Edit("displayNames/Ada", "Ada");
        CreateAccount("ada@example.com", "secret", "secret", "Ada");
        Assert.Equal("That display name is taken.", TextOf("Error Text"));
        // None of the three failed attempts may write a users record.
        Assert.Null(Db("users"));
    }

    [Fact]
    public void EmailSignInReadsThePlayer()
    {
        CreateAccount("ada@example.com", "secret", "secret", "Ada");
        string uid = Uid;
        // Starting in another device folder means this install has to sign in through the form.
        Start(Path.Combine(device, "other phone"));
        Tap("Email Login");
        Type("Email", "ada@example.com");
        Type("Password", "wrong");
        Tap("Sign In");
        Assert.StartsWith("There was an error logging in: ", TextOf("Error Text"));
        Tap("Email Login");
        Type("Email", "ada@example.com");
        Type("Password", "secret");
        Tap("Sign In");
        Frames(3);
        Assert.Equal("01 Main Menu", Scene);
        // Signing in on the second device yields the uid made at sign-up.
        Assert.Equal(uid, Uid);
    }

    [Fact]
    public void FacebookSignInSavesTheProfile()
    {
        FacebookAccount(device);
        Tap("Facebook Login");
        Frames(5);
        Assert.Equal("Ada Lovelace", (string)User("displayName"));
        Assert.Equal("ada@example.com", (string)User("email"));
        Assert.Equal(AccessToken.CurrentAccessToken.TokenString, PlayerPrefsManager.GetFBAccessToken());
    }

    [Fact]
    public void FacebookSignInWithoutAnAccountShowsTheErrorAndClearCacheClearsIt()
    {
        Tap("Facebook Login");
        Assert.Equal("There was an error logging in to Facebook. Try clearing the cache and then try again.", TextOf("Error Text"));
        // Both cached values are seeded first so the test can show that Clear Cache empties them.
        PlayerPrefsManager.SetGuestUserId("old guest");
        PlayerPrefsManager.SetFBAccessToken("old token");
        Tap("Clear Cache");
        Assert.False(Shown("Error Panel"));
        Assert.Equal("", PlayerPrefsManager.GetGuestUserId());
        Assert.Equal("", PlayerPrefsManager.GetFBAccessToken());
    }

    [Fact]
    public void LoginButtonsWaitForASignInAndSplashHidesAfterTenSeconds()
    {
        Assert.True(Shown("Splash Screen"));
        Tap("Email Login");
        Type("Email", "nobody@example.com");
        // Program.Tap starts the sign-in so the button state can be read frame by frame. The
        // button is locked one frame later and enabled again two frames after that.
        Program.Tap("Sign In");
        Frames(1);
        Assert.False(Named("Guest Login").GetComponent<UnityEngine.UI.Button>().interactable);
        Frames(2);
        Assert.True(Named("Guest Login").GetComponent<UnityEngine.UI.Button>().interactable);
        // Waiting ten seconds covers the splash screen's limit; the loading panel must be gone
        // too.
        Wait(10);
        Assert.False(Shown("Splash Screen"));
        Assert.False(Shown("Loading Panel"));
    }

    [Fact]
    public void MusicFollowsTheSceneAndTheSetting()
    {
        AudioSource music = Find<MusicManager>().GetComponent<AudioSource>();
        Assert.True(music.isPlaying);
        Assert.Equal("00 Login music", music.clip.name);
        GuestToMenu();
        Assert.Equal("01 Main Menu music", music.clip.name);
        Tap("Settings");
        Tap("Music");
        Assert.False(music.isPlaying);
        // Loading the level-up scene directly checks that the off setting survives a scene change
        // and that the menu clip is kept.
        Engine.Run(() => Find<LevelManager>().LoadLevel("01 Level Up"));
        Frames(3);
        Assert.False(music.isPlaying);
        Assert.Equal("01 Main Menu music", music.clip.name);
        // The setting stays off across the restart, so one tap of Music turns it back on. The
        // AudioSource is fetched again instead of reusing the earlier reference.
        Restart();
        Tap("Settings");
        Tap("Music");
        music = Find<MusicManager>().GetComponent<AudioSource>();
        Assert.True(music.isPlaying);
        Assert.Equal("01 Main Menu music", music.clip.name);
    }
}
