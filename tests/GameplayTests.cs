/*
 * Plays the gameplay scene end to end as a guest: each test reaches the main menu, joins a lobby
 * game through the base class helpers, then fixes the ball order, card numbers and database fields
 * and checks the screens, sounds, preferences and database records that follow. Ball order is set
 * by writing ballStrings before joining, card numbers by overwriting spot texts once the cards are
 * out, and another player's moves by editing the shared database file and running a few frames so
 * the change is picked up. All waits are simulated seconds on the frame clock.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

public class GameplayTests : GameTest
{
    /// <summary>
    /// Ball names in call order, letter plus number: n = 1 gives "B1", n = 15 "B15", n = 16 "I16"
    /// and n = 75 "O75", since (75 - 1) / 15 = 4. With all fifteen B balls first, any B column made
    /// of numbers from 1 to 15 is complete once those fifteen balls have fallen.
    /// </summary>
    static readonly string[] BColumnFirst = Enumerable.Range(1, 75).Select(n => "BINGO"[(n - 1) / 15] + n.ToString()).ToArray();

    /// <summary>
    /// Overwrites the five spot texts of one card column; numbers needs at least five entries or
    /// the loop throws. The asserts that follow rely on the game taking a spot's number from this
    /// text.
    /// </summary>
    static void SetColumn(int card, string letter, params string[] numbers)
    {
        for (int i = 0; i < 5; i++) Named("Card " + card + " " + letter).transform.Find("Spot " + (i + 1)).GetComponent<Text>().text = numbers[i];
    }

    /// <summary>
    /// A spot counts as daubed when a cloned spot cover sits directly under it.
    /// </summary>
    static bool Daubed(int card, string letter, int spot) =>
        Named("Card " + card + " " + letter).transform.Find("Spot " + spot).Find("Spot Cover(Clone)") != null;

    [Fact]
    public void LobbyCountsDownThenTheGameStarts()
    {
        GuestToMenu();
        string game = JoinGame();
        Assert.Matches("^Game begins in [01]$", TextOf("Count Down"));
        Assert.Equal("1 players", TextOf("Player Count"));
        Assert.Equal(game, TextOf("Lobby Name"));
        Assert.Equal(1, (int)Db("multigames/" + game + "/playerCount"));
        Tap("Lobby Name");
        Assert.Equal(1f, Named("Lobby Name").GetComponent<Image>().color.a);
        Wait(2.5f);
        Assert.False(Shown("Lobby Canvas"));
        Assert.True(Shown("Card 1"));
        Wait(4);
        Assert.True(Shown("Ball(Clone)"));
    }

    [Fact]
    public void ExitLobbyLeavesTheGame()
    {
        GuestToMenu();
        string game = JoinGame();
        Tap("Exit Lobby");
        Assert.Equal("01 Main Menu", Scene);
        Assert.Equal(0, (int)Db("multigames/" + game + "/playerCount"));
        Edit("multigames/" + game + "/winnerName", "Bob");
        Frames(3);
        Assert.DoesNotContain("winner changed", Log);
    }

    [Fact]
    public void BoughtCardsAreFilledByColumn()
    {
        GuestToMenu();
        Tap("Add Card");
        PlayGame();
        Assert.True(Shown("Card 2"));
        Assert.False(Shown("Card 3"));
        foreach (int card in new[] { 1, 2 })
            for (int c = 0; c < 5; c++)
            {
                string letter = "BINGO"[c].ToString();
                string[] texts = Enumerable.Range(1, 5).Select(i => Named("Card " + card + " " + letter).transform.Find("Spot " + i).GetComponent<Text>().text).ToArray();
                // The middle of N is a free "Wild" spot, daubed from the start, and is left out of
                // the range check below.
                if (letter == "N")
                {
                    Assert.Equal("Wild", texts[2]);
                    Assert.True(Card(card).nSwapColumn.daubs[2]);
                    Assert.True(Daubed(card, "N", 3));
                    texts = texts.Where(t => t != "Wild").ToArray();
                }
                Assert.Equal(texts.Length, texts.Distinct().Count());
                // Column c holds only its letter's fifteen numbers: c = 1 (I) allows 16 to 30.
                Assert.All(texts, t => Assert.InRange(int.Parse(t), 15 * c + 1, 15 * c + 15));
            }
    }

    [Fact]
    public void BallsFallInKeyOrderAndDaubTheCards()
    {
        GuestToMenu();
        PlayGame("Lobby 1", BColumnFirst);
        SetColumn(1, "B", "3", "5", "7", "9", "11");
        Wait(4.1f);
        // The ball shows its number without the letter, and its sprite follows the letter.
        Assert.Equal("1", Named("Ball(Clone)").transform.Find("Ball Number").GetComponent<Text>().text);
        Assert.Equal("B ball", Named("Ball(Clone)").GetComponent<Image>().sprite.name);
        Assert.True(Named("Called Ball (1)").GetComponent<Button>().interactable);
        Wait(4);
        Assert.Equal(new[] { "1", "2", "3" }, Engine.Objects.Where(go => go.name == "Ball(Clone)").Select(go => go.transform.Find("Ball Number").GetComponent<Text>().text));
        Assert.True(Daubed(1, "B", 1));
        Assert.False(Daubed(1, "B", 2));
    }

    [Fact]
    public void FullColumnWinsThePot()
    {
        GuestToMenu();
        int coins = (int)User("coinBalance") - 10;
        string game = PlayGame("Lobby 1", BColumnFirst);
        // Thirty-five seconds is enough for all fifteen B balls, which completes the B column of
        // every card.
        Wait(35);
        Assert.True(Shown("Win Screen"));
        Assert.Equal("10", TextOf("Total Win Amount"));
        Assert.Equal(coins + 10, (int)User("coinBalance"));
        Assert.Equal("Guest " + Uid, (string)Db("multigames/" + game + "/winnerName"));
        Assert.Equal(TextOf("Experience Earned"), User("experienceBalance").ToString());
        foreach (string board in new[] { "users", "leaderboard", "monthlyLeaderboard" }) Assert.Equal(1, (int)Db(board + "/" + Uid + "/gamesWon"));
        Assert.True(Named("Win Screen").GetComponent<AudioSource>().isPlaying);
        Tap("Win Close");
        Assert.False(Shown("Win Screen"));
    }

    [Fact]
    public void HouseTakesItsCutFromPotsOfMoreThanThreePlayers()
    {
        GuestToMenu();
        Edit("multigames/" + Db("multigames/currentLobbyGame") + "/playerCount", 4);
        PlayGame("Lobby 1", BColumnFirst);
        Wait(35);
        Assert.Equal("48", TextOf("Total Win Amount"));
    }

    [Fact]
    public void OneAwayFlashesTheSpotAndEveryoneHearsIt()
    {
        GuestToMenu();
        string game = PlayGame("Lobby 1", BColumnFirst);
        SetColumn(1, "B", "1", "2", "3", "4", "15");
        AudioSource uno = Named("Uno Sound").GetComponent<AudioSource>();
        Assert.False(uno.isPlaying);
        // A one-away from another player, written as unoCount 1, must play the sound here too.
        Edit("multigames/" + game + "/unoCount", 1);
        Frames(3);
        Assert.True(uno.isPlaying);
        Wait(10.5f);
        Assert.True(Named("Card 1 B").transform.Find("Spot 5").GetComponent<Animator>().GetBool("isFlashing"));
        Assert.False(Named("Card 1 B").transform.Find("Spot 4").GetComponent<Animator>().GetBool("isFlashing"));
        // The guest's own one-away must raise the shared count above the 1 written earlier.
        Assert.True((int)Db("multigames/" + game + "/unoCount") > 1);
        Assert.False(Shown("Win Screen"));
    }

    [Fact]
    public void SoundSettingSilencesEffects()
    {
        GuestToMenu();
        PlayerPrefsManager.SetSFXSetting(false);
        string game = PlayGame("Lobby 1", BColumnFirst);
        Edit("multigames/" + game + "/unoCount", 1);
        Wait(35);
        Assert.True(Shown("Win Screen"));
        Assert.False(Named("Win Screen").GetComponent<AudioSource>().isPlaying);
        Assert.False(Named("Uno Sound").GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void ColumnsSwapBetweenCardsOfTheSameLetter()
    {
        GuestToMenu();
        Tap("Add Card");
        Tap("Add Card");
        PlayGame();
        SetColumn(1, "B", "1", "2", "3", "4", "5");
        SetColumn(2, "B", "6", "7", "8", "9", "10");
        Tap("Card 1 B");
        Tap("Card 2 B");
        Assert.Equal("6", Named("Card 1 B").transform.Find("Spot 1").GetComponent<Text>().text);
        Assert.Equal("1", Named("Card 2 B").transform.Find("Spot 1").GetComponent<Text>().text);
        Assert.True(Named("Card 1 B").GetComponent<Animator>().GetBool("SwapSuccess"));
        // Four of five spots of card 3's B column are daubed; after it swaps into card 1, its open
        // spot 5 must flash, so daubs move with the column.
        Card(3).bSwapColumn.daubs = new[] { true, true, true, true, false };
        Tap("Card 1 B");
        Tap("Card 3 B");
        Assert.True(Named("Card 1 B").transform.Find("Spot 5").GetComponent<Animator>().GetBool("isFlashing"));
        // Columns of different letters cannot swap, and the fail flash is gone within 0.3 seconds.
        Tap("Card 1 B");
        Tap("Card 2 I");
        Assert.True(Shown("Swap Fail Flash"));
        Wait(0.3f);
        Assert.False(Shown("Swap Fail Flash"));
        // Tapping the same column twice also counts as a failed swap.
        Tap("Card 1 N");
        Tap("Card 1 N");
        Assert.True(Shown("Swap Fail Flash"));
    }

    [Fact]
    public void AnotherPlayersWinShowsTheLoseScreen()
    {
        GuestToMenu();
        string game = PlayGame("Lobby 1", BColumnFirst.Reverse().ToArray());
        Wait(6.5f);
        Edit("multigames/" + game + "/winnerName", "Bob");
        Frames(3);
        Assert.True(Shown("Lose Screen"));
        Assert.Equal("Winner is: Bob", TextOf("Winner Name"));
        Assert.Equal("Experience gained: 2", TextOf("Loser Experience"));
        Assert.Equal(1, (int)User("gamesLost"));
        Assert.Equal(2, (int)User("experienceBalance"));
        Tap("Lose Close");
        Assert.False(Shown("Lose Screen"));
    }

    [Fact]
    public void WinDoneGoesBackToTheMenu()
    {
        GuestToMenu();
        PlayGame("Lobby 1", BColumnFirst);
        Wait(35);
        Tap("Win Done");
        Assert.Equal("01 Main Menu", Scene);
    }

    [Fact]
    public void EnoughExperienceAfterAWinGoesToLevelUp()
    {
        GuestToMenu();
        Edit("users/" + Uid + "/experienceBalance", 95);
        Restart();
        PlayGame("Lobby 1", BColumnFirst);
        Wait(35);
        Tap("Win Done");
        Assert.Equal("01 Level Up", Scene);
    }

    [Fact]
    public void EveryThirdGameEndsWithAnAd()
    {
        GuestToMenu();
        PlayerPrefsManager.SetGamesPlayed(3);
        string game = PlayGame("Lobby 1", BColumnFirst);
        Edit("multigames/" + game + "/winnerName", "Bob");
        Frames(3);
        Tap("Lose Done");
        Assert.Contains("Showing ad rewardedVideo", Log);
        Assert.Equal(0, PlayerPrefsManager.GetGamesPlayed());
        Frames(3);
        Assert.Equal("01 Main Menu", Scene);
        PlayerPrefsManager.SetGamesPlayed(3);
        Advertisement.testReady = false;  // no ad to show: straight back to the menu
        PlayGame("Lobby 1", BColumnFirst);
        Wait(35);
        Tap("Win Done");
        Assert.Equal("01 Main Menu", Scene);
    }
}
