/*
 * Checks the bingo rules. It covers which daub shapes win for each lobby's pattern, which near
 * misses flag the one missing spot, the level-up prize for each level, the card's own line checks,
 * Facebook calls, and the header's level and experience bar. Shape turns a compact row string into
 * the daub grid that WinManager.CheckForWinsAndUnos takes. Flashing reads whether a spot on card 1
 * is animating. The win tests join the lobby whose pattern is under test by indexing Lobbies with
 * the pattern number.
 */
using System;
using System.IO;
using Facebook.Unity;
using UnityEngine;
using Xunit;

public class RulesTests : GameTest
{
    /// <summary>
    /// Indexed by pattern number, so 0 maps to Lobby 1, 1 to Lobby 3 and 2 to Lobby 2; the array is
    /// not in lobby order.
    /// </summary>
    static readonly string[] Lobbies = { "Lobby 1", "Lobby 3", "Lobby 2", "Lobby 4", "Lobby 5", "Lobby 6" };

    /// <summary>Rows top to bottom, columns B to O: "X" is daubed.</summary>
    static bool[,] Shape(string rows)
    {
        // The grid is indexed [column, row], so character c of line r sets daubs[c, r]. The string
        // needs five lines of five characters, or the indexing throws.
        bool[,] daubs = new bool[5, 5];
        string[] lines = rows.Split('|');
        for (int r = 0; r < 5; r++)
            for (int c = 0; c < 5; c++) daubs[c, r] = lines[r][c] == 'X';
        return daubs;
    }

    /// <summary>
    /// The column picks a letter of BINGO for the child name. The row is zero-based, while spot
    /// names start at 1.
    /// </summary>
    static bool Flashing(int column, int row) =>
        Named("Card 1 " + "BINGO"[column]).transform.Find("Spot " + (row + 1)).GetComponent<Animator>().GetBool("isFlashing");

    [Theory]
    [InlineData(0, ".X...|.X...|.X...|.X...|.X...", 1, 2)]  // a column
    [InlineData(0, ".....|.....|.....|XXXXX|.....", 4, 3)]  // a row
    [InlineData(0, "X....|.X...|..X..|...X.|....X", 3, 3)]  // the diagonal
    [InlineData(0, "....X|...X.|..X..|.X...|X....", 0, 4)]  // the other diagonal
    [InlineData(1, "X...X|X...X|X...X|X...X|XXXXX", 4, 2)]  // Crazy C: columns B and O, bottom row
    [InlineData(1, "XXXXX|X....|X....|X....|XXXXX", 3, 0)]  // column B, top and bottom rows
    [InlineData(1, "XXXXX|X...X|X...X|X...X|X...X", 0, 3)]  // columns B and O, top row
    [InlineData(1, "XXXXX|....X|....X|....X|XXXXX", 2, 4)]  // column O, top and bottom rows
    [InlineData(2, "X....|X....|X....|X....|XXXXX", 2, 4)]  // Crazy L: column B, bottom row
    [InlineData(2, "....X|....X|....X|....X|XXXXX", 0, 4)]  // column O, bottom row
    [InlineData(2, "XXXXX|X....|X....|X....|X....", 0, 2)]  // column B, top row
    [InlineData(2, "XXXXX|....X|....X|....X|....X", 0, 0)]  // column O, top row
    [InlineData(3, "XXXXX|..X..|.....|..X..|..X..", 2, 3)]  // T
    [InlineData(4, "..X..|..X..|XX.XX|..X..|..X..", 2, 1)]  // Plus
    public void PatternWinsOnItsShapeAndFlagsTheOpenSpot(int pattern, string rows, int openColumn, int openRow)
    {
        GuestToMenu();
        PlayGame(Lobbies[pattern]);
        WinManager wins = Find<WinManager>();
        bool[,] daubs = Shape(rows);
        // With one spot cleared, the shape must not win but must flash that spot; for example, the
        // full fourth row with column 4 open flashes the row's last spot. The full shape then
        // wins.
        daubs[openColumn, openRow] = false;
        Engine.Run(() => wins.CheckForWinsAndUnos(0, daubs));
        Assert.True(Flashing(openColumn, openRow));
        Assert.False(Shown("Win Screen"));
        Engine.Run(() => wins.CheckForWinsAndUnos(0, Shape(rows)));
        Assert.True(Shown("Win Screen"));
    }

    [Theory]
    [InlineData(0, "XXXX.|X....|X....|X....|.....")]  // Pick A Pattern: no full line
    [InlineData(1, "X....|X....|X....|X....|XXXXX")]  // Crazy C: an L only
    [InlineData(3, "XXXXX|.....|..X..|.....|XXXXX")]  // T: two rows
    [InlineData(4, "XXXXX|X...X|X.X.X|X...X|XXXXX")]  // Plus: the border
    [InlineData(5, "XXXXX|XXXXX|XXXXX|XXXXX|XXXX.")]  // Blackout: all but one, and no spot flagged
    public void OtherShapesDoNotWin(int pattern, string rows)
    {
        GuestToMenu();
        PlayGame(Lobbies[pattern]);
        Engine.Run(() => Find<WinManager>().CheckForWinsAndUnos(0, Shape(rows)));
        Assert.False(Shown("Win Screen"));
        // Blackout with one spot missing flags nothing, unlike the line patterns.
        if (pattern == 5) Assert.False(Flashing(4, 4));
        // A full card wins under every pattern, which shows the check ran at all.
        Engine.Run(() => Find<WinManager>().CheckForWinsAndUnos(0, Shape("XXXXX|XXXXX|XXXXX|XXXXX|XXXXX")));
        Assert.True(Shown("Win Screen"));
    }

    [Theory]
    [InlineData(3, 50)]    // no prize at this point of the round
    [InlineData(2, 75)]    // bronze
    [InlineData(5, 100)]   // silver
    [InlineData(7, 125)]   // gold
    [InlineData(11, 175)]  // bronze in the second round
    public void LevelUpPrizeFollowsTheRound(int level, int prize)
    {
        GuestToMenu();
        // The level is set and the game restarted before the level-up scene loads, so the prize
        // depends on that level alone.
        Edit("users/" + Uid + "/level", level);
        Restart();
        int coins = (int)User("coinBalance");
        Engine.Run(() => Find<LevelManager>().LoadLevel("01 Level Up"));
        Frames(3);
        Assert.Equal("You earned " + prize + " Coins", TextOf("Prize Text"));
        Assert.Equal(coins + prize, (int)User("coinBalance"));
        Tap("Continue");
        Assert.Equal("01 Main Menu", Scene);
    }

    [Fact]
    public void CardChecksColumnsRowsAndDiagonals()
    {
        GuestToMenu();
        PlayGame();
        Card card = Card(1);
        SwappableColumn[] columns = { card.bSwapColumn, card.iSwapColumn, card.nSwapColumn, card.gSwapColumn, card.oSwapColumn };
        // Judging by which check turns true as daubs are added, index 0 checks columns, 1 rows and
        // 2 diagonals.
        Assert.False(card.CheckForWinPatternOnCard(0) || card.CheckForWinPatternOnCard(1) || card.CheckForWinPatternOnCard(2));
        foreach (SwappableColumn column in columns) column.daubs[3] = true;
        Assert.True(card.CheckForWinPatternOnCard(1));
        Assert.False(card.CheckForWinPatternOnCard(0));
        // Sets the anti-diagonal: column 0 at index 4 through column 4 at index 0.
        for (int c = 0; c < 5; c++) columns[c].daubs[4 - c] = true;
        Assert.True(card.CheckForWinPatternOnCard(2));
        card.gSwapColumn.daubs = new[] { true, true, true, true, true };
        Assert.True(card.CheckForWinPatternOnCard(0));
    }

    [Fact]
    public void FacebookCallsFromCode()
    {
        Assert.False(FacebookManager.Instance.IsLoggedIn);
        File.WriteAllText(Path.Combine(device, "facebook-account.json"), "{\"id\":\"9\",\"first_name\":\"Ada\",\"last_name\":\"Lovelace\"}");
        Tap("Facebook Login");
        Frames(5);
        PlayerPrefsManager.SetFBAccessToken("stale");
        // A stale cached token is replaced by the SDK's current one on refresh.
        Engine.Run(Find<FBScript>().RefreshFBAccessToken);
        Frames(3);
        Assert.Equal(AccessToken.CurrentAccessToken.TokenString, PlayerPrefsManager.GetFBAccessToken());
        Engine.Run(FacebookManager.Instance.Challenge);
        Frames(3);
        Assert.Contains("Facebook app request: \"Come back and play!\" to app_users", Log);
        Assert.Contains("{\"request\":", Log);
        // With the flag forced off after the earlier login, InitFB sets it back to true.
        FacebookManager.Instance.IsLoggedIn = false;
        Engine.Run(FacebookManager.Instance.InitFB);
        Assert.True(FacebookManager.Instance.IsLoggedIn);
    }

    [Fact]
    public void HeaderLevelAndFullExperienceBar()
    {
        GuestToMenu();
        HeaderStats header = Find<HeaderStats>();
        // The guest starts at level 1, so adding 2 shows level 3.
        Engine.Run(() => header.UpdateLevelBalance(2));
        Assert.Equal("3", TextOf("Level"));
        // Each call adds one point toward the 100 needed: 99 calls show 99%, and the hundredth
        // shows 100%, sets the animator flag and must log no exception.
        Engine.Run(() => { for (int i = 0; i < 99; i++) header.UpdateExperienceMeter(); });
        Assert.Equal("99%", TextOf("Experience"));
        Engine.Run(header.UpdateExperienceMeter);
        Frames(2);
        Assert.Equal("100%", TextOf("Experience"));
        Assert.True(Named("Experience Bar").GetComponent<Animator>().GetBool("isExperienceFull"));
        Assert.DoesNotContain("Exception", Log);
    }
}
